using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer
{
	/// <summary>
	/// The render window of <see cref="SimpleXNARenderer"/>: keeps the meshes of an animation and shows them
	/// frame by frame (wireframe) in a window of the set size and colour, with a <see cref="ControlsWindow"/> beside it.
	/// </summary>
	public class SimpleXNARendererWindow
	{
		/// <summary>Share of the meshes received so far, 0 to 1.</summary>
		public float progress = 0;

		private bool sameConnectivity;
		private float[][] points;
		private int[][] triangles;
		private int received = 0;
		private IPoint center;
		/// <summary>
		/// SetTransforms sets this to 1 over the box diagonal, so frame-0 coordinates fall within
		/// -0.5 to 0.5: with a diagonal of 20, a point 10 from the centre maps to 0.5.
		/// </summary>
		private double scale = 1;

		private Form window;
		private PictureBox view;
		private ControlsWindow controls;
		private System.Windows.Forms.Timer timer;
		/// <summary>
		/// -1 so the first tick renders even frame 0.
		/// </summary>
		private int shown = -1;

		/// <summary>
		/// Opens the window of the given size and colour and the controls beside it; the meshes come with <see cref="SetMesh"/>.
		/// </summary>
		public SimpleXNARendererWindow(int meshCount, bool sameConnectivity, bool showColorAttribute, string colorAttributeName, bool showVectorAttribute, string vectorAttributeName, int width, int height, bool fullscreen, Microsoft.Xna.Framework.Graphics.Color backgroundColor, Microsoft.Xna.Framework.Graphics.MultiSampleType antialiasingType, byte antialiasingQuality)
		{
			this.sameConnectivity = sameConnectivity;
			points = new float[meshCount][];
			triangles = new int[meshCount][];

			window = new Form();
			window.Text = "Simple XNA Renderer";
			window.StartPosition = FormStartPosition.Manual;
			window.ClientSize = new Size(width, height);
			window.BackColor = Color.FromArgb(backgroundColor.R, backgroundColor.G, backgroundColor.B);
			view = new PictureBox();
			view.Dock = DockStyle.Fill;
			window.Controls.Add(view);
			window.FormClosed += window_FormClosed;
			window.Show();

			controls = new ControlsWindow();
			controls.ctrlProperty.meshCount = meshCount;
			controls.StartPosition = FormStartPosition.Manual;
			controls.Location = new Point(window.Right, window.Top);
			controls.Show();

			timer = new System.Windows.Forms.Timer();
			// 40 ms is about 25 ticks per second, with one autorun step per tick.
			timer.Interval = 40;
			timer.Tick += timer_Tick;
		}

		/// <summary>Centres and scales the view on the bounding box of the mesh.</summary>
		public void SetTransforms(UnstrGrid mesh)
		{
			center = mesh.BoundingBox.MidPoint;
			scale = 1 / mesh.BoundingBox.MaxDiag;
		}

		/// <summary>Keeps the mesh as frame <paramref name="index"/>: its points and, unless the connectivity is shared, its triangles.</summary>
		public void SetMesh(int index, UnstrGrid mesh)
		{
			float[] xyz = new float[mesh.Points.Count * 3];
			for (int i = 0; i < mesh.Points.Count; i++)
			{
				IPoint p = (IPoint)mesh.Points[i];
				// Only the first three coordinates are used; a point with fewer leaves the rest at
				// 0.
				for (int k = 0; k < 3 && k < p.Length; k++)
					xyz[3 * i + k] = (float)((p[k] - center[k]) * scale);
			}
			points[index] = xyz;

			// With shared connectivity only frame 0 keeps triangles, and Render draws every frame
			// with them, so all frames need the same vertex count and order.
			if (!sameConnectivity || index == 0)
			{
				List<int> t = new List<int>();
				foreach (string id in mesh.GetCellIds())
					foreach (object cell in mesh.GetCells(id))
					{
						if (cell is Triangle)
						{
							Triangle tr = (Triangle)cell;
							t.AddRange(new int[] { tr.V1, tr.V2, tr.V3 });
						}
						else if (cell is Tetrahedron)
						{
							Tetrahedron te = (Tetrahedron)cell;
							// The four faces of the tetrahedron, as 12 indices.
							t.AddRange(new int[] { te.V1, te.V2, te.V3, te.V1, te.V2, te.V4, te.V1, te.V3, te.V4, te.V2, te.V3, te.V4 });
						}
					}
				triangles[index] = t.ToArray();
			}

			received++;
			// With 4 frames, the third call gives 0.75.
			progress = (float)received / points.Length;
		}

		/// <summary>
		/// Shows the frames until the window or the controls are closed, then returns.
		/// </summary>
		public void Run()
		{
			timer.Start();
			Application.Run(window);
		}

		/// <summary>One step of the animation: the frame the controls ask for, the screenshots, the end.</summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			CtrlProperty ctrl = controls.ctrlProperty;
			// Checked first so nothing is rendered or saved once the controls are closing.
			if (controls.exit)
			{
				window.Close();
				return;
			}
			if (ctrl.autorun)
				ctrl.currentMesh = (ctrl.currentMesh + 1) % ctrl.meshCount;
			if (ctrl.currentMesh != shown)
			{
				shown = ctrl.currentMesh;
				// The old bitmap is disposed only after the PictureBox holds the new one.
				Image old = view.Image;
				view.Image = Render(shown);
				if (old != null)
					old.Dispose();
				controls.lFrame.Text = (shown + 1) + " / " + ctrl.meshCount;
			}
			if (controls.saveCurFrame)
			{
				controls.saveCurFrame = false;
				controls.lScreenShot.Text = "Saved " + Save(shown);
			}
			if (controls.saveAllFrames)
			{
				controls.saveAllFrames = false;
				for (int i = 0; i < ctrl.meshCount; i++)
					Save(i);
				controls.lScreenShot.Text = "Saved " + ctrl.meshCount + " frames";
			}
		}

		private void window_FormClosed(object sender, FormClosedEventArgs e)
		{
			timer.Stop();
			controls.Close();
		}

		/// <summary>Draws frame <paramref name="index"/>: the edges of its triangles, in an oblique view.</summary>
		private Bitmap Render(int index)
		{
			Size size = view.ClientSize;
			// At least 1×1, since a Bitmap cannot have a zero size, as when the window is
			// minimized.
			Bitmap bitmap = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
			// 80% of the shorter side per unit: an 800×600 view gives 480, so a point at x 0.5
			// lands 240 pixels right of the centre. Depth shifts a point right and up by 0.4 of
			// its z.
			float s = 0.8f * Math.Min(size.Width, size.Height);
			float[] xyz = points[index];
			PointF[] screen = new PointF[xyz.Length / 3];
			for (int i = 0; i < screen.Length; i++)
				screen[i] = new PointF(size.Width / 2 + s * (xyz[3 * i] + 0.4f * xyz[3 * i + 2]), size.Height / 2 - s * (xyz[3 * i + 1] + 0.4f * xyz[3 * i + 2]));
			int[] t = triangles[sameConnectivity ? 0 : index];
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(window.BackColor);
				// A trailing incomplete triple is skipped.
				for (int i = 0; i + 2 < t.Length; i += 3)
					g.DrawPolygon(Pens.White, new PointF[] { screen[t[i]], screen[t[i + 1]], screen[t[i + 2]] });
			}
			return bitmap;
		}

		/// <summary>Writes frame <paramref name="index"/> to a PNG file in the current folder and returns its name.</summary>
		private string Save(int index)
		{
			// The index has four digits, so frame 7 gives SimpleXNARenderer_0007.png; a file of
			// the same name is overwritten.
			string file = "SimpleXNARenderer_" + index.ToString("0000") + ".png";
			using (Bitmap bitmap = Render(index))
				bitmap.Save(file, ImageFormat.Png);
			return file;
		}
	}
}
