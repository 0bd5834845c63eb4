// Stand-in for the StaggeredGridView binding (Com.Origamilabs.Library.Views): a view group that
// shows its adapter's items, in as many columns as it is told; nothing is laid out.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Com.Origamilabs.Library.Views
{
    public class StaggeredGridView : AdapterView
    {
        public StaggeredGridView(Context context) : base(context) { }
        public StaggeredGridView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter { get => (IListAdapter)RawAdapter; set => SetRawAdapter(value); }
        public int ColumnCount { get; set; } = 2;
        public int ItemMargin { get; private set; }
        public void SetItemMargin(int marginPixels) => ItemMargin = marginPixels;
    }
}
