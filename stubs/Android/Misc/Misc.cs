// Stand-in for Mono.Android's small pieces: Android.Util, Android.Net.Uri, Android.Provider, Android.Manifest and Android.Resource.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
        }
    }

    // the platform's own resources
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItemActivated1 = 17367062;
        }

        public static class Id
        {
            public const int Text1 = 16908308;
        }
    }
}

namespace Android.Util
{
    public enum LogPriority
    {
        Debug = 3,
        Error = 6
    }

    public static class Log
    {
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            // The message is dropped and 0 returned, whereas Android writes it to the log and
            // returns the number of bytes written.
            return 0;
        }
    }

    public static class Patterns
    {
        public static readonly Java.Util.Regex.Pattern EmailAddress = new Java.Util.Regex.Pattern(
            "[a-zA-Z0-9+._%\\-]{1,256}@[a-zA-Z0-9][a-zA-Z0-9\\-]{0,64}(\\.[a-zA-Z0-9][a-zA-Z0-9\\-]{0,25})+");
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These fixed defaults stand for a 1080 by 1920 screen at density 3, whereas on Android
        /// the values are filled in from the display.
        /// </summary>
        public int HeightPixels { get; set; } = 1920;
        public int WidthPixels { get; set; } = 1080;
        public float Density { get; set; } = 3f;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            return unit == ComplexUnitType.Dip ? value * metrics.Density : value;
        }
    }

    public class SparseArray : Java.Lang.Object
    {
        private readonly SortedDictionary<int, Java.Lang.Object> m_items = new SortedDictionary<int, Java.Lang.Object>();

        public void Put(int key, Java.Lang.Object value) => m_items[key] = value;
        public int Size() => m_items.Count;
        public Java.Lang.Object ValueAt(int index) => m_items.Values.ElementAt(index);
    }

    public class SparseBooleanArray : Java.Lang.Object
    {
        private readonly SortedDictionary<int, bool> m_items = new SortedDictionary<int, bool>();

        public void Put(int key, bool value) => m_items[key] = value;
        public int Size() => m_items.Count;
        public int KeyAt(int index) => m_items.Keys.ElementAt(index);
        public bool Get(int key) => m_items.TryGetValue(key, out bool value) && value;
    }
}

namespace Java.Util.Regex
{
    public sealed class Pattern : Java.Lang.Object
    {
        private readonly System.Text.RegularExpressions.Regex m_regex;

        internal Pattern(string regex)
        {
            m_regex = new System.Text.RegularExpressions.Regex("^(?:" + regex + ")$");
        }

        /// <summary>
        /// The whole input must match, as with Java's matches(), but null is taken as empty here,
        /// whereas Java throws.
        /// </summary>
        public Matcher Matcher(string input) => new Matcher(m_regex.IsMatch(input ?? ""));
    }

    public sealed class Matcher : Java.Lang.Object
    {
        private readonly bool m_matches;

        internal Matcher(bool matches)
        {
            m_matches = matches;
        }

        public bool Matches() => m_matches;
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string m_text;

        private Uri(string text, string filePath)
        {
            m_text = text;
            FilePath = filePath;
        }

        // the file behind a file: or FileProvider content: address
        internal string FilePath { get; }

        internal static Uri ForProvider(string authority, string path)
        {
            return new Uri("content://" + authority + "/files/" + System.IO.Path.GetFileName(path), path);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.AbsolutePath, file.AbsolutePath);
        }

        public override string ToString() => m_text;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}
