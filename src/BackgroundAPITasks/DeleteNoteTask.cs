/*
 * Deletes a note on a worker thread and tells LoggerNotesActvity which note id the outcome belongs
 * to.
 */
using System;
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    public class DeleteNoteTask : AsyncTask<APINoteID, Java.Lang.Void, Result>
    {
        private LoggerNotesActvity m_activity;
        private int NoteID;
        public DeleteNoteTask(LoggerNotesActvity activity)
        {
            m_activity = activity;
        }

        protected override Result RunInBackground(params APINoteID[] @params)
        {
            Result result = new Result();
            try
            {
                // The id is kept in a field because OnPostExecute only receives the Result. It is
                // read before the request, so it is set even when the delete fails with a
                // WebException.
                NoteID = @params[0].NoteID;
                result.Success = APIService.DeleteLoggerNotes(@params[0]);
            }
            catch (System.Net.WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }

        protected override void OnPostExecute(Result result)
        {
            base.OnPostExecute(result);
            m_activity.DeleteNoteUIUpdate(result, NoteID);
        }
    }
}
