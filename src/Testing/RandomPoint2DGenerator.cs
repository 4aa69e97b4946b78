using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Testing { 

	// BEGIN MODULE
    /// <summary>
    /// Vytvoří pole náhodně rozmístěných uzlů v definičním intervalu [0,1]x[0,1].
    /// </summary>
	class RandomPoint2DGenerator:Module {
		/// <summary>
		/// Static with seed 0, so each program run gives the same sequence, shared by all instances
		/// in execution order.
		/// </summary>
		private static Random rnd = new Random(0);
				
		private int pointCount;
		
		public RandomPoint2DGenerator() {
			AddOutPort("Points", typeof(UniformDataArray));
			}
		
		/// <summary>
        /// Number of points to be generated. Must be greater than zero.
        /// </summary>
		[System.ComponentModel.Description("Number of points to be generated. Must be greater than zero.")]
		public int PointCount
		{	get { return pointCount; }
			set
			  { if (value > 0)
				   pointCount = value;
				else throw new FennoniaException(
					this, "Random values count cannot be lower nor equal to zero.");
			  }
			}

		public override void Execute() {
			// pointCount starts at 0, so if PointCount was never set, an empty array is output.
			UniformDataArray points = new UniformDataArray(
				typeof(Point2D), pointCount);
			for (int i = 0; i < pointCount; i++)
				points[i] = new Point2D(rnd.NextDouble(), rnd.NextDouble());
			SetOutput("Points", points);
		}
    }
	// END MODULE
}
