using System;
using System.Collections.Generic;

namespace AndroidPrimeDeploy.Data_Models
{
    /// <summary>
    /// Id is long, matching DeployLogger.Id and the other logger ID fields.
    /// </summary>
    public class DisplayLogger
    {
        public string Name { get; set; }
        public long Id { get; set; }
    }

    //Logger model to be posted to the API
    public class DeployLogger
    {
        //Name of the logger
        public string Name { get; set; }

        //Logger ID
        public long Id { get; set; }

        //DeploymentId if logger has been deployed
        public long DeploymentId { get; set; }

        //Latitude of the logger
        public double Latitude { get; set; }

        //Longitude of the logger
        public double Longitude { get; set; }

        //Address of logger
        public string Address { get; set; }

        //Last communication with logger
        public string Date { get; set; }

        //Last temperature went into fridge
        public string Temperature { get; set; }

        //Signal strength of the logger
        public int Signal { get; set; }

        //Battery level of logger
        public double Battery { get; set; }

        //Has logger been decommisioned
        public bool Decommissioned { get; set; }

        //Deployment date of logger
        public string DeploymentDate { get; set; }

        //List of frequencies a logger can use
        public List<string> Frequencies { get; set; }

        //Has posted data to soil app today
        public bool DataSentToday { get; set; }

        //URL of logger image if any
        public string ImageURL { get; set; }
    }

    //Logger Found via Bluetooth scan during MyDMA creation
    public class FoundLogger
    {
        //DMA Id of DMA the logger is part of
        public int DMAId { get; set; }

        //Is it currently assigned to a DMA
        public bool Assigned { get; set; }

        //Serial Number of the logger
        public string Serial { get; set; }

        //(bluetooth) LoggerID of the logger
        public long LoggerID { get; set; }

        //Name of DMA Logger is part of
        public string DMAName { get; set; }
    }

    //Image model to be posted to the API when adding image to logger
    public class UploadImageModel
    {
        //LoggerID of logger we are assigned image to
        public int Id { get; set; }

        //Image
        public byte[] File { get; set; }

        //User
        public Guid UserID { get; set; }
    }

    //Logger Info used for API
    public class APILoggerSerial
    {
        //Serial Number of logger
        public string Serial { get; set; }

        //Technician
        public Guid TechnicianID { get; set; }

        //User
        public Guid UserID { get; set; }



        /// <summary>
        /// Technician precedes user; both are Guid, so swapped arguments still compile.
        /// </summary>
        public APILoggerSerial(string serial, Guid Tech, Guid User)
        {
            Serial = serial;
            TechnicianID = Tech;
            UserID = User;
        }
    }

    public class APILoggerID
    {
        //LoggerID of logger
        public long LoggerID { get; set; }
        //Technician Id
        public Guid UserID { get; set; }


        //Current date time app is trying to deploy or decommision logger
        public string Today { get; set; }
        public int DMAID { get; set; }
        public Guid TechnicianID { get; set; }

        /// <summary>
        /// Only LoggerID and UserID are set here; Today, DMAID and TechnicianID must be assigned
        /// separately, Today being null until then.
        /// </summary>
        public APILoggerID(long loggerID, Guid User)
        {
            LoggerID = loggerID;
            UserID = User;
        }
    }

    public class APILoggerPosition
    {
        //Deploymnet ID if logger has been deployed
        public long DeploymentId { get; set; }
        //Latitude of the deployed logger
        public double Latitude { get; set; }
        //Longitude of the deployed logger
        public double Longitude { get; set; }
        //Technician
        public Guid UserID { get; set; }
        //LoggerID
        public long LoggerID { get; set; }


        /// <summary>
        /// Deployment ID comes first, logger ID last and user between them. Both ends are long and
        /// lat and lng are both double, so swapped arguments compile.
        /// </summary>
        public APILoggerPosition(long DeployId, double lat, double lng, Guid user, long Logger)
        {
            DeploymentId = DeployId;
            Latitude = lat;
            Longitude = lng;
            UserID = user;
            LoggerID = Logger;
        }



    }

    /// <summary>
    /// No constructor, so every field is set by initializer; CurrentDateTime is a plain string and
    /// no format is enforced here.
    /// </summary>
    public class APIDeploymentCreate
    {
        //Latitude of the deployed logger
        public double Latitude { get; set; }
        //Longitude of the deployed logger
        public double Longitude { get; set; }
        //Technician
        public Guid UserID { get; set; }
        //LoggerID
        public long LoggerID { get; set; }
        //Time the logger was deployed
        public string CurrentDateTime { get; set; }
    }



    /// <summary>
    /// Carries only the user and logger, with no date field, unlike APILoggerID.
    /// </summary>
    public class APILoggerDecommision
    {
        //Technician
        public Guid UserID { get; set; }
        //LoggerID
        public long LoggerID { get; set; }

        /// <summary>
        /// Takes the logger ID before the user, the reverse of the field order above.
        /// </summary>
        public APILoggerDecommision(long Logger, Guid user)
        {
            UserID = user;
            LoggerID = Logger;
        }
    }


}
