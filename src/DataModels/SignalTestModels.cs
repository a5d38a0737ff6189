/*
 * Data shapes for signal tests and assets. SignalTestModel places a test point on a map with an
 * icon colour and a group, and AssetModel holds display text for one asset, including its survey
 * results. The API classes carry ids and notes for single calls, and SignalTestModelList pairs a
 * list of tests with a success flag.
 */
using System;
using System.Collections.Generic;

namespace AndroidPrimeDeploy.DataModels
{
    public class SignalTestModel
    {
        public int Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool Unavailable { get; set; }
        public Iconcolor IconColor { get; set; }
        public bool IsSignalTestNotSurvey { get; set; }
        public int OriginalTestID { get; set; }
        public int GroupID { get; set; }
        public string Address { get; set; }
        public Guid TechnicianID { get; set; }
        public Guid UserID { get; set; }

    }
    public class AssetModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsSignalTestNotSurvey { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// TestDate and SignalPercentage are held as strings, not as date or number types.
        /// </summary>
        public string TestDate { get; set; }
        public bool HasBeenTested { get; set; }
        public string SignalPercentage { get; set; }
        public string TechnicianName { get; set; }
        public string Notes { get; set; }
        public List<string> SurveyResults { get; set; }

    }
    public class APIRunTest
    {
        public int AssetID { get; set; }
        public string Serial { get; set; }
        public Guid TechnicianID { get; set; }
        public Guid UserID { get; set; }
    }

    public class APIAssetID
    {
        public int AssetID { get; set; }
        public int GroupID { get; set; }
        public Guid TechnicianID { get; set; }
    }

    public class APITestPointGroupID
    {
        /// <summary>
        /// Named in lower case, unlike the GroupID properties elsewhere in this file.
        /// </summary>
        public int groupid { get; set; }
        public Guid TechnicianID { get; set; }
    }

    public class APIUpdateAssetNote
    {
        public int AssetID { get; set; }
        public int GroupID { get; set; }
        public Guid TechnicianID { get; set; }
        public string Notes { get; set; }
    }

    public class SignalTestModelList
    {
        public List<SignalTestModel> SignalTests { get; set; }
        public bool Success { get; set; }
    }
}
