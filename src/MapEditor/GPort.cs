/*
 * Abstract control that draws a module port as a fixed-size square image and gives its pin
 * location in map coordinates. The constructor reads the port's internal ID, builds the tooltip
 * through UpdateType, and subscribes to the owning module's orientation event. Subclasses must
 * handle orientation changes. Dispose removes that subscription. SetPosition places the control
 * and its pin, and PinOnMap and the Point cast turn that pin into a map point by adding the port's
 * and the module's locations.
 */
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
    /// <summary>
    /// Graphic representation of module port.
    /// </summary>
    /// <remarks>
    /// Assigned order is helpful for orientation or show
    /// modules by programming manually.
    /// </remarks>
    public abstract class GPort : Control
    {
        protected GModule gModule;
        protected Port port;

        // Pictures
        protected Bitmap defaultImage, image;

        /// <summary>
        /// Width and height of every port control in pixels.
        /// </summary>
        internal const int SIZE = 11;
        /// <summary>
        /// Pin offset within the port control, set by SetPosition.
        /// </summary>
        protected Point pinPoint;
        protected ToolTip toolTip;

        protected int imageOrientation;
        protected string portID;

        // Assigned order or position must be >= 0
        protected int assignedOrder = -1;
        /// <summary>
        /// -1 means no assignment. Assigned values are expected to be zero or greater.
        /// </summary>
        protected int assignedPosition = -1;

        #region Constructor

        internal GPort(GModule gModule, Port port)
        {
            base.TabStop = false;
            // Drops are allowed on the port control, and tab navigation skips it.
            base.AllowDrop = true;

            this.port = port;
            this.gModule = gModule;
            Width = SIZE;
            Height = SIZE;

            // These styles make the control paint itself in OnPaint only, with double buffering,
            // which avoids flicker.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer, true);

            // The module's internal ID for this port is stored once and used as the first part of
            // the tooltip.
            portID = gModule.Module.GetInternalPortID(port);
            toolTip = new ToolTip();
            UpdateType();

            this.gModule.OnOrientationChangedEvent +=
                OnOrientationChanged;
        }

        #endregion Constructor

        #region Event handlers

        protected override void OnPaint(PaintEventArgs evn)
        {
            // The current image is drawn at its own pixel size with no scaling to SIZE, so it is
            // expected to be SIZE by SIZE.
            evn.Graphics.DrawImageUnscaled(image, 0, 0);
        }

        protected abstract void OnOrientationChanged(int moduleOrientation);

        #endregion Event handlers

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the handler stops the module from keeping a disposed port alive and
                // calling it.
                gModule.OnOrientationChangedEvent -=
                    OnOrientationChanged;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Internal methods

        internal void UpdateType()
        {
            // Looks up a description for this port's name on the module's concrete type. The
            // tooltip reads "ID (type)", followed by a blank line and the description when one
            // exists.
            string portInfo = PortInfoAttribute.GetDescriptionByName(
                gModule.Module.GetType(), port.Name);

            if (portInfo != null)
            {
                toolTip.SetToolTip(this, portID + " (" +
                    port.PortTypeName + ")" + "\n\n" + portInfo);
            }
            else
            {
                toolTip.SetToolTip(this, portID + " (" +
                    port.PortTypeName + ")");
            }
        }

        /// <summary>
        /// left and top are the control's location, which PinOnMap treats as an offset from the
        /// module. pinX and pinY are the pin's offset within the port.
        /// </summary>
        internal void SetPosition(int left, int top, int pinX, int pinY)
        {
            Left = left;
            Top = top;

            pinPoint.X = pinX;
            pinPoint.Y = pinY;
        }

        #endregion Internal methods

        #region Properties

        /* Value from GModule for rectangle (in map coordinates)
         * surroundings my.
         */
        internal GModule GModule
        {
            get { return gModule; }
        }

        internal Core.Port Port
        {
            get { return port; }
        }

        /* Position of my the output pin in the map coordinates
         */
        internal Point PinOnMap
        {
            // Adds three offsets. For example, pin (5, 5), port at (0, 20) and module at (100, 50)
            // give the map point (105, 75).
            get { return pinPoint + (Size)Location + (Size)gModule.Location; }
        }

        public int AssignedOrder
        {
            get { return assignedOrder; }
            set { assignedOrder = value; }
        }

        public int AssignedPosition
        {
            get { return assignedPosition; }
            set { assignedPosition = value; }
        }

        #endregion Properties

        #region Cast operators

        /// <summary>
        /// Casting a port to Point gives its pin position on the map, the same as PinOnMap.
        /// </summary>
        public static explicit operator Point(GPort p)
        {
            return p.PinOnMap;
        }

        #endregion Cast operators
    }
}
