/*
 * Event data carrying one created IZone, read-only after construction.
 */
using System;
using Common;

namespace Sellaza.AndroidUI
{
	public class ZoneCreatedEventArgs : EventArgs
	{
		public IZone Zone { get; private set; }

		public ZoneCreatedEventArgs(IZone zone)
		{
			Zone = zone;
		}
	}
}
