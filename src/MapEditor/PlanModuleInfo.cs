/*
 * Pairs a module with its top-left GMapPlan grid cell; AddSpaceToPlan changes x and y in place.
 */
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
    class PlanModuleInfo
    {
        public Module module;
        public int x;
        public int y;


        public PlanModuleInfo(Module module, int x, int y)
        {
            this.module = module;
            this.x = x;
            this.y = y;
        }
    }
}
