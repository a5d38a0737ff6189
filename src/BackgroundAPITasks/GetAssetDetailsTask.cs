/*
 * Loads an asset's details on a worker thread for SignalTestActivity. The same download feeds two
 * flows: the flag given to the constructor decides whether the result updates the notes view or
 * the general asset details view.
 */
using Android.OS;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;
using AndroidPrimeDeploy.Services;
using System.Net;

namespace AndroidPrimeDeploy.BackgroundAPITasks
{
    /// <summary>
    /// AssetDetails is null when NoNetwork is set, because the WebException stops the assignment.
    /// </summary>
    public class AssetModelResult
    {
        public AssetModel AssetDetails { get; set; }
        public bool NoNetwork { get; set; }
    }

    public class GetAssetDetailsTask : AsyncTask<APIAssetID, Java.Lang.Void, AssetModelResult>
    {
         private SignalTestActivity m_activity;
        private bool m_updatenotes;
        /// <summary>
        /// updateNotes defaults to false, so a call without it routes the result to
        /// PostGetAssetDetailsUIUpdate.
        /// </summary>
        public GetAssetDetailsTask(SignalTestActivity activity, bool updateNotes = false)
        {
            m_activity = activity;
            m_updatenotes = updateNotes;
        }

        protected override AssetModelResult RunInBackground(params APIAssetID[] @params)
        {
            AssetModelResult result = new AssetModelResult();
            try
            {
                result.AssetDetails = APIService.GetAssetDetails(@params[0]);
            }
            catch (WebException ex)
            {
                result.NoNetwork = true;
            }

            return result;
        }

         protected override  void OnPostExecute(AssetModelResult result)
        {
            base.OnPostExecute(result);

            if(m_updatenotes)
            {
                m_activity.UpdateNotesUIUpdate(result);
            }
            else
            {
                m_activity.PostGetAssetDetailsUIUpdate(result);
            }

            
        }
    }
}
