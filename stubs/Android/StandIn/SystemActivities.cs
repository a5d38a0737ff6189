// Stand-in for the phone's own apps that answer the app's system intents: the gallery, the camera and the location settings.
using System;
using System.IO;
using Android.App;
using Android.Content;

namespace StandIn
{
    internal static class SystemActivities
    {
        internal static void Start(Device device, Activity from, Intent intent, int requestCode)
        {
            Intent target = intent.Action == Intent.ActionChooser ? (Intent)intent.Extra(Intent.ExtraIntent) : intent;
            switch (target.Action)
            {
                case Intent.ActionGetContent:
                    Answer(device, from, requestCode, device.ImagePath == null ? null : new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(device.ImagePath)) });
                    break;
                case Android.Provider.MediaStore.ActionImageCapture:
                    var output = (Android.Net.Uri)target.Extra(Android.Provider.MediaStore.ExtraOutput);
                    bool taken = device.ImagePath != null && output?.FilePath != null;
                    if (taken)
                    {
                        File.Copy(device.ImagePath, output.FilePath, true);
                    }
                    Answer(device, from, requestCode, taken ? new Intent() : null);
                    break;
                // Location settings show nothing and send no result back, where Android opens the
                // settings screen.
                case Android.Provider.Settings.ActionLocationSourceSettings:
                    break;
                default:
                    // Throws InvalidOperationException with Android's message, where Android
                    // throws ActivityNotFoundException.
                    throw new InvalidOperationException($"No Activity found to handle Intent {{ act={target.Action} }}");
            }
        }

        // the answer comes back as the app returns to the foreground; no answer is a cancel
        private static void Answer(Device device, Activity from, int requestCode, Intent data)
        {
            if (from == null || requestCode < 0)
            {
                return;
            }
            device.Looper.Post(() => from.OnActivityResult(requestCode, data == null ? Result.Canceled : Result.Ok, data));
        }
    }
}
