/*
 * Maps a length-len vector to len + 2 values. The inner rows give each value minus the mean of its
 * two neighbours, the first and last rows give end differences, and two extra rows give the end
 * values times W. Backward recovers a vector by least squares through the normal equations.
 */
using MathNet.Numerics.LinearAlgebra;


namespace Jaldefen.Fennonia.Compression
{
	class LaplaceVectorCoder
	{
		Matrix forward;
		Matrix backward;

		Matrix normal;
		Matrix tran;

		int len = 0;
		double w = 50;

		public LaplaceVectorCoder(int length)
		{
			len = length;
		}

		public double W
		{
			get { return w; }
			set { w = value; }
		}

		/// <summary>
		/// Must run before Forward or Backward, and again after W changes. len must be at least 2
		/// for the end rows.
		/// </summary>
		public void Init()
		{
			forward = new Matrix(len + 2, len);
			for (int i = 1; i < len - 1; i++)
			{
				forward[i, i] = 1;
				forward[i, i - 1] = -0.5;
				forward[i, i + 1] = -0.5;
			}

			forward[0, 0] = 1;
			forward[0, 1] = -1;
			forward[len - 1, len - 1] = 1;
			forward[len - 1, len - 2] = -1;

			forward[len, 0] = w;
			forward[len + 1, len - 1] = w;

			tran = forward.Clone();
			tran.TransposeInplace();
			normal = tran * forward;
			backward = normal.Inverse();
		}

		public double[] Forward(double[] input)
		{
			Vector source = new Vector(input);
			Vector target = forward * source;
			return target.CopyToArray();
		}

		public double[] Backward(double[] input)
		{
			Vector source = new Vector(input);
			Vector target = tran * source;
			Vector result = backward * target;

			return result.CopyToArray();
		}
	}
}
