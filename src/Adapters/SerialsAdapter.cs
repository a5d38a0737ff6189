/*
 * Shows a DMA's loggers as one-name rows and lets the screen add or remove them in place. ListRow
 * supplies the row view, which ScannedDevicesAdapter uses too. Every change notifies the whole
 * data set, so all visible rows are redrawn.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.Data_Models;

namespace AndroidPrimeDeploy.Adapters
{
    // the loggers of a DMA
    public class SerialsAdapter : BaseAdapter<DisplayLogger>
    {
        readonly Android.App.Activity context;
        readonly List<DisplayLogger> Serials;
        readonly int m_DMAID;

        public SerialsAdapter(Android.App.Activity c, List<DisplayLogger> loggers, int DMAID)
        {
            context = c;
            Serials = loggers;
            m_DMAID = DMAID;
        }

        public override long GetItemId(int position)
        {
            // Ids are positions, so after a removal each later logger takes the id of the one
            // before it.
            return position;
        }

        public override DisplayLogger this[int position]
        {
            get { return Serials[position]; }
        }

        public override int Count
        {
            get { return Serials.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return ListRow.Show(context, convertView, Serials[position].Name);
        }

        public void AddRange(List<DisplayLogger> loggers)
        {
            // The loggers are appended after those already listed; duplicates are not checked.
            Serials.AddRange(loggers);
            NotifyDataSetChanged();
        }

        public void AddItem(DisplayLogger logger)
        {
            Serials.Add(logger);
            NotifyDataSetChanged();
        }

        public void RemoveItem(int position)
        {
            // The position must be in range, or RemoveAt throws ArgumentOutOfRangeException. Later
            // loggers shift down one place.
            Serials.RemoveAt(position);
            NotifyDataSetChanged();
        }
    }

    // a row of one name, as the unassigned loggers show theirs
    static class ListRow
    {
        public static View Show(Android.App.Activity context, View convertView, string name)
        {
            if (convertView == null)
            {
                // SimpleListItemActivated1 is the platform's one-line row that draws the activated
                // state, so a chosen row can stay highlighted in a choice-mode list.
                convertView = context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItemActivated1, null);
            }

            var itemView = convertView.FindViewById<TextView>(Android.Resource.Id.Text1);
            itemView.Text = name;
            // The colour is set on every call, for recycled and new rows alike.
            itemView.SetTextColor(Color.White);

            return convertView;
        }
    }
}
