namespace Sellaza.AndroidUI.Fragments
{
	using Android.App;
	using Android.OS;
	using Android.Runtime;
	using Android.Support.V4.App;
	using Android.Views;
	using Android.Widget;

	/// <summary>
	/// Shows a list in multiple-choice mode and forwards item clicks to the hosting activity when
	/// it implements AdapterView.IOnItemClickListener.
	/// </summary>
	public class MultiChoiceListFragment : Android.Support.V4.App.ListFragment
	{
		private AdapterView.IOnItemClickListener callback;

		public MultiChoiceListFragment() : base()
		{
		}

		public MultiChoiceListFragment(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public static MultiChoiceListFragment newInstance()
		{
			return new MultiChoiceListFragment();
		}

		//	Required to make a callback on chosen option.
		public override void OnAttach(Activity p0)
		{
			base.OnAttach(p0);
			// The as cast yields null for an activity without the interface, and clicks are then
			// not forwarded.
			callback = p0 as AdapterView.IOnItemClickListener;
		}

		public override void OnDetach()
		{
			base.OnDetach();
			callback = null;
		}

		public override void OnViewCreated(View p0, Bundle p1)
		{
			base.OnViewCreated(p0, p1);
			// Set here because the ListView exists only once the view has been created.
			ListView.ChoiceMode = ChoiceMode.Multiple;
		}

		public override void OnListItemClick(ListView p0, View p1, int p2, long p3)
		{
			base.OnListItemClick(p0, p1, p2, p3);
			if (null != callback)
			{
				callback.OnItemClick(p0, p1, p2, p3);
			}
		}
	}
}
