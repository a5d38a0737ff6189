// Stand-in phone hardware and Android system: runs the app's activities, services and broadcasts, and takes a user's actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public sealed class Device
    {
        public static Device Current { get; private set; }

        internal readonly Looper Looper = new Looper();
        internal readonly AppResources Resources;
        internal readonly string DataFolder;
        internal readonly List<Activity> Stack = new List<Activity>();
        internal readonly List<string> Toasts = new List<string>();
        internal readonly List<string> ClosedAlerts = new List<string>();
        private readonly SortedSet<string> m_topics = new SortedSet<string>(StringComparer.Ordinal);
        internal SortedSet<string> TopicSet => m_topics;
        internal readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        internal readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        internal readonly Dictionary<string, SharedPreferences> Preferences = new Dictionary<string, SharedPreferences>();
        internal readonly List<Android.Locations.ILocationListener> LocationListeners = new List<Android.Locations.ILocationListener>();
        internal readonly List<IrModule> Modules = new List<IrModule>();
        internal readonly List<Android.Bluetooth.LE.ScanCallback> Scans = new List<Android.Bluetooth.LE.ScanCallback>();
        internal readonly List<Android.Gms.Vision.CameraSource> Cameras = new List<Android.Gms.Vision.CameraSource>();
        private readonly Type m_launcher;
        internal bool Background;
        internal string Crash;
        internal Android.Locations.Location Fix;
        internal bool BluetoothOn = true;
        internal string CameraText;
        internal string ImagePath;
        internal View DraggedView;

        public Device(Assembly app, string dataFolder)
        {
            Resources = new AppResources(app);
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            // Exactly one activity must be marked MainLauncher or Single throws, whereas Android
            // allows several launcher activities.
            m_launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Current = this;
        }

        internal Activity Top => Stack.LastOrDefault();

        public bool Running => Stack.Count > 0;

        public Activity TopActivity => Top;

        public IReadOnlyCollection<string> Topics => m_topics;

        // ---------------------------------------------------------------- the user's actions
        // what a user's touch makes the app do runs on the UI thread's queue, so what the app throws there crashes it, as on Android

        public void Launch(IDictionary<string, string> extras = null)
        {
            var intent = new Intent(Top ?? (Context)Application.Instance, m_launcher);
            foreach (var extra in extras ?? new Dictionary<string, string>())
            {
                intent.PutExtra(extra.Key, extra.Value);
            }
            Crash = null;
            Looper.Post(() => Launch(intent));
            Idle();
        }

        public void Open()
        {
            if (!Running)
            {
                Launch();
                return;
            }
            if (Background)
            {
                Background = false;
                Activity top = Top;
                Looper.Post(() =>
                {
                    top.OnRestart();
                    top.OnStart();
                    top.OnResume();
                });
            }
            Idle();
        }

        public void Restart()
        {
            Kill();
            Launch();
        }

        public void Type(string id, string text)
        {
            var edit = (EditText)Find(id, 0);
            Top.CurrentFocusView = edit;
            Looper.Post(() => edit.Type(text));
            Idle();
        }

        public void Click(string id, int index = 0)
        {
            View view = Find(id, index);
            // A disabled view throws here, whereas on Android a tap on a disabled view is simply
            // ignored.
            if (!view.Enabled)
            {
                throw new InvalidOperationException($"{id} is disabled");
            }
            Looper.Post(view.PerformClick);
            Idle();
        }

        public void Item(string id, int row)
        {
            ((AdapterView)Find(id, 0)).PerformItemClick(row);
            Idle();
        }

        public void Press(string text)
        {
            var alert = TopDialog as IAlert ?? throw new InvalidOperationException("no alert is shown");
            alert.Press(text);
            Idle();
        }

        public void SetTime(int hour, int minute)
        {
            var picker = TopDialog as TimePickerDialog ?? throw new InvalidOperationException("no time picker is shown");
            Looper.Post(() => picker.Set(hour, minute));
            Idle();
        }

        public void Back()
        {
            if (!Running || Background)
            {
                throw new InvalidOperationException("the app is not on the screen");
            }
            Dialog dialog = TopDialog;
            Activity top = Top;
            Looper.Post(() =>
            {
                if (dialog != null)
                {
                    dialog.Cancel();
                }
                else
                {
                    top.OnBackPressed();
                }
            });
            Idle();
        }

        public void Gps(double latitude, double longitude)
        {
            // Every listener gets each new fix whatever minTime and minDistance it asked for.
            Fix = new Android.Locations.Location("gps") { Latitude = latitude, Longitude = longitude };
            foreach (var listener in LocationListeners.ToList())
            {
                Android.Locations.Location fix = Fix;
                Looper.Post(() =>
                {
                    if (LocationListeners.Contains(listener))
                    {
                        listener.OnLocationChanged(fix);
                    }
                });
            }
            Idle();
        }

        public void Bluetooth(bool on)
        {
            BluetoothOn = on;
            Idle();
        }

        public void Ble(string name, string address, string serial, int product)
        {
            var module = new IrModule(name, address, serial, product);
            Modules.RemoveAll(m => m.Address == address);
            Modules.Add(module);
            foreach (var scan in Scans.ToList())
            {
                Android.Bluetooth.LE.BluetoothLeScanner.Report(scan, module);
            }
            Idle();
        }

        public void Camera(string text)
        {
            CameraText = text;
            foreach (var camera in Cameras.ToList())
            {
                Looper.Post(() => camera.Show(text));
            }
            Idle();
        }

        public void Image(string path)
        {
            ImagePath = Path.GetFullPath(path);
        }

        public void Notify(IDictionary<string, string> extras)
        {
            Background = false;
            Launch(extras);
        }

        public void Marker(string title)
        {
            Map.ClickMarker(title);
            Idle();
        }

        public void DragMarker(string title, double latitude, double longitude)
        {
            Map.DragMarker(title, latitude, longitude);
            Idle();
        }

        public void MapClick(double latitude, double longitude)
        {
            Map.Click(latitude, longitude);
            Idle();
        }

        public void Drag(string text, double latitude, double longitude)
        {
            View source = AllViews(Top.ContentView).FirstOrDefault(v => v is TextView t && t.Text == text && v.Shown)
                ?? throw new InvalidOperationException($"nothing shows {text}");
            DraggedView = null;
            Looper.Post(source.PerformLongClick);
            Idle();
            if (!Running)
            {
                return;
            }
            if (DraggedView == null)
            {
                throw new InvalidOperationException($"{text} cannot be dragged");
            }
            Android.Gms.Maps.MapFragment fragment = Top.FragmentManager.Maps.First();
            Android.Graphics.Point point = fragment.Map.Projection.ToScreenLocation(new Android.Gms.Maps.Model.LatLng(latitude, longitude));
            View target = fragment.View;
            while (target != null && !target.HasDragListeners)
            {
                target = target.ParentGroup;
            }
            if (target == null)
            {
                throw new InvalidOperationException("nothing takes a drop on the map");
            }
            // Only Started, Drop and Exited are raised, all in one task, with none of the Entered,
            // Location or Ended events that Android sends during a drag.
            Looper.Post(() =>
            {
                target.RaiseDrag(DragAction.Started, 0, 0);
                target.RaiseDrag(DragAction.Drop, point.X, point.Y);
                target.RaiseDrag(DragAction.Exited, point.X, point.Y);
                DraggedView = null;
            });
            Idle();
        }

        public void Idle()
        {
            Looper.Idle(Crashed);
        }

        public string Screen()
        {
            return ScreenPrinter.Print(this);
        }

        // ---------------------------------------------------------------- what the system does for the app

        internal Dialog TopDialog => Top?.Dialogs.LastOrDefault(d => d.Shown);

        private Android.Gms.Maps.GoogleMap Map => Top?.FragmentManager.Maps.FirstOrDefault()?.Map ?? throw new InvalidOperationException("no map is shown");

        internal View Find(string id, int index)
        {
            int viewId = Resources.IdOf("Id", id);
            View root = TopDialog?.ContentView ?? Top?.ContentView ?? throw new InvalidOperationException("nothing is shown");
            List<View> found = AllViews(root).Where(v => v.Id == viewId && v.Shown).ToList();
            return index < found.Count ? found[index] : throw new InvalidOperationException($"no view {id}" + (index > 0 ? $" number {index}" : "") + " is shown");
        }

        internal static IEnumerable<View> AllViews(View root)
        {
            if (root == null)
            {
                yield break;
            }
            yield return root;
            foreach (View child in root.ChildViews)
            {
                foreach (View view in AllViews(child))
                {
                    yield return view;
                }
            }
        }

        private void Crashed(Exception ex)
        {
            Exception inner = ex is TargetInvocationException tie ? tie.InnerException : ex;
            Console.Error.WriteLine(inner);
            // Instead of Android's crash dialog, the exception's type name and message are kept in
            // Crash and Kill tears down the app's state.
            Crash = $"{inner.GetType().Name}: {inner.Message}";
            Kill();
        }

        private void Kill()
        {
            Looper.Reset();
            Stack.Clear();
            Receivers.Clear();
            Services.Clear();
            LocationListeners.Clear();
            Scans.Clear();
            Cameras.Clear();
            Background = false;
        }

        internal void StartActivity(Context from, Intent intent, int requestCode)
        {
            if (intent.Component == null)
            {
                SystemActivities.Start(this, from as Activity, intent, requestCode);
                return;
            }
            Looper.Post(() => Launch(intent));
        }

        private void Launch(Intent intent)
        {
            Activity below = Background ? null : Top;
            Background = false;
            below?.OnPause();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Attach(intent);
            Stack.Add(activity);
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            below?.OnStop();
        }

        internal void Finish(Activity activity)
        {
            Looper.Post(() =>
            {
                int index = Stack.IndexOf(activity);
                if (index < 0)
                {
                    return;
                }
                bool top = index == Stack.Count - 1;
                if (top && !Background)
                {
                    activity.OnPause();
                }
                Stack.RemoveAt(index);
                if (top && !Background && Top != null)
                {
                    Top.OnRestart();
                    Top.OnStart();
                    Top.OnResume();
                }
                activity.OnStop();
                Destroy(activity);
                // Once the last activity finishes, Kill also drops started services, receivers and
                // listeners, whereas on Android a started service keeps running without any
                // activity.
                if (Stack.Count == 0)
                {
                    Kill();
                }
            });
        }

        internal void Recreate(Activity activity)
        {
            Looper.Post(() =>
            {
                int index = Stack.IndexOf(activity);
                if (index < 0)
                {
                    return;
                }
                bool shown = index == Stack.Count - 1 && !Background;
                if (shown)
                {
                    activity.OnPause();
                }
                activity.OnStop();
                Destroy(activity);
                // The fresh instance gets no saved state: OnSaveInstanceState is not called and
                // OnCreate gets null, unlike Android's recreate.
                var fresh = (Activity)Activator.CreateInstance(activity.GetType());
                fresh.Attach(activity.StartIntent);
                Stack[index] = fresh;
                fresh.OnCreate(null);
                fresh.OnStart();
                if (shown)
                {
                    fresh.OnResume();
                }
            });
        }

        private void Destroy(Activity activity)
        {
            activity.OnDestroy();
            foreach (Dialog dialog in activity.Dialogs.ToList())
            {
                if (dialog.Shown && dialog is IAlert alert)
                {
                    ClosedAlerts.Add($"\"{dialog.TitleText}\": {alert.Message}");
                }
                dialog.Dismiss();
            }
            // Receivers registered from the destroyed activity are dropped silently, where Android
            // reports a leaked receiver.
            Receivers.RemoveAll(r => r.Context == activity);
        }

        internal void MoveTaskToBack()
        {
            if (Running && !Background)
            {
                Background = true;
                Top.OnPause();
                Top.OnStop();
            }
        }

        internal void StartService(Intent intent)
        {
            Looper.Post(() =>
            {
                if (!Services.TryGetValue(intent.Component, out Service service))
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    Services[intent.Component] = service;
                    service.OnCreate();
                }
                service.Pending.Add(Looper.BeginWork());
                // flags is always 0 and startId is the count of pending starts, so it can repeat
                // once earlier work is done, unlike Android's ever-rising startId.
                service.OnStartCommand(intent, 0, service.Pending.Count);
            });
        }

        internal void SendBroadcast(Context from, Intent intent)
        {
            Looper.Post(() =>
            {
                // Receivers are matched by action alone; Android also checks an IntentFilter's
                // categories and data.
                foreach (var registration in Receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).ToList())
                {
                    registration.Receiver.OnReceive(registration.Context, intent);
                }
            });
            // a service reports back by its broadcast: its work is no longer in flight
            if (from is Service service && service.Pending.Count > 0)
            {
                service.Pending[0]();
                service.Pending.RemoveAt(0);
            }
        }

        internal SharedPreferences Prefs(string name)
        {
            if (!Preferences.TryGetValue(name, out SharedPreferences prefs))
            {
                // The file is named .json under shared_prefs, whereas Android keeps preferences as
                // XML files.
                prefs = new SharedPreferences(Path.Combine(DataFolder, "shared_prefs", name + ".json"));
                Preferences[name] = prefs;
            }
            return prefs;
        }

        internal void RunOnUiThread(Action action)
        {
            if (Looper.OnUiThread)
            {
                action();
            }
            else
            {
                Looper.Post(action);
            }
        }
    }
}
