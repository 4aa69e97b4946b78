using System;
using System.Collections;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Pomocna trida pro mereni casu pro vypracovani daneho ukolu.
	/// Nyni aktualizovano pro multi casovace, bez nutnosti spousteni consoly vs.net.
	/// </summary>
	public class Speed
	{ 
		#region ATTRIBTUES
		private Hashtable startTime;
		#endregion

		#region METHODS
		public Speed()
		{
			this.startTime = new Hashtable();
			// Timer 1 is already running from construction.
			Start(1);
		}
		#endregion
		public void WriteTime(int timer)
		{
			if(this.startTime.ContainsKey(timer) == true)
			{
				int start = (int)this.startTime[timer];
				// TickCount is in milliseconds. Dividing by 10 and then by 100 gives seconds with
				// two decimals, e.g. 12345 ms shows as 12.34 s.
				Report.Add("Time: " + Math.Floor((double)((Environment.TickCount - start) / 10)) / 100 + " s");
				// A reported timer is discarded, so it must be started again before it is written
				// again.
				this.startTime.Remove(timer);
			}
			else
			{
				Report.Add("Timer number " + timer + " was'nt found.");
			}
		}
		#region PROPERTIES
		public void Start(int timer)
		{
			if(startTime.ContainsKey(timer) == true)
			{
				this.startTime[timer] = Environment.TickCount;
			}
			else
			{
				this.startTime.Add(timer, Environment.TickCount);
			}
		}
		#endregion
	}

}
