/*
 * Shows the loggers of one DMA on a Google map and lets a technician select them, move them by
 * dragging a marker or by a GPS reading, deploy loggers that have no position by dragging their
 * name labels onto the map, and attach or view pictures. OnCreate reads the DMA extras and
 * requests the map; OnMapReady starts the logger load, PostLoggerLoad builds markers and labels,
 * and once location permission is settled PositionMarkersAndAddMapFunctionality frames the camera
 * and attaches the marker handlers. Background tasks are handed this activity, and the internal
 * Post methods take their results and update the map or reload it. Selection state lives in
 * selectedMarker and selectedLoggerDetails, which most logger buttons read.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;
using System;
using AndroidPrimeDeploy.Data_Models;
using Android.Gms.Maps;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using AndroidPrimeDeploy.Services;
using Android.Locations;
using Android.Support.V7.App;
using AndroidPrimeDeploy.BackgroundAPITasks;
using Android.Content.PM;
using Android.Graphics;
using Android.Provider;
using Android.Support.V4.App;
using Android.Net;
using Android.Support.V4.Content;
using Android.Runtime;
using System.IO;
using Java.IO;
using Result = Android.App.Result;

namespace AndroidPrimeDeploy.ScreenActivities
{
    /// <summary>
    /// The activity serves as the map-ready callback, so the map arrives in OnMapReady, and as the
    /// location listener that SetGPSBtn_Click registers for location updates.
    /// </summary>
    [Activity(Label = "Deploy loggers", Theme = "@style/ValmebexMapTheme", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden)]
    public class DeployActivity : AppCompatActivity, IOnMapReadyCallback, ILocationListener
    {
        /// <summary>
        /// Null until OnMapReady runs; every method that touches the map runs after that callback,
        /// through the logger load it starts.
        /// </summary>
        GoogleMap m_map;
        /// <summary>
        /// Set by FindMapLocation; a position of exactly (0, 0) is read as "no position" and stops
        /// map setup.
        /// </summary>
        LatLng m_positionStart;
        RelativeLayout mapLayout;
        /// <summary>
        /// Replaced as a whole by PostLoggerLoad; entries are found by Id throughout, and marker
        /// tags and label view ids carry that Id.
        /// </summary>
        List<DeployLogger> Loggers = new List<DeployLogger>();
        int m_DMAID;
        /// <summary>
        /// Filled only through AddLoggerToMap, so every entry has the logger Id as Tag and the
        /// logger Name as Title; serial search matches on Title and camera framing uses all
        /// positions.
        /// </summary>
        List<Marker> MapMarkers = new List<Marker>();
        /// <summary>
        /// Set together with selectedLoggerDetails by SetMarkerAsSelected or SetUpNotifiedLogger,
        /// and cleared together when the selected marker is clicked again; the logger button bar is
        /// made visible only when a marker gets selected.
        /// </summary>
        Marker selectedMarker;
        Button ViewLoggerButton;
        Button LoggerNoteButton;
        Button CreateDeploymentButton;
        DeployLogger selectedLoggerDetails;
        Button SetGPSBtn;
        string m_Name;
        /// <summary>
        /// Logger Id text from the SelectedLogger extra; SetUpNotifiedLogger consumes it once and
        /// resets it to an empty string after selecting that logger.
        /// </summary>
        string NotifiedLogger = "";
        LocationManager locationManager;
        Button BackBtn;
        LinearLayout searchLayout;
        LinearLayout loggerButtonLayout;
        /// <summary>
        /// Request codes for permission requests, told apart in OnRequestPermissionsResult: 0 leads
        /// to map positioning, 1 re-runs the GPS button.
        /// </summary>
        const int RequestLocationId = 0;
        const int RequestGPSLocationId = 1;
        /// <summary>
        /// Shown while waiting for the first location reading and hidden in OnLocationChanged, or
        /// dismissed at once when a permission has to be requested first.
        /// </summary>
        Dialog m_ProgressDialog;
        /// <summary>
        /// The name label currently being long-pressed and dragged; its view Id is the logger Id,
        /// which the drop handler and PostDeployment rely on.
        /// </summary>
        TextView DraggedTextView;
        /// <summary>
        /// Request codes for OnActivityResult: gallery pick versus camera capture.
        /// </summary>
        public static readonly int PickImageId = 1000;
        public static readonly int TakePictureID = 1001;
        const int CameraPermission = 1002;
        /// <summary>
        /// Written by CapturePicture before the camera starts and read back when the TakePictureID
        /// result arrives, so the camera output can be uploaded.
        /// </summary>
        string currentPhotoPath;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.CustomMap);
            string DMAID = Intent.GetStringExtra("DMA_ID");
            // Convert.ToInt32 turns a missing (null) DMA_ID extra into 0 and throws
            // FormatException on non-numeric text.
            m_DMAID = System.Convert.ToInt32(DMAID);
            m_Name = Intent.GetStringExtra("DMA_NAME");
            SupportActionBar.Title = m_Name;
            TitleColor = Color.ParseColor("#f6f0e1");
            NotifiedLogger = Intent.GetStringExtra("SelectedLogger");
            // The Error extra only raises an alert; loading the map and loggers still goes ahead.
            bool error = Intent.GetBooleanExtra("Error", false);
            if (error)
            {
                AndroidPrimeDeploy.Services.Common.ShowApp7Alert("Cannot access logger", "DMA was not assigned to logged in technician", this);
            }

            // Initializing the map fragment
            MapFragment mapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
            // GetMapAsync calls OnMapReady later, which starts the logger load; SetUpEvents wires
            // the buttons now, before any logger data exists.
            mapFragment.GetMapAsync(this);
            SetUpEvents();
        }
        protected override void OnRestart()
        {
            // Reads the LoggedIn flag from the PrimeDeploy shared preferences; when it is false or
            // absent, MainActivity is started on top of this one.
            ISharedPreferences prefs = GetSharedPreferences("PrimeDeploy", FileCreationMode.Private);
            bool LoggedIn = prefs.GetBoolean("LoggedIn", false);
            if (!LoggedIn)
            {
                // Go to main activity, user is not logged in
                Android.Content.Intent intent = new Android.Content.Intent(this, typeof(MainActivity));
                StartActivity(intent);
                base.OnRestart();
            }
            else
            {
                base.OnRestart();
            }

        }
        public void OnMapReady(GoogleMap googleMap)
        {
            // Keeps the map and only then starts loading loggers, since markers need a map to be
            // added to.
            m_map = googleMap;
            CreateLoggers();
        }
        void PositionMarkersAndAddMapFunctionality()
        {
            // The start point comes from the first placed logger or the device position; if it is
            // (0, 0) the method returns before attaching marker handlers or enabling the map
            // controls.
            m_positionStart = FindMapLocation();
            // Moving CameraPosition to given coordinates 
            if (m_positionStart.Latitude == 0 && m_positionStart.Longitude == 0)
            {
                return;
            }
            // With at least one marker the camera is fitted to all of them; with none it just
            // centres on the start point at zoom 14.
            if (MapMarkers.Count > 0)
            {
                LatLngBounds.Builder builder = new LatLngBounds.Builder();
                foreach (Marker marker in MapMarkers)
                {
                    builder.Include(marker.Position);
                }

                LatLngBounds bounds = builder.Build();
                // The camera first centres on the start point at zoom 0, then moves to the bounds
                // with 120 pixels of padding; if the bounds move throws, it falls back to zoom 5
                // on the start point.
                m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(m_positionStart, 0));
                var cu = CameraUpdateFactory.NewLatLngBounds(bounds, 120);
                try
                {
                    m_map.MoveCamera(cu);
                }
                catch
                {
                    m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(m_positionStart, 5));
                }
            }
            else
            {
                m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(m_positionStart, 14));
            }

            // Marker click and drag-end handling only exist once this method has got past the (0,
            // 0) check.
            m_map.MarkerDragEnd += M_map_MarkerDragEnd;
            m_map.MarkerClick += M_map_MarkerClick;

            //Show the current location in Google Map
            m_map.MyLocationEnabled = true;

            //Show the zoom and current location control control
            m_map.UiSettings.MyLocationButtonEnabled = true;
            m_map.UiSettings.CompassEnabled = true;
            m_map.UiSettings.MapToolbarEnabled = true;
            m_map.UiSettings.ZoomControlsEnabled = true;
            // Runs last because it needs MapMarkers filled and the search and button layouts found
            // by SetUpEvents.
            SetUpNotifiedLogger();
        }

        /// <summary>
        /// Clicking the selected marker again deselects it: the small icon is restored, the camera
        /// zooms out to 14, selection is cleared and the search bar replaces the logger buttons;
        /// any other marker goes to SetMarkerAsSelected.
        /// </summary>
        private void M_map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            if (selectedMarker != null && e.Marker.Tag == selectedMarker.Tag)
            {
                if (selectedLoggerDetails != null)
                {
                    // Signal counts only when the logger sent data today; otherwise 0 is used,
                    // which SetIconForMarker shows as the blue icon.
                    int signal = 0;
                    if (selectedLoggerDetails.DataSentToday)
                    {
                        signal = selectedLoggerDetails.Signal;
                    }
                    SetIconForMarker(selectedMarker, signal, selectedLoggerDetails.Decommissioned);
                }
                m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(selectedMarker.Position, 14));
                selectedMarker = null;
                selectedLoggerDetails = null;
                SupportActionBar.Subtitle = "Total loggers : " + Loggers.Count.ToString();
                loggerButtonLayout.Visibility = ViewStates.Gone;
                searchLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                SetMarkerAsSelected(e.Marker);
            }
        }

        /// <summary>
        /// Runs after a marker drag; the dialog decides whether the new position is saved or the
        /// marker is put back.
        /// </summary>
        private void M_map_MarkerDragEnd(object sender, GoogleMap.MarkerDragEndEventArgs e)
        {
            LatLng pos = e.Marker.Position;
            Android.Support.V7.App.AlertDialog.Builder builder;
            builder = new Android.Support.V7.App.AlertDialog.Builder(this, 0);
            builder.SetTitle("Update logger position");
            builder.SetMessage("The Logger location has changed, would you like to update the current position of this logger?");

            builder.SetPositiveButton("Yes", (senderAlert, args) =>
            {
                // The deployment Id is found by matching the marker tag to a logger Id; the task
                // is given false, so PostLoggerPositionUpdate recreates the activity on success
                // and the map reloads from the server.
                long deploymentID = Loggers.Find(p => p.Id == (long)e.Marker.Tag).DeploymentId;
                APILoggerPosition position = new APILoggerPosition(deploymentID, pos.Latitude, pos.Longitude, DMAManger.GetInstance().UserID, (long)e.Marker.Tag);
                UpdateLoggerPosTask task = new UpdateLoggerPosTask(this, false, 0, 0);
                task.Execute(position);
            });
            builder.SetNegativeButton("No", (senderAlert, args) =>
            {
                // Declining moves the marker back to the position still stored in the logger,
                // which the drag did not change.
                DeployLogger selectedLogger = Loggers.Find(p => p.Id == System.Convert.ToInt32(e.Marker.Tag));
                e.Marker.Position = new LatLng(selectedLogger.Latitude, selectedLogger.Longitude);
            });

            Dialog diag = builder.Create();
            diag.Show();

        }

        /// <summary>
        /// Receives the drag events started by TextView_LongClick on the name labels.
        /// </summary>
        private void MapLayout_Drag(object sender, View.DragEventArgs e)
        {
            if (e.Event.Action == DragAction.Started)
            {
                mapLayout.Invalidate();
            }
            else if (e.Event.Action == DragAction.Drop)
            {
                // The drop point's x and y are turned into a map coordinate through the map
                // projection.
                int x = Convert.ToInt32(e.Event.GetX());
                int y = Convert.ToInt32(e.Event.GetY());
                LatLng clickedPos = m_map.Projection.FromScreenLocation(new Android.Graphics.Point(x, y));
                int LoggerID = DraggedTextView.Id;
                DeployLogger selectedLogger = Loggers.Find(p => p.Id == LoggerID);
                // Deploys only loggers whose stored latitude and longitude are both exactly 0 and
                // whose Id is not 1; any other drop does nothing.
                if (selectedLogger != null && selectedLogger.Id != 1 && selectedLogger.Latitude == 0 && selectedLogger.Longitude == 0)
                {
                    // Create deployment with position
                    APIDeploymentCreate deploy = new APIDeploymentCreate
                    {
                        LoggerID = selectedLogger.Id,
                        Latitude = clickedPos.Latitude,
                        Longitude = clickedPos.Longitude,
                        UserID = DMAManger.GetInstance().UserID,
                        CurrentDateTime = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"),
                    };

                    // Start a task to carry out the deployment and load marker on the map
                    CreateDeploymentTask task = new CreateDeploymentTask(this, selectedLogger.Id, clickedPos);
                    // The task gets the logger Id and drop position, so PostDeployment takes its
                    // new-deployment branch and adds a marker there.
                    task.Execute(deploy);
                }
            }
            else if (e.Event.Action == DragAction.Exited)
            {
                // On exit the label colour is reset and its long-click handler is removed before
                // being added again, so it stays attached exactly once.
                DraggedTextView.SetBackgroundColor(Android.Graphics.Color.White);
                DraggedTextView.LongClick -= TextView_LongClick;
                DraggedTextView.LongClick += TextView_LongClick;
                mapLayout.Invalidate();
            }
        }

        /// <summary>
        /// Markers are draggable, tagged with the logger Id and titled with its Name; the default
        /// icon stays until SetIconForMarker is called.
        /// </summary>
        Marker AddLoggerToMap(DeployLogger logger, LatLng pos)
        {
            Marker m = m_map.AddMarker(new MarkerOptions().SetPosition(pos));
            m.Title = logger.Name;
            m.Tag = logger.Id;
            m.Draggable = true;
            MapMarkers.Add(m);
            return m;
        }
        void CreateLoggers()
        {
            // The request carries the DMA id, the technician and user ids held by DMAManger, and
            // the local time in dd/MM/yyyy HH:mm:ss form.
            APIDMAID dmaID = new APIDMAID(m_DMAID, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);
            dmaID.Today = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            GetDMALoggersTask task = new GetDMALoggersTask(this);
            task.Execute(dmaID);

        }

        void SetUpEvents()
        {
            // Finds the views of the CustomMap layout and attaches handlers; views used later are
            // kept in fields, the others only get a handler.
            mapLayout = FindViewById<RelativeLayout>(Resource.Id.mapLayout);
            mapLayout.Drag += MapLayout_Drag;
            Button RefreshLoggersBtn = FindViewById<Button>(Resource.Id.RefreshLoggersBtn);
            RefreshLoggersBtn.Click += RefreshLoggersBtn_Click;
            ImageButton FindSerialButton = FindViewById<ImageButton>(Resource.Id.FindSerialButton);
            FindSerialButton.Click += FindSerialButton_Click;

            LoggerNoteButton = FindViewById<Button>(Resource.Id.LoggerNoteButton);
            LoggerNoteButton.Click += LoggerNoteButton_Click;

            CreateDeploymentButton = FindViewById<Button>(Resource.Id.CreateDeploymentButton);
            CreateDeploymentButton.Click += CreateDeploymentButton_Click;

            ViewLoggerButton = FindViewById<Button>(Resource.Id.ViewLoggerButton);
            ViewLoggerButton.Click += ViewLoggerButton_Click;

            SetGPSBtn = FindViewById<Button>(Resource.Id.SetGPSBtn);
            SetGPSBtn.Click += SetGPSBtn_Click;

            searchLayout = FindViewById<LinearLayout>(Resource.Id.searchLayout);
            loggerButtonLayout = FindViewById<LinearLayout>(Resource.Id.loggerButtonLayout);

            Button UpLoadImageBtn = FindViewById<Button>(Resource.Id.UpLoadImageBtn);
            UpLoadImageBtn.Click += UpLoadImageBtn_Click;

            Button ViewImageBtn = FindViewById<Button>(Resource.Id.ViewImageBtn);
            ViewImageBtn.Click += ViewImageBtn_Click;

            Button CameraBtn = FindViewById<Button>(Resource.Id.CameraBtn);
            CameraBtn.Click += CameraBtn_Click;

            BackBtn = FindViewById<Button>(Resource.Id.BackBtn);
            BackBtn.Click += BackBtn_Click;

            Button ProgramBtn = FindViewById<Button>(Resource.Id.ProgramBtn);
            ProgramBtn.Click += ProgramBtn_Click;

            Button DashBoardBtn = FindViewById<Button>(Resource.Id.DashboardBtn);
            DashBoardBtn.Click += DashboardBtn_Click;

            Button ExitBtn = FindViewById<Button>(Resource.Id.ExitBtn);
            ExitBtn.Click += ExitBtn_Click;
        }

        /// <summary>
        /// Re-deploys the selected logger at its currently stored position after confirmation.
        /// </summary>
        void CreateDeploymentButton_Click(object sender, EventArgs e)
        {
            Android.Support.V7.App.AlertDialog.Builder builder;
            builder = new Android.Support.V7.App.AlertDialog.Builder(this, 0);
            builder.SetTitle("Create new deployment?");
            // Reads selectedLoggerDetails, which is set whenever the logger button bar has been
            // made visible by a selection.
            builder.SetMessage("Last deployment for this logger was on the " + selectedLoggerDetails.DeploymentDate + ". Do you wish to create a new deployment record for this logger? This will update the deployment date and position of the logger");

            builder.SetPositiveButton("Create deployment", (senderAlert, args) =>
            {
                APIDeploymentCreate deploy = new APIDeploymentCreate
                {
                    LoggerID = selectedLoggerDetails.Id,
                    Latitude = selectedLoggerDetails.Latitude,
                    Longitude = selectedLoggerDetails.Longitude,
                    UserID = DMAManger.GetInstance().UserID,
                    CurrentDateTime = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"),
                };
                LatLng pos = new LatLng(selectedLoggerDetails.Latitude, selectedLoggerDetails.Longitude);
                // LoggerId 0 tells PostDeployment this is an update of an existing logger rather
                // than a new placement.
                CreateDeploymentTask task = new CreateDeploymentTask(this, 0, pos);
                task.Execute(deploy);
            });
            builder.SetNegativeButton("Cancel", (senderAlert, args) =>
            {
                // Do nothing
            });
            Dialog diag = builder.Create();
            // Touching outside does not close the dialog, so one of its buttons has to be chosen.
            diag.SetCanceledOnTouchOutside(false);
            diag.Show();
        }

        void DashboardBtn_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(DMAListActvity));
            // Opens the DMA list with JustSurveyDMAs set to false.
            intent.PutExtra("JustSurveyDMAs", false);
            StartActivity(intent);
        }

        void ProgramBtn_Click(object sender, EventArgs e)
        {
            Intent newActivity = new Intent(this, typeof(ProgramActivity));
            // Passes the DMA id as a string and the DMA name under the DMA_ID and DMA_NAME keys.
            newActivity.PutExtra("DMA_ID", m_DMAID.ToString());
            newActivity.PutExtra("DMA_NAME", m_Name.ToString());
            StartActivity(newActivity);
        }

        void LoggerNoteButton_Click(object sender, EventArgs e)
        {
            Intent newActivity = new Intent(this, typeof(LoggerNotesActvity));
            // Sends the selected logger's Id, its Name as Serial, and the DMA id as an int.
            newActivity.PutExtra("LoggerID", selectedLoggerDetails.Id);
            newActivity.PutExtra("Serial", selectedLoggerDetails.Name);
            newActivity.PutExtra("DMAID", m_DMAID);
            StartActivity(newActivity);
        }

        /// <summary>
        /// Preselects the logger named in the SelectedLogger extra once markers exist.
        /// </summary>
        void SetUpNotifiedLogger()
        {
            if (NotifiedLogger != null && NotifiedLogger != "")
            {
                // int.Parse throws on text that is not an integer.
                int loggerid = int.Parse(NotifiedLogger);
                // Matches by comparing the marker tag's text with the id's text, so "42" matches a
                // marker tagged 42.
                selectedMarker = MapMarkers.Find(p => p.Tag.ToString() == loggerid.ToString());


                // A logger without a marker, such as one shown only as a draggable label, is not
                // selected and NotifiedLogger is left unchanged.
                if (selectedMarker != null)
                {
                    selectedLoggerDetails = Loggers.Find(p => p.Id == loggerid);
                    int signal = 0;
                    if (selectedLoggerDetails.DataSentToday)
                    {
                        signal = selectedLoggerDetails.Signal;
                    }
                    SetIconForMarker(selectedMarker, signal, selectedLoggerDetails.Decommissioned, true);
                    LatLng pos = new LatLng(selectedLoggerDetails.Latitude, selectedLoggerDetails.Longitude);
                    m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(pos, 16));

                    // Cleared so the preselection happens only once.
                    NotifiedLogger = "";
                    searchLayout.Visibility = ViewStates.Gone;
                    loggerButtonLayout.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Puts the selected marker back to its small icon; it also overwrites
        /// selectedLoggerDetails, which SetMarkerAsSelected then sets again for the new marker.
        /// </summary>
        void UnselectSelectedMarker(Marker marker)
        {
            selectedLoggerDetails = Loggers.Find(p => p.Id == System.Convert.ToInt32(marker.Tag));
            if (selectedLoggerDetails != null)
            {
                int signal = 0;
                if (selectedLoggerDetails.DataSentToday)
                {
                    signal = selectedLoggerDetails.Signal;
                }
                // Only called with selectedMarker, so the looked-up logger and the marker being
                // re-iconed are the same.
                SetIconForMarker(selectedMarker, signal, selectedLoggerDetails.Decommissioned, false);
            }
        }

        /// <summary>
        /// Handles three cases: nothing selected, the same marker again, or a different marker,
        /// which first unselects the old one.
        /// </summary>
        void SetMarkerAsSelected(Marker marker)
        {
            bool setSubToSelected = false;
            if (selectedMarker == null)
            {
                selectedMarker = marker;
                SupportActionBar.Subtitle = "Logger selected: " + selectedMarker.Title;
                setSubToSelected = true;
            }
            else if (marker == selectedMarker)
            {
                setSubToSelected = false;
                SupportActionBar.Subtitle = "Total loggers : " + Loggers.Count.ToString();
            }
            else
            {
                UnselectSelectedMarker(selectedMarker);
                selectedMarker = marker;
                SupportActionBar.Subtitle = "Logger selected: " + selectedMarker.Title;
                setSubToSelected = true;
            }
            selectedLoggerDetails = Loggers.Find(p => p.Id == System.Convert.ToInt32(selectedMarker.Tag));
            if (selectedLoggerDetails != null)
            {
                int signal = 0;
                if (selectedLoggerDetails.DataSentToday)
                {
                    signal = selectedLoggerDetails.Signal;
                }
                // setSubToSelected picks the icon size: true gives the large icon, false the small
                // one.
                SetIconForMarker(selectedMarker, signal, selectedLoggerDetails.Decommissioned, setSubToSelected);
            }
            searchLayout.Visibility = ViewStates.Gone;
            loggerButtonLayout.Visibility = ViewStates.Visible;
            // Every selection shows the logger buttons and zooms to 16 on the marker.
            m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(selectedMarker.Position, 16));
        }

        /// <summary>
        /// Decommissioned wins over signal; otherwise above 25 is green, exactly 0 is blue, and
        /// anything else, including negatives, is orange. Example: signal 30 gives green, 10 gives
        /// orange, and a logger that sent nothing today is passed 0 and gets blue.
        /// </summary>
        void SetIconForMarker(Marker marker, int signal, bool decomissioned, bool selected = false)
        {
            if (decomissioned)
            {
                // decomissioned
                if (selected)
                {
                    // Selected
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.x));
                }
                else
                {
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.x_small));
                }
            }
            else if (signal > 25)
            {
                if (selected)
                {
                    //good
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.green_marker));
                }
                else
                {
                    //good small
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.green_marker_small));
                }
            }
            else if (signal == 0)
            {
                if (selected)
                {
                    //satellite
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.blue_marker));
                }
                else
                {

                    //satellite small
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.blue_marker_small));
                }
            }
            else
            {
                // Poor
                if (selected)
                {
                    // Poor
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.orange_marker));
                }
                else
                {
                    //poor small
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.orange_marker_small));
                }
            }
        }
        void BackBtn_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }

        void ExitBtn_Click(object sender, EventArgs e)
        {
            // Sends the whole task to the background without finishing this activity.
            MoveTaskToBack(true);
        }
        /// <summary>
        /// Starts a single location request, used to move the selected logger to the device's
        /// position.
        /// </summary>
        void SetGPSBtn_Click(object sender, EventArgs e)
        {
            m_ProgressDialog = new Dialog(this);
            m_ProgressDialog.SetContentView(Resource.Layout.Progress);
            m_ProgressDialog.FindViewById<TextView>(Resource.Id.txtView).Text = "Getting GPS .. please wait";
            m_ProgressDialog.SetTitle("Getting GPS");
            m_ProgressDialog.Show();
            locationManager = (LocationManager)GetSystemService(LocationService);
            Criteria criteria = new Criteria
            {
                Accuracy = Accuracy.Fine,
                PowerRequirement = Power.NoRequirement
            };

            // From API 23 the fine location permission is checked at runtime; if it is missing,
            // both location permissions are requested and OnRequestPermissionsResult re-runs this
            // method when granted.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
                {
                    string[] permissions = new string[]
                    {
                            Android.Manifest.Permission.AccessCoarseLocation,
                            Android.Manifest.Permission.AccessFineLocation
                    };
                    // GPS is asked for again once the permission is granted
                    RequestPermissions(permissions, RequestGPSLocationId);
                    m_ProgressDialog.Dismiss();
                    return;
                }
            }

            // Takes the best enabled provider meeting fine accuracy, or the GPS provider by name
            // if none matches.
            string bestProvider = locationManager.GetBestProvider(criteria, true);
            if (bestProvider != null)
            {
                // Zero minimum time and distance asks for updates as fast as possible;
                // OnLocationChanged removes them after the first reading.
                locationManager.RequestLocationUpdates(bestProvider, 0, 0, this);
            }
            else
            {
                locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, this);
            }
            SupportActionBar.Subtitle = "Getting GPS...";
        }

        void ViewLoggerButton_Click(object sender, EventArgs e)
        {
            Android.Content.Intent intent = new Android.Content.Intent(this, typeof(LoggerDetailsActivity));
            // Sends the marker tag as a long under LoggerID, with the DMA id and name.
            intent.PutExtra("LoggerID", (long)selectedMarker.Tag);
            intent.PutExtra("DMAID", m_DMAID);
            intent.PutExtra("DMANAME", m_Name);
            StartActivity(intent);
        }
        void FindSerialButton_Click(object sender, EventArgs e)
        {
            EditText SerialNum = FindViewById<EditText>(Resource.Id.SerialNum);
            InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            // Hides the keyboard using the window token of the currently focused view.
            imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);

            // Exact, case-sensitive match of marker title against the typed text; the first
            // matching marker is selected.
            Marker foundMarker = MapMarkers.Find(p => p.Title == SerialNum.Text);
            if (foundMarker != null)
            {
                SetMarkerAsSelected(foundMarker);
            }
            else
            {
                Services.Common.ShowAlert("Logger not found", SerialNum.Text + " was not found on the map", this);
            }
        }
        void UpLoadImageBtn_Click(object sender, EventArgs e)
        {
            // Replaces the activity's own Intent property with a get-content request; the launch
            // extras were already read in OnCreate.
            Intent = new Intent();
            Intent.SetType("image/*");
            Intent.SetAction(Intent.ActionGetContent);
            // The chosen image comes back to OnActivityResult under PickImageId.
            StartActivityForResult(Intent.CreateChooser(Intent, "Select Picture"), PickImageId);
        }
        void ViewImageBtn_Click(object sender, EventArgs e)
        {
            string imageURL = selectedLoggerDetails.ImageURL;
            // Null and empty URLs both count as no picture.
            if (imageURL == null || imageURL == "")
            {
                Services.Common.ShowAlert("No picture available", "There is no picture available for this logger", this);
                return;
            }
            Intent newActivity = new Intent(this, typeof(LoggerPicActivity));
            newActivity.PutExtra("Address", imageURL);
            StartActivity(newActivity);
        }

        void TextView_LongClick(object sender, View.LongClickEventArgs e)
        {
            // Remembers which label is dragged so the drop handler can find its logger through the
            // view Id.
            DraggedTextView = (TextView)sender;
            DraggedTextView.SetHighlightColor(Android.Graphics.Color.WhiteSmoke);
            // The clip data label is the logger name; the shadow is drawn from the label itself.
            ClipData data = ClipData.NewPlainText(DraggedTextView.Text, "dragging");
            View.DragShadowBuilder shadowBuilder = new View.DragShadowBuilder(DraggedTextView);
            shadowBuilder.View.SetBackgroundColor(Android.Graphics.Color.PeachPuff);
            DraggedTextView.SetTextColor(Android.Graphics.Color.ParseColor("#00243b"));
            DraggedTextView.StartDrag(data, shadowBuilder, null, 0);
        }
        void RefreshLoggersBtn_Click(object sender, EventArgs e)
        {
            // Recreate runs OnCreate again, which reloads the map and loggers and resets all
            // in-memory selection.
            this.Recreate();
        }
        void CameraBtn_Click(object sender, EventArgs e)
        {
            // Take a picture


            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // On API 23 and later the camera permission is requested when denied;
                // OnRequestPermissionsResult calls CapturePicture if it is granted. Earlier
                // versions capture directly.
                if (CheckSelfPermission(Android.Manifest.Permission.Camera) == Permission.Denied)
                {
                    string[] permissions = new string[]
                    {
                            Android.Manifest.Permission.Camera
                    };
                    RequestPermissions(permissions, CameraPermission);
                }
                else
                {
                    CapturePicture();
                }
            }
            else
            {
                CapturePicture();
            }
        }
        void CapturePicture()
        {
            Intent imageIntent = new Intent(MediaStore.ActionImageCapture);


            // The photo goes to a temp file in the app's external Pictures folder, named with the
            // LoggerDeploy prefix and .jpg suffix.
            Java.IO.File storageDir = GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
            Java.IO.File file = Java.IO.File.CreateTempFile(
                "LoggerDeploy",  /* prefix */
                ".jpg",         /* suffix */
                storageDir      /* directory */
            );
            // The path is kept in a field because the camera result only carries the request code
            // and result.
            currentPhotoPath = file.AbsolutePath;


            if (file != null)
            {
                // The FileProvider authority has to match the provider declared in the app
                // manifest, or GetUriForFile throws.
                var photoURI = FileProvider.GetUriForFile(this, "com.valmebex.AndroidPrimeDeploy.provider", file);
                imageIntent.PutExtra(MediaStore.ExtraOutput, photoURI);
                StartActivityForResult(imageIntent, TakePictureID);
            }
        }
        /// <summary>
        /// The request codes are 0, 1 and 1002, so at most one branch acts on a result; empty
        /// results count as denied.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == RequestLocationId)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    PositionMarkersAndAddMapFunctionality();
                }
                else
                {
                    // Without location permission the map is never positioned and marker handlers
                    // are not attached.
                    Services.Common.ShowAlert("Unable to load map", "Permissions were not granted to load map", this);
                }
            }
            if (requestCode == CameraPermission)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    CapturePicture();
                }
            }
            // A granted GPS request repeats the button press; a denial does nothing.
            if (requestCode == RequestGPSLocationId && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
            {
                SetGPSBtn_Click(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Both branches confirm with the user, read the whole image into memory, and upload it
        /// against the selected marker's logger Id.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == PickImageId)
            {
                if ((resultCode == Result.Ok) && (data != null))
                {
                    // Best to double check with the user if they actually want to upload the file

                    Android.Support.V7.App.AlertDialog.Builder builder;
                    builder = new Android.Support.V7.App.AlertDialog.Builder(this, 0);
                    builder.SetTitle("Image Selected");
                    builder.SetMessage("An image has been selected to upload for this logger. Do you wish to proceed?");

                    builder.SetPositiveButton("Yes", (senderAlert, args) =>
                    {

                        // Ok by that stage the user has affirmed

                        using Stream input = ContentResolver.OpenInputStream(data.Data);
                        byte[] imageBytes;
                        using (var memoryStream = new MemoryStream())
                        {
                            input.CopyTo(memoryStream);
                            imageBytes = memoryStream.ToArray();
                        }

                        UploadImageModel image = new UploadImageModel
                        {
                            File = imageBytes,
                            Id = (int)selectedMarker.Tag,
                            UserID = DMAManger.GetInstance().UserID
                        };

                        UploadImageTask task = new UploadImageTask(this, selectedMarker.Title);
                        task.Execute(image);

                    });
                    builder.SetNegativeButton("No", (senderAlert, args) => { });

                    Dialog diag = builder.Create();
                    diag.SetCanceledOnTouchOutside(false);
                    diag.Show();
                }
            }

            if (requestCode == TakePictureID)
            {
                // A camera result carries no data to check; the image is read back from the path
                // saved by CapturePicture.
                if (resultCode == Result.Ok)
                {
                    Android.Support.V7.App.AlertDialog.Builder builder;
                    builder = new Android.Support.V7.App.AlertDialog.Builder(this, 0);
                    builder.SetTitle("Upload picture to primeweb?");
                    builder.SetMessage("An image has been selected to upload for this logger. Do you wish to proceed?");

                    builder.SetPositiveButton("Yes", (senderAlert, args) =>
                    {
                        var file = new Java.IO.File(currentPhotoPath);
                        // A file URI is built from the saved path so the same ContentResolver
                        // reading as the gallery branch can be used.
                        var uri = Android.Net.Uri.FromFile(file);
                        using Stream input = ContentResolver.OpenInputStream(uri);
                        byte[] imageBytes;
                        using (var memoryStream = new MemoryStream())
                        {
                            input.CopyTo(memoryStream);
                            imageBytes = memoryStream.ToArray();
                        }

                        UploadImageModel image = new UploadImageModel
                        {
                            File = imageBytes,
                            Id = (int)selectedMarker.Tag,
                            UserID = DMAManger.GetInstance().UserID
                        };

                        UploadImageTask uptask = new UploadImageTask(this, selectedMarker.Title);
                        uptask.Execute(image);
                    });
                    builder.SetNegativeButton("No", (senderAlert, args) => { });

                    Dialog diag = builder.Create();
                    diag.SetCanceledOnTouchOutside(false);
                    diag.Show();
                }
            }

        }
        /// <summary>
        /// Picks where the map starts.
        /// </summary>
        LatLng FindMapLocation()
        {

            // Find the first logger(with a lat and Lng) and start position there
            if (Loggers != null && Loggers.Count > 0)
            {
                // Needs both coordinates non-zero, a stricter test than the one that decides
                // labels versus markers: a logger at latitude 51 and longitude 0 gets a marker but
                // is not chosen here.
                DeployLogger logWithLat = Loggers.Find(p => (p.Latitude != 0 && p.Longitude != 0));
                if (logWithLat == null)
                {
                    // With no usable logger position, the device's current position from Common is
                    // used instead.
                    return Common.GetCurrentPosition(this);
                }
                else
                {
                    return new LatLng(logWithLat.Latitude, logWithLat.Longitude);
                }
            }
            else
            {
                return Common.GetCurrentPosition(this);
            }
        }

        public void OnLocationChanged(Location location)
        {
            // Removing updates at once makes this a single reading per button press.
            locationManager.RemoveUpdates(this);
            // Reads selectedMarker, as does the deployment lookup below.
            SupportActionBar.Subtitle = "Logger selected: " + selectedMarker.Title;
            m_ProgressDialog.Hide();

            Android.Support.V7.App.AlertDialog.Builder builder;
            builder = new Android.Support.V7.App.AlertDialog.Builder(this, 0);
            builder.SetTitle("Location found");
            // Coordinates are rounded to 3 decimals only for the message; the full values are
            // sent.
            builder.SetMessage("GPS found at: [" + Math.Round(location.Latitude, 3) + ", " + Math.Round(location.Longitude, 3) + "]. Do you wish to move current selected logger to this position?");
            long deploymentID = Loggers.Find(p => p.Id == (long)selectedMarker.Tag).DeploymentId;

            builder.SetPositiveButton("Yes", (senderAlert, args) =>
            {
                APILoggerPosition position = new APILoggerPosition(deploymentID, location.Latitude, location.Longitude, DMAManger.GetInstance().UserID, (long)selectedMarker.Tag);
                // Passing true makes PostLoggerPositionUpdate move the marker in place rather than
                // reload the activity.
                UpdateLoggerPosTask task = new UpdateLoggerPosTask(this, true, location.Latitude, location.Longitude);
                task.Execute(position);
            });
            builder.SetNegativeButton("No", (senderAlert, args) =>
            {
                // Do nothing
            });

            Dialog diag = builder.Create();
            diag.SetCanceledOnTouchOutside(false);
            diag.Show();

        }


        /// <summary>
        /// Required by the location listener interface; provider changes are ignored.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }

        /// <summary>
        /// Builds the map content from the loaded loggers, then moves on to map positioning.
        /// </summary>
        internal void PostLoggerLoad(DMALoggersResult loggers)
        {
            // No network or a failed load stops here, so the map is never positioned.
            if (loggers.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, true);
                return;
            }
            if (loggers.FailedToLoadLoggers || loggers.DMAWithLoggers == null)
            {
                Common.ShowApp7Alert("Failed to load loggers", "Something went wrong while trying to load loggers. Check if the technician has the correct DMA assigned", this);
                return;
            }
            Loggers = loggers.DMAWithLoggers.Loggers;
            LinearLayout DraggableLoggerLayout = FindViewById<LinearLayout>(Resource.Id.DraggableLoggerLayout);
            foreach (DeployLogger logger in Loggers)
            {
                // Put a pin on a map
                if (logger.Latitude == 0 && logger.Longitude == 0)
                {
                    // Display as a draggable view
                    TextView tView = new TextView(this);
                    tView.Text = logger.Name;
                    tView.LongClickable = true;
                    // The view Id holds the logger Id cast to int, which the drop handler uses to
                    // find the logger.
                    tView.Id = (int)logger.Id;
                    if (logger.Decommissioned)
                    {
                        // Decommissioned labels show the small x icon; all others show the small
                        // blue icon.
                        tView.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.x_small, 0, 0, 0);
                    }
                    else
                    {
                        tView.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.blue_marker_small, 0, 0, 0);
                    }

                    tView.SetTextColor(Color.ParseColor("#f6f0e1"));
                    tView.SetHighlightColor(Android.Graphics.Color.Transparent);
                    DraggableLoggerLayout.AddView(tView);
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        tView.DefaultFocusHighlightEnabled = false;
                    }
                    // Long-press starts a drag that MapLayout_Drag handles.
                    tView.LongClick += TextView_LongClick;
                }
                else
                {
                    // Put on map
                    LatLng pos = new LatLng(logger.Latitude, logger.Longitude);
                    Marker m = AddLoggerToMap(logger, pos);

                    int signal = 0;

                    // Same signal rule as everywhere: only today's data counts.
                    if (logger.DataSentToday)
                    {
                        signal = logger.Signal;
                    }

                    SetIconForMarker(m, signal, logger.Decommissioned, false);


                }
            }
            // The label section and its heading are shown only if at least one label was added.
            if (DraggableLoggerLayout.ChildCount > 0)
            {
                TextView DraggableLoggerText = FindViewById<TextView>(Resource.Id.DraggableLoggerText);
                DraggableLoggerText.Visibility = ViewStates.Visible;
                DraggableLoggerLayout.Visibility = ViewStates.Visible;
            }
            SupportActionBar.Subtitle = "Total loggers : " + Loggers.Count.ToString();

            // On API 23 and later positioning waits for fine location permission, and the result
            // arrives under RequestLocationId.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
                {
                    string[] permissions = new string[]
                    {
                            Android.Manifest.Permission.AccessCoarseLocation,
                            Android.Manifest.Permission.AccessFineLocation
                    };
                    RequestPermissions(permissions, RequestLocationId);
                }
                else
                {
                    // Should be granted, just move on
                    PositionMarkersAndAddMapFunctionality();
                }
            }
            else
            {
                // move on not needed before api 23
                PositionMarkersAndAddMapFunctionality();
            }
        }
        /// <summary>
        /// The flag chooses between two result paths: true (GPS update) moves the selected marker
        /// in place; false (marker drag) recreates the activity so positions come from the server.
        /// </summary>
        internal void PostLoggerPositionUpdate(BackgroundAPITasks.Result result, bool ZoomToselectedMarker, double lat, double lng)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, true);
                return;
            }
            if (result.Success)
            {
                if (ZoomToselectedMarker)
                {
                    // Also updates the cached coordinates in selectedLoggerDetails so later
                    // actions see the new position.
                    selectedMarker.Position = new LatLng(lat, lng);
                    m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(selectedMarker.Position, 16));
                    selectedLoggerDetails.Latitude = lat;
                    selectedLoggerDetails.Longitude = lng;
                }
                else
                {
                    this.Recreate();
                }
            }
            else
            {
                Common.ShowApp7Alert("Something went wrong", "Was unable to update the location of this logger", this);
            }
        }

        /// <summary>
        /// Shows a result alert for the upload of the named logger's picture.
        /// </summary>
        internal void PostUploadImage(BackgroundAPITasks.Result result, string serial)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, true);
                return;
            }
            if (result.Success)
            {
                Common.ShowApp7Alert("Image uploaded for " + serial, "Image was successfully uploaded to the PrimeWeb storage", this);
            }
            else
            {
                Common.ShowApp7Alert("Failed to upload image", "Something went wrong in the api, could not upload picture to logger", this);
            }
        }

        /// <summary>
        /// A non-zero result Id means the deployment was created; LoggerId picks the branch,
        /// non-zero for a drop placement and 0 for a re-deploy from the button.
        /// </summary>
        internal void PostDeployment(BackgroundAPITasks.IDResult result, long LoggerId, LatLng pos)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, true);
                return;
            }
            if (result.Id != 0)
            {
                // Deployment was created
                if (LoggerId != 0)
                {

                    // The newly placed logger gets its deployment Id and position, then a marker
                    // that is selected at once.
                    DeployLogger selectedLogger = Loggers.Find(p => p.Id == LoggerId);
                    selectedLogger.DeploymentId = result.Id;
                    selectedLogger.Latitude = pos.Latitude;
                    selectedLogger.Longitude = pos.Longitude;
                    Marker m = AddLoggerToMap(selectedLogger, pos);
                    SetMarkerAsSelected(m);

                    // remove draggable item from layout
                    LinearLayout DraggableLoggerLayout = FindViewById<LinearLayout>(Resource.Id.DraggableLoggerLayout);
                    // Removes the label that was dragged; when none remain the heading is hidden.
                    DraggableLoggerLayout.RemoveView(DraggedTextView);

                    if (DraggableLoggerLayout.ChildCount == 0)
                    {
                        TextView DraggableLoggerText = FindViewById<TextView>(Resource.Id.DraggableLoggerText);
                        DraggableLoggerText.Visibility = ViewStates.Gone;
                    }
                    Services.Common.ShowAlert("Logger is now deployed", "Logger deployed to [" + Math.Round(pos.Latitude,3) + ", " + Math.Round(pos.Longitude,3) + "]", this);
                }
                else
                {
                    // Is an update
                    selectedLoggerDetails.DeploymentId = result.Id;
                    selectedLoggerDetails.Longitude = pos.Longitude;
                    selectedLoggerDetails.Latitude = pos.Latitude;


                    DeployLogger selectedLogger = Loggers.Find(p => p.Id == selectedLoggerDetails.Id);
                    selectedLogger.DeploymentId = result.Id;
                    Services.Common.ShowAlert("Logger is now deployed", "Successfully created a deployment record for this logger for today", this);
                }
            }
            else
            {
                Services.Common.ShowAlert("Failed to deploy logger", "Something went wrong in the API", this);
            }
        }
    }
}
