using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Applies a function to every element of an array, on all processors.
	/// </summary>
	public class ThreadedExecution<TIn, TOut>
	{
		/// <summary>The function applied to each input.</summary>
		public delegate TOut F(TIn input, params object[] parameters);

		private TIn[] inputs;
		private F func;
		private ProgressInfoDelegate progress;

		public ThreadedExecution(TIn[] inputs, F func)
			: this(inputs, func, null)
		{
		}

		public ThreadedExecution(TIn[] inputs, F func, ProgressInfoDelegate progress)
		{
			this.inputs = inputs;
			this.func = func;
			this.progress = progress;
		}

		/// <summary>Returns the results in the order of the inputs.</summary>
		public TOut[] Execute()
		{
			// Empty inputs give an empty result, and progress is never called.
			TOut[] results = new TOut[inputs.Length];
			int done = 0;
			Parallel.For(0, inputs.Length, i =>
			{
				// Each index writes only its own slot, so results keep the input order and need no
				// lock.
				results[i] = func(inputs[i]);
				// n counts finished items, not the index: with 4 inputs, progress reports 0.25,
				// 0.5, 0.75 and 1.
				int n = Interlocked.Increment(ref done);
				// The lock keeps callbacks from running at the same time. Reports may still arrive
				// out of order, e.g. 0.5 before 0.25.
				if (progress != null)
					lock (results)
						progress(n / (double)inputs.Length);
			});
			return results;
		}
	}

	/// <summary>
	/// Runs a body for every index of a range, on all processors.
	/// </summary>
	public class ThreadedExecution
	{
		public delegate void Body(int index);

		private int from;
		private int to;
		private Body body;

		/// <summary>The range is <paramref name="from"/> inclusive to <paramref name="to"/> exclusive.</summary>
		public ThreadedExecution(int from, int to, Body body)
		{
			this.from = from;
			this.to = to;
			this.body = body;
		}

		public void Execute()
		{
			// A range with to <= from runs nothing.
			Parallel.For(from, to, i => body(i));
		}
	}
}
