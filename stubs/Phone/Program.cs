// Stand-in phone: launches Prime Deploy, takes the user's actions from standard input, one a line, and prints the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int at = Array.IndexOf(args, "--data");
            string data = at >= 0 && at + 1 < args.Length ? args[at + 1] : "phone-data";
            // what the app writes to its console goes to the phone's log (standard error), as logcat takes it on Android
            TextWriter screen = Console.Out;
            Console.SetOut(Console.Error);
            var device = new Device(Assembly.Load("AndroidPrimeDeploy"), data);
            device.Launch();
            screen.Write(device.Screen());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                screen.WriteLine("> " + line);
                try
                {
                    Act(device, line);
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is IndexOutOfRangeException || ex is InvalidCastException)
                {
                    screen.WriteLine("! " + ex.Message);
                }
                screen.Write(device.Screen());
                screen.Flush();
            }
            return 0;
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        private static void Act(Device device, string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(w[0].Length).Trim();
            switch (w[0])
            {
                case "screen":
                    device.Idle();
                    break;
                case "type":
                    string[] typed = rest.Split(' ', 2);
                    device.Type(typed[0], typed.Length > 1 ? typed[1] : "");
                    break;
                case "click":
                    device.Click(w[1], w.Length > 2 ? int.Parse(w[2]) : 0);
                    break;
                case "time":
                    string[] time = w[1].Split(':');
                    device.SetTime(int.Parse(time[0]), int.Parse(time[1]));
                    break;
                case "item":
                    device.Item(w[1], int.Parse(w[2]));
                    break;
                case "press":
                    device.Press(rest);
                    break;
                case "back":
                    device.Back();
                    break;
                case "gps":
                    device.Gps(Number(w[1]), Number(w[2]));
                    break;
                case "marker":
                    device.Marker(rest);
                    break;
                case "dragmarker":
                    device.DragMarker(string.Join(' ', w.Skip(1).Take(w.Length - 3)), Number(w[w.Length - 2]), Number(w[w.Length - 1]));
                    break;
                case "mapclick":
                    device.MapClick(Number(w[1]), Number(w[2]));
                    break;
                case "drag":
                    device.Drag(string.Join(' ', w.Skip(1).Take(w.Length - 3)), Number(w[w.Length - 2]), Number(w[w.Length - 1]));
                    break;
                case "bluetooth":
                    device.Bluetooth(w[1] == "on");
                    break;
                case "ble":
                    device.Ble(w[1], w[2], w[3], int.Parse(w[4]));
                    break;
                case "camera":
                    device.Camera(rest);
                    break;
                case "image":
                    device.Image(rest);
                    break;
                case "notify":
                    device.Notify(w.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : ""));
                    break;
                case "open":
                    device.Open();
                    break;
                case "restart":
                    device.Restart();
                    break;
                default:
                    throw new InvalidOperationException("unknown action " + w[0]);
            }
        }
    }
}
