// Stand-in for Mono.Android's Android.App: activities, services, dialogs, alerts, the time picker, fragments and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public class Application : ContextWrapper
    {
        internal static readonly Application Instance = new Application();
    }

    public class Activity : ContextThemeWrapper
    {
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal View ContentView;
        internal View CurrentFocusView;
        internal Intent StartIntent;
        internal bool NoTitle;
        internal string SubtitleText;
        private FragmentManager m_fragments;
        private ActionBar m_actionBar;

        internal void Attach(Intent intent)
        {
            StartIntent = intent;
            Intent = intent;
            Title = GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? Device.Current.Resources.ApplicationLabel;
        }

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public Color TitleColor { get; set; }

        public ActionBar ActionBar => m_actionBar ?? (m_actionBar = new ActionBar(this));

        public FragmentManager FragmentManager => m_fragments ?? (m_fragments = new FragmentManager());

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public IWindowManager WindowManager => new WindowManagerImpl();

        public View CurrentFocus => CurrentFocusView;

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            // Only NoTitle is remembered, and true always comes back. Android throws if a feature
            // is requested after content is set; this stub makes no such check.
            NoTitle |= featureId == WindowFeatures.NoTitle;
            return true;
        }

        public virtual void SetContentView(int layoutResID)
        {
            ContentView = Device.Current.Resources.Inflate(layoutResID, this);
            // the first box takes the focus, as on Android
            CurrentFocusView = Device.AllViews(ContentView).OfType<EditText>().FirstOrDefault();
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id)
        {
            return Device.AllViews(ContentView).FirstOrDefault(v => v.Id == id);
        }

        public virtual void Finish()
        {
            Device.Current.Finish(this);
        }

        public virtual void Recreate()
        {
            Device.Current.Recreate(this);
        }

        public bool MoveTaskToBack(bool nonRoot)
        {
            // The nonRoot flag is ignored and true always comes back. Android returns false for an
            // activity that is not its task's root when nonRoot is false.
            Device.Current.MoveTaskToBack();
            return true;
        }

        public void RunOnUiThread(Action action)
        {
            Device.Current.RunOnUiThread(action);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Device.Current.StartActivity(this, intent, requestCode);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Every permission is granted at once with no prompt to the user. The result still
            // arrives later through the looper rather than inside this call.
            Device.Current.Looper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Activity m_activity;

        internal ActionBar(Activity activity)
        {
            m_activity = activity;
        }

        public string Title
        {
            get => m_activity.Title;
            set => m_activity.Title = value;
        }

        public string Subtitle
        {
            get => m_activity.SubtitleText;
            set => m_activity.SubtitleText = value;
        }

        /// <summary>
        /// Empty body: the drawable is ignored, whereas Android paints it behind the action bar.
        /// </summary>
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
        }
    }

    public abstract class Service : ContextWrapper
    {
        internal readonly List<Action> Pending = new List<Action>();

        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public int Id { get; internal set; }

        public View View { get; protected set; }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> m_fragments = new List<Fragment>();

        internal void Add(Fragment fragment)
        {
            m_fragments.Add(fragment);
        }

        internal IEnumerable<Android.Gms.Maps.MapFragment> Maps => m_fragments.OfType<Android.Gms.Maps.MapFragment>();

        public Fragment FindFragmentById(int id)
        {
            return m_fragments.FirstOrDefault(f => f.Id == id);
        }
    }

    public class Dialog : Java.Lang.Object
    {
        private readonly Context m_context;
        internal View ContentView;
        internal string TitleText;
        internal bool Shown;
        private bool m_showing;

        public Dialog(Context context)
        {
            m_context = context;
        }

        public event EventHandler DismissEvent;

        internal Activity Owner => m_context as Activity ?? Device.Current.Top;

        public void SetContentView(int layoutResID)
        {
            ContentView = Device.Current.Resources.Inflate(layoutResID, m_context);
        }

        public virtual void SetTitle(string title)
        {
            TitleText = title;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id)
        {
            return Device.AllViews(ContentView).FirstOrDefault(v => v.Id == id);
        }

        /// <summary>
        /// Empty body: the flag is ignored. On Android it decides whether a touch outside the
        /// dialog cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public virtual void Show()
        {
            Activity owner = Owner;
            owner.Dialogs.Remove(this);
            owner.Dialogs.Add(this);
            Shown = true;
            if (!m_showing)
            {
                m_showing = true;
                foreach (var surface in Device.AllViews(ContentView).OfType<SurfaceView>())
                {
                    Device.Current.Looper.Post(() => surface.Created());
                }
            }
        }

        public void Hide()
        {
            Shown = false;
        }

        public void Dismiss()
        {
            if (!m_showing)
            {
                return;
            }
            m_showing = false;
            Shown = false;
            Owner.Dialogs.Remove(this);
            foreach (var surface in Device.AllViews(ContentView).OfType<SurfaceView>())
            {
                surface.Destroyed();
            }
            Device.Current.Looper.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
        }

        public void Cancel()
        {
            // Cancel only dismisses. Android also notifies a cancel listener before dismissing,
            // and this stub offers no way to register one.
            Dismiss();
        }
    }

    public class AlertDialog : Dialog, IAlert
    {
        internal readonly AlertButtons Buttons = new AlertButtons();

        protected internal AlertDialog(Context context) : base(context)
        {
        }

        internal string Message { get; set; }

        void IAlert.Press(string text)
        {
            Buttons.Press(this, text);
        }

        string IAlert.Message => Message;

        IEnumerable<string> IAlert.ButtonTexts => Buttons.Texts;

        public class Builder : AlertBuilder<Builder>
        {
            public Builder(Context context) : base(new AlertDialog(context))
            {
            }

            /// <summary>
            /// The theme is ignored, whereas Android styles the dialog with it.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public AlertDialog Create()
            {
                return (AlertDialog)Dialog;
            }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        private readonly IOnTimeSetListener m_listener;

        /// <summary>
        /// is24HourView is ignored, whereas Android uses it to choose the picker's clock format.
        /// </summary>
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            m_listener = listener;
            Hour = hourOfDay;
            Minute = minute;
        }

        internal int Hour { get; private set; }

        internal int Minute { get; private set; }

        internal void Set(int hour, int minute)
        {
            Hour = hour;
            Minute = minute;
            m_listener.OnTimeSet(new TimePicker(Owner), hour, minute);
            Dismiss();
        }

        public interface IOnTimeSetListener
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The id, name and importance are dropped, whereas Android keeps them on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }

        public string Description { get; set; }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Empty body: nothing is registered, whereas Android creates the channel with the system.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }
}

namespace StandIn
{
    // what both Android.App.AlertDialog.Builder and the support library's builder do
    public abstract class AlertBuilder<TBuilder> : Java.Lang.Object where TBuilder : AlertBuilder<TBuilder>
    {
        internal readonly Android.App.AlertDialog Dialog;

        internal AlertBuilder(Android.App.AlertDialog dialog)
        {
            Dialog = dialog;
        }

        public TBuilder SetTitle(string title)
        {
            Dialog.SetTitle(title);
            return (TBuilder)this;
        }

        public TBuilder SetTitle(int titleId) => SetTitle(Device.Current.Resources.GetString(titleId));

        public TBuilder SetMessage(string message)
        {
            Dialog.Message = message;
            return (TBuilder)this;
        }

        public TBuilder SetMessage(int messageId) => SetMessage(Device.Current.Resources.GetString(messageId));

        private TBuilder Button(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Dialog.Buttons.Set(which, text, handler);
            return (TBuilder)this;
        }

        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(AlertButtons.Positive, text, handler);
        public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Device.Current.Resources.GetString(textId), handler);
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(AlertButtons.Negative, text, handler);
        public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Device.Current.Resources.GetString(textId), handler);
        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(AlertButtons.Neutral, text, handler);
    }

    internal interface IAlert
    {
        void Press(string text);
        string Message { get; }
        IEnumerable<string> ButtonTexts { get; }
    }

    // the buttons of an alert, in the order Android lays them out
    internal sealed class AlertButtons
    {
        internal const int Negative = 0, Neutral = 1, Positive = 2;
        private readonly (string Text, EventHandler<DialogClickEventArgs> Handler)[] m_buttons = new (string, EventHandler<DialogClickEventArgs>)[3];

        internal void Set(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            m_buttons[which] = (text, handler);
        }

        internal IEnumerable<string> Texts => m_buttons.Where(b => b.Text != null).Select(b => b.Text);

        internal void Press(Android.App.Dialog dialog, string text)
        {
            int which = Array.FindIndex(m_buttons, b => b.Text == text);
            if (which < 0)
            {
                throw new InvalidOperationException($"the alert has no button {text}");
            }
            EventHandler<DialogClickEventArgs> handler = m_buttons[which].Handler;
            StandIn.Device.Current.Looper.Post(() =>
            {
                handler?.Invoke(dialog, new DialogClickEventArgs());
                dialog.Dismiss();
            });
        }
    }
}
