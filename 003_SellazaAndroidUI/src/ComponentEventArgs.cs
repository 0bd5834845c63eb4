/*
 * Event data carrying the IComponent an event concerns, fixed at construction.
 */
using System;
using Common;

namespace Sellaza.AndroidUI
{
	public class ComponentEventArgs:EventArgs
	{
		public IComponent Component { get; private set; }

		public ComponentEventArgs(IComponent component):base()
		{
			this.Component = component;
		}
	}
}
