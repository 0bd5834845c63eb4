/*
 * Event data carrying an IOverride, which handlers may also replace.
 */
using System;
using Common;

namespace Sellaza.AndroidUI
{
	public class OverrideEventArgs:EventArgs
	{
		public IOverride Override { get; set; }

		public OverrideEventArgs(IOverride override_)
		{
			this.Override = override_;
		}
	}
}
