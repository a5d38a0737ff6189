// Stand-in for Mono.Android's Android.Views: views, view groups, layout inflation, surfaces, drag events and the soft keyboard.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        StateAlwaysHidden = 3
    }

    public enum DragAction
    {
        Started = 1,
        Location = 2,
        Drop = 3,
        Ended = 4,
        Entered = 5,
        Exited = 6
    }

    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public interface IViewParent
    {
    }

    public sealed class DragEvent : Java.Lang.Object
    {
        private readonly float m_x;
        private readonly float m_y;

        internal DragEvent(DragAction action, float x, float y)
        {
            Action = action;
            m_x = x;
            m_y = y;
        }

        public DragAction Action { get; }

        public float GetX() => m_x;

        public float GetY() => m_y;
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public virtual ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public Java.Lang.Object Tag { get; set; }

        public bool LongClickable { get; set; }

        public bool DefaultFocusHighlightEnabled { get; set; }

        public bool VerticalScrollBarEnabled { get; set; }

        /// <summary>
        /// Starts as match_parent by wrap_content, where Android leaves a new view's layout
        /// parameters null until they are set or the view is added to a parent.
        /// </summary>
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-1, -2);

        /// <summary>
        /// Gives a fresh Binder on every read, even for a view with no window, where Android gives
        /// null until the view is attached to a window.
        /// </summary>
        public IBinder WindowToken => new Binder();

        public IViewParent Parent => ParentGroup;

        internal ViewGroup ParentGroup;
        internal int BackgroundResource;

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<DragEventArgs> Drag;

        internal virtual IEnumerable<View> ChildViews => Enumerable.Empty<View>();

        internal bool Shown => Visibility == ViewStates.Visible && (ParentGroup == null || ParentGroup.Shown);

        internal bool HasDragListeners => Drag != null;

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
        }

        /// <summary>
        /// The color is ignored and only the background resource is cleared.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
            BackgroundResource = 0;
        }

        public bool Post(Action action)
        {
            Device.Current.Looper.Post(action);
            return true;
        }

        /// <summary>
        /// Does nothing, where Android schedules a redraw of the view.
        /// </summary>
        public void Invalidate()
        {
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)Device.AllViews(this).FirstOrDefault(v => v.Id == id);
        }

        /// <summary>
        /// Ignores all its arguments and only records the dragged view, where Android hands the
        /// drag to the system and shows the shadow.
        /// </summary>
        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
        {
            Device.Current.DraggedView = this;
            return true;
        }

        internal virtual void PerformClick()
        {
            Touch?.Invoke(this, new TouchEventArgs(true, new MotionEvent()));
            Click?.Invoke(this, EventArgs.Empty);
        }

        internal void PerformLongClick()
        {
            if (LongClickable || LongClick != null)
            {
                LongClick?.Invoke(this, new LongClickEventArgs(true));
            }
        }

        internal void RaiseDrag(DragAction action, float x, float y)
        {
            Drag?.Invoke(this, new DragEventArgs(true, new DragEvent(action, x, y)));
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class DragEventArgs : EventArgs
        {
            public DragEventArgs(bool handled, DragEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public DragEvent Event { get; }
        }

        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder(View view)
            {
                View = view;
            }

            public View View { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        internal override IEnumerable<View> ChildViews => Children;

        public int ChildCount => Children.Count;

        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        public virtual void AddView(View child)
        {
            Children.Add(child);
            child.ParentGroup = this;
        }

        public virtual void RemoveView(View view)
        {
            if (Children.Remove(view))
            {
                view.ParentGroup = null;
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context m_context;

        internal LayoutInflater(Context context)
        {
            m_context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Device.Current.Resources.Inflate(resource, m_context);
            if (attachToRoot)
            {
                root.AddView(view);
            }
            // Returns the inflated view even when it was attached, where Android returns root in
            // that case.
            return view;
        }
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public class SurfaceView : View
    {
        private readonly SurfaceHolder m_holder = new SurfaceHolder();

        public SurfaceView(Context context) : base(context)
        {
        }

        public ISurfaceHolder Holder => m_holder;

        internal void Created()
        {
            m_holder.Live = true;
            m_holder.Callbacks.ForEach(c => c.SurfaceCreated(m_holder));
        }

        internal void Destroyed()
        {
            if (m_holder.Live)
            {
                m_holder.Live = false;
                m_holder.Callbacks.ForEach(c => c.SurfaceDestroyed(m_holder));
            }
        }

        private sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            internal readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();
            internal bool Live;

            public void AddCallback(ISurfaceHolderCallback callback)
            {
                Callbacks.Add(callback);
            }
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            // Fixed values of 1080 by 1920 pixels at density 3, where Android reports the real
            // display.
            outMetrics.HeightPixels = 1920;
            outMetrics.WidthPixels = 1080;
            outMetrics.Density = 3f;
        }
    }

    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay => new Display();
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            // Hides nothing and always returns true, where Android's result tells whether the
            // keyboard state changed.
            return true;
        }
    }
}
