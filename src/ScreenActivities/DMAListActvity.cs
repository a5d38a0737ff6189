/*
 * Screen listing the current technician's DMAs taken from DMAManger, or their survey groups when
 * the JustSurveyDMAs extra is set. OnCreate starts a load task. The internal Load, Show, Remove,
 * Set and Post methods take a task's outcome, pass it through ShowFailure, and only on success
 * update the manager's list and rebuild the adapter. Row buttons lead to RenameDMA, CompleteDMA,
 * DeleteDMA and EmailDMA; rename and email first ask for text in the shared input dialog. Tapping
 * a row opens SignalTestActivity for surveys or DMAActivity for DMAs, passing the id and name.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.Adapters;
using AndroidPrimeDeploy.BackgroundAPITasks;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.Services;
using Result = AndroidPrimeDeploy.BackgroundAPITasks.Result;

namespace AndroidPrimeDeploy.ScreenActivities
{
    [Activity(Label = "DMAs", ScreenOrientation = ScreenOrientation.Portrait)]
    public class DMAListActvity : Activity
    {
        /// <summary>
        /// Set once from the intent. It picks the list, the title, the screen a row opens, and
        /// whether rows are editable and a create box is shown.
        /// </summary>
        bool m_JustSurveys;
        ListView m_DMAListView;
        /// <summary>
        /// This stays null until a load succeeds, and is replaced by every later refresh.
        /// </summary>
        DMAListAdapter m_adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.dmalist);

            m_JustSurveys = Intent.GetBooleanExtra("JustSurveyDMAs", false);
            Title = m_JustSurveys ? "Surveys" : "DMAs";

            m_DMAListView = FindViewById<ListView>(Resource.Id.dmaListView);
            m_DMAListView.ItemClick += DMAListView_ItemClick;

            // Creating is offered only for DMAs, not for surveys.
            FindViewById<LinearLayout>(Resource.Id.createDmaLayout).Visibility = m_JustSurveys ? ViewStates.Gone : ViewStates.Visible;
            Button createButton = FindViewById<Button>(Resource.Id.createDmaBtn);
            createButton.Click += CreateDMABtn_Click;

            if (m_JustSurveys)
            {
                new LoadSurveysTask(this).Execute();
            }
            else
            {
                new LoadDMAsTask(this).Execute();
            }
        }

        // the DMAs (or survey groups) this screen lists, as the manager holds them
        List<DisplayDMA> ShownDMAs
        {
            // This is read again on each use, and LoadDMAListView builds its adapter from it.
            get { return m_JustSurveys ? DMAManger.GetInstance().SurveysForCurrentTechnician : DMAManger.GetInstance().DMAsForCurrentTechnician; }
        }

        void DMAListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            DisplayDMA dma = m_adapter[e.Position];
            Intent intent = new Intent(this, m_JustSurveys ? typeof(SignalTestActivity) : typeof(DMAActivity));
            // The id is put in as a string, so the opened screen has to read it with
            // GetStringExtra.
            intent.PutExtra("DMA_ID", dma.Id.ToString());
            intent.PutExtra("DMA_NAME", dma.Name);
            StartActivity(intent);
        }

        void CreateDMABtn_Click(object sender, EventArgs e)
        {
            // The name is sent as typed, even when empty; the box is cleared only once
            // ShowNewlyCreatedDMA sees success.
            new CreateDMATask(this).Execute(FindViewById<EditText>(Resource.Id.newDmaName).Text);
        }

        internal void RenameDMA(DisplayDMA dma)
        {
            // The dialog starts with the current name, and the result is sent without checking for
            // an empty or unchanged name.
            ShowInputDialog("Rename " + dma.Name, dma.Name, name =>
            {
                new ChangeDMANameTask(this).Execute(new APIDMAName(dma.Id, name, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID));
            });
        }

        internal void EmailDMA(DisplayDMA dma)
        {
            ShowInputDialog("Email " + dma.Name + " to", "", address =>
            {
                // The address is taken as typed, with no format check.
                EmailModel email = new EmailModel { DMAID = dma.Id, EmailAddress = address, TechnicianID = DMAManger.GetInstance().TechnicianID };
                new EmailTask(this, dma.Name).Execute(email);
            });
        }

        internal void CompleteDMA(DisplayDMA dma)
        {
            // There is no confirmation: one tap asks the API to move the DMA to Recovery.
            new ChangeDMAStatusTask(this).Execute(new APIDMAStatus(dma.Id, DMAStatus.Recovery, DMAManger.GetInstance().TechnicianID, DMAManger.GetInstance().UserID));
        }

        internal void DeleteDMA(DisplayDMA dma)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Delete DMA");
            alert.SetMessage("This will delete " + dma.Name + ", do you wish to continue?");
            alert.SetPositiveButton("Yes", (senderAlert, args) =>
            {
                new DeleteDMATask(this).Execute(dma.Id);
            });
            alert.SetNegativeButton("No", (senderAlert, args) =>
            {
            });

            Dialog dialog = alert.Create();
            // A touch outside the dialog does not dismiss it, so the user must answer; No does
            // nothing.
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();
        }

        void ShowInputDialog(string title, string text, Action<string> onOk)
        {
            Dialog inputDialog = new Dialog(this);
            inputDialog.SetContentView(Resource.Layout.dma_input_dialog);
            inputDialog.SetTitle(title);

            EditText input = inputDialog.FindViewById<EditText>(Resource.Id.InputText);
            input.Text = text;

            inputDialog.FindViewById<Button>(Resource.Id.BtnCancel).Click += (sender, e) => inputDialog.Dismiss();
            inputDialog.FindViewById<Button>(Resource.Id.BtnOk).Click += (sender, e) =>
            {
                // The dialog is dismissed before onOk runs, so the task starts with the dialog
                // gone. The text is read after the dismiss, and a cancel calls nothing.
                inputDialog.Dismiss();
                onOk(input.Text);
            };

            inputDialog.Show();
        }

        // shows what went wrong with a task, if anything did
        bool ShowFailure(bool noNetwork, bool success, string failure)
        {
            // No network takes precedence over the API failure message. The method returns true
            // when the caller should stop, so (false, true, "") shows nothing and returns false.
            if (noNetwork)
            {
                Common.ShowNoNetworkAlertMessage(this, false);
            }
            else if (!success)
            {
                Common.ShowAlert(failure, "Something went wrong in the API", this);
            }
            return noNetwork || !success;
        }

        internal void LoadDMAListView(bool loaded)
        {
            // Success is passed as true, so a failed load is always reported as no network, and
            // the previous adapter, if any, stays in place.
            if (ShowFailure(!loaded, true, ""))
            {
                return;
            }
            // A new adapter is built on each refresh instead of notifying the old one. Rows are
            // editable only for DMAs.
            m_adapter = new DMAListAdapter(this, ShownDMAs, !m_JustSurveys);
            m_DMAListView.Adapter = m_adapter;
        }

        internal void ShowNewlyCreatedDMA(IDResult result, string name)
        {
            // An Id of 0 counts as a failed create.
            if (ShowFailure(result.NoNetwork, result.Id != 0, "Failed to create DMA"))
            {
                return;
            }
            // A new DMA is listed as Active under the name the user typed.
            ShownDMAs.Add(new DisplayDMA(result.Id, (int)DMAStatus.Active, name));
            FindViewById<EditText>(Resource.Id.newDmaName).Text = "";
            LoadDMAListView(true);
        }

        internal void RemoveDMAFromUI(int DMAID, Result result)
        {
            if (ShowFailure(result.NoNetwork, result.Success, "Failed to delete DMA"))
            {
                return;
            }
            // The DMA leaves the manager's stored data before the list is rebuilt from it.
            DMAManger.DeleteDMAFromLocalStorage(DMAID);
            LoadDMAListView(true);
        }

        internal void SetListItemNameChanged(int DMAID, string name, Result result)
        {
            if (ShowFailure(result.NoNetwork, result.Success, "Failed to rename DMA"))
            {
                return;
            }
            // The DMA is found by id in the shown list and renamed there; nothing else in the list
            // changes.
            ShownDMAs.Find(p => p.Id == DMAID).Name = name;
            LoadDMAListView(true);
        }

        internal void SetListItemStatusChangedToComplete(int DMAID, Result result)
        {
            if (ShowFailure(result.NoNetwork, result.Success, "Failed to change the DMA status"))
            {
                return;
            }
            // This is the same status CompleteDMA asked the API for.
            ShownDMAs.Find(p => p.Id == DMAID).Status = DMAStatus.Recovery;
            LoadDMAListView(true);
        }

        internal void PostEmail(Result result, string dmaName)
        {
            if (!ShowFailure(result.NoNetwork, result.Success, "Failed to send email"))
            {
                // The success alert appears only when neither no network nor failure was reported.
                Common.ShowAlert("Email sent", dmaName + " was emailed", this);
            }
        }
    }
}
