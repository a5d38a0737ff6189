/*
 * Downloads the notes for a logger on a worker thread and gives them to LoggerNotesActvity through
 * GetNotesUIUpdate.
 */
using Android.OS;
using System.Collections.Generic;
using System.Net;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    /// <summary>
    /// Notes stays null and NoNetwork becomes true when the request throws a WebException;
    /// otherwise Notes holds whatever the service returned.
    /// </summary>
    public class NotesResult
    {
        public List<NoteModel> Notes { get; set; }
        public bool NoNetwork { get; set; }
    }

    public class GetNotesTask : AsyncTask<APILoggerID, Java.Lang.Void, NotesResult>
    {
        LoggerNotesActvity m_activity;

        public GetNotesTask(LoggerNotesActvity activity)
        {
            m_activity = activity;
        }

        protected override NotesResult RunInBackground(params APILoggerID[] @params)
        {
            NotesResult result = new NotesResult();
            try
            {
                // Only the first logger id argument is used.
                result.Notes = APIService.GetLoggerNotes(@params[0]);
            }
            catch (WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }
        protected override void OnPostExecute(NotesResult result)
        {
            base.OnPostExecute(result);
            m_activity.GetNotesUIUpdate(result);
            
        }
    }
}
