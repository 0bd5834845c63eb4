/*
 * Adapts four delegates to the support library's ActionMode.ICallback, so a caller can define a
 * contextual action bar with lambdas instead of a subclass. Each interface method passes its
 * arguments to the matching delegate and returns that delegate's result unchanged. None of the
 * delegates is checked for null, so all four must be supplied.
 */
using System;
using Android.Support.V7.View;
using Android.Views;

namespace Sellaza.AndroidUI
{
	public class ActionModeCallback:Java.Lang.Object, ActionMode.ICallback
	{
		private Func<ActionMode, IMenu, bool> create;
		private Func<ActionMode, IMenu, bool> prepare;
		private Func<ActionMode, IMenuItem, bool> clicked;
		private Action<ActionMode> destroy;

		public ActionModeCallback(Func<ActionMode, IMenu, bool> create, Func<ActionMode, IMenu, bool> prepare, Func<ActionMode, IMenuItem, bool> clicked, Action<ActionMode> destroy):base()
		{
			this.create = create;
			this.prepare = prepare;
			this.clicked = clicked;
			this.destroy = destroy;
		}

		#region ActionMode.ICallback implementation
		public bool OnActionItemClicked (ActionMode p0, IMenuItem p1)
		{
			return clicked (p0, p1);
		}

		public bool OnCreateActionMode (ActionMode p0, IMenu p1)
		{
			return create (p0, p1);
		}

		public void OnDestroyActionMode (ActionMode p0)
		{
			destroy (p0);
		}

		public bool OnPrepareActionMode (ActionMode p0, IMenu p1)
		{
			return prepare (p0, p1);
		}
		#endregion
	}
}
