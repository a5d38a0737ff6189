/*
 * Feeds a list view of loggers by name using two lists: the visible, possibly filtered list that
 * positions index into, and a full copy that filtering rebuilds from. Add and remove calls update
 * both lists and then notify the view once. Filter clears the visible list and refills it from the
 * full copy by case-insensitive name match, and empty text restores every item.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.Data_Models;

namespace AndroidPrimeDeploy.Adapters
{
    public class UnassignedLoggersAdapter : BaseAdapter<DisplayLogger>
    {
        readonly Android.App.Activity context;
        /// <summary>
        /// This is the same list object the caller passed in, not a copy, so adds, removes and
        /// Filter also change the caller's list.
        /// </summary>
        readonly List<DisplayLogger> UnassignedLoggers;
        List<DisplayLogger> FullList = new List<DisplayLogger>();

        public UnassignedLoggersAdapter(Android.App.Activity c, List<DisplayLogger> loggers)
        {
            context = c;
            UnassignedLoggers = loggers;
            // This is a separate copy taken at construction, and Filter rebuilds the visible list
            // from it.
            FullList.AddRange(loggers);
        }

        public override long GetItemId(int position)
        {
            // Row ids are just positions, so they shift after any filter or remove.
            return position;
        }

        public override DisplayLogger this[int position]
        {
            get { return UnassignedLoggers[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = UnassignedLoggers[position];

            // A recycled row is reused when one is given, and a new row is inflated only
            // otherwise.
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItemActivated1, null);
            }

            var itemView = convertView.FindViewById<TextView>(Android.Resource.Id.Text1);
            itemView.Text = item.Name;
            itemView.SetTextColor(Color.White);

            return convertView;
        }

        public override int Count
        {
            get { return UnassignedLoggers.Count; }
        }

        public void AddItem(DisplayLogger logger)
        {
            UnassignedLoggers.Add(logger);
            FullList.Add(logger);
            NotifyDataSetChanged();
        }

        //pass list so that removes are all run then we notify once
        public void RemoveItems(List<DisplayLogger> loggers)
        {
            foreach (var logger in loggers)
            {
                UnassignedLoggers.Remove(logger);
                FullList.Remove(logger);
            }
            NotifyDataSetChanged();
        }

        public void RemoveItem(DisplayLogger logger)
        {
            UnassignedLoggers.Remove(logger);
            FullList.Remove(logger);
            NotifyDataSetChanged();
        }

        public void RemoveItemAt(int index)
        {
            // The item is taken from FullList before RemoveAt, because the index only refers to
            // the visible list.
            FullList.Remove(UnassignedLoggers[index]);
            UnassignedLoggers.RemoveAt(index);
            NotifyDataSetChanged();
        }

        public int GetPosition(string serial)
        {
            // The name must equal the serial exactly, and only the filtered list is searched, so
            // this returns -1 when no visible item matches.
            return UnassignedLoggers.FindIndex(p => p.Name == serial);
        }
        
        public void Filter(string charText)
        {
            charText = charText.ToLower();
            UnassignedLoggers.Clear();

            if (charText.Length == 0)
            {
                UnassignedLoggers.AddRange(FullList);
            }
            else
            {
                foreach (DisplayLogger log in FullList)
                {
                    // Both sides are lowercased, so a name "AB" matches the text "ab".
                    if (log.Name.ToLower().Contains(charText))
                    {
                        UnassignedLoggers.Add(log);
                    }
                }
            }
            NotifyDataSetChanged();
        }
    }
}
