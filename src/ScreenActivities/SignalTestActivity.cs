/*
 * Drives a map screen for one group's signal test and survey points, where a technician can select
 * a point, run a test against a logger serial, mark a point unavailable and place a replacement,
 * delete points, and view or edit notes. OnCreate reads the group id from the intent, starts
 * loading the loggers and waits for the map. OnMapReady then requests all points. Server work goes
 * to background task objects built with this activity, and the internal methods near the end take
 * their result objects and update the map and dialogs. The click handlers and those methods share
 * m_AssetPoints, the Markers list and SelectedMarker, whose Tag holds the Id used to find the
 * matching model.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Gms.Maps.Model;
using Android.Gms.Maps;
using Android.Support.V4.View;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.BackgroundAPITasks;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidPrimeDeploy.Adapters;
using Android.Content;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Result = AndroidPrimeDeploy.BackgroundAPITasks.Result;

namespace AndroidPrimeDeploy.ScreenActivities
{
    /// <summary>
    /// The activity is locked to portrait and implements IOnMapReadyCallback, so that GetMapAsync
    /// in OnCreate can hand the finished map to OnMapReady.
    /// </summary>
    [Activity(Label = "Test points", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/ValmebexMapTheme")]
    public class SignalTestActivity : AppCompatActivity, IOnMapReadyCallback
    {
        /// <summary>
        /// Holds the id of a test to highlight once the points load, read from the "SelectedTest"
        /// extra. The empty string means nothing is pending, and SetUpNotifiedTest resets it to
        /// empty after a match.
        /// </summary>
        string NotifiedTest = "";
        /// <summary>
        /// Group id parsed from the "DMA_ID" extra and sent with every request. Convert.ToInt32
        /// turns a missing (null) extra into 0 and throws FormatException for non-numeric text.
        /// </summary>
        int m_DMAID;
        /// <summary>
        /// Null until OnMapReady runs; every marker, polyline and camera call goes through it.
        /// </summary>
        GoogleMap m_map;
        /// <summary>
        /// Points returned by the load; null until GetAllPointsUIUpdate assigns them, and grown by
        /// PostSetNewTestPoint when a replacement point is created. Handlers find a model here by
        /// matching a marker's Tag to the model's Id.
        /// </summary>
        List<SignalTestModel> m_AssetPoints;
        /// <summary>
        /// Camera start chosen by FindMapLocation after the points load.
        /// </summary>
        LatLng m_positionStart = null;

        /// <summary>
        /// The marker the action buttons act on, or null when nothing is selected. Its Tag is the
        /// Id of its SignalTestModel, so handlers cast it with (int) to look the model up.
        /// </summary>
        Marker SelectedMarker;
        Button RunTestButton, ViewSignalButton, MakeUnavailableButton, SetNewPointBtn, DeletePointBtn, MakeNotesBtn;
        /// <summary>
        /// Serial sent with a test run. "not set" is a placeholder that RunTestButton_Click
        /// refuses, along with null and empty. PostLoggerLoad fills it from the first logger, and
        /// the Change Serial dialog can overwrite it.
        /// </summary>
        string TestLogger;
        /// <summary>
        /// Every marker added to the map; SetUpNotifiedTest searches it by Tag.
        /// </summary>
        List<Marker> Markers;
        /// <summary>
        /// One-shot flag. SetNewPointBtn_Click sets it, and the next map tap consumes and clears
        /// it, whether or not the user then confirms.
        /// </summary>
        bool AddNewTestPoint;
        /// <summary>
        /// Each Show method and result callback builds a fresh Dialog and stores it here, so the
        /// Dismiss handlers close the instance currently on screen.
        /// </summary>
        Dialog m_ProgressDialog, AssetDetailsDialog, AddressDialog, ChangeSerialDialog, UpdateNotesDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SignalViewLayout);

            // The progress dialog opens before the map and data load. GetAllPointsUIUpdate
            // dismisses it first thing, so it closes on every outcome of the point load.
            this.m_ProgressDialog = new Android.App.Dialog(this);
            this.m_ProgressDialog.SetContentView(Resource.Layout.CustomProgessView);
            TextView progressMessage = this.m_ProgressDialog.FindViewById<TextView>(Resource.Id.progress_message);
            progressMessage.Text = "Loading signal tests and surveys .. please wait";
            this.m_ProgressDialog.SetTitle("Downloading");
            this.m_ProgressDialog.Show();

            string dmaID = this.Intent.GetStringExtra("DMA_ID");
            m_DMAID = Convert.ToInt32(dmaID);

            // GetMapAsync calls OnMapReady later, so the point request waits until m_map exists.
            MapFragment mapFragment = (MapFragment)this.FragmentManager.FindFragmentById(Resource.Id.map);
            mapFragment.GetMapAsync(this);

            // Placeholder until PostLoggerLoad or the serial dialog sets a real value.
            TestLogger = "not set";

            TitleColor = Color.ParseColor("#f6f0e1");

            var dmaName = this.Intent.GetStringExtra("DMA_NAME");
            SupportActionBar.Title = "Signal test for " + dmaName;

            // The list must exist before GetAllPointsUIUpdate adds markers to it.
            Markers = new List<Marker>();
            // The buttons are looked up and wired before any load starts, so the button fields are
            // set by the time a result or a marker tap needs them.
            SetUIEvents();
            // Logger loading runs alongside the map setup; its result only touches TestLogger and
            // the subtitle.
            LoadLoggers();
        }
 
        private void LoadLoggers()
        {
            // The request bundles the group id with the technician and user ids held by DMAManger.
            var dmaIdRequest = new APIDMAID(m_DMAID, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID);

            new GetDMALoggersTask(this).Execute(dmaIdRequest);
        }

        private void SetUIEvents()
        { 
            ViewSignalButton = FindViewById<Button>(Resource.Id.viewlastsignalbutton);
            RunTestButton = FindViewById<Button>(Resource.Id.runTestButton);
            MakeUnavailableButton = FindViewById<Button>(Resource.Id.makeUnavailableBtn);
            SetNewPointBtn = FindViewById<Button>(Resource.Id.setNewPointBtn);
            DeletePointBtn = FindViewById<Button>(Resource.Id.deletePointBtn);
            // Refresh, Change Serial, Exit and Back need no field, because only their click
            // handlers are used.
            var RefreshButton = FindViewById<Button>(Resource.Id.RefreshButton);
            var ChangeSerialBtn = FindViewById<Button>(Resource.Id.changeSerialBtn);
            var ExitBtn = FindViewById<Button>(Resource.Id.exitBtn);
            var BackBtn = FindViewById<Button>(Resource.Id.backBtn);
            this.MakeNotesBtn = FindViewById<Button>(Resource.Id.MakeNotesBtn);



            ViewSignalButton.Click += ViewSignalButton_Click;
            RunTestButton.Click += RunTestButton_Click;
            MakeUnavailableButton.Click += MakeUnavailableButton_Click;
            SetNewPointBtn.Click += SetNewPointBtn_Click;
            DeletePointBtn.Click += DeletePointBtn_Click;
            RefreshButton.Click += RefreshButton_Click;
            ExitBtn.Click += ExitBtn_Click;
            BackBtn.Click += BackBtn_Click;
            ChangeSerialBtn.Click += ChangeSerialBtn_Click;
            MakeNotesBtn.Click += this.MakeNotesBtn_Click;
        }

       

        /// <summary>
        /// Points are requested only here, so GetAllPointsUIUpdate finds m_map assigned when it
        /// adds markers.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            m_map = googleMap;
            CreateTestPoints();
        }

        /// <summary>
        /// Acts only in placement mode. The tapped point is captured in location so the confirm
        /// lambda can use it after the dialog closes. The flag is cleared before asking, so
        /// answering No ends placement and the user must press Set New Point again.
        /// </summary>
        private void M_map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {          
            LatLng location;
            if (AddNewTestPoint)
            {
                location = e.Point;
                AddNewTestPoint = false;
               
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle(Resource.String.Alert);
                builder.SetMessage(Resource.String.AreSureNewPoint);
                builder.SetPositiveButton(Resource.String.Yes, (senderAlert, args) => {
                    SetNewTestPoint(location);
                });
                builder.SetNegativeButton(Resource.String.No, (senderAlert, args) =>
                {
                   
                });

                Dialog alert = builder.Create();
                // Touching outside cannot dismiss the dialog, so the user must answer Yes or No.
                alert.SetCanceledOnTouchOutside(false);
                alert.Show();
            }
        }

        /// <summary>
        /// A tap on the marker that is already selected deselects it: its icon is redrawn
        /// unselected from its model, all six action buttons are hidden, and the camera zooms out
        /// to 14 on it. A tap on any other marker goes through SetMarkerAsSelected.
        /// </summary>
        private void M_map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            // The model is found by Id equal to the marker's Tag; for example, a marker tagged 42
            // maps to the point with Id 42.
            SignalTestModel assetModel = m_AssetPoints.Find(p => p.Id == (int)e.Marker.Tag);

            if (SelectedMarker != null && e.Marker.Tag == SelectedMarker.Tag)
            {
                SetIconForMarker(SelectedMarker, assetModel.IconColor, assetModel.IsSignalTestNotSurvey, false, assetModel.Unavailable);
                SelectedMarker = null;

                ViewSignalButton.Visibility = ViewStates.Gone;

                this.RunTestButton.Visibility = ViewStates.Gone;

                this.MakeUnavailableButton.Visibility = ViewStates.Gone;

                this.SetNewPointBtn.Visibility = ViewStates.Gone;

                this.DeletePointBtn.Visibility = ViewStates.Gone;

                this.MakeNotesBtn.Visibility = ViewStates.Gone;

                m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(e.Marker.Position, 14.0f));
            }
            else
            {
                SetMarkerAsSelected(e.Marker, assetModel);
            }               
        }

        /// <summary>
        /// SetMarkerAsSelected shows this button only for unavailable points. It shows the
        /// instruction that matches the point type, then arms AddNewTestPoint so that the next map
        /// tap proposes the replacement location.
        /// </summary>
        private void SetNewPointBtn_Click(object sender, EventArgs e)
        {
            SignalTestModel assetModel = m_AssetPoints.Find(p => p.Id == (int)SelectedMarker.Tag);

            string message = "";

            if (assetModel.IsSignalTestNotSurvey)
            {
                message = Resources.GetString(Resource.String.SetSignalTestMsg);
            }
            else
            {
                message = Resources.GetString(Resource.String.SetSurveyTestMsg);
            }

           Common.ShowAlert(Resources.GetString(Resource.String.SetNewPoint), message, this);
        
            AddNewTestPoint = true;
        }

        /// <summary>
        /// Only points whose IconColor is Black can be made unavailable; any other colour shows an
        /// alert and stops. After Yes, the point type goes to the task along with the request, and
        /// PostMakeTestPointUnavailableUIUpdate takes the same flag to pick the icon shape.
        /// </summary>
        private void MakeUnavailableButton_Click(object sender, EventArgs e)
        {
            SignalTestModel assetModel = m_AssetPoints.Find(p => p.Id == (int)SelectedMarker.Tag);

            if (assetModel.IconColor != Iconcolor.Black)
            {
                Common.ShowAlert(Resource.String.SetUnavailable, Resource.String.InprogressOrCompleteSignaltest, this);
                return;
            }

            var builder = new AlertDialog.Builder(this);
            builder.SetTitle("Make test point unavailable");
            builder.SetMessage("This will make the selected test point unavailable or inaccessible. Do you wish to continue");
            builder.SetPositiveButton("Yes", (senderAlert, args) => {
                // SelectedMarker is read when Yes is pressed, not when the dialog opens.
                var request = new APIAssetID()
                {
                    AssetID = (int)SelectedMarker.Tag,
                    GroupID = m_DMAID,
                    TechnicianID = DMAManger.GetInstance().TechnicianID
                };

                new MakePointUnavailableTask(this, assetModel.IsSignalTestNotSurvey).Execute(request);
            });
            builder.SetNegativeButton("No", (senderAlert, args) =>
            {
            });

            Dialog alert = builder.Create();
            alert.SetCanceledOnTouchOutside(false);
            alert.Show();
        }

        private void BackBtn_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }

        /// <summary>
        /// MoveTaskToBack(true) sends the whole task to the background without finishing this
        /// activity.
        /// </summary>
        private void ExitBtn_Click(object sender, EventArgs e)
        {                                      
            MoveTaskToBack(true);
        }

        private void CloseAssetDetailsBtn_Click(object sender, EventArgs e)
        {
            AssetDetailsDialog.Dismiss();
        }

        /// <summary>
        /// Recreate rebuilds the activity, so OnCreate runs again: the progress dialog reappears,
        /// loggers and points reload, and a serial typed through Change Serial is replaced by
        /// whatever PostLoggerLoad sets.
        /// </summary>
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            Recreate();
        }

        /// <summary>
        /// Needs a selected marker and a usable serial. For example, when no logger was found,
        /// TestLogger is "not set", so the alert shows and nothing is sent. After the user types a
        /// serial in Change Serial, the request carries that serial and the selected point's Id.
        /// </summary>
        private void RunTestButton_Click(object sender, EventArgs e)
        {
            if (SelectedMarker != null)
            {
                SignalTestModel assetModel = m_AssetPoints.Find(p => p.Id == (int)SelectedMarker.Tag);

                if (TestLogger == null || TestLogger == "" || TestLogger == "not set")
                {
                    Common.ShowAlert("Can't proceed without setting the test logger serial", "Set the serial number, by clicking on Change Serial", this);
                    return;
                }

                APIRunTest apiRunTest = new APIRunTest()
                {
                    AssetID = assetModel.Id,
                    Serial = TestLogger,
                    TechnicianID = DMAManger.GetInstance().TechnicianID,
                    UserID = DMAManger.GetInstance().UserID
                };

                new RunTestTask(this).Execute(apiRunTest);
            }
        }

        private void MakeNotesBtn_Click(object sender, EventArgs e)
        {
            ShowUpdateNotesDialog();
        }

        /// <summary>
        /// Only requests the selected point's details; PostGetAssetDetailsUIUpdate builds the
        /// dialog later.
        /// </summary>
        private void ViewSignalButton_Click(object sender, EventArgs e)
        {
            if (SelectedMarker != null)
            {
                ShowSurveyDetails((int)SelectedMarker.Tag);
            }
        }

        private void ChangeSerialBtn_Click(object sender, EventArgs e)
        {
            ShowChangeSerialDialog();
        }

        private void CancelSerialBtn_Click(object sender, EventArgs e)
        {
            ChangeSerialDialog.Dismiss();
        }

        /// <summary>
        /// Empty text sends nothing and leaves the dialog open. Otherwise the notes are posted for
        /// the selected point, and PostUpdateNotes closes the dialog.
        /// </summary>
        private void UpdateNotesBtnOk_Click(object sender, EventArgs e)
        {
            EditText editText = UpdateNotesDialog.FindViewById<EditText>(Resource.Id.NotesString);

            if (editText.Text != null && editText.Text != "")
            {
                int assetid = (int)SelectedMarker.Tag;

                var assetNote = new APIUpdateAssetNote()
                {
                    AssetID = assetid,
                    Notes = editText.Text,
                    GroupID = m_DMAID,
                    TechnicianID = DMAManger.GetInstance().TechnicianID
                };

                new UpdateTestPointNotesTask(this).Execute(assetNote);                   
            }
        }

        private void CancelNoteBtn_Click(object sender, EventArgs e)
        {
            UpdateNotesDialog.Dismiss();
        }

        /// <summary>
        /// Empty input keeps the previous serial, but the dialog closes either way.
        /// </summary>
        private void ChangeSerialBtnOk_Click(object sender, EventArgs e)
        {
            EditText editText = ChangeSerialDialog.FindViewById<EditText>(Resource.Id.serial);
            if (editText.Text != null && editText.Text != "")
            {
                TestLogger = editText.Text;
                SupportActionBar.Subtitle = "Signal test logger: " + TestLogger;
            }
            ChangeSerialDialog.Dismiss();
        }

        private void CancelAddressBtn_Click(object sender, EventArgs e)
        {
            AddressDialog.Dismiss();
        }

        /// <summary>
        /// OK handler of the address dialog, with the tapped position bound in by
        /// ShowAddressDialog. It builds a new point of the same type as the selected one, links it
        /// to that point through OriginalTestID, and sends it. Id is left unset here and filled
        /// from the server result in PostSetNewTestPoint.
        /// </summary>
        private void UpdateAddressBtn_Click(object sender, EventArgs e, LatLng position)
        {
            EditText editText = AddressDialog.FindViewById<EditText>(Resource.Id.addresssString);
            string address = editText.Text;

            // SelectedMarker is still the original point, because placement mode never changes the
            // selection.
            SignalTestModel originalPoint = m_AssetPoints.Find(p => p.Id == (int)SelectedMarker.Tag);

            SignalTestModel signalTestModel = new SignalTestModel()
            {
                IsSignalTestNotSurvey = originalPoint.IsSignalTestNotSurvey,
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                OriginalTestID = originalPoint.Id,
                GroupID = m_DMAID,
                Address = address,
                UserID = DMAManger.GetInstance().UserID,
                TechnicianID = DMAManger.GetInstance().TechnicianID
            };

            new SetTestPointTask(this).Execute(signalTestModel);

        }
  
        /// <summary>
        /// After Yes, the delete request carries the selected Id. On success PostDeleteTestPoint
        /// reloads the whole screen rather than removing the marker locally.
        /// </summary>
        private void DeletePointBtn_Click(object sender, EventArgs e)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle("Delete test point");
            builder.SetMessage("This will delete the test point permanently, do you wish to continue?");
            builder.SetPositiveButton("Yes", (senderAlert, args) => {

                var assetRequest = new APIAssetID()
                {
                    AssetID = (int)SelectedMarker.Tag,
                    GroupID = m_DMAID,
                    TechnicianID = DMAManger.GetInstance().TechnicianID
                };

                new DeleteTestPointTask(this).Execute(assetRequest);
            });
            builder.SetNegativeButton("No", (senderAlert, args) =>
            {
            });

            Dialog alert = builder.Create();
            alert.SetCanceledOnTouchOutside(false);
            alert.Show();     
        }

        /// <summary>
        /// Tracks the selection and shows the action buttons, in three cases. With nothing
        /// selected, the marker becomes selected. For the same marker, isNew stays false, so its
        /// icon is redrawn unselected. For a different marker, the old one is redrawn unselected
        /// from its own model and the new one takes over. Example: with A selected, tapping B gives
        /// A its plain icon and B its highlighted icon, then zooms to 16 on B.
        /// </summary>
        private void SetMarkerAsSelected(Marker marker, SignalTestModel asset)
        {
            var isNew = false;
            if(SelectedMarker == null)
            {
                SelectedMarker = marker;
                isNew = true;
            }
            else if (marker == SelectedMarker)
            {
                isNew = false;
            }
            else
            {
                SignalTestModel original = m_AssetPoints.Find(p => p.Id == (int)SelectedMarker.Tag);

                SetIconForMarker(SelectedMarker, original.IconColor, original.IsSignalTestNotSurvey, false, original.Unavailable);
                SelectedMarker = marker;
                isNew = true;
            }

            SetIconForMarker(SelectedMarker, asset.IconColor, asset.IsSignalTestNotSurvey, isNew,asset.Unavailable);

            this.ViewSignalButton.Visibility = ViewStates.Visible;

            // The Run button label follows the point type.
            if(asset.IsSignalTestNotSurvey)
            {
                RunTestButton.Text = "Run Signal Test";
            }
            else
            {
                RunTestButton.Text = "Run Survey test";
            }

            this.RunTestButton.Visibility = ViewStates.Visible;

            // In this method an unavailable point offers Set New Point instead of Make
            // Unavailable, so the two buttons are not shown together here.
            if(asset.Unavailable)
            {
                this.SetNewPointBtn.Visibility = ViewStates.Visible;

                this.MakeUnavailableButton.Visibility = ViewStates.Gone;
            }
            else
            {
                this.SetNewPointBtn.Visibility = ViewStates.Gone;

                this.MakeUnavailableButton.Visibility = ViewStates.Visible;
            }

            this.DeletePointBtn.Visibility = ViewStates.Visible;

            this.MakeNotesBtn.Visibility = ViewStates.Visible;

            m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(marker.Position, 16.0f));
        }

        /// <summary>
        /// Picks the drawable from four inputs. An unavailable point ignores the colour: signal
        /// points get the gray circle icons and survey points the square black-line icons.
        /// Otherwise the colour picks the family, the signal flag picks circle or square, and
        /// selected picks the highlighted version. Example: Orange, survey, selected gives
        /// squareorangeblack; the same with unavailable set gives squaregrayblack.
        /// </summary>
        private void SetIconForMarker(Marker marker, Iconcolor iconcolor, bool signalNotSurvey, bool selected = false, bool unavailable = false)
        {
            if(unavailable)
            {
                if (signalNotSurvey)
                {
                    if (selected)
                    {
                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.grayhilightsignal));
                    }
                    else
                    { 
                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.grayunderlinecircle));
                    }
                }
                else
                {
                    if (selected)
                    {
                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squaregrayblack));
                    }
                    else
                    {
                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squareblackline));
                    }
                }

                // Returning here keeps the colour switch from overwriting the unavailable icon.
                return;
            }

            switch (iconcolor)
            {
                case Iconcolor.Green:
                    if (signalNotSurvey)
                    {
                        if (selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.greenhilightsignal));
                        }
                        else
                        { 
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.greenunderlinecircle));
                        }

                    }
                    else
                    {
                        if(selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squaregreenblack));
                        }
                        else
                        { 
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squaregreen));
                        }
                    }
                    break;

                case Iconcolor.Orange:
                    if (signalNotSurvey)
                    {
                        if (selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.orangehilightsignal));
                        }
                        else
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.orangeunderlinecircle));
                        }
                    }
                    else
                    {
                        if (selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squareorangeblack));
                        }
                        else
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squareorange));
                        }
                    }
                    break;

                case Iconcolor.Red:
                    if (signalNotSurvey)
                    {
                        if (selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.redhilightsignal));
                        }
                        else
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.redunderlinecircle));
                        }
                    }
                    else
                    {
                        if (selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squareredblack));
                        }
                        else
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squarered));
                        }
                    }
                    break;

                case Iconcolor.Gray:
                    if (signalNotSurvey)
                    {
                        if (selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.greyhilightsignal));
                        }
                        else
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.greyunderlinecircle));
                        }
                    }
                    else
                    {
                        if (selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squaregreyblack));
                        }
                        else
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squaregrey));
                        }
                    }
                    break;

                // Black, which CreateNewMarker and the unavailable callbacks pass in, lands here,
                // along with any value the cases do not list.
                default:
                    if (signalNotSurvey)
                    {
                        if (selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.blackhilightsignal));
                        }
                        else
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.blackunderlinecircle));
                        }
                    }
                    else
                    {
                        if(selected)
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squareblackwhite));
                        }
                        else
                        {
                            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.squareblack));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Highlights the point named by the "SelectedTest" extra once markers exist. Example: the
        /// extra "17" parses to 17, the marker whose Tag prints as "17" is drawn selected, and the
        /// camera zooms to 16 on it. Only the icon changes; SelectedMarker and the buttons stay as
        /// they were. A non-numeric extra makes int.Parse throw FormatException, and if no marker
        /// matches, NotifiedTest stays set.
        /// </summary>
        private void SetUpNotifiedTest()
        {
            if (NotifiedTest != null && NotifiedTest != "")
            {             
                int testID = int.Parse(NotifiedTest);

                Marker marker = Markers.Find(p => p.Tag.ToString() == testID.ToString());

                if (marker != null)
                {
                    SignalTestModel testModel = m_AssetPoints.Find(p => p.Id == testID);

                    SetIconForMarker(marker, testModel.IconColor, testModel.IsSignalTestNotSurvey, true, false);

                    m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(marker.Position, 16.0f));

                    NotifiedTest = "";
                }
            }
        }

        /// <summary>
        /// Starts loading every point in the group; the result arrives in GetAllPointsUIUpdate.
        /// </summary>
        private void CreateTestPoints()
        {
            var IDRequest = new APITestPointGroupID()
            {
                groupid = this.m_DMAID,
                TechnicianID = DMAManger.GetInstance().TechnicianID
            };

            new GetAllTestPointsTask(this).Execute(IDRequest);
        }

        /// <summary>
        /// Draws a gray line from an unavailable point to each point created as its replacement,
        /// that is, each point whose OriginalTestID equals this point's Id. m_AssetPoints is
        /// assigned before the loading loop runs, so replacements that come later in the list are
        /// still found.
        /// </summary>
        private void CreatePolyLinesToUnavailableItem(SignalTestModel signalTestModel)
        {
            var results = this.m_AssetPoints.FindAll(p => p.OriginalTestID == signalTestModel.Id);

            if(results!= null)
            {
              foreach(SignalTestModel model in results)
                {
                    LatLng originalPosition = new LatLng(signalTestModel.Latitude, signalTestModel.Longitude);
                    LatLng position = new LatLng(model.Latitude, model.Longitude);

                    CreatePolyline(originalPosition, position);
                    
                }
            }
        }

        /// <summary>
        /// Runs after a tap is confirmed; nothing is sent until the address dialog's OK is pressed.
        /// </summary>
        private void SetNewTestPoint(LatLng position)
        {
            ShowAddressDialog(position);
        }

        /// <summary>
        /// Picks the camera start: the first point with both coordinates non-zero, else
        /// Common.GetCurrentPosition. Example: points at (0,0) and (0,5.2) give no match, so the
        /// device position is used, even though the second point still got a marker, because a
        /// marker needs only one non-zero coordinate.
        /// </summary>
        private LatLng FindMapLocation()
        {
            if (m_AssetPoints != null && m_AssetPoints.Count > 0)
            {
                SignalTestModel point = m_AssetPoints.Find(p => p.Latitude != 0 && p.Longitude != 0);

                if (point == null)
                {
                    return Common.GetCurrentPosition(this);
                }
                else
                {
                    return new LatLng(point.Latitude, point.Longitude);
                }
            }


            return Common.GetCurrentPosition(this);
        }

        /// <summary>
        /// Both callers draw from the original point to its replacement, with the same width of 5
        /// and the same gray colour.
        /// </summary>
        private void CreatePolyline(LatLng originalLatLng,LatLng position)
        {
            Polyline polyLine = m_map.AddPolyline(new PolylineOptions().Add(originalLatLng, position));
            polyLine.Width = 5;
            polyLine.Color = (int)Color.ParseColor("#a6a6a6");
        }

        /// <summary>
        /// Adds a marker for a newly created point, draws it black and highlighted, tags it with
        /// the new Id and makes it the selected marker.
        /// </summary>
        private void CreateNewMarker(int id, int originalID,LatLng latLng, string address, bool isSignal )
        {
            Marker marker = m_map.AddMarker(new MarkerOptions().SetPosition(latLng));
            Markers.Add(marker);
            SetIconForMarker(marker, Iconcolor.Black, isSignal, true);
            marker.Tag = id; 
            SelectedMarker = marker;
        }

        /// <summary>
        /// Fills the details dialog from the fetched model. For an untested point it hides the
        /// date, signal and detail views and shows a status line based on the local point. Gray
        /// gives the in-process text, and Unavailable gives the inaccessible text, which wins if
        /// both hold. With neither, the line keeps whatever text the layout holds.
        /// </summary>
        private void PopulateAssetDialog(AssetModel model)
        {
 
            TextView addressTextView = AssetDetailsDialog.FindViewById<TextView>(Resource.Id.AddressString);
            if (model.Address != null && model.Address != "")
            {
                addressTextView.Text = ("Address: " + model.Address);
            }
            else
            {
                addressTextView.Text = ("No address provided for this location");
            }
            

            TextView gpsTextView = AssetDetailsDialog.FindViewById<TextView>(Resource.Id.GPSString);
            // Coordinates are rounded to three decimals; for example, 51.50735 shows as 51.507.
            gpsTextView.Text = ("GPS: " + System.Math.Round(model.Latitude,3).ToString() + ", " + System.Math.Round(model.Longitude, 3).ToString());

            TextView testDateTextView = AssetDetailsDialog.FindViewById<TextView>(Resource.Id.TestDetailsString);
            TextView notTestedTextView = AssetDetailsDialog.FindViewById<TextView>(Resource.Id.PendingString);
            TextView signalstrengthTextView = AssetDetailsDialog.FindViewById<TextView>(Resource.Id.SignalString);
            TextView notesTextView = AssetDetailsDialog.FindViewById<TextView>(Resource.Id.NotesAreaString);
            notesTextView.Text = model.Notes;

            LinearLayout details = AssetDetailsDialog.FindViewById<LinearLayout>(Resource.Id.LinearString);

            if(model.HasBeenTested)
            {
                testDateTextView.Text = ("Tested on the " + model.TestDate + " by " + model.TechnicianName);

                signalstrengthTextView.Text = ("Signal Strength:  " + model.SignalPercentage);

                notTestedTextView.Visibility = ViewStates.Gone;

                testDateTextView.Visibility = ViewStates.Visible;

                details.Visibility = ViewStates.Visible;
            }
            else
            {
                // The status uses the local model, whose IconColor PostTestRun sets to Gray as
                // soon as a run is accepted.
                var selectedPoint = m_AssetPoints.Find(p => p.Id == (int)SelectedMarker.Tag);

                if(selectedPoint.IconColor == Iconcolor.Gray)
                {
                    notTestedTextView.Text = "This test is in process, you will be notified when it is complete";
                    notTestedTextView.SetTextColor(Color.ParseColor("#a6a6a6"));
                }

                if(selectedPoint.Unavailable)
                {
                    notTestedTextView.Text = "This test point is inaccessible or unavailable";
                    notTestedTextView.SetTextColor(Color.ParseColor("#a6a6a6"));                
                }

                notTestedTextView.Visibility = ViewStates.Visible;

                details.Visibility = ViewStates.Gone;
                testDateTextView.Visibility = ViewStates.Gone;
                signalstrengthTextView.Visibility = ViewStates.Gone;
           }
        }

        /// <summary>
        /// Fetches the point's details; the false argument is the only difference from the notes
        /// request in ShowUpdateNotesDialog.
        /// </summary>
        private void ShowSurveyDetails(int assetID)
        {
            var assetRequest = new APIAssetID()
            {
                AssetID = assetID,
                GroupID = m_DMAID,
                TechnicianID = DMAManger.GetInstance().TechnicianID
            };

            new GetAssetDetailsTask(this,false).Execute(assetRequest);
        }

        /// <summary>
        /// A new dialog is built each time. The OK lambda binds position, so UpdateAddressBtn_Click
        /// receives the tapped location. The dialog stays open until PostSetNewTestPoint or Cancel
        /// dismisses it.
        /// </summary>
        private void ShowAddressDialog(LatLng position)
        {
            AddressDialog = new Android.App.Dialog(this);
            AddressDialog.SetContentView(Resource.Layout.AddressDialogLayout);

            Button okBtn = AddressDialog.FindViewById<Button>(Resource.Id.okBtn);
            okBtn.Click += delegate (object sender, EventArgs EventArgs ){UpdateAddressBtn_Click(sender,EventArgs , position); };

            Button cancelBtn = AddressDialog.FindViewById<Button>(Resource.Id.cancelBtn);
            cancelBtn.Click += CancelAddressBtn_Click;

            AddressDialog.Show();
        }

        private void ShowChangeSerialDialog()
        {
            ChangeSerialDialog = new Android.App.Dialog(this);
            ChangeSerialDialog.SetContentView(Resource.Layout.ChangeSerial);

            Button cancelButton = ChangeSerialDialog.FindViewById<Button>(Resource.Id.Cancel);
            cancelButton.Click += CancelSerialBtn_Click;

            Button okButton = ChangeSerialDialog.FindViewById<Button>(Resource.Id.ok);
            okButton.Click += ChangeSerialBtnOk_Click;

            ChangeSerialDialog.Show();
        }

        /// <summary>
        /// Fetches the current notes first, so UpdateNotesUIUpdate can prefill the editor.
        /// </summary>
        private void ShowUpdateNotesDialog()
        {
            var assetRequest = new APIAssetID()
            {
                AssetID = (int)SelectedMarker.Tag,
                GroupID = m_DMAID,
                TechnicianID = DMAManger.GetInstance().TechnicianID
            };

            new GetAssetDetailsTask(this, true).Execute(assetRequest);
        }

        /// <summary>
        /// Handles the logger load. A network failure, a failed load or a missing group all return
        /// before TestLogger is touched. Otherwise the first logger's Name becomes the serial; with
        /// no loggers, it goes back to "not set", which RunTestButton_Click rejects.
        /// </summary>
        internal void PostLoggerLoad(DMALoggersResult result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }
            if (result.FailedToLoadLoggers || result.DMAWithLoggers == null)
            {
                Common.ShowAlert("Failed to load loggers", "Something went wrong while trying to load loggers. Check if the technician has the correct DMA assigned", this);
                return;
            }

            var deployLogger = result.DMAWithLoggers.Loggers.FirstOrDefault();

            if (deployLogger != null)
            {
                TestLogger = deployLogger.Name;
            }
            else
            {
                TestLogger = "not set";
            }

            SupportActionBar.Subtitle = "Signal test logger " + TestLogger;
        }

        /// <summary>
        /// On success the selected point is set to Gray in the local list and its marker is redrawn
        /// highlighted, without fetching the points again.
        /// </summary>
        internal void PostTestRun(Result result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }
            if (result.Success)
            {
                SignalTestModel testModel = m_AssetPoints.Find(p => p.Id == (int)SelectedMarker.Tag);
                testModel.IconColor = Iconcolor.Gray;
                SetIconForMarker(SelectedMarker, Iconcolor.Gray, testModel.IsSignalTestNotSurvey, true);
                Common.ShowAlert("Test is now in process", "You will be notified when the test is completed", this);
            }
            else
            {
                Common.ShowAlert("Test failed", "Failed to update, check that the serial is a valid logger", this);
            }
        }

        /// <summary>
        /// Closes the address dialog first, so it goes away on every outcome. An Id of -1 means the
        /// server did not create the point. On success, order matters: the original position and
        /// Tag are read while SelectedMarker still holds the original marker, and the original is
        /// redrawn as an unselected unavailable icon. Only then does CreateNewMarker move the
        /// selection to the new marker, and a line joins the two.
        /// </summary>
        internal void PostSetNewTestPoint(IDResult result, SignalTestModel signalTestModel)
        {
            AddressDialog.Dismiss();

            if(result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }

            if (result.Id != -1)
            {
                LatLng originalPosition =SelectedMarker.Position;
                LatLng position = new LatLng(signalTestModel.Latitude, signalTestModel.Longitude);

                // The server Id is stored before the model is added, so later lookups by Tag find
                // it.
                signalTestModel.Id = result.Id;

                m_AssetPoints.Add(signalTestModel);

                SetIconForMarker(SelectedMarker, Iconcolor.Black, signalTestModel.IsSignalTestNotSurvey, false, true);

                CreateNewMarker(result.Id, (int)SelectedMarker.Tag, position, signalTestModel.Address, signalTestModel.IsSignalTestNotSurvey);

                CreatePolyline(originalPosition, position);
            }
            else
            {                         
                Common.ShowAlert("Error", "Unable to create a new test point. Something went wrong", this);
            }
        }

        /// <summary>
        /// On success the local model is flagged Unavailable, and the selected marker is redrawn
        /// with the highlighted unavailable icon for its type.
        /// </summary>
        internal void PostMakeTestPointUnavailableUIUpdate(Result result, bool isSignalnotSurvey)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }

            if (result.Success)
            {
                m_AssetPoints.Find(p => p.Id == (int)SelectedMarker.Tag).Unavailable = true;
                SetIconForMarker(SelectedMarker, Iconcolor.Black, isSignalnotSurvey, true, true);
            }
            else
            {
                Common.ShowAlert("Something went wrong", "An error occured in the API while making the test point unavailable", this);
            }
        }

        /// <summary>
        /// Success reloads everything through Recreate instead of removing the one marker.
        /// </summary>
        internal void PostDeleteTestPoint(Result result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }

            if (result.Success)
            {
                Toast.MakeText(this, "Test point deleted", ToastLength.Long).Show();
                Recreate();
            }
            else
            {
                Common.ShowAlert("Failed to delete test point", "An error occured in the API while deleting the test point", this);
            }
        }

        /// <summary>
        /// Builds the map from the loaded points. Points at exactly (0,0) get no marker, but a
        /// point with one non-zero coordinate does. Click handlers are attached only at the end,
        /// after m_AssetPoints is set, so no tap reaches a handler before the list exists.
        /// </summary>
        internal void GetAllPointsUIUpdate(SignalTestsResult result)
        {
            m_ProgressDialog.Dismiss();

            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }

            if (result.SignalTests != null)
            {
                if (result.SignalTests.SignalTests == null || result.SignalTests.SignalTests.Count == 0)
                {
                    Common.ShowAlert("Empty Group", "No signal tests or surveys available", this);
                    return;
                }
                m_AssetPoints = result.SignalTests.SignalTests;

                foreach(SignalTestModel model in result.SignalTests.SignalTests)
                {
                  if(model.Latitude != 0 || model.Longitude != 0)
                    {
                        LatLng position = new LatLng(model.Latitude, model.Longitude);
                        Marker marker = m_map.AddMarker(new MarkerOptions().SetPosition(position));
                        Markers.Add(marker);
                        SetIconForMarker(marker, model.IconColor, model.IsSignalTestNotSurvey, false, model.Unavailable);
                        // Setting Tag to Id links the marker to its model for every later lookup.
                        marker.Tag = model.Id;

                        if (model.Unavailable)
                        {
                            CreatePolyLinesToUnavailableItem(model);
                        }
                    }                       
                }

                m_positionStart = FindMapLocation();

                // With a (0,0) start the method returns early, before the camera move, the click
                // handlers and the notified highlight.
                if(m_positionStart.Latitude == 0 && m_positionStart.Longitude == 0)
                {
                    return;
                }

                m_map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(m_positionStart, 14.0f));
                m_map.MarkerClick += M_map_MarkerClick;
                m_map.MapClick += M_map_MapClick;

                // Read here, after the markers exist, so SetUpNotifiedTest can find its marker.
                NotifiedTest = this.Intent.GetStringExtra("SelectedTest");

                SetUpNotifiedTest();
            }
            else
            {
                Common.ShowAlert("Failed to get Signal tests and surveys", "Something went wrong in the API", this);
            }
        }

        /// <summary>
        /// A new details dialog is built for each request, so Close dismisses only the latest one.
        /// </summary>
        internal void PostGetAssetDetailsUIUpdate(AssetModelResult result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
            }
            else if (result.AssetDetails != null)
            {
                AssetDetailsDialog = new Android.App.Dialog(this);
                AssetDetailsDialog.SetContentView(Resource.Layout.AssetDetailsDialog);
                PopulateAssetDialog(result.AssetDetails);

                Button closeBtn = AssetDetailsDialog.FindViewById<Button>(Resource.Id.closeBtn);
                closeBtn.Click += CloseAssetDetailsBtn_Click;

                AssetDetailsDialog.Show();
            }
            else
            {
                Common.ShowAlert("Unable to get asset details", "Something went wrong in the API", this);
            }
        }

        /// <summary>
        /// Builds the notes editor and prefills it with the existing notes; empty notes leave the
        /// field as the layout defines it. OK sends the edit through UpdateNotesBtnOk_Click.
        /// </summary>
        internal void UpdateNotesUIUpdate(AssetModelResult result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
            }
            else if (result.AssetDetails != null)
            {
                UpdateNotesDialog = new Android.App.Dialog(this);
                UpdateNotesDialog.SetContentView(Resource.Layout.UpdateNotes);
                if (result.AssetDetails.Notes != null && result.AssetDetails.Notes != "")
                {
                    EditText editText = UpdateNotesDialog.FindViewById<EditText>(Resource.Id.NotesString);
                    editText.Text = result.AssetDetails.Notes;
                }

                Button cancelBtn = UpdateNotesDialog.FindViewById<Button>(Resource.Id.cancelNoteBtn);
                cancelBtn.Click += this.CancelNoteBtn_Click;

                Button okButton = UpdateNotesDialog.FindViewById<Button>(Resource.Id.okNoteBtn);
                okButton.Click += this.UpdateNotesBtnOk_Click;

                UpdateNotesDialog.Show();
            }
            else
            {
                Common.ShowAlert("Error while getting the notes to update", "Something went wrong in the API", this);
            }
        }

        /// <summary>
        /// A network failure returns before Dismiss, so the editor stays open with the typed notes.
        /// Any other result closes it and reports success or failure.
        /// </summary>
        internal void PostUpdateNotes(Result result)
        {          
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
                return;
            }

            UpdateNotesDialog.Dismiss();

            if (result.Success)
            {
                Common.ShowAlert("Updated", "Updated comments for this signal test point", this);
            }
            else
            {
                Common.ShowAlert("Failed to update notes", "Something went wrong in the API - check number of characters is not more than 255", this);
            }
        }
    }
}
