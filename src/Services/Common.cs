/*
 * Static helpers shared by the screens: one-button alert dialogs, a best-effort current position,
 * logout, and the Bluetooth device chosen on the selection screen. The alert helpers differ only
 * in whether their text comes as strings or resource ids, and in which dialog builder they use.
 * ShowNoNetworkAlertMessage picks between them.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Support.V7.App;
using System.Collections.Generic;
using System.Linq;
using Firebase.Messaging;

namespace AndroidPrimeDeploy.Services
{
    public static class Common
    {
        /// <summary>
        /// Set when the user confirms a device on BluetoothSelectActivity; null until then.
        /// </summary>
        public static BluetoothDevice SelectedBluetoothDevice;

        public static void ShowAlert(string title, string message, Context context)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(context);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton("Ok", (senderAlert, args) =>
            {
                //do nothing 
            });

            Android.App.Dialog dialog = alert.Create();
            dialog.Show();
        }

        public static void ShowAlert(int titleID, int messageID, Context context)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(context);
            alert.SetTitle(titleID);
            alert.SetMessage(messageID);
            alert.SetPositiveButton("Ok", (senderAlert, args) =>
            {
                //do nothing 
            });

            Android.App.Dialog dialog = alert.Create();
            dialog.Show();
        }

        public static void ShowApp7Alert(string title, string message, Context context)
        {
            // Uses the support-library builder with the AppCompat dialog style, unlike the
            // framework builder in ShowAlert.
            var alert = new AlertDialog.Builder(context, Resource.Style.AppCompatAlertDialogStyle);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton("Ok", (senderAlert, args) =>
            {
                //do nothing 
            });

            Android.App.Dialog dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// App7Theme only chooses which dialog style is used; the message is the same.
        /// </summary>
        public static void ShowNoNetworkAlertMessage(Context context, bool App7Theme = false)
        {
            if (App7Theme)
            {
                ShowApp7Alert("No network connection", "Check that your wifi or mobile data is switched on.", context);
            }
            else
            {
                ShowAlert("No network connection", "Check that your wifi or mobile data is switched on.", context);
            }      
        }

        /// <summary>
        /// Returns a last known position, never a live fix. (0, 0) stands for no position,
        /// including when any step throws.
        /// </summary>
        public static LatLng GetCurrentPosition(Android.App.Activity activity)
        {
            
            try
            {
                LocationManager locManager = (LocationManager)activity.GetSystemService(Context.LocationService);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.M && activity.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                {
                    string[] PermissionsLocation = {
                        Android.Manifest.Permission.AccessCoarseLocation,
                        Android.Manifest.Permission.AccessFineLocation
                    };

                    // The permission request is asynchronous, so the lookup below runs at once
                    // without it; if that throws, the catch returns (0, 0).
                    activity.RequestPermissions(PermissionsLocation, 0);
                }


                // GPS is tried first. If it has no last fix, each enabled provider is tried in
                // order and the first non-null location wins.
                var locationQuery = locManager.GetLastKnownLocation("gps");
                if (locationQuery == null)
                {
                    List<string> locationProviders = locManager.GetProviders(true).ToList();

                    foreach (string provider in locationProviders)
                    {
                        var loc = locManager.GetLastKnownLocation(provider);
                        if (loc != null)
                        {
                            locationQuery = loc;
                            break;
                        }
                    }
                }

                if (locationQuery != null)
                {
                    return new LatLng(locationQuery.Latitude, locationQuery.Longitude);
                }
                else return new LatLng(0, 0);
            }
            catch
            {
                return new LatLng(0, 0);
            }
        }

        public static void Logout(Context context)
        {
            // Unsubscribes before TechnicianID is reset, because both topic names are built from
            // it: the id followed by -deploy and by -signaltest.
            FirebaseMessaging.Instance.UnsubscribeFromTopic(DMAManger.GetInstance().TechnicianID + "-" + "deploy");
            FirebaseMessaging.Instance.UnsubscribeFromTopic(DMAManger.GetInstance().TechnicianID + "-" + "signaltest");
            var sharedPreferences = context.GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            var editor = sharedPreferences.Edit();
            // LoggedIn is set to false and the stored ids are removed; Commit writes them at once.
            editor.PutBoolean("LoggedIn", false);
            editor.Remove("TechnicianID");
            editor.Remove("UserID");
            editor.Commit();

            DMAManger.GetInstance().TechnicianID = System.Guid.Empty;
            DMAManger.GetInstance().UserID = System.Guid.Empty;

            // MainActivity is started on top; the calling activity is not finished here.
            var intent = new Intent(context, typeof(MainActivity));
            context.StartActivity(intent);
        }
    }
}
