/*
 * Lets the user pick a Bluetooth LE device and remembers the choice. OnCreate wires the views,
 * builds the static device adapter that BluetoothScanCallback fills, and asks for location
 * permission. Once permission is granted, Bluetooth is checked or switched on, and ScanForDevices
 * starts a scan that StopScanning ends after the timeout. A tapped row is held in the device
 * field. After a confirmation, the choose button stops the scan, stores the device in Common and
 * in shared preferences, and opens the next screen.
 */
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.Services;
using Java.Util;
using System;
using System.Collections.Generic;
using AndroidPrimeDeploy.Adapters;

namespace AndroidPrimeDeploy.ScreenActivities
{
    [Activity(Label = "Select Bluetooth device", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BluetoothSelectActivity : Activity, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        #region Bluetooth UUIDS 

        UUID SERVICE_UUID = UUID.FromString("0000FEFB-0000-1000-8000-00805F9B34FB");
       

        #endregion Bluetooth UUIDS 

        LinearLayout DeviceListLayout;
        ListView ScannedDevicesListView;
        TextView scanMessageTextView;
        /// <summary>
        /// Static so BluetoothScanCallback can add scan results to it. It is replaced with a new,
        /// empty adapter each time SetUpEvents runs.
        /// </summary>
        public static ScannedDevicesAdapter m_listAdapter;
        TextView DeviceSelected;

        List<ScanFilter> filters = new List<ScanFilter>();
        ScanFilter scanFilter;
        ScanSettings scanSettings;
        Handler m_handler;
        BluetoothLeScanner leScanner;
        /// <summary>
        /// The same callback instance is passed to StartScan and StopScan, because a scan is
        /// stopped by handing back the callback that started it.
        /// </summary>
        BluetoothScanCallback m_scanCallback = new BluetoothScanCallback();
        ProgressBar progressBar;

        /// <summary>
        /// True when the intent carried FromProgPage. A confirmed choice then returns to
        /// ProgramActivity instead of StartActivity.
        /// </summary>
        bool FromProgramLoggerPage;

        /// <summary>
        /// Request code passed to RequestPermissions and matched again in
        /// OnRequestPermissionsResult.
        /// </summary>
        const int RequestLocationId = 0;

        /// <summary>
        /// Device from the last tapped row. It stays null until a row is tapped, which the choose
        /// button checks before going on.
        /// </summary>
        BluetoothDevice device;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.SelectDeviceView);

            var coloredActionBar = new ColorDrawable(Color.ParseColor("#00243b"));
            ActionBar.SetBackgroundDrawable(coloredActionBar);
            TitleColor = Color.ParseColor("#f6f0e1");

            FromProgramLoggerPage = Intent.GetBooleanExtra("FromProgPage", false);

            // SetUpEvents must run before any scan, because it creates the adapter the callback
            // writes to and finds the progress bar ScanForDevices shows. The handler is created
            // before SetupLocationPermissions can lead to a post on it.
            SetUpEvents();
            m_handler = new Handler();

            SetupLocationPermissions();
        }

        void SetupLocationPermissions()
        {     
            // Below Android 6.0 permissions are granted at install, so scanning starts at once.
            // From 6.0 on, fine location is checked at run time and, if it is missing, scanning
            // waits for OnRequestPermissionsResult.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                {
                    string[] PermissionsLocation = {
                        Android.Manifest.Permission.AccessCoarseLocation,
                        Android.Manifest.Permission.AccessFineLocation
                    };

                    RequestPermissions(PermissionsLocation, RequestLocationId);
                }
                else
                {
                    SetupBluetoothPermissionsAndScanning();
                }               
            }
            else
            {
                SetupBluetoothPermissionsAndScanning();
            }           
        }

        void SetupBluetoothPermissionsAndScanning()
        {
            // If the user answers No, no scan starts and the list stays empty until Refresh is
            // pressed, which scans and switches Bluetooth on.
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                //show alert to user to say that they need to turn on bluetooth 

                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this, 0);
                alert.SetTitle("Bluetooth is not enabled");
                alert.SetMessage("This app will turn on bluetooth automatically. Do you wish to continue?");
                alert.SetPositiveButton("Yes", (senderAlert, args) =>
                {
                    // ScanForDevices enables Bluetooth itself when it is off, so Yes only has to
                    // start it.
                    ScanForDevices(5000);
                });

                alert.SetNegativeButton("No", (senderAlert, args) =>
                {
                    //do nothing since user does not want to turn on bluetooth 
                });

                Android.App.Dialog dialog = alert.Create();
                dialog.SetCanceledOnTouchOutside(false);
                dialog.Show();
            }
            else ScanForDevices(5000);
        }

        /// <summary>
        /// Callback called when request location response https://docs.microsoft.com/en-us/xamarin/android/app-fundamentals/permissions
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="permissions"></param>
        /// <param name="grantResults"></param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                // Only the first result is checked, which is coarse location because it comes
                // first in the request array. If it is refused, nothing further happens and no
                // scan runs.
                case RequestLocationId:
                    {
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                            SetupBluetoothPermissionsAndScanning();
                    }
                    break;
            }
        }

        void SetUpEvents()
        {
            var ChooseDeviceBtn = FindViewById<Button>(Resource.Id.ChooseDeviceCloseBtn);
            var BackBtn = FindViewById<Button>(Resource.Id.BackBtn_scan);
            var ExitBtn = FindViewById<Button>(Resource.Id.ExitBtn);
            var RefreshBtn = FindViewById<Button>(Resource.Id.RefreshBtn);
            ScannedDevicesListView = FindViewById<ListView>(Resource.Id.ScannedDevicesListView);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            DeviceListLayout = FindViewById<LinearLayout>(Resource.Id.DeviceListLayout);
            DeviceSelected = FindViewById<TextView>(Resource.Id.DR10DeviceText);


            m_listAdapter = new ScannedDevicesAdapter(this, new List<BluetoothDevice>());
            ScannedDevicesListView.Adapter = m_listAdapter;
            // Single choice lets the ListView keep one checked row, whose count StopScanning reads
            // when it sets the status text.
            ScannedDevicesListView.ChoiceMode = ChoiceMode.Single;
            ScannedDevicesListView.ItemClick += ScannedDevicesListView_ItemClick;

            ChooseDeviceBtn.Click += ChooseDeviceBtn_Click;

            scanMessageTextView = FindViewById<TextView>(Resource.Id.ScanMessageTextView);


            BackBtn.Click += BackBtn_Click;
            ExitBtn.Click += ExitBtn_Click;
            RefreshBtn.Click += RefreshBtn_Click;
        }

        void RefreshBtn_Click(object sender, EventArgs e)
        {
            // Clears the checked row before scanning again; the device field still holds the last
            // tapped device.
            ScannedDevicesListView.ClearChoices();
            ScanForDevices(5000);
        }

        void ChooseDeviceBtn_Click(object sender, EventArgs e)
        {
            if (device == null)
            {
                Common.ShowAlert("Device not selected", "Select a BLE device and try again", this);
                return;
            }

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this,0);
            alert.SetTitle("Pair device?");
            alert.SetMessage("You have chosen " + device.Name + ". Continue?");
            alert.SetPositiveButton("Yes", (senderAlert, args) =>
            {
                // Stops the scan and disposes its filter and settings before leaving, so the
                // callback stops adding to the list.
                StopScanning();

                Common.SelectedBluetoothDevice = device;

                // Saved under the PrimeDeploy preferences, the same file that Common.Logout and
                // BackgroundLoggerLoader use.
                var sharedPreferences = this.GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
                var editor = sharedPreferences.Edit();
                editor.PutString("BluetoothDeviceAddress", device.Address);
                editor.PutString("BluetoothName", device.Name);
                editor.Commit();

                if (FromProgramLoggerPage)
                {
                    var programActivityIntent = new Intent(this, typeof(ProgramActivity));
                    // The DMA id and name this screen received are passed on unchanged to
                    // ProgramActivity.
                    var DMA_ID = Intent.GetStringExtra("DMA_ID");
                    var DMA_NAME = Intent.GetStringExtra("DMA_NAME");

                    programActivityIntent.PutExtra("DMA_ID", DMA_ID);
                    programActivityIntent.PutExtra("DMA_NAME", DMA_NAME);

                    StartActivity(programActivityIntent);
                }
                else
                {
                    var StartActivityIntent = new Intent(this, typeof(StartActivity));
                    StartActivity(StartActivityIntent);
                }

            });

            alert.SetNegativeButton("No", (senderAlert, args) =>
            {
                //do nothing 
            });

            Android.App.Dialog dialog = alert.Create();
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();

            // Show does not block, so this clears the checked row at once, before the user
            // answers; device still holds the choice.
            ScannedDevicesListView.ClearChoices();
        }

        void ExitBtn_Click(object sender, EventArgs e)
        {
            // Sends the whole task to the background instead of finishing this activity.
            MoveTaskToBack(true);
        }

        void BackBtn_Click(object sender, EventArgs e)
        {
            this.OnBackPressed();    
        }
  
        void ScannedDevicesListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var position = e.Position;
            // The row is highlighted, and the device at the same adapter position becomes the
            // pending choice.
            SetSelectedItemColour(position);
            device = m_listAdapter[position];
        }

        void ScanForDevices(int timeout = 5000)
        {
            // A new filter and settings are built on every call because StopScanning disposes
            // both.
            scanFilter = new ScanFilter.Builder().SetServiceUuid(new Android.OS.ParcelUuid(SERVICE_UUID)).Build();
            scanSettings = new ScanSettings.Builder().SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency).Build();

            progressBar.Visibility = ViewStates.Visible;

            using (var adapter = BluetoothAdapter.DefaultAdapter)
            {
                if (adapter.IsEnabled)
                {
                    leScanner = adapter.BluetoothLeScanner;

                    // Results keep arriving in m_scanCallback until StopScanning passes the same
                    // callback to StopScan.
                    leScanner.StartScan(filters, scanSettings, m_scanCallback);

                    Action action = () =>
                    {
                        StopScanning();
                    };

                   // The stop is posted on the UI handler; with the default timeout it runs 5000
                   // ms after the scan starts.
                   m_handler.PostDelayed(action, timeout);
                }
                else
                {
                    //bluetooth turns on a moment after enable returns, so the scan is tried again then
                    adapter.Enable();
                    // Each retry runs the whole method again, rebuilding filter and settings and
                    // showing the progress bar, until the adapter reports enabled.
                    m_handler.PostDelayed(() => ScanForDevices(timeout), 1000);
                }
            }
        }

        void StopScanning()
        {
            // Assumes ScanForDevices has already set leScanner, scanSettings and scanFilter. The
            // objects disposed here are rebuilt by the next ScanForDevices.
            leScanner.StopScan(m_scanCallback);
            scanSettings.Dispose();
            scanFilter.Dispose();

            progressBar.Visibility = ViewStates.Gone;

            // The status text is set 3000 ms after the stop, so it reflects the list count at that
            // later moment.
            var handler = new Handler();

            Action action = () =>
            {
                if (m_listAdapter.Count > 0)
                {
                    // "Ready" is shown only while no row is checked; the dark colour is set
                    // whenever any device was found.
                    if (ScannedDevicesListView.CheckedItemCount == 0)
                    {
                        scanMessageTextView.Text = "Ready";
                    }
                    
                    scanMessageTextView.SetTextColor(Color.ParseColor("#00243b"));
                }
                else
                {
                    scanMessageTextView.Text = "Unable to discover BLE devices. Check to see if location is enabled on this device";
                    scanMessageTextView.SetTextColor(Color.ParseColor("#e74139"));
                }
            };

            handler.PostDelayed(action, 3000);
        }

        void SetSelectedItemColour(int position)
        {
            // ListView keeps views only for visible rows, so child i shows adapter position i +
            // FirstVisiblePosition. With the first visible row at 3, position 5 is child 2. Rows
            // outside the view are not recoloured here.
            for (int i = 0; i < ScannedDevicesListView.ChildCount; i++)
            {
                if (position == i + ScannedDevicesListView.FirstVisiblePosition)
                {
                    ScannedDevicesListView.GetChildAt(i).SetBackgroundColor(Color.ParseColor("#005387"));
                }
                else
                {
                    ScannedDevicesListView.GetChildAt(i).SetBackgroundColor(Color.Transparent);
                }
            }
        }
    }
}
