using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// The selected modules, connections and control points of a <see cref="GMap" />; it is also the data of a drag that moves them.
	/// </summary>
	internal class SelectedGroup
	{
		private GMap gMap;
		private ArrayList modules = new ArrayList();
		private ArrayList connections = new ArrayList();
		private ArrayList controlPoints = new ArrayList();
		/// <summary>The selection before the selection by the mouse began.</summary>
		private ArrayList oldModules = new ArrayList();
		private ArrayList oldControlPoints = new ArrayList();

		internal SelectedGroup(GMap gMap)
		{
			this.gMap = gMap;
		}

		#region Selection
		/// <summary>
		/// Selects the item alone; with Ctrl held, adds it to the selection or removes it.
		/// </summary>
		internal void ModifierSelection(GModule gModule)
		{
			ModifierSelection(modules, gModule);
			gModule.Invalidate();
		}

		internal void ModifierSelection(GConnection gConnection)
		{
			ModifierSelection(connections, gConnection);
		}

		internal void ModifierSelection(GControlPoint gControlPoint)
		{
			ModifierSelection(controlPoints, gControlPoint);
		}

		/// <summary>
		/// Without Ctrl, clicking an item that is already selected keeps the whole selection, so a
		/// group can be dragged by any of its members.
		/// </summary>
		private void ModifierSelection(ArrayList list, object item)
		{
			if ((Control.ModifierKeys & Keys.Control) != 0)
			{
				if (list.Contains(item))
				{
					list.Remove(item);
				}
				else
				{
					list.Add(item);
				}
			}
			else if (!list.Contains(item))
			{
				UnselectAll();
				list.Add(item);
			}
			ActivateItems();
		}

		internal void SelectModule(GModule gModule)
		{
			if (!modules.Contains(gModule))
			{
				modules.Add(gModule);
			}
			gModule.Invalidate();
			ActivateItems();
		}

		internal void SelectControlPoint(GControlPoint gControlPoint)
		{
			if (gControlPoint != null && !controlPoints.Contains(gControlPoint))
			{
				controlPoints.Add(gControlPoint);
			}
			ActivateItems();
		}

		internal void UnselectControlPoint(GControlPoint gControlPoint)
		{
			controlPoints.Remove(gControlPoint);
			ActivateItems();
		}

		internal void UnselectConnection(GConnection gConnection)
		{
			connections.Remove(gConnection);
			ActivateItems();
		}

		internal void UnselectAll()
		{
			foreach (GModule gModule in modules)
			{
				gModule.Invalidate();
			}
			modules.Clear();
			connections.Clear();
			controlPoints.Clear();
			ActivateItems();
		}

		/// <summary>
		/// Starts a selection by a rectangle: without Ctrl the selection is emptied first.
		/// </summary>
		internal void StartMouseSelection()
		{
			if ((Control.ModifierKeys & Keys.Control) == 0)
			{
				UnselectAll();
			}
			// Copied after the optional clearing, so the rectangle adds to the old selection with
			// Ctrl held and replaces it otherwise.
			oldModules = new ArrayList(modules);
			oldControlPoints = new ArrayList(controlPoints);
		}

		/// <summary>
		/// Adds the modules and control points in or touching the rectangle (in client coordinates) to the selection that was there before it.
		/// </summary>
		internal void MouseSelection(int x1, int y1, int x2, int y2)
		{
			Rectangle rectangle = Rectangle.FromLTRB(x1, y1, x2, y2);
			foreach (GModule gModule in gMap.Controls)
			{
				// A module selected before the rectangle began stays selected, so shrinking the
				// rectangle only drops what it had added.
				bool selected = oldModules.Contains(gModule) || rectangle.IntersectsWith(gModule.Bounds);
				// Only modules whose state changes are repainted.
				if (selected != modules.Contains(gModule))
				{
					if (selected)
					{
						modules.Add(gModule);
					}
					else
					{
						modules.Remove(gModule);
					}
					gModule.Invalidate();
				}
			}
			foreach (GConnection gConnection in gMap.GConnections)
			{
				for (int i = 0; i < gConnection.Count; i++)
				{
					GControlPoint gControlPoint = gConnection[i];
					// Removed first and added again if still chosen, so each point is in the list
					// at most once.
					controlPoints.Remove(gControlPoint);
					// Control points are in map coordinates; AutoScrollPosition is zero or
					// negative, so adding it gives client coordinates like the rectangle's.
					// Scrolled right by 100, a point at x 150 is tested at 50.
					if (oldControlPoints.Contains(gControlPoint) || rectangle.Contains(gControlPoint.Point + (Size)gMap.AutoScrollPosition))
					{
						controlPoints.Add(gControlPoint);
					}
				}
			}
			ActivateItems();
		}

		internal bool IsSelected(GModule gModule)
		{
			return modules.Contains(gModule);
		}

		internal bool IsSelected(GConnection gConnection)
		{
			return connections.Contains(gConnection);
		}

		internal bool IsSelected(GControlPoint gControlPoint)
		{
			return controlPoints.Contains(gControlPoint);
		}

		internal bool IsOnlySelected(GConnection gConnection)
		{
			return modules.Count == 0 && controlPoints.Count == 0 && connections.Count == 1 && connections[0] == gConnection;
		}

		internal bool IsOnlySelected(GControlPoint gControlPoint)
		{
			return modules.Count == 0 && connections.Count == 0 && controlPoints.Count == 1 && controlPoints[0] == gControlPoint;
		}
		#endregion

		/// <summary>
		/// Enables the commands of the main window that act on the selection.
		/// </summary>
		internal void ActivateItems()
		{
			// While the map is blocked, the commands stay disabled even with a selection.
			gMap.MapEditor.ActivateSelectionItems(!gMap.Blocked && modules.Count + connections.Count + controlPoints.Count > 0);
		}

		/// <summary>
		/// Moves the selected modules and control points.
		/// </summary>
		internal void Move(Size delta)
		{
			// An empty move skips the repaint of the whole map.
			if (delta.IsEmpty)
			{
				return;
			}
			foreach (GModule gModule in modules)
			{
				gModule.Location += delta;
			}
			foreach (GControlPoint gControlPoint in controlPoints)
			{
				gControlPoint.Point += delta;
			}
			gMap.Refresh();
		}

		/// <summary>
		/// Removes the selected control points, connections and modules from the map.
		/// </summary>
		internal void RemoveSelected()
		{
			// The loops run over copies, so they still work if removing from the map changes these
			// lists.
			foreach (GControlPoint gControlPoint in new ArrayList(controlPoints))
			{
				gMap.RemoveControlPoint(gControlPoint);
			}
			foreach (GConnection gConnection in new ArrayList(connections))
			{
				gMap.RemoveConnection(gConnection);
			}
			foreach (GModule gModule in new ArrayList(modules))
			{
				gMap.RemoveModule(gModule);
			}
			UnselectAll();
			gMap.Refresh();
		}

		/// <summary>
		/// The selected modules (a copy of the list).
		/// </summary>
		internal ArrayList GetModules
		{
			get { return new ArrayList(modules); }
		}
	}
}
