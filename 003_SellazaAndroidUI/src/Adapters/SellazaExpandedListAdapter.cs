/*
 * Drives an expandable list from lists of dictionaries: each group and child row is a map from
 * keys to values. Parallel arrays of keys and view ids decide which value goes into which view.
 * Group rows come from groupData, and child rows from childData indexed first by group and then by
 * child. Rows are inflated from one group layout and one child layout, reused when a convert view
 * is given, and filled by bindView. Ids are the plain positions and are reported as stable.
 */
using Android.Content;
using Android.Database;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Runtime;
using System;

namespace Sellaza.AndroidUI.Adapters
{
    public class SellazaExpandedListAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// Taken once from groupData in the constructor, so groups added to that list later are not
        /// counted.
        /// </summary>
        private int m_groupCount;
        private bool m_hasStableIds;
        private Context m_context;
        private IList<IDictionary<String, Object>> m_groupData;
        private int m_groupLayout;
        private String[] m_groupFrom;
        private int[] m_groupTo;
        private IList<IList<IDictionary<String, Object>>> m_childData;
        private int m_childLayout;
        private String[] m_childFrom;
        private int[] m_childTo;
        private LayoutInflater m_inflater;


        public SellazaExpandedListAdapter(Context context, 
                                       IList<IDictionary<String, Object>>groupData,  
                                       int groupLayout, 
                                       String[] groupFrom, 
                                       int[] groupTo,
                                       IList<IList<IDictionary<String, Object>>> childData,
                                       int childLayout,
                                       String[] childFrom,
                                       int[] childTo)
        {
            m_context = context;
            m_groupData = groupData;
            m_groupLayout = groupLayout;
            m_groupFrom = groupFrom;
            m_groupTo = groupTo;

            m_childData = childData;
            m_childLayout = childLayout;
            m_childFrom = childFrom;
            m_childTo = childTo;

            m_groupCount = m_groupData.Count;
            m_hasStableIds = true;
            m_inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
        }

        /// <summary>
        /// Pairs from[i] with to[i]: the value under key from[i] is applied to the view with id
        /// to[i]. Each value is cast to int and used as a string resource id for a TextView or a
        /// drawable id for an ImageView. The type test is exact, so subclasses of either view are
        /// left unchanged. from needs at least as many entries as to, and a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        private void bindView(View view, IDictionary<String, Object> data, String[] from, int[] to)
        {
            for(int i = 0; i < to.Length; i++)
            {
                View v = view.FindViewById(to[i]);
                if (v.GetType() == typeof(TextView))
                {
                    (v as TextView).SetText((int)data[from[i]]);
                }
                else if (v.GetType() == typeof(ImageView))
                {
                    (v as ImageView).SetImageResource((int)data[from[i]]);
                }
            }            
        }

        private View newChildView(ViewGroup parent)
        {
            return m_inflater.Inflate(m_childLayout, parent, false);            
        }

        private View newGroupView(bool isExpanded, ViewGroup parent)
        {
            return m_inflater.Inflate((isExpanded) ? m_groupLayout : m_groupLayout, parent, false);
        }
        
        /// <summary>
        /// Returns the child map only when it is also a Java.Lang.Object; otherwise the as-cast
        /// yields null.
        /// </summary>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return m_childData[groupPosition][childPosition] as Java.Lang.Object;
        }

        /// <summary>
        /// Child ids are the child positions alone, so children of different groups share ids.
        /// </summary>
        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return m_childData[groupPosition].Count;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            View v = (convertView == null) ? newChildView(parent) : convertView;
            bindView(v, m_childData[groupPosition][childPosition], m_childFrom, m_childTo);
            return v;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            // Like GetChild, yields null unless the group map is also a Java.Lang.Object.
            return m_groupData[groupPosition] as Java.Lang.Object;
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            View v = (convertView == null) ? newGroupView(isExpanded, parent) : convertView;
            bindView(v, m_groupData[groupPosition], m_groupFrom, m_groupTo);
            return v;
        }

        public override int GroupCount
        {
            get
            {
                return m_groupCount;
            }
        }
     
        public override bool HasStableIds
        {
            get
            {
                return m_hasStableIds;
            }
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }
        
    }
}
