// Stand-in for the phone's display: prints what the app shows, as text.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Android.Gms.Maps;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    internal static class ScreenPrinter
    {
        internal static string Print(Device device)
        {
            var s = new StringBuilder();
            if (device.Crash != null)
            {
                s.AppendLine("Prime Deploy has stopped: " + device.Crash);
            }
            Activity top = device.Top;
            if (top == null)
            {
                s.AppendLine("Prime Deploy is not running");
            }
            else if (device.Background)
            {
                s.AppendLine($"Prime Deploy is in the background ({top.GetType().Name})");
            }
            else
            {
                s.Append("== " + top.GetType().Name);
                if (!top.NoTitle)
                {
                    s.Append($" \"{top.Title}\"");
                    if (!string.IsNullOrEmpty(top.SubtitleText))
                    {
                        s.Append($" / \"{top.SubtitleText}\"");
                    }
                }
                s.AppendLine();
                View(device, s, top.ContentView, "  ");
                foreach (Dialog dialog in top.Dialogs.Where(d => d.Shown))
                {
                    Dialog(device, s, dialog);
                }
                foreach (Activity below in device.Stack.Take(device.Stack.Count - 1))
                {
                    foreach (Dialog dialog in below.Dialogs.Where(d => d.Shown && d is IAlert))
                    {
                        s.AppendLine($"(behind, over {below.GetType().Name}) alert \"{dialog.TitleText}\": {((IAlert)dialog).Message}");
                    }
                }
            }
            foreach (string alert in device.ClosedAlerts)
            {
                s.AppendLine("(closed with its screen) alert " + alert);
            }
            device.ClosedAlerts.Clear();
            if (device.Toasts.Count > 0)
            {
                s.AppendLine("toasts: " + string.Join(" | ", device.Toasts));
                device.Toasts.Clear();
            }
            if (device.TopicSet.Count > 0)
            {
                s.AppendLine("topics: " + string.Join(", ", device.TopicSet));
            }
            return s.ToString();
        }

        private static void Dialog(Device device, StringBuilder s, Dialog dialog)
        {
            if (dialog is TimePickerDialog picker)
            {
                s.AppendLine($"-- time picker {picker.Hour:00}:{picker.Minute:00}");
                return;
            }
            s.Append("-- dialog");
            if (dialog.TitleText != null)
            {
                s.Append($" \"{dialog.TitleText}\"");
            }
            s.AppendLine();
            if (dialog is IAlert alert)
            {
                if (alert.Message != null)
                {
                    s.AppendLine("  " + alert.Message);
                }
                s.AppendLine("  " + string.Join(" ", alert.ButtonTexts.Select(b => $"[{b}]")));
            }
            View(device, s, dialog.ContentView, "  ");
        }

        private static void View(Device device, StringBuilder s, View view, string indent)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            string id = view.Id == 0 ? null : device.Resources.NameOf("Id", view.Id);
            var line = new List<string>();
            if (id != null)
            {
                line.Add(id);
            }
            line.Add(view.GetType().Name);
            if (view is TextView text)
            {
                bool hidden = text.TransformationMethod is Android.Text.Method.PasswordTransformationMethod;
                if (text.Text.Length > 0 || text is EditText)
                {
                    line.Add("\"" + (hidden ? new string('•', text.Text.Length) : text.Text) + "\"" + (hidden ? " (hidden)" : ""));
                }
                if (text.CompoundDrawableLeft != 0)
                {
                    line.Add("icon " + device.Resources.NameOf("Drawable", text.CompoundDrawableLeft));
                }
            }
            if (view is CompoundButton check)
            {
                line.Add(check.Checked ? "[x]" : "[ ]");
            }
            if (view is ImageView image && image.Bitmap != null)
            {
                line.Add($"image {image.Bitmap.Width}x{image.Bitmap.Height}");
            }
            if (view.BackgroundResource != 0)
            {
                line.Add("(" + device.Resources.NameOf("Drawable", view.BackgroundResource) + ")");
            }
            if (!view.Enabled)
            {
                line.Add("disabled");
            }
            bool named = id != null || (view is TextView t && t.Text.Length > 0) || view is ImageView;
            if (named && !(view is ListView))
            {
                s.AppendLine(indent + string.Join(" ", line));
            }
            if (view is ListView list)
            {
                s.AppendLine($"{indent}{string.Join(" ", line.Take(2))}: {list.ChildCount} rows" + (list.Checked.Any() ? ", checked " + string.Join(",", list.Checked) : ""));
                for (int i = 0; i < list.ChildCount; i++)
                {
                    s.AppendLine($"{indent}  [{i}]" + (list.Checked.Contains(i) ? "*" : ""));
                    View(device, s, list.GetChildAt(i), indent + "    ");
                }
                return;
            }
            if (view is MapHost map)
            {
                Map(device, s, map.Map, indent + "  ");
            }
            foreach (View child in view.ChildViews)
            {
                View(device, s, child, named ? indent + "  " : indent);
            }
        }

        private static void Map(Device device, StringBuilder s, GoogleMap map, string indent)
        {
            s.AppendLine($"{indent}camera {map.Projection.Target} zoom {map.Projection.Zoom.ToString("0.#", CultureInfo.InvariantCulture)}");
            foreach (var marker in map.Markers)
            {
                s.AppendLine($"{indent}marker \"{marker.Title ?? marker.Tag?.ToString()}\" {marker.Position} {device.Resources.NameOf("Drawable", marker.IconResource) ?? "default"}" + (marker.Draggable ? " draggable" : ""));
            }
            foreach (var line in map.Polylines)
            {
                s.AppendLine($"{indent}line " + string.Join(" - ", line.Points));
            }
        }
    }
}
