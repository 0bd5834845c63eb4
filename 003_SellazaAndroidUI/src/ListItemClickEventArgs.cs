/*
 * Event data holding the list position of a clicked item, set once.
 */
using System;

namespace Sellaza.AndroidUI
{
	public class ListItemClickEventArgs:EventArgs
	{
		public int Position { get; private set; }

		public ListItemClickEventArgs(int position):base()
		{
			this.Position = position;
		}
	}
}
