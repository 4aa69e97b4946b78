/*
 * Wraps an XNA render window as a pipeline module. Execute decides how many meshes to load, starts
 * a background thread, and blocks until that thread has either loaded every mesh or failed. The
 * loading thread writes the MeshIndex output from 0 up to meshCount - 1 and pulls the UnstrGrid
 * input after each write, so each frame is fetched and handed to the window; transforms come from
 * the first mesh. When loading ends, the thread signals Execute to return and goes on running the
 * window itself, while a second thread reports the window's progress value. Errors raised before
 * that signal travel back through windowError and are rethrown by Execute.
 */
using System;

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Reflection;


using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

using Microsoft.Xna.Framework.Graphics;
using Module = Jaldefen.Fennonia.Core.Module;
using System.Runtime.CompilerServices;

namespace Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer
{
    /// <summary>
    /// MeshIndex is an output this module writes itself, so the upstream graph can produce the
    /// frame it names before the UnstrGrid input is refreshed.
    /// </summary>
    [PortInfo("UnstrGrid", "Input UnstrGrid mesh. When displaying an animation, then the mesh should be the frame indicated by the value at the MeshIndex port.")]
    [PortInfo("MeshCount", "The number of meshes in the animation. (optional)")]
    [PortInfo("MeshIndex", "Index of the requested mesh.")]
    public class SimpleXNARenderer : Module
    {
        /// <summary>
        /// These settings are read only when ShowRenderWindow builds the window, so changes made
        /// after loading has started do not reach that window.
        /// </summary>
        private int width = 800;
        private int height = 600;
        private bool fullscreen = false;
        private Microsoft.Xna.Framework.Graphics.Color backgroundColor = Microsoft.Xna.Framework.Graphics.Color.Black;
        private MultiSampleType antialiasingType = MultiSampleType.None;
        private byte antialiasingQuality = 2;
        private bool sameConnectivity = false;
        private bool showColorAttribute = false;
        private bool showVectorAttribute = false;
        private string colorAttributeName = "";
        private string vectorAttributeName = "";

        /// <summary>
        /// Used as the mesh count only when the MeshCount input port is unlinked; defaults to 1.
        /// </summary>
        private int userMeshCount = 1;

        [Description("Number of meshes to be loaded.")]
        public int MeshCount
        {
            set
            {
                // Zero and negative values throw, so an unlinked MeshCount port always yields at
                // least one mesh.
                if (value > 0)
                    userMeshCount = value;
                else
                    throw new FennoniaException(this, "Mesh count for SimpleXNARenderer must be more than zero!");
            }
            get
            {
                return userMeshCount;
            }
        }

        [Description("Determines wether an width of Window. Set the width to specify window width.")]
        public int Width
        {
            set
            {
                // Width and Height both throw on values below 1, leaving the previous size in
                // place.
                if (value > 0)
                    width = value;
                else
                    throw new FennoniaException(this, "Window width must be more than zero!");
            }
            get
            {
                return width;
            }
        }

        [Description("Determines wether an height of Window. Set the width to specify window height.")]
        public int Height
        {
            set
            {
                if (value > 0)
                    height = value;
                else
                    throw new FennoniaException(this, "Window height must be more than zero!");
            }
            get
            {
                return height;
            }
        }

        [Description("Determines if the window will run in fullscreen.")]
        public bool Fullscreen
        {
            set
            {
                fullscreen = value;
            }
            get
            {
                return fullscreen;
            }
        }

        [Description("Determines Antialiasing MultiSample type.")]
        public MultiSampleType AntialiasingType
        {
            set
            {
                antialiasingType = value;
            }
            get
            {
                return antialiasingType;
            }
        }

        [Description("Determines Antialiasing MultiSample quality.")]
        public byte AntialiasingQuality
        {
            set
            {
                antialiasingQuality = value;
            }
            get
            {
                return antialiasingQuality;
            }
        }

        [Description("Determines color of Window.")]
        public Microsoft.Xna.Framework.Graphics.Color BackgroundColor
        {
            set
            {
                backgroundColor = value;
            }
            get
            {
                return backgroundColor;
            }
        }

        [Description("Determines weher the input meshes have the same connectivity or not. If set to true, the only the connectivity information form the first mesh will be used. All remaining meshes must have the same number of vertices. Memory usage is lower when set to true.")]
        public bool SameConnectivity
        {
            set
            {
                sameConnectivity = value;
            }
            get
            {
                return sameConnectivity;
            }
        }

        [Description("Name of the attribute to be rendered as object color. Must be a point attribute identifier of the ColorRGBA type.")]
        public string ColorAttributeName
        {
            set
            {
                // Null is rejected, so the window always receives a string; the default is an
                // empty string.
                if (value != null)
                {
                    colorAttributeName = value;
                }
                else
                {
                    throw new FennoniaException(this, "Null passed as color attribute name. Use an empty string when color attributa name is to be determined automatically.");
                }
            }
            get
            {
                return colorAttributeName;
            }
        }

        [Description("Name of the attribute to be rendered as lines. Must be a point attribute identifier of the PointND type.")]
        public string VectorAttributeName
        {
            set
            {
                // Same null rule as ColorAttributeName.
                if (value != null)
                {
                    vectorAttributeName = value;
                }
                else
                {
                    throw new FennoniaException(this, "Null passed as vector attribute name. Use an empty string when vector attribute name is to be determined automatically.");
                }
            }
            get
            {
                return vectorAttributeName;
            }
        }

        [Description("Determines wether an attribute of ColorRGBA type will be used as color source of the object. Set the colorAttributeName to specify which attribute to be used.")]
        public bool ShowColorAttribute
        {
            set
            {
                showColorAttribute = value;
            }
            get
            {
                return showColorAttribute;
            }
        }

        [Description("Determines wether an attribute of PointND type will be displayed. Set the vectorAttributeName to specify which attribute to be used.")]
        public bool ShowVectorAttribute
        {
            set
            {
                showVectorAttribute = value;
            }
            get
            {
                return showVectorAttribute;
            }
        }

        public SimpleXNARenderer()
            : base()
        {
            AddInPort("UnstrGrid", typeof(UnstrGrid), true, false);
            AddInPort("MeshCount", typeof(Integer), false, false);
            AddOutPort("MeshIndex", typeof(Integer), false);

            // Created once and reused by every Execute call, which resets it before each run.
            windowDisplayed = new ManualResetEvent(false);
        }

        public override void Execute()
        {
            // Example: with the port unlinked and MeshCount set to 3, three meshes are requested.
            // When the port is linked, the upstream Integer is pulled and cast instead.
            if (GetInPort("MeshCount").Link == null)
            {
                meshCount = userMeshCount;
            }
            else
            {
                UpdateInput("MeshCount");

                meshCount = (int)(Integer)GetInput("MeshCount");
            }

            // Loading and the window run on their own thread. Execute waits only until loading
            // finishes, not until the window closes.
            windowThread = new Thread(new ThreadStart(ShowRenderWindow));
#pragma warning disable 612, 618
            AddRunningThread(windowThread);
#pragma warning restore 612, 618
            // As a background thread it does not keep the process alive, yet it continues to run
            // the window after Execute returns.
            windowThread.IsBackground = true;

            // Create a reset event.  Reset causes the run to block
            // until set is called.
            windowError = null;
            // windowError is cleared just above before the thread starts, so an error left from an
            // earlier run is not rethrown now; Reset likewise discards an earlier run's signal.
            windowDisplayed.Reset();
            windowThread.Start();

            // Wait here until Show Reset is called.
            windowDisplayed.WaitOne();

#pragma warning disable 612, 618
            // Removed from the running list as soon as loading ends, even though the thread keeps
            // running the window afterward.
            RemoveRunningThread(windowThread);
#pragma warning restore 612, 618
            // The worker stores an exception only when it failed before signalling, so a non-null
            // value means loading did not finish. The exception is rethrown here on the calling
            // thread, wrapped with this module.
            if (windowError != null)
                throw new FennoniaException(this, windowError.Message, windowError);
        }

        /// <summary>
        /// Chosen by Execute and written before the loading thread starts, which then reads it.
        /// </summary>
        private int meshCount;

        private ManualResetEvent windowDisplayed;
        private Exception windowError;
        /// <summary>
        /// Shared between the loading thread and ShowBufferProgress; the progress thread starts
        /// only after this has been assigned.
        /// </summary>
        private SimpleXNARendererWindow renderWindow;

        private Thread windowThread;

        private void ShowRenderWindow()
        {
            UnstrGrid mesh = null;

            try
            {
                // The window is built before any mesh is pulled, so construction errors also reach
                // Execute through windowError.
                renderWindow = new SimpleXNARendererWindow(meshCount, sameConnectivity, showColorAttribute, colorAttributeName, showVectorAttribute, vectorAttributeName, width, height, fullscreen, backgroundColor, antialiasingType, antialiasingQuality);
                SetOutput("MeshIndex", new Integer(0), false);
                UpdateInput("UnstrGrid");

                mesh = (UnstrGrid)GetInput("UnstrGrid");

                // Transforms come from the index 0 mesh. The loop below fetches index 0 again to
                // store it as a mesh.
                renderWindow.SetTransforms(mesh);

                for (int index = 0; index < meshCount; index++)
                {
                    SetOutput("MeshIndex", new Integer(index), false);
                    UpdateInput("UnstrGrid");

                    mesh = (UnstrGrid)GetInput("UnstrGrid");

                    renderWindow.SetMesh(index, mesh);

                    // Reported after each mesh is stored: with 4 meshes the values are 0, 0.25,
                    // 0.5 and 0.75.
                    ProgressInfo((float)index / (float)meshCount);
                }

                Thread progressThread = new Thread(new ThreadStart(ShowBufferProgress));
#pragma warning disable 612, 618
                AddRunningThread(progressThread);
#pragma warning restore 612, 618
                progressThread.IsBackground = true;
                progressThread.Start();

#pragma warning disable 612, 618
                // Removed from the running list right after Start, while the thread itself keeps
                // polling until the window's progress reaches 1.
                RemoveRunningThread(progressThread);
#pragma warning restore 612, 618

                // Tell main thread to continue
                windowDisplayed.Set();
                // Reached only after Execute has been released, so any exception from here on is
                // rethrown on this thread by the catch below instead of going through windowError.
                renderWindow.Run();

                // Forced GC for older XNA versions
                System.GC.Collect();
            }
            catch (System.Threading.ThreadAbortException) //this comes when the form is closed while the thread is active
            {
                return;
            }
            catch (Exception e) // an error before the main thread continues is thrown there, by Execute
            {
                // WaitOne(0) tests the signal without blocking. If the signal is already set,
                // Execute has returned and cannot rethrow, so the exception propagates from this
                // thread; otherwise the exception is handed to Execute and the signal releases it.
                if (windowDisplayed.WaitOne(0))
                    throw;
                windowError = e;
                windowDisplayed.Set();
            }
        }

        /// <summary>
        /// Reports renderWindow.progress repeatedly until it reaches 1.0, then reports 0 once.
        /// </summary>
        private void ShowBufferProgress()
        {
            try
            {
                do
                {
                    ProgressInfo(renderWindow.progress);
                } while (renderWindow.progress < 1.0f);

                ProgressInfo(0);
            }
            catch (System.Threading.ThreadAbortException) //this comes when the form is closed while the thread is active
            {
                return;
            }
        }
    }
}
