// Stand-in for Mono.Android's Android.Content: contexts, intents, broadcasts, shared preferences, clip data and packages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return Device.Current.Prefs(name);
        }

        public virtual void StartActivity(Intent intent)
        {
            Device.Current.StartActivity(this, intent, -1);
        }

        /// <summary>
        /// Always returns a new empty ComponentName, whereas Android returns the started service's
        /// component, or null if no such service exists.
        /// </summary>
        public virtual ComponentName StartService(Intent service)
        {
            Device.Current.StartService(service);
            return new ComponentName();
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Device.Current.SendBroadcast(this, intent);
        }

        /// <summary>
        /// Always returns null, whereas Android returns the current sticky broadcast that matches
        /// the filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.Current.Receivers.Add((this, receiver, filter));
            return null;
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LocationService:
                    return new Android.Locations.LocationManager();
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case NotificationService:
                    return new NotificationManager();
            }
            return null;
        }

        public virtual Context ApplicationContext => Application.Instance;

        public virtual string PackageName => Device.Current.Resources.ManifestValue("package") ?? (string)Device.Current.Resources.Manifest.Attribute("package");

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual Resources Resources => new Resources();

        public virtual ContentResolver ContentResolver => new ContentResolver();

        /// <summary>
        /// Only builds the path and does not create the directory, which Android creates when it is
        /// missing.
        /// </summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return new Java.IO.File(Path.Combine(Device.Current.DataFolder, "files", type ?? ""));
        }

        /// <summary>
        /// Always reports Granted, whatever the permission, whereas Android reports Denied for any
        /// permission the app does not hold.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission)
        {
            return Permission.Granted;
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ComponentName : Java.Lang.Object
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        private readonly Dictionary<string, object> m_extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// The context is ignored, and only the type is kept as the component.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        internal Type Component { get; }

        public string Action { get; set; }

        public string Type { get; private set; }

        /// <summary>
        /// Setting Data leaves Type as it is, whereas Android's setData clears any type set before.
        /// </summary>
        public Android.Net.Uri Data { get; set; }

        /// <summary>
        /// Gives an empty Bundle when extras exist, not one holding them as on Android.
        /// </summary>
        public Bundle Extras => m_extras.Count == 0 ? null : new Bundle();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Data is left unchanged, whereas Android's setType clears any data set before.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.m_extras[ExtraIntent] = target;
            return chooser;
        }

        private Intent Put(string name, object value)
        {
            m_extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Android.Net.Uri value) => Put(name, value);

        internal object Extra(string name) => m_extras.TryGetValue(name, out object value) ? value : null;

        public string GetStringExtra(string name) => Extra(name) as string;
        public int GetIntExtra(string name, int defaultValue) => Extra(name) is int value ? value : defaultValue;
        public long GetLongExtra(string name, long defaultValue) => Extra(name) is long value ? value : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extra(name) is bool value ? value : defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter(string action)
        {
            Actions.Add(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        float GetFloat(string key, float defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    public class ClipData : Java.Lang.Object
    {
        private ClipData(string label, string text)
        {
            Label = label;
            Text = text;
        }

        internal string Label { get; }

        internal string Text { get; }

        public static ClipData NewPlainText(string label, string text)
        {
            return new ClipData(label, text);
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            return File.OpenRead(uri.FilePath ?? throw new FileNotFoundException(uri.ToString()));
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { VersionName = Device.Current.Resources.ManifestValue("versionName") };
        }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public string GetString(int id)
        {
            return Device.Current.Resources.GetString(id);
        }

        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();
    }
}

namespace StandIn
{
    using Android.Content;

    // shared preferences, kept as a file in the phone's data folder
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string m_path;
        private Dictionary<string, JsonElement> m_values;

        internal SharedPreferences(string path)
        {
            m_path = path;
            m_values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : new Dictionary<string, JsonElement>();
        }

        private T Get<T>(string key, T defValue, JsonValueKind kind, Func<JsonElement, T> read)
        {
            // A stored value of another kind, such as a string read with GetInt, gives the default
            // here, whereas Android throws ClassCastException.
            return m_values.TryGetValue(key, out JsonElement value) && (value.ValueKind == kind || (kind == JsonValueKind.True && value.ValueKind == JsonValueKind.False)) ? read(value) : defValue;
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue, JsonValueKind.True, v => v.GetBoolean());
        public string GetString(string key, string defValue) => Get(key, defValue, JsonValueKind.String, v => v.GetString());
        public int GetInt(string key, int defValue) => Get(key, defValue, JsonValueKind.Number, v => v.GetInt32());
        public float GetFloat(string key, float defValue) => Get(key, defValue, JsonValueKind.Number, v => v.GetSingle());

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences m_prefs;
            private readonly List<Action<Dictionary<string, JsonElement>>> m_changes = new List<Action<Dictionary<string, JsonElement>>>();

            internal Editor(SharedPreferences prefs)
            {
                m_prefs = prefs;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                JsonElement element = JsonSerializer.SerializeToElement(value);
                m_changes.Add(values => values[key] = element);
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key)
            {
                m_changes.Add(values => values.Remove(key));
                return this;
            }

            /// <summary>
            /// Returns true or lets an IO exception escape, whereas Android returns false when the
            /// write fails.
            /// </summary>
            public bool Commit()
            {
                var values = new Dictionary<string, JsonElement>(m_prefs.m_values);
                m_changes.ForEach(change => change(values));
                m_prefs.m_values = values;
                Directory.CreateDirectory(Path.GetDirectoryName(m_prefs.m_path));
                File.WriteAllText(m_prefs.m_path, JsonSerializer.Serialize(values));
                return true;
            }
        }
    }
}
