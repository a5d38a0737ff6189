/*
 * Posts a new note on a worker thread and reports the returned id to LoggerNotesActvity, together
 * with the note that was sent. The note is kept in m_model so that OnPostExecute, which runs after
 * RunInBackground, can pass it on.
 */
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class AddNoteTask : AsyncTask<NoteModel, Java.Lang.Void, IDResult>
    {
        private LoggerNotesActvity m_activity;
        private int NoteID;
        private NoteModel m_model;
        public AddNoteTask(LoggerNotesActvity activity)
        {
            m_activity = activity;
        }

        protected override IDResult RunInBackground(params NoteModel[] @params)
        {
            IDResult result = new IDResult();
            try
            {
                // The note is stored before the request, so the activity still receives it when
                // the call fails with a WebException and no id is set.
                m_model = @params[0];
                NoteID = @params[0].Id;
                result.Id = APIService.AddNotes(@params[0]);
            }
            catch (System.Net.WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(IDResult result)
        {
            base.OnPostExecute(result);
            m_activity.AddNotesUIUpdate(result, m_model);
        }
        
    }
}
