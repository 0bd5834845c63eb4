/*
 * Provides a generic list adapter over an IList<T>, working like the platform ArrayAdapter. Each
 * row or drop-down view is inflated from a layout resource, or a recycled view is reused. A
 * TextView is located in it and set to the item's ToString. The adapter keeps the very list object
 * it is given and changes it in place. Add, AddRange, Remove, Clear and SetData refresh the view
 * only while NotifyOnChange is true. Every refresh is posted to the application's main-thread
 * synchronization context rather than run inline. Subclasses can replace GetView and reach the
 * list and resources through protected properties.
 */
using system = global::System;
using systemIO = global::System.IO;
using systemLinq = global::System.Linq;
using systemText = global::System.Text;
using systemThreading = global::System.Threading;
using systemThreadingTasks = global::System.Threading.Tasks;

using android = global::Android;
using app = global::Android.App;
using content = global::Android.Content;
using net = global::Android.Net;
using text = global::Android.Text;
using util = global::Android.Util;
using graphics = global::Android.Graphics;
using provider = global::Android.Provider;
using views = global::Android.Views;
using widget = global::Android.Widget;
using runtime = global::Android.Runtime;

namespace Sellaza.AndroidUI.Adapters
{
    public class SellazaArrayAdapter<T> : widget.BaseAdapter<T>
    {
        private int m_resourceId;
        private int m_textViewResourceId;
        private int m_dropDownTextViewResourceId;
        private views.LayoutInflater m_inflater;
        private bool m_notifyOnChange;

        /// <summary>
        /// The same list instance the caller passed in. Changes made here or by the caller are seen
        /// by both, and Count and the indexer always read it live.
        /// </summary>
        private system.Collections.Generic.IList<T> m_data;

        /// <summary>
        /// Constructor used by the Xamarin runtime to wrap an existing Java object; no fields are
        /// set here.
        /// </summary>
        protected SellazaArrayAdapter(system.IntPtr javaReference, runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }

        /// <summary>
        /// Uses resource 0, so it suits subclasses that inflate their own rows in an overridden
        /// GetView.
        /// </summary>
        public SellazaArrayAdapter(content.Context context,
            system.Collections.Generic.IList<T> objects) : this(context, 0, objects)
        {
        }

        /// <summary>
        /// The drop-down layout defaults to the row layout, and a text view id of 0 means the
        /// inflated view itself must be the TextView.
        /// </summary>
        public SellazaArrayAdapter(content.Context context,
            int resourceId,
            system.Collections.Generic.IList<T> objects) : this(context, resourceId, objects, 0, resourceId)
        {

        }

        public SellazaArrayAdapter(content.Context context,
            int resourceId,
            system.Collections.Generic.IList<T> objects,
            int textViewResourceId) : this(context, resourceId, objects, textViewResourceId, resourceId)
        {
        }

        /// <summary>
        /// All the shorter constructors end here. The inflater comes from the context's system
        /// service, and change notification starts enabled.
        /// </summary>
        public SellazaArrayAdapter(content.Context context,
            int resourceId,
            system.Collections.Generic.IList<T> objects,
            int textViewResourceId,
            int dropDownTextViewResourceId)
        {
            this.Context = context;
            this.m_data = objects;
            this.m_resourceId = resourceId;
            this.m_textViewResourceId = textViewResourceId;
            this.m_dropDownTextViewResourceId = dropDownTextViewResourceId;
            m_inflater = (views.LayoutInflater)context.GetSystemService(content.Context.LayoutInflaterService);
            m_notifyOnChange = true;
        }

        /// <summary>
        /// <see cref="Android.Content.Context"/> used for inflating layout resources.
        /// </summary>
        protected content.Context Context { get; set; }

        /// <summary>
        /// <see cref="Android.Views.LayoutInflater"/> used for inflating layout resources.
        /// </summary>
        protected views.LayoutInflater Inflater
        {
            get
            {
                return m_inflater;
            }
            set
            {
                m_inflater = value;
            }
        }

        protected system.Collections.Generic.IList<T> Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
            }
        }

        protected int ResourceId
        {
            get
            {
                return m_resourceId;
            }
            set
            {
                m_resourceId = value;
            }
        }

        protected int TextViewResourceId
        {
            get
            {
                return m_textViewResourceId;
            }
            set
            {
                m_textViewResourceId = value;
            }
        }

        protected int DropDownTextViewResourceId
        {
            get
            {
                return m_dropDownTextViewResourceId;
            }
            set
            {
                m_dropDownTextViewResourceId = value;
            }
        }

        /// <summary>
        /// When false, the mutators change the list without refreshing; the caller must then call
        /// NotifyDataSetChanged.
        /// </summary>
        public bool NotifyOnChange
        {
            get
            {
                return m_notifyOnChange;
            }
            set
            {
                m_notifyOnChange = value;
            }
        }

        public override T this[int position]
        {
            get
            {
                return m_data[position];
            }
        }

        public override int Count
        {
            get { return Data.Count; }
        }

        /// <summary>
        /// The position doubles as the id, so an item's id changes whenever items before it are
        /// added or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        //Helper method that allows for typed retrieve instead of having to cast
        public T GetItem(int position)
        {
            return m_data[position];
        }

        /// <summary>
        /// Drop-down views inflate their own layout but use the same text view id as normal rows.
        /// </summary>
        public override views.View GetDropDownView(int position, views.View convertView, views.ViewGroup parent)
        {
            return createViewFromResource(position, convertView, parent, m_dropDownTextViewResourceId);
        }

        public override views.View GetView(int position, views.View convertView, views.ViewGroup parent)
        {
            return createViewFromResource(position, convertView, parent, m_resourceId);
        }

        /// <summary>
        /// The base notification is queued on the application's synchronization context, so the
        /// refresh happens after this call returns, on the main thread, even if the list was
        /// changed from another thread.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            app.Application.SynchronizationContext.Post((_) =>
            {
                base.NotifyDataSetChanged();
            }, null);
        }

        public virtual void SetDropDownViewResource(int resource)
        {
            this.m_dropDownTextViewResourceId = resource;
        }

        /// <summary>
        /// IList.IndexOf, so -1 when the item is not in the list.
        /// </summary>
        public int GetPosition(T item)
        {
            return m_data.IndexOf(item);
        }
        /// <summary>
        /// Removes the first equal item; if none is found the list is unchanged, but a refresh is
        /// still posted.
        /// </summary>
        public virtual void Remove(T item)
        {
            m_data.Remove(item);
            if (m_notifyOnChange)
            {
                this.NotifyDataSetChanged();
            }
        }
        public virtual void Clear()
        {
            m_data.Clear();
            if (m_notifyOnChange)
            {
                this.NotifyDataSetChanged();
            }
        }
        /// <summary>
        /// Clears and refills the existing list object instead of replacing it, so callers holding
        /// that list see the new contents.
        /// </summary>
        public virtual void SetData(system.Collections.Generic.IList<T> items)
        {
            m_data.Clear();
            foreach (var i in items)
            {
                m_data.Add(i);
            }

            if (m_notifyOnChange)
            {
                this.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Appends in the given order and posts a single refresh for the whole batch.
        /// </summary>
        public virtual void AddRange(system.Collections.Generic.IList<T> items)
        {
            foreach (var i in items)
            {
                this.m_data.Add(i);
            }
            if (m_notifyOnChange)
            {
                this.NotifyDataSetChanged();
            }
        }

        public virtual void Add(T item)
        {
            m_data.Add(item);
            if (m_notifyOnChange)
                this.NotifyDataSetChanged();
        }

        /// <summary>
        /// The layout is inflated into the parent without attaching it, and a recycled view is
        /// reused as is. The resolved TextView shows the item's ToString, so the item type's
        /// ToString decides the row label.
        /// </summary>
        private views.View createViewFromResource(int position, views.View convertView, views.ViewGroup parent, int resource)
        {
            // Inflate the layout if we didn't get one from the caller
            views.View v = convertView ?? this.m_inflater.Inflate(resource, parent, false);

            widget.TextView textView;
            T item;

            try
            {
                if (this.m_textViewResourceId == 0)
                {
                    //  If no custom field is assigned, assume the whole resource is a TextView
                    textView = (widget.TextView)v;
                }
                else
                {
                    //  Otherwise, find the TextView field within the layout
                    textView = (widget.TextView)v.FindViewById(this.m_textViewResourceId);
                }
            }
            catch (system.InvalidCastException e)
            {
                // An InvalidCastException from either cast is logged and rethrown as
                // IllegalStateException, with the original as its cause.
                util.Log.Error("SellazaArrayAdapter", "You must supply a resource ID for a TextView");
                throw new Java.Lang.IllegalStateException(
                    "SellazaArrayAdapter requires the resource ID to be a TextView", Java.Lang.Throwable.FromException(e));
            }

            item = this.GetItem(position);
            textView.Text = item.ToString();

            return v.ChangeFonts();
        }
    }
}
