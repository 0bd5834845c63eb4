/*
 * Lays out the views of an IListAdapter as a grid of TableRows, showing at most NumColumns ×
 * MaxRows items. When the adapter has no items it hides itself and shows an optional empty view
 * instead. Setting the adapter or the column count, and every data-set change reported to
 * AdapterDataSetObserver, posts fullInvalidate. That method drops all rows, creates the needed
 * number of rows and lets updateLayout fill them in row-major order. Clicks on cells are traced
 * back to their row-major position and raised as ItemClick.
 */
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Database;
using Android.Views;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Sellaza.AndroidUI.Widgets

{

    public class UberGrid: TableLayout
    {

        private const string TAG = "SellazaEnergy.UberGrid2";

        /// <summary>
        /// Default for the numColumns attribute; clamping to at least 1 turns it into a single
        /// column.
        /// </summary>
        public const int ColumnsAutoFit = -1;

        public GravityFlags Gravity;
        private View emptyView;
        private IListAdapter m_adapter;
        private AdapterDataSetObserver m_dataSetObserver;
        private int m_maxRows;
        private int m_numColumns;
        /// <summary>
        /// Item and row counts computed by fullInvalidate and read by updateLayout.
        /// </summary>
        private int m_numItemsToShow;
        private int m_numRows;
        private int rowMarginBottom;
        private int rowMarginLeft;
        private int rowMarginRight;
        /// <summary>
        /// Rows currently in the table, in order; cleared and rebuilt on every fullInvalidate.
        /// </summary>
        private IList<TableRow> rows;

        public UberGrid(Android.Content.Context c) : base(c)
        {
            Init(null);
        }

        public UberGrid(Android.Content.Context c, IAttributeSet attrs) : base(c, attrs)
        {
            Init(attrs);
        }

        public UberGrid(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Init(null);
        }

        public int NumColumns
        {
            get { return m_numColumns; }
            set
            {
                // Values below 1 become 1, e.g. 0 or ColumnsAutoFit; the rebuild runs later on the
                // UI thread, so several setter calls queue several rebuilds.
                m_numColumns = Math.Max(value, 1);
                Post(fullInvalidate);
            }
        }

        public int MaxRows
        {
            get { return m_maxRows; }
            // Does not rebuild; the new limit takes effect on the next fullInvalidate.
            set { m_maxRows = value; }
        }


        public IListAdapter Adapter
        {
            get { return m_adapter; }
            set
            {
                // Unregisters from the old adapter before switching so its changes no longer
                // rebuild this grid; a null adapter is allowed and leaves the grid empty.
                if (m_adapter != null)
                {
                    m_adapter.UnregisterDataSetObserver(m_dataSetObserver);
                }
                m_adapter = value;
                m_dataSetObserver = new AdapterDataSetObserver(this);
                m_adapter?.RegisterDataSetObserver(m_dataSetObserver);
                Post(fullInvalidate);
            }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        protected virtual void OnItemClick(ItemClickEventArgs e)
        {
            EventHandler<ItemClickEventArgs> handler = ItemClick;
            if (handler != null) handler(this, e);
        }

        private void Init(IAttributeSet attrs)
        {
            rows = new List<TableRow>();
            Gravity = GravityFlags.Center;

            int margin = Util.DpToPx(Context, 5);
            rowMarginRight = rowMarginLeft = margin;
            rowMarginBottom = margin * 2;

            TypedArray a = Context.ObtainStyledAttributes(attrs, Resource.Styleable.UberGrid);

            int numColumns = a.GetInteger(Resource.Styleable.UberGrid_numColumns, ColumnsAutoFit);
            m_numColumns = Math.Max(numColumns, 1);

            int maxRows = a.GetInteger(Resource.Styleable.UberGrid_maxRows, -1);
            // Any maxRows below 3, including the missing-attribute default of -1, becomes 3.
            m_maxRows = Math.Max(maxRows, 3);
        }

        public void SetEmptyView(View v)
        {
            emptyView = v;
        }

        private void fullInvalidate()
        {
            // Runs posted from the setters, so it can fire before an adapter is set; with none
            // the grid is left empty.
            if (m_adapter == null) { RemoveAllViewsInLayout(); return; }

            rows.Clear();
            RemoveAllViewsInLayout();

            // Items beyond columns × rows are not shown, e.g. 20 items with 3 columns and 3 rows
            // show 9.
            m_numItemsToShow = Math.Min(m_adapter.Count, m_numColumns * m_maxRows);
            // Ceiling division: 7 items in 3 columns give 6/3+1 = 3 rows; with 0 items integer
            // division gives 0+1 = 1 empty row, and updateLayout then hides the grid.
            m_numRows = (m_numItemsToShow - 1) / m_numColumns + 1;

            // Width and height 0 with weight 1, so the rows share the table's height equally.
            var rowLp = new LayoutParams(0, 0, 1);

            for (int i = 0; i < m_numRows; i++)
            {
                var row = new TableRow(Context)
                              {
                                  Tag = "row" + i
                              };

                AddView(row, rowLp);
                rows.Add(row);
            }

            updateLayout();
        }

        private void updateLayout()
        {
            if (m_adapter == null) return;

            // An empty adapter hides the grid and shows the empty view, if one was set.
            if (m_adapter.Count == 0)
            {
                Visibility = ViewStates.Gone;
                if (emptyView != null)
                {
                    emptyView.Visibility = ViewStates.Visible;
                }
                return;
            }

            Visibility = ViewStates.Visible;
            if (emptyView != null)
            {
                emptyView.Visibility = ViewStates.Gone;
            }

            int n = 0;
            for (int y = 0; y < m_numRows; y++)
            {
                var row = rows[y];
                for (int x = 0; x < m_numColumns; x++)
                {
                    // Stops once every shown item is placed, leaving the last row partly filled.
                    if (n > m_numItemsToShow - 1)
                    {
                        return; // we must be finished then
                    }

                    View view = row.GetChildAt(x);
                    if (view != null)
                    {
                        m_adapter.GetView(n, view, row);
                    }
                    else
                    {
                        View newView = m_adapter.GetView(n, null, row);
                        // The click handler is attached once, when the cell is created.
                        newView.Click += itemClicked;
                        row.AddView(newView);
                    }
                    n++;
                }
            }

        }

        private class AdapterDataSetObserver : DataSetObserver
        {
            private readonly UberGrid parent;

            public AdapterDataSetObserver(UberGrid parent)
            {
                this.parent = parent;
            }

            public override void OnChanged()
            {
                // Posting defers the rebuild to the UI thread instead of rebuilding inside the
                // adapter's notification.
                parent.Post(parent.fullInvalidate);
            }
        }


        private void itemClicked(object sender, EventArgs e)
        {
            var view = sender as View;
            if (view == null)
            {
                return;
            }

            int pos = 0;
            // Walks the rows in the same row-major order used to fill them, so pos counts cells:
            // with 3 columns, the first cell of the second row is position 3.
            for (int i = 0; i < ChildCount; i++)
            {
                // Children that are not TableRows are skipped and add nothing to pos.
                var row = GetChildAt(i) as TableRow;
                if (row != null)
                {
                    for (int j = 0; j < row.ChildCount; j++)
                    {
                        var cell = row.GetChildAt(j);
                        if (cell == null)
                        {
                            // We are done here.
                            return;
                        }
                        if (cell == view) // found it.
                        {
                            var data = new ItemClickEventArgs(this, cell, pos);
                            OnItemClick(data);
                        }
                        pos++;
                    }
                }
            }

        }

        /// <summary>
        /// Carries the grid, the clicked cell and its row-major position.
        /// </summary>
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(UberGrid sender, View view, int position)
            {
                this.Sender = sender;
                this.View = view;
                this.Position = position;
            }

            public UberGrid Sender { get; private set; }

            public View View { get; private set; }

            public int Position { get; private set; }
        }
    }
}
