using System;
using System.Collections.Generic;
using System.Net;
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.Services;

namespace AndroidPrimeDeploy
{
	/// <summary>
	/// Process-wide holder of the logged-in technician's identity and assigned lists. GetInstance
	/// creates it on first use.
	/// </summary>
	public class DMAManger
	{
		private static DMAManger sInstance;
		// the list of assigned DMA's for the logged in technician
		private List<DisplayDMA> m_AllDMAS = new List<DisplayDMA>();
		// the list of assigned surveys fir the logged in technician
		private List<DisplayDMA> m_Surveys = new List<DisplayDMA>();
		private String m_technicianName = "";
		private Guid m_technicianID = Guid.Empty;
		private Guid m_UserID = Guid.Empty;


		public static DMAManger GetInstance()
		{
			if (sInstance == null)
			{
				sInstance = new DMAManger();
			}
			return sInstance;
		}

		// the name of the technician logged in
		public string TechName {
			get {
				return m_technicianName;
			}
			set {
				m_technicianName = value;
			}
		}
		// the DMAs for the logged in technician
		public List<DisplayDMA> DMAsForCurrentTechnician {
			get { return m_AllDMAS; }
			private set { m_AllDMAS = value; }
		}
		// the surveys for the logged in technician
		public List<DisplayDMA> SurveysForCurrentTechnician
        {
			get { return m_Surveys; }
			private set { m_Surveys = value; }
		}

		// the id of the logged in technician
		public Guid TechnicianID
        {
			get { return m_technicianID; }
			set { m_technicianID = value; }
		}
        public Guid UserID
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }


        /// <summary>
        /// Replaces the stored DMA list only when the fetch succeeds. A WebException returns false
        /// and keeps the previous list; other exceptions are not caught.
        /// </summary>
        public static bool LoadDMAsForCurrentTechnician()
        {
            List<DmaListItem> apiAllDMAresult;
            try
            {
                apiAllDMAresult = APIService.GetAssignedDMAs(DMAManger.GetInstance().TechnicianID);
            }
            catch (WebException)
            {               
                return false;
            }

            //pull the results into the "viewable" version
            List<DisplayDMA> allDMAs = new List<DisplayDMA>();
            foreach (DmaListItem item in apiAllDMAresult)
            {
                DisplayDMA dmaItem = new DisplayDMA(item.Id, item.Status, item.Name);
                allDMAs.Add(dmaItem);
            }

            // save in the manager
            DMAManger.GetInstance().m_AllDMAS = allDMAs;

            return true;
        }
        /// <summary>
        /// Works the same as LoadDMAsForCurrentTechnician, but for surveys, which use the same
        /// DisplayDMA shape.
        /// </summary>
        public static bool LoadSurveysForCurrentTechnician()
        {
            List<DmaListItem> apiAllDMAresult;
            try
            {
                apiAllDMAresult = APIService.GetAssignedSurveys(DMAManger.GetInstance().TechnicianID);
            }
            catch (WebException)
            {
                return false;
            }

            //pull the results into the "viewable" version
            List<DisplayDMA> allDMAs = new List<DisplayDMA>();
            foreach (DmaListItem item in apiAllDMAresult)
            {
                DisplayDMA dmaItem = new DisplayDMA(item.Id, item.Status, item.Name);
                allDMAs.Add(dmaItem);
            }

            // save in the manager
            DMAManger.GetInstance().m_Surveys = allDMAs;
            return true;
        }
        /// <summary>
        /// Removes only the first entry with this Id from the in-memory list. An Id that is not
        /// present changes nothing.
        /// </summary>
        public static void DeleteDMAFromLocalStorage(int DMAID)
        {
            int index = GetInstance().DMAsForCurrentTechnician.FindIndex(p => p.Id == DMAID);
            if(index != -1)
            {
                GetInstance().DMAsForCurrentTechnician.RemoveAt(index);
            }
            
        }

    }
}
