/*
 * Event data carrying one IWeekProfile, set at construction and read-only to subscribers.
 */
using System;
using Common;

namespace Sellaza.AndroidUI
{
	public class WeekProfileEventArgs : EventArgs
	{
		public IWeekProfile WeekProfile { get; private set; }

		public WeekProfileEventArgs(IWeekProfile weekProfile)
		{
			WeekProfile = weekProfile;
		}
	}
}
