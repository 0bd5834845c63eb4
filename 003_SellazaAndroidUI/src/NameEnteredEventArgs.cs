/*
 * Event data carrying one entered name string, set once at construction.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Common;

namespace Sellaza.AndroidUI
{
	public class NameEnteredEventArgs : EventArgs
	{
		public string Name { get; private set; }

		public NameEnteredEventArgs(string name)
		{
			Name = name;
		}
	}
}
