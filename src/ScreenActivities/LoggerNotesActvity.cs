/*
 * Shows, adds and deletes the notes of one logger. OnCreate reads the serial, DMA id and logger id
 * from the intent; only when the logger id is not zero does SetUpEvents wire the buttons and start
 * GetNotesTask. GetNotesUIUpdate, AddNotesUIUpdate and DeleteNoteUIUpdate apply results to this
 * activity. The list adapter exists only after GetNotesUIUpdate received notes, and adding or
 * deleting later changes that adapter in place.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidPrimeDeploy.Adapters;
using AndroidPrimeDeploy.BackgroundAPITasks;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.Services;
using Android.Support.V7.Widget;
using Android.Graphics;
using System.Linq;
using System;

namespace AndroidPrimeDeploy.ScreenActivities
{
    [Activity(Label = "Notes", ScreenOrientation = ScreenOrientation.Portrait, Icon ="@drawable/icon", WindowSoftInputMode = SoftInput.StateHidden)]
    public class LoggerNotesActvity : Activity
    {
        RecyclerView m_NotesView;
        NotesAdapter m_NotesListAdapter;
        EditText NotesContentEdit;
        /// <summary>
        /// Read as a long extra and narrowed to int. A value of 0 means the extra was absent and
        /// stops setup.
        /// </summary>
        int LoggerID;
        /// <summary>
        /// DMA id from the intent, sent with added and deleted notes; 0 when absent.
        /// </summary>
        int m_DMAID;
        TextView noNotesText;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.LoggerNotesView);

            var coloredActionBar = new ColorDrawable(Color.ParseColor("#00243b"));
            ActionBar.SetBackgroundDrawable(coloredActionBar);
            TitleColor = Color.ParseColor("#f6f0e1");

            var loggerSerial = Intent.GetStringExtra("Serial");
            m_DMAID = Intent.GetIntExtra("DMAID", 0);
            this.Title = "Notes for " + loggerSerial;
            // The Serial extra must be present, since ToString is called on it here.
            ActionBar.Title = "Notes recorded for " + loggerSerial.ToString();
            LoggerID = (int)Intent.GetLongExtra("LoggerID", 0);

            // Returning here leaves the buttons unwired and requests no notes; only the alert is
            // shown.
            if (LoggerID == 0)
            {
                Common.ShowAlert("Something is wrong with this page", "The logger may be invalid", this);
                return;
            }

            // Initialize event handlers
            SetUpEvents();
        }

        void SetUpEvents()
        {
            noNotesText = FindViewById<TextView>(Resource.Id.noNotesText);
            var addNoteBtn = FindViewById<ImageButton>(Resource.Id.AddNoteBtn);
            addNoteBtn.Click += AddNotesButton_Click;

            NotesContentEdit = FindViewById<EditText>(Resource.Id.AddNotesEdit);

            var BackBtn = FindViewById<Button>(Resource.Id.BackBtn_notes);

            BackBtn.Click += BackBtn_Click;

            var RefreshBtn = FindViewById<Button>(Resource.Id.RefreshBtn3);

            RefreshBtn.Click += RefreshBtn_Click;

            /* here is the log out btn event */
            var LogoutBtn = FindViewById<Button>(Resource.Id.LogOutBtn3);
            LogoutBtn.Click += LogOutBtn_Click;

            // Notes are requested after the views are found, because the result handler writes
            // into noNotesText and the list.
            var getLoggerInfo = new APILoggerID(LoggerID, DMAManger.GetInstance().UserID);
            new GetNotesTask(this).Execute(getLoggerInfo);
        }
        void LogOutBtn_Click(object sender, EventArgs e)
        {
            Common.Logout(this);
        }
        void RefreshBtn_Click(object sender, EventArgs e)
        {
            // Recreate rebuilds the activity, so OnCreate and SetUpEvents run again and the notes
            // are fetched anew.
            this.Recreate();
        }
        void BackBtn_Click(object sender, EventArgs e)
        {
            this.OnBackPressed();
        }

        /// <summary>
        /// Asks for confirmation first. Yes sends the note, logger, user and DMA ids to
        /// DeleteNoteTask; No leaves the note untouched.
        /// </summary>
        public void DeleteNote(int NoteID)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle("Delete note?");
            alert.SetMessage("Are you sure that you would like to delete this note?");
            alert.SetPositiveButton("Yes", (senderAlert, args) =>
            {
                var apiNoteToDelete = new APINoteID()
                {
                    NoteID = NoteID,
                    LoggerID = LoggerID,
                    UserID = DMAManger.GetInstance().UserID,
                    DMAID = m_DMAID
                };
                new DeleteNoteTask(this).Execute(apiNoteToDelete);

            });

            alert.SetNegativeButton("No", (senderAlert, args) =>
            {
                //do nothing 
            });

            Android.App.Dialog dialog = alert.Create();
            dialog.Show();
        }

        void AddNotesButton_Click(object sender, EventArgs e)
        {
            if (NotesContentEdit.Text != "")
            {
                // The note is built locally with the technician's id and name. Its Id is filled in
                // from the server result in AddNotesUIUpdate.
                var NoteToAdd = new NoteModel();
                NoteToAdd.Creator = DMAManger.GetInstance().TechnicianID;
                NoteToAdd.Content = NotesContentEdit.Text;
                NoteToAdd.ParentId = LoggerID;
                NoteToAdd.Timestamp = DateTime.Now;
                // The format gives day, short month name, two-digit year and 24-hour time, taken
                // from a second DateTime.Now call.
                NoteToAdd.FormattedDate = DateTime.Now.ToString("dd MMM yy HH:mm");
                NoteToAdd.TechnicianName = DMAManger.GetInstance().TechName;
                NoteToAdd.UserID = DMAManger.GetInstance().UserID;
                NoteToAdd.DMAId = m_DMAID;

                new AddNoteTask(this).Execute(NoteToAdd);
            }
            else
            {
                Common.ShowAlert("Cannot add empty notes", "Type in some text to add a note", this);
            }

        }

        /// <summary>
        /// Network loss is checked before Success, so an offline result shows only the network
        /// alert.
        /// </summary>
        internal void DeleteNoteUIUpdate(BackgroundAPITasks.Result result, int NoteID)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this);
                return;
            }

            if (result.Success)
            {
                // Removes the note from the adapter already built, without fetching the list
                // again.
                m_NotesListAdapter.DeleteNote(NoteID);
            }
            else
            {
                Common.ShowAlert("Unable to delete note", "something went wrong in the api", this);
            }
        }

        internal void AddNotesUIUpdate(IDResult result, NoteModel model)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this);
                return;
            }

            // An Id of 0 means the server did not create the note.
            if (result.Id != 0)
            {
                model.Id = result.Id;
                //the notes were not loaded: the note is kept, refresh lists it
                m_NotesListAdapter?.AddNote(model);
                // Hides the empty-list text that GetNotesUIUpdate shows when the logger had no
                // notes.
                noNotesText.Visibility = ViewStates.Gone;
                //hide keyboard to view notes 
                InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                var currentfocusedView = FindViewById<EditText>(Resource.Id.AddNotesEdit);
                inputManager.HideSoftInputFromWindow(currentfocusedView.WindowToken, HideSoftInputFlags.None);
            }
            else
            {
                Common.ShowAlert("Unable to add notes", "Something went wrong in the api", this);
            }
        }

        internal void GetNotesUIUpdate(NotesResult result)
        {
            if (result.NoNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this);
                return;
            }

            // A null list means the request failed. An empty list is a valid answer and still gets
            // an adapter. Notes are sorted newest first by Timestamp.
            if (result.Notes != null)
            {
                

                //order the notes 
                result.Notes = result.Notes.OrderByDescending(p => p.Timestamp).ToList();

                if (result.Notes.Count == 0)
                {
                    noNotesText.Visibility = ViewStates.Visible;
                }
               

                m_NotesView = FindViewById<RecyclerView>(Resource.Id.noteslist);
                
                // Replaces any adapter from an earlier fetch. AddNotesUIUpdate and
                // DeleteNoteUIUpdate then change this one.
                m_NotesListAdapter = new NotesAdapter(this, result.Notes);
                // A one-span GridLayoutManager lays the notes out as a single column.
                m_NotesView.SetLayoutManager(new GridLayoutManager(this, 1));
                
                m_NotesView.SetItemAnimator(new DefaultItemAnimator());
                
                m_NotesView.SetAdapter(m_NotesListAdapter);
            }
            else
            {
                Common.ShowAlert("Could not get notes for this logger", "Something went wrong in the API", this);
            }
        }
    }
}
