// Stand-in for the Android support libraries: v7 AppCompat (activity, action bar, alert dialog), v7 RecyclerView and v4 compat helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using StandIn;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
    }

    public static class ActivityCompat
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }

        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            activity.RequestPermissions(permissions, requestCode);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return context.CheckSelfPermission(permission);
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // There is no check against the provider's configured paths, whereas Android throws
            // IllegalArgumentException for a file outside them.
            return Android.Net.Uri.ForProvider(authority, file.AbsolutePath);
        }
    }
}

namespace Android.Support.V4.View
{
    public static class ViewCompat
    {
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        private ActionBar m_actionBar;

        public ActionBar SupportActionBar => m_actionBar ?? (m_actionBar = new ActionBar(this));
    }

    public class ActionBar : Android.App.ActionBar
    {
        internal ActionBar(Android.App.Activity activity) : base(activity)
        {
        }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        protected internal AlertDialog(Context context) : base(context)
        {
        }

        public new class Builder : AlertBuilder<Builder>
        {
            public Builder(Context context) : base(new AlertDialog(context))
            {
            }

            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public AlertDialog Create()
            {
                // Returns the same dialog on every call, whereas Android's create builds a new one
                // each time.
                return (AlertDialog)Dialog;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        private Adapter m_adapter;

        public RecyclerView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Ignored, so rows are added in adapter order and a GridLayoutManager's span count has no
        /// effect.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout)
        {
        }

        public void SetItemAnimator(ItemAnimator animator)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            m_adapter = adapter;
            adapter.Views.Add(this);
            Refresh();
        }

        internal void Refresh()
        {
            foreach (View row in Children.ToList())
            {
                RemoveView(row);
            }
            for (int i = 0; i < m_adapter.ItemCount; i++)
            {
                // Each refresh makes a new holder per item with view type 0, whereas Android
                // recycles holders and asks the adapter for each item's view type.
                ViewHolder holder = m_adapter.OnCreateViewHolder(this, 0);
                holder.Position = i;
                m_adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public void NotifyDataSetChanged()
            {
                Views.ForEach(v => v.Refresh());
            }

            public void NotifyItemInserted(int position) => NotifyDataSetChanged();

            public void NotifyItemRemoved(int position) => NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }

            internal int Position;

            public int AdapterPosition => Position;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
        }
    }

    public class GridLayoutManager : RecyclerView.LayoutManager
    {
        public GridLayoutManager(Context context, int spanCount)
        {
        }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator
    {
    }
}
