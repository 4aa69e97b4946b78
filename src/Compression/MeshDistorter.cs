/*
 * Produces a perturbed copy of a triangle mesh by adding to each vertex a Gaussian, uniform,
 * per-axis-scaled uniform or sine-shaped offset. Execute reuses the last output when data and
 * settings are unchanged. Otherwise it takes Amount from its port if that port is linked,
 * deep-copies the input, and derives per-axis factors from the bounding box for the modes that
 * need them. It then offsets every point in one loop. Random offsets come from a single static
 * generator shared by all instances.
 */
using System;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using Bluebit.MatrixLibrary;

namespace Jaldefen.Fennonia.Compression
{
	/// <summary>
	/// Distorts a mesh by moving its vertices by Gaussian, uniform or sine-shaped offsets.
	/// For the sine distortion, Amount is the amplitude and Frequency the number of waves
	/// along the chosen axis of the bounding box.
	/// </summary>
	[PortInfo("OutMesh","distorted output mesh")]
	[PortInfo("InMesh", "input original mesh")]

	class MeshDistorter: Module	
	{
		public enum DistortionType {Gauss,Uniform,Sine,UniformSeparateAxis};
		
		private double amount;

		public double Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		private double frequency = 1;

		public double Frequency
		{
			get { return frequency; }
			set { frequency = value; }
		}

		/// <summary>
		/// 0, 1 and 2 select X, Y or Z as the sine's argument axis. Any other value leaves points
		/// unmoved in Sine mode.
		/// </summary>
		private int axis = 1;

		public int Axis
		{
			get { return axis; }
			set { axis = value; }
		}

		private DistortionType distortionType = DistortionType.Gauss;

		public DistortionType DistortionType1
		{
			get { return distortionType; }
			set { distortionType = value; }
		}

		public MeshDistorter() : base()
		{
			AddInPort("InMesh", typeof(UnstrGrid));
			AddInPort("Amount", typeof(Scalar), false);
			AddOutPort("OutMesh", typeof(UnstrGrid));			
		}

		/// <summary>
		/// One generator is shared by every MeshDistorter, so the offsets depend on the order in
		/// which modules run.
		/// </summary>
		static Random r = new Random();
		
		private UnstrGrid output;

		public override void Execute()
		{
			if((IsAllDataSame() && IsAllUserSettingsSame()))
			{
				SetOutput("OutMesh", output, true);
				return;
			}

			UnstrGrid input = (UnstrGrid) GetInput("InMesh");

			// A linked Amount port overrides the property and is stored into the field.
			if(this.GetInPort("Amount").Link != null)
			{
				amount = ((Scalar) GetInput("Amount")).Value;
			}

			// The deep copy is modified in place, so the input mesh is left unchanged.
			output = (UnstrGrid) input.DeepCopy();

			// for separate axis
			double normX = 1,normY = 1,normZ = 1;

			// Each axis is scaled by its extent relative to the largest one. A 10×5×2 box gives
			// factors 1, 0.5 and 0.2, so thin axes get proportionally smaller noise.
			if(distortionType == DistortionType.UniformSeparateAxis)
			{

				BoundingBox bounds = input.BoundingBox;
				IPoint max = bounds.MaxPoint;
				IPoint min = bounds.MinPoint;

				normX = max[0] - min[0];
				normY = max[1] - min[1];
				normZ = max[2] - min[2];

				double k = normX;
				if(normY > k) k = normY;
				if(normZ > k) k = normZ;
				
				normX = normX / k;
				normY = normY / k;
				normZ = normZ / k;
			}

			// for sine
			if(distortionType == DistortionType.Sine)
			{
				BoundingBox bounds = input.BoundingBox;
				IPoint max = bounds.MaxPoint;
				IPoint min = bounds.MinPoint;

				// Angular frequency that fits Frequency full waves into the box extent. For an
				// extent of 10 and frequency 1 it is 0.628, so X = 2.5 gives sin(π/2) = 1, the
				// full Amount.
				normX = frequency * Math.PI * 2 / (max[0] - min[0]);
				normY = frequency * Math.PI * 2 / (max[1] - min[1]);
				normZ = frequency * Math.PI * 2 / (max[2] - min[2]);

			}
			
			for(int i=0;i<input.Points.Count;i++)
			{
				Point3D p = (Point3D)output.Points[i];

				switch (distortionType)
				{
					case DistortionType.Gauss:

						// Each axis draws its own value from AnimationDistorter.Gauss with amount
						// as the parameter.
						p.X += AnimationDistorter.Gauss(amount);
						p.Y += AnimationDistorter.Gauss(amount);
						p.Z += AnimationDistorter.Gauss(amount);
						break;
					
					case DistortionType.Sine:

						switch (axis)
						{
							// X is updated last so the Y and Z offsets use the original X. All
							// three coordinates therefore get the same offset, moving points along
							// the diagonal.
							case 0: 
								p.Y += (amount * Math.Sin(p.X * normX));
								p.Z += (amount * Math.Sin(p.X * normX));
								p.X += (amount * Math.Sin(p.X * normX));
								break;
							case 1: 
								p.X += (amount * Math.Sin(p.Y * normY));
								p.Z += (amount * Math.Sin(p.Y * normY));
								p.Y += (amount * Math.Sin(p.Y * normY));
								break;
							case 2: 
								p.X += (amount * Math.Sin(p.Z * normZ));
								p.Y += (amount * Math.Sin(p.Z * normZ));
								p.Z += (amount * Math.Sin(p.Z * normZ));
								break;
						}

						break;
					
					case DistortionType.Uniform:
						// NextDouble lies in [0, 1), so offsets are never negative and the mesh
						// shifts by about amount/2 on average.
						p.X += amount * r.NextDouble();
						p.Y += amount * r.NextDouble();
						p.Z += amount * r.NextDouble();

						break;
					
					case DistortionType.UniformSeparateAxis:
						p.X += (amount * r.NextDouble()) * normX;
						p.Y += (amount * r.NextDouble()) * normY;
						p.Z += (amount * r.NextDouble()) * normZ;

						break;
				} // switch

				// Stores p back into the copy, so the change is kept whether Point3D is a value or
				// a reference type.
				output.Points[i] = p;

			} // for(i)

			SetOutput("OutMesh", output);

		}

	} // class MeshDistorter
} // namespace Jaldefen.Fennonia.Compression
