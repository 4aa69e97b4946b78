/*
 * Lays out linked modules on a growing two-dimensional character grid, where each cell holds a
 * module marker, a connection line, or a space code that identifies one free region.
 * PlaceModuleToCenter must place the first module, because PlaceModule calls First() on the list
 * of already placed neighbours, and that throws InvalidOperationException when the list is empty.
 * For each further module, PlaceModule reads the space code beside a neighbour's linking port and
 * averages the positions beside the neighbours. It then searches outward for a cell with that
 * code, inserts margin rows and columns there and marks the module's cells. Finally it draws
 * L-shaped connections and flood-fills a new space code beside each one. placedModules holds every
 * module's top-left cell, and all steps share it; AddSpaceToPlan shifts those cells whenever the
 * grid grows.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using System.IO;
using System.Text;
using System.Linq;

namespace Jaldefen.Fennonia.MapEditor
{
    internal class GMapPlan
    {
        /// <summary>
        /// Starting extent of the grid along both axes; SIZE / 2 = 5 is the cell where
        /// PlaceModuleToCenter puts the first module.
        /// </summary>
        private static int SIZE = 10;
        /// <summary>
        /// Cells holding this marker belong to a module and are never flood-filled by ChangeSpace.
        /// </summary>
        private static char MODUL = 'm';
        private static char HORIZONTAL = '-';
        private static char VERTICAL = '|';
        /// <summary>
        /// Extent of every module along the first index. An in port with index i sits at (x - 1, y
        /// + i) and an out port at (x + MODULE_HEIGHT, y + i).
        /// </summary>
        private static int MODULE_HEIGHT = 3;
        /// <summary>
        /// Indexed [x, y]; every cell holds MODUL, HORIZONTAL, VERTICAL or a space code char.
        /// </summary>
        private char[,] planMap;
        /// <summary>
        /// Appended to the dump file name and incremented on each PrintToFile call, so every dump
        /// goes to its own file.
        /// </summary>
        private int tmpFile = 0;
        /// <summary>
        /// planMaxX and planMaxY must match planMap's dimensions; AddSpaceToPlan updates all three
        /// together.
        /// </summary>
        private int planMaxX;
        private int planMaxY;
        /// <summary>
        /// Each module's top-left cell. The PlanModuleInfo objects are changed in place when rows
        /// or columns are inserted before them.
        /// </summary>
        private Dictionary<Module, PlanModuleInfo> placedModules;
        /// <summary>
        /// Highest space code handed out so far. init fills the grid with it, and each drawn
        /// connection gives ++maxSpaceNo to the region beside it.
        /// </summary>
        private int maxSpaceNo;

        public GMapPlan()
        {
            planMaxX = SIZE;
            planMaxY = SIZE;
            planMap = new char[planMaxX, planMaxY];
            placedModules = new Dictionary<Module, PlanModuleInfo>();
            // Must be set before init runs, since init fills every cell with this value.
            maxSpaceNo = 47;

            init();
        }

        /// <summary>
        /// Calling this again overwrites every module and line cell, while placedModules keeps its
        /// entries.
        /// </summary>
        public void init()
        {
            for (int i = 0; i < planMaxX; i++)
            {
                for (int j = 0; j < planMaxY; j++)
                {
                    planMap[i, j] = (Char)maxSpaceNo;
                }
            }
        }

        public void PlaceModule(Module module)
        {
            // Holds one entry per link to an already placed module, so the list may contain the
            // same module more than once.
            LinkedList<Module> placedModulesConnectedToThis = FindPlacedModulesConnectedToThis(module);

            // Only the first neighbour decides the target space: this yields the cell at that
            // neighbour's port facing the new module.
            int[] pozice = GetPositionForPort(placedModulesConnectedToThis.First(), module);
            char space = GetSpaceForPosition(pozice);

            foreach (Module placedModule in placedModulesConnectedToThis)
            {
                pozice = GetPositionForPort(placedModule, module);
                if (space != GetSpaceForPosition(pozice))
                {
                }
            }
            // Placement must come first, because BuildConnection reads the new module's cell from
            // placedModules.
            PlaceModuleToSpace(module, placedModulesConnectedToThis, space);
            BuildConnections(module, placedModulesConnectedToThis);
        }

        private void BuildConnections(Module module, LinkedList<Module> placedModulesConnectedToThis)
        {
            foreach (Module placedModule in placedModulesConnectedToThis)
            {
                BuildConnection(module, placedModule);
            }
        }

        /// <summary>
        /// Finds the port cell of each module on the link between them. It checks in ports first (x
        /// - 1), then out ports (x + MODULE_HEIGHT), with the row offset by the port's index. For
        /// example, a module at (8, 5) whose in port 2 is fed by the other module gives (7, 7). A
        /// side with no matching link keeps -1.
        /// </summary>
        private void BuildConnection(Module module1, Module module2)
        {
            int x1 = -1;
            int y1 = -1;
            int x2 = -1;
            int y2 = -1;
            int i = 0;

            foreach (InPort inPort in module1.InPorts)
            {
                if (inPort.Link != null)
                {
                    if (inPort.Link.Owner == module2)
                    {
                        x1 = placedModules[module1].x - 1;
                        y1 = placedModules[module1].y + i;
                        break;
                    }
                }
                i++;
            }
            if (x1 == -1)
            {
                i = 0;
                foreach (OutPort outPort in module1.OutPorts)
                {
                    foreach (InPort inPort in outPort.LinkList)
                    {
                        if (inPort.Owner == module2)
                        {
                            x1 = placedModules[module1].x + MODULE_HEIGHT;
                            y1 = placedModules[module1].y + i;
                            break;
                        }
                    }
                    i++;
                }
            }

            i = 0;
            foreach (InPort inPort in module2.InPorts)
            {
                if (inPort.Link != null)
                {
                    if (inPort.Link.Owner == module1)
                    {
                        x2 = placedModules[module2].x - 1;
                        y2 = placedModules[module2].y + i;
                        break;
                    }
                }
                i++;
            }
            if (x2 == -1)
            {
                i = 0;
                foreach (OutPort outPort in module2.OutPorts)
                {
                    foreach (InPort inPort in outPort.LinkList)
                    {
                        if (inPort.Owner == module1)
                        {
                            x2 = placedModules[module2].x + MODULE_HEIGHT;
                            y2 = placedModules[module2].y + i;
                            break;
                        }
                    }
                    i++;
                }
            }
            BuildConnection(x1, y1, x2, y2);
        }

        /// <summary>
        /// Draws an L-shaped path. First the lower-x end runs along its own row until both x values
        /// meet, then the lower-y end runs along that column until both y values meet. For example,
        /// ports (2, 5) and (9, 3) become x1 = 3 and x2 = 8. Row 5 is filled from x 3 to 8, then
        /// column 8 is filled from y 3 to 5, and the corner becomes VERTICAL.
        /// </summary>
        private void BuildConnection(int x1, int y1, int x2, int y2)
        {
            planMap[x1, y1] = HORIZONTAL;
            planMap[x2, y2] = HORIZONTAL;

            // Both ends step one cell toward each other, so the port cells marked above are not
            // drawn over by the loops.
            if (x1 < x2)
            {
                x1++; x2--;
            }
            else
            {
                x1--; x2++;
            }
            while (x1 != x2)
            {
                if (x1 < x2)
                {
                    planMap[x1, y1] = HORIZONTAL; x1++;
                    planMap[x1, y1] = HORIZONTAL; 
                }
                else
                {
                    planMap[x2, y2] = HORIZONTAL; x2++;
                    planMap[x2, y2] = HORIZONTAL; 
                }
            }
            while (y1 != y2)
            {
                if (y1 < y2)
                {
                    planMap[x1, y1] = VERTICAL; y1++;
                    planMap[x1, y1] = VERTICAL; 
                }
                else
                {
                    planMap[x2, y2] = VERTICAL; y2++;
                    planMap[x2, y2] = VERTICAL; 
                }
            }

            PrintToFile("After build connection.");
            // The arguments are evaluated left to right, so the old code is the current maxSpaceNo
            // and the new code is one higher. The fill starts one cell past the final corner in
            // both x and y.
            ChangeSpace(x1 + 1, y1 + 1, maxSpaceNo, ++maxSpaceNo);
            PrintToFile("After new space.");
        }

        /// <summary>
        /// Recursive four-way flood fill. It writes newSpace at (x, y) without checking that cell,
        /// so callers must pass an in-grid cell. It then recurses into each in-bounds neighbour
        /// that still holds oldSpace. Module and line cells stop the fill.
        /// </summary>
        private void ChangeSpace(int x, int y, int oldSpace, int newSpace)
        {
            planMap[x, y] = (Char)newSpace;
            if (x > 0 && x < planMaxX && y >= 0 && y < planMaxY
                && planMap[x - 1, y] != MODUL && planMap[x - 1, y] != VERTICAL && planMap[x - 1, y] != HORIZONTAL
                && planMap[x - 1, y] == oldSpace)
            {
                ChangeSpace(x - 1, y, oldSpace, newSpace);
            }


            if (x >= 0 && x < planMaxX - 1 && y >= 0 && y < planMaxY
                && planMap[x + 1, y] != MODUL && planMap[x + 1, y] != VERTICAL && planMap[x + 1, y] != HORIZONTAL
                && planMap[x + 1, y] == oldSpace)
            {
                ChangeSpace(x + 1, y, oldSpace, newSpace);
            }

            if (x >= 0 && x < planMaxX && y > 0 && y < planMaxY
                && planMap[x, y - 1] != MODUL && planMap[x, y - 1] != VERTICAL && planMap[x, y - 1] != HORIZONTAL
                && planMap[x, y - 1] == oldSpace)
            {
                ChangeSpace(x, y - 1, oldSpace, newSpace);
            }

            if (x >= 0 && x < planMaxX && y >= 0 && y < planMaxY - 1
                && planMap[x, y + 1] != MODUL && planMap[x, y + 1] != VERTICAL && planMap[x, y + 1] != HORIZONTAL
                && planMap[x, y + 1] == oldSpace)
            {
                ChangeSpace(x, y + 1, oldSpace, newSpace);
            }
        }

        /// <summary>
        /// Averages one target per connected neighbour: MODULE_HEIGHT cells before it if one of its
        /// in ports is fed by the new module, otherwise MODULE_HEIGHT cells after it. For example,
        /// (5, 5) with side -3 and (14, 9) with side +3 give ((2 + 17) / 2, (5 + 9) / 2) = (9, 7);
        /// the integer division truncates.
        /// </summary>
        private void PlaceModuleToSpace(Module module, LinkedList<Module> connectedModules, Char space)
        {
            int x = 0;
            int y = 0;

            int connectedModulesCount = connectedModules.Count;
            foreach (Module placedModule in connectedModules)
            {
                PlanModuleInfo pmi = placedModules[placedModule];
                int side = MODULE_HEIGHT;
                foreach (InPort inPort in placedModule.InPorts)
                {
                    if (inPort.Link != null)
                    {
                        Module moduleOwner = inPort.Link.Owner;
                        if (moduleOwner == module)
                        {
                            side = -MODULE_HEIGHT;
                            break;
                        }
                    }
                }
                x += pmi.x + side;
                y += pmi.y;
            }
            int prumerX = x / connectedModulesCount;
            int prumerY = y / connectedModulesCount;
            TryPlaceTo(module, prumerX, prumerY, space);
        }

        /// <summary>
        /// Inserts MODULE_HEIGHT + 6 cells along x and width + 6 along y at the found cell, then
        /// places the module 3 cells in, leaving a margin of at least 3 on each side. For example,
        /// width 4 at (9, 7) grows the grid by 9 and 10 and fills x 12..14, y 10..13.
        /// </summary>
        private void TryPlaceTo(Module module, int x, int y, Char space)
        {
            int moduleChannelsCount = GetModuleWidth(module);
            int[] place = FindPlaceInSpace(x, y, space);

            AddSpaceToPlan(place, (MODULE_HEIGHT + 6), moduleChannelsCount + 6);

            PlaceModuleAt(module, place[0] + 3, place[1] + 3);
        }

        /// <summary>
        /// Rebuilds the grid with height new cells after place[0] along x and width new cells after
        /// place[1] along y. The new cells repeat the cells at place, so a line or space crossing
        /// that point is stretched across the gap. Cells beyond the gap are moved by the inserted
        /// amount.
        /// </summary>
        private void AddSpaceToPlan(int[] place, int height, int width)
        {
            int novaDelkaX = planMaxX + height;
            int novaDelkaY = planMaxY + width;
            char[,] novaMapa = new char[novaDelkaX, novaDelkaY];

            // j is the outer loop so that row place[1] of novaMapa is complete before the inserted
            // rows copy from it.
            for (int j = 0; j < novaDelkaY; j++)
            {
                for (int i = 0; i < novaDelkaX; i++)
                {
                    if (i <= place[0] && j <= place[1])
                    {
                        novaMapa[i, j] = planMap[i, j];
                    }
                    else if (i < place[0] + height && j <= place[1])
                    {
                        novaMapa[i, j] = planMap[place[0], j];
                    }
                    else if (j <= place[1])
                    {
                        novaMapa[i, j] = planMap[i - height, j];
                    }
                    else if (j < place[1] + width + 1)
                    {
                        novaMapa[i, j] = novaMapa[i, place[1]];
                    }
                    else if (i <= place[0])
                    {
                        novaMapa[i, j] = planMap[i, j - width];
                    }
                    else if (i < place[0] + height)
                    {
                        novaMapa[i, j] = planMap[place[0], j - width];
                    }
                    else
                    {
                        novaMapa[i, j] = planMap[i - height, j - width];
                    }
                }
            }
            // Only modules starting strictly after place move, matching how the cells themselves
            // were moved.
            foreach (PlanModuleInfo pmi in placedModules.Values)
            {
                if(pmi.x > place[0])
                {
                    pmi.x += height;
                }
                if(pmi.y > place[1])
                {
                    pmi.y += width;
                }
            }
            planMaxX = novaDelkaX;
            planMaxY = novaDelkaY;
            planMap = novaMapa;
            PrintToFile("After add new place.");
            // The inserted rows also stretched any module crossing row place[1];
            // ConsolidateModules shrinks those back.
            ConsolidateModules(planMap, place, height, width);
            PrintToFile("After consolidate.");
        }

        /// <summary>
        /// Walks row place[1] along x. At each module cell it measures the run of module cells
        /// along y, which is the original width plus the inserted width. It hands that run's last
        /// row and original width to MoveUp, then skips ahead past the module's cells along x.
        /// </summary>
        private void ConsolidateModules(char[,] plan, int[] place, int height, int width)
        {
            int j = place[1];
            for (int i = 0; i < planMaxX; i++)
            {
                if (plan[i, j] == MODUL)
                {
                    int top = j;
                    int up = j;
                    while (plan[i, up] == MODUL)
                    {top = up; up--;}
                    int bottom = j;

                    int down = j;
                    while (plan[i, down] == MODUL)
                    {bottom = down; down++;}
                    
                    MoveUp(plan, width, i, bottom, (bottom - top - width + 1));
                    i += MODULE_HEIGHT;
                }
            }
        }

        /// <summary>
        /// iRight and iLeft mark the range of x columns to move, starting from iStart. Each scan
        /// moves iTmp while the cell is neither MODUL nor HORIZONTAL, or is VERTICAL. iTmp carries
        /// over from one row to the next.
        /// </summary>
        private void MoveUp(char[,] plan, int width, int iStart, int leftDownCorner, int moduleWidth)
        {
            int forEnd = leftDownCorner;
            int iRight = iStart;
            int iLeft = iStart;
            int iTmp = iStart;
            for (int j = forEnd; j >= (leftDownCorner - moduleWidth); j--)
            {
                while (plan[iTmp, j] != MODUL && plan[iTmp, j] != HORIZONTAL || plan[iTmp, j] == VERTICAL)
                {
                    iRight = iTmp;
                    iTmp++;
                }
            }

            iTmp = iStart;
            for (int j = forEnd; j >= (leftDownCorner - moduleWidth); j--)
            {
                while (plan[iTmp, j] != MODUL && plan[iTmp, j] != HORIZONTAL || plan[iTmp, j] == VERTICAL)
                {
                    iLeft = iTmp;
                    iTmp--;
                }
            }

            // From the bottom row toward lower y, each cell in iLeft..iRight is copied width rows
            // back, and its row is then refilled from row j + 1.
            for (int j = forEnd; j > (leftDownCorner - moduleWidth); j--)
            {
                for (int i = iLeft; i <= iRight; i++)
                {
                    plan[i, j - width] = plan[i, j];
                    plan[i, j] = plan[i, j + 1];
                }
            }
            // j decreases, so each row copies a row that was just refilled; one value is carried
            // through the rows left behind by the move.
            for (int j = (leftDownCorner - moduleWidth); j > (leftDownCorner - width); j--)
            {
                for (int i = iLeft; i <= iRight; i++)
                {
                    plan[i, j] = plan[i, j + 1];
                }
            }
        }

        /// <summary>
        /// Returns (x, y) if it already holds the space code. Otherwise, for growing distance
        /// circle, it tests only the eight cells at that distance (corners and axis neighbours) in
        /// a fixed order. There is no stopping bound, so the loop ends only when a match is found.
        /// </summary>
        private int[] FindPlaceInSpace(int x, int y, Char space)
        {
            int circle = 1;
            int[] place = new int[2];

            if (space == planMap[x, y])
            {
                place[0] = x;
                place[1] = y;
                return place;
            }

            while (true)
            {
                if (space == planMap[x - circle, y - circle])
                {
                    place[0] = x - circle;
                    place[1] = y - circle;
                    return place;
                }
                else if (space == planMap[x, y - circle])
                {
                    place[0] = x;
                    place[1] = y - circle;
                    return place;
                }
                else if (space == planMap[x + circle, y - circle])
                {
                    place[0] = x + circle;
                    place[1] = y - circle;
                    return place;
                }
                else if (space == planMap[x - circle, y])
                {
                    place[0] = x - circle;
                    place[1] = y;
                    return place;
                }
                else if (space == planMap[x + circle, y])
                {
                    place[0] = x + circle;
                    place[1] = y;
                    return place;
                }
                else if (space == planMap[x - circle, y + circle])
                {
                    place[0] = x - circle;
                    place[1] = y + circle;
                    return place;
                }
                else if (space == planMap[x, y + circle])
                {
                    place[0] = x;
                    place[1] = y + circle;
                    return place;
                }
                else if (space == planMap[x + circle, y + circle])
                {
                    place[0] = x + circle;
                    place[1] = y + circle;
                    return place;
                }
                circle++;
            }
        }

        /// <summary>
        /// Returns the cell after the position along x unless that is a module cell, otherwise the
        /// cell before. For example, an in port on a module at x = 8 gives position 8; cell 9 is
        /// MODUL, so cell 7 is read.
        /// </summary>
        private Char GetSpaceForPosition(int[] pozice)
        {
            if (planMap[pozice[0] + 1, pozice[1]] != MODUL)
            {
                return planMap[pozice[0] + 1, pozice[1]];
            }
            else if(planMap[pozice[0] - 1, pozice[1]] != MODUL)
            {
                return planMap[pozice[0] - 1, pozice[1]];
            }
            return ' '; //error
        }

        /// <summary>
        /// If one of placedModule's in ports is fed by module, returns (x, y + index). Otherwise it
        /// checks out ports and returns (x + MODULE_HEIGHT, y + index). With no link in either
        /// direction, it returns (0, 0).
        /// </summary>
        private int[] GetPositionForPort(Module placedModule, Module module)
        {
            int[] pozice = new int[2];
            bool isOut = false;
            int i;

            i = 0;
            foreach (InPort inPort in placedModule.InPorts)
            {
                if (inPort.Link != null)
                {
                    Module link = inPort.Link.Owner;

                    if (link == module)
                    {
                        isOut = true;
                        pozice[0] = placedModules[placedModule].x;
                        pozice[1] = placedModules[placedModule].y + i;
                        break;
                    }
                }
                i++;
            }
            if (isOut == false)
            {
                i = 0;
                foreach (OutPort outPort in placedModule.OutPorts)
                {
                    foreach (InPort inPort in outPort.LinkList)
                    {
                        Module moduleOwner = inPort.Owner;
                        if (moduleOwner == module)
                        {
                            pozice[0] = placedModules[placedModule].x + MODULE_HEIGHT;
                            pozice[1] = placedModules[placedModule].y + i;
                            break;
                        }
                    }
                    i++;
                }
            }
            return pozice;    
        }

        /// <summary>
        /// Collects placed modules linked to module's in ports, then to its out ports, adding one
        /// entry per link; modules not yet placed are skipped.
        /// </summary>
        private LinkedList<Module> FindPlacedModulesConnectedToThis(Module module)
        {
            LinkedList<Module> placedModulesConnectedToThis = new LinkedList<Module>();
            foreach (InPort inPort in module.InPorts)
            {
                if (inPort.Link != null)
                {
                    Module link = inPort.Link.Owner;
                    if (placedModules.Keys.Contains(link)){
                        placedModulesConnectedToThis.AddLast(link);
                    }
                }
            }

            foreach (OutPort outPort in module.OutPorts)
            {
                foreach (InPort inPort in outPort.LinkList)
                {
                    Module moduleOwner = inPort.Owner;
                    if (placedModules.Keys.Contains(moduleOwner)){
                        placedModulesConnectedToThis.AddLast(moduleOwner);
                    }
                }
            }

            return placedModulesConnectedToThis;
        }

        /// <summary>
        /// Adds columns along y when the module would pass the grid edge. For example, width 7 on a
        /// 10-wide grid gives 5 + 7 &gt; 10, so 2 columns are inserted at (5, 5).
        /// </summary>
        public void PlaceModuleToCenter(Module centerModule)
        {
            int width = GetModuleWidth(centerModule);
            if (SIZE / 2 + width > planMaxY)
            {
                AddSpaceToPlan(new int[] { SIZE / 2, SIZE / 2 }, 0, SIZE / 2 + width - planMaxY);
            }
            PlaceModuleAt(centerModule, SIZE / 2, SIZE / 2);
        }

        /// <summary>
        /// Marks a MODULE_HEIGHT by width block starting at (x, y). Dictionary.Add throws
        /// ArgumentException if the module is already recorded.
        /// </summary>
        private void PlaceModuleAt(Module module, int x, int y)
        {
            int width = GetModuleWidth(module);
            for (int j = 0; j < width; j++)
            {
                for (int i = 0; i < MODULE_HEIGHT; i++)
                {
                    planMap[x + i, y + j] = MODUL;
                }
            }
                placedModules.Add(module, new PlanModuleInfo(module, x, y));
        }

        /// <summary>
        /// The larger port count, so every in and out port index gets its own cell along y. For
        /// example, 2 in ports and 5 out ports give 5.
        /// </summary>
        private static int GetModuleWidth(Module module)
        {
            int inPortsCount = module.InPorts.Count;
            int outPortsCount = module.OutPorts.Count;

            return inPortsCount > outPortsCount ? inPortsCount : outPortsCount;
        }

        /// <summary>
        /// Writes the header, then one line per y with one character per x, then each placed
        /// module's name and cell. Any exception is swallowed, so a failed dump doesn't stop
        /// placement.
        /// </summary>
        public void PrintToFile(String header)
        {
            FileStream stream = null;
            StreamWriter streamWriter = null;

            try
            {
                stream = new FileStream("c:/out/tmp" + tmpFile++ + ".txt", FileMode.Create);
                streamWriter = new StreamWriter(stream, Encoding.UTF8);
                streamWriter.WriteLine(header);
                for (int i = 0; i < planMaxY; i++)
                {
                    for (int j = 0; j < planMaxX; j++)
                    {
                        streamWriter.Write(planMap[j, i]);
                    }
                    streamWriter.Write('\n');
                }
                foreach (PlanModuleInfo pmi in placedModules.Values)
                {
                    streamWriter.WriteLine(pmi.module.Name + " [ " + pmi.x + " ; " + pmi.y + " ]");
                }
            }
            catch (Exception) { }
            finally { if (streamWriter != null) streamWriter.Close(); if (stream != null) stream.Close(); }
        }
    }
}
