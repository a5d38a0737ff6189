/*
 * Feeds a ListView with the DMAs shown by a DMAListActvity, one row per DisplayDMA. Row views are
 * recycled through a DMAHolder kept in each view's Tag. A holder is made once per inflated row: it
 * finds the text views, wires the rename, status, delete and email buttons to the activity, and
 * shows those buttons only when the list is editable. Each GetView rebinds the holder to the DMA
 * at that position. In editable lists, Bind also starts a GetDMALoggerNamesTask, which is handed
 * the holder, and PostGetNumLoggers is the holder's hook for showing or hiding the empty marker.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.BackgroundAPITasks;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;

namespace AndroidPrimeDeploy.Adapters
{
    public class DMAListAdapter : BaseAdapter<DisplayDMA>
    {
        readonly DMAListActvity m_activity;
        readonly List<DisplayDMA> m_DMAs;
        readonly bool m_editable;

        public DMAListAdapter(DMAListActvity activity, List<DisplayDMA> dmas, bool editable)
        {
            m_activity = activity;
            m_DMAs = dmas;
            m_editable = editable;
        }

        public override DisplayDMA this[int position]
        {
            get { return m_DMAs[position]; }
        }

        public override int Count
        {
            get { return m_DMAs.Count; }
        }

        public override long GetItemId(int position)
        {
            // The row id is the DMA's own Id, not its position, so it stays with the DMA when the
            // list changes.
            return m_DMAs[position].Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                // The row is inflated with no parent, so the layout_ attributes on its root are
                // not applied.
                convertView = m_activity.LayoutInflater.Inflate(Resource.Layout.dmalistitem, null);
                // The editable flag is fixed in the holder when it is made; the adapter's flag is
                // readonly, so recycled rows always match it.
                convertView.Tag = new DMAHolder(m_activity, convertView, m_editable);
            }
            ((DMAHolder)convertView.Tag).Bind(m_DMAs[position]);
            return convertView;
        }
    }

    // the views of a DMA's row
    public class DMAHolder : Java.Lang.Object
    {
        readonly TextView m_Name;
        readonly TextView m_Status;
        readonly TextView m_Empty;
        readonly bool m_editable;
        DisplayDMA m_DMA;
        AsyncTask<APIDMAID, Java.Lang.Void, DMALoggerNamesResult> m_LoggerNamesTask;

        public DMAHolder(DMAListActvity activity, View row, bool editable)
        {
            m_editable = editable;
            m_Name = row.FindViewById<TextView>(Resource.Id.dmaNameText);
            m_Status = row.FindViewById<TextView>(Resource.Id.dmaStatusText);
            m_Empty = row.FindViewById<TextView>(Resource.Id.dmaEmptyText);

            Button rename = row.FindViewById<Button>(Resource.Id.renameDmaBtn);
            // The handlers read m_DMA at click time rather than capturing a DMA now, so once a
            // recycled row is rebound its buttons act on the DMA it currently shows.
            rename.Click += (sender, e) => activity.RenameDMA(m_DMA);
            Button status = row.FindViewById<Button>(Resource.Id.statusDmaBtn);
            status.Click += (sender, e) => activity.CompleteDMA(m_DMA);
            Button delete = row.FindViewById<Button>(Resource.Id.deleteDmaBtn);
            delete.Click += (sender, e) => activity.DeleteDMA(m_DMA);
            Button email = row.FindViewById<Button>(Resource.Id.emailDmaBtn);
            email.Click += (sender, e) => activity.EmailDMA(m_DMA);

            foreach (Button button in new[] { rename, status, delete, email })
            {
                button.Visibility = editable ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public void Bind(DisplayDMA dma)
        {
            m_DMA = dma;
            m_Name.Text = dma.Name;
            m_Status.Text = dma.Status.ToString();
            // The marker is hidden on every bind, so a recycled row does not keep the marker of
            // the DMA it showed before.
            m_Empty.Visibility = ViewStates.Gone;

            if (m_editable)
            {
                // the lookup for the DMA this row showed before must not mark it
                m_LoggerNamesTask?.Cancel(false);
                // Cancel(false) does not interrupt a call already running, but a cancelled
                // AsyncTask gets OnCancelled instead of OnPostExecute, so its result is dropped.
                // The new lookup carries this DMA's id with the manager's technician and user ids.
                m_LoggerNamesTask = new GetDMALoggerNamesTask(this).Execute(new APIDMAID(dma.Id, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID));
            }
        }

        public void PostGetNumLoggers(bool empty)
        {
            // True shows the empty marker; false hides it again.
            m_Empty.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
