/*
 * Keeps a single process-wide list of loggers available to deploy, created lazily by GetInstance.
 * LoadUnassignedLoggers replaces that list with the API result for the given technician, and
 * AvailableLoggersToDeploy returns the current list, which stays empty until a load happens.
 */
using AndroidPrimeDeploy.Data_Models;
using AndroidPrimeDeploy.Services;
using System;
using System.Collections.Generic;

namespace AndroidPrimeDeploy
{
	public class UnassignedLoggerManager
	{
		private static UnassignedLoggerManager sInstance;
		private List<DisplayLogger> m_UnassignedLoggers = new List<DisplayLogger>();

		public List<DisplayLogger> AvailableLoggersToDeploy {
			get {
				return m_UnassignedLoggers;
			}
		}

		public static UnassignedLoggerManager GetInstance()
		{
			if (sInstance == null)
			{
				sInstance = new UnassignedLoggerManager();
			}
			return sInstance;
		}

		public void LoadUnassignedLoggers(Guid TechID)
        {
			m_UnassignedLoggers = APIService.GetUndeployedLoggers(TechID);
		}
	}
}
