/*
 * Shows a list of DateTime values formatted with a given format string, hiding every entry before
 * a configurable first valid date. Setting FirstValidDateTime moves an offset into the data.
 * Count, GetItem and both view methods then work in positions relative to that offset, so position
 * 0 is the first entry shown. The main and drop-down views each use their own layout resource, and
 * the inflated or recycled view is cast to TextView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI.Adapters;
using Object = Java.Lang.Object;
using Android.Util;

namespace Sellaza.AndroidUI.Adapters
{
    class DateTimeArrayAdapter: SellazaArrayAdapter<DateTime>
    {
        private readonly int m_textViewResourceId;
        private int m_dropDownResourceId;
        private readonly string format;
        private int firstValidPosition;
        private DateTime m_firstValidDateTime;
        /// <summary>
        /// Write-only. Example: with data [08:00, 09:00, 10:00] and value 08:30, the offset becomes
        /// 1, so 09:00 and 10:00 are shown. DateTime.MinValue, or a value later than every entry
        /// (First then throws InvalidOperationException), resets the offset to 0 and shows the full
        /// list.
        /// </summary>
        public DateTime FirstValidDateTime
        {
            set
            {
                if (m_firstValidDateTime == value)
                {
                    return;
                }

                m_firstValidDateTime = value;
                if (value == DateTime.MinValue)
                {
                    firstValidPosition = 0;
                }
                else
                {
                    try
                    {
                        var firstValidDateTime = Data.First(dt => dt >= value);
                        firstValidPosition = Data.IndexOf(firstValidDateTime);
                    }
                    catch (ArgumentNullException)
                    {
                        firstValidPosition = 0;
                    }
                    catch (InvalidOperationException)
                    {
                        firstValidPosition = 0;
                    }
                }
                this.NotifyDataSetChanged();
            }
        }

        public DateTimeArrayAdapter(Context context, int textViewResourceId, IList<DateTime> objects, string format) : base(context, objects)
        {
            m_textViewResourceId = textViewResourceId;
            this.format = format;
            this.firstValidPosition = 0;
        }

        /// <summary>
        /// Reduced by the offset so the hidden leading entries are never requested.
        /// </summary>
        public override int Count => Data.Count - firstValidPosition;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return this.getView(position, m_textViewResourceId, convertView, parent);
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return this.getView(position, m_dropDownResourceId, convertView, parent);
        }

        public override void SetDropDownViewResource(int resource)
        {
            m_dropDownResourceId = resource;
        }

        /// <summary>
        /// Hides the base GetItem rather than overriding it, so only calls made through this type
        /// apply the offset.
        /// </summary>
        public new DateTime GetItem(int position)
        {
            return base.GetItem(firstValidPosition + position);
        }

        /// <summary>
        /// Assumes the root of the inflated layout is itself a TextView.
        /// </summary>
        private View getView(int position, int textViewResourceId, View convertView, ViewGroup parent)
        {
            View view = convertView ?? LayoutInflater.From(Context).Inflate(textViewResourceId, parent, false);

            ((TextView)view).Text = GetItem(position).ToString(format);

            return Util.ChangeFonts(view);
        }
    }
}
