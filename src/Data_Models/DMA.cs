/*
 * Defines the shapes used for DMAs: list and display items, a deploy view with its loggers, and
 * request bodies that pair a DMA, logger or serial with a technician and user Guid. Apart from
 * DisplayDMA's status cast, the types only carry values. Constructors fill the identity fields,
 * and any property they skip keeps its default until set.
 */
using System;
using System.Collections.Generic;

namespace AndroidPrimeDeploy.Data_Models
{
    /// <summary>
    /// Keeps Status as a raw int; DisplayDMA turns that int into DMAStatus.
    /// </summary>
    public class DmaListItem
    {
        public int Id { get; set; }
        public int Status { get; set; }
        public string Name { get; set; }
    }

    public class DeployDma
    {
        public string Name { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// LoggerCount is stored apart from Loggers, and nothing here keeps the two in step.
        /// </summary>
        public int LoggerCount { get; set; }
        public List<DeployLogger> Loggers { get; set; }
    }

    public class DisplayDMA
    {
        public DisplayDMA(int id, int status, string name)
        {
            Id = id;
            Name = name;
            // The cast converts any int without a range check, so a code with no matching
            // DMAStatus value still gets through.
            Status = (DMAStatus)status;
        }

        /// <summary>
        /// Not set by the constructor; both stay Guid.Empty until assigned.
        /// </summary>
        public Guid User { get; set; }
        public Guid Technician { get; set; }

        public int Id { get; set; }
        public DMAStatus Status { get; set; }
        public string Name { get; set; }
    }

    public class APIDMAName
    {

        public int Id { get; set; }
        public string Name { get; set; }
        public Guid Technician { get; set; }
        public Guid User { get; set; }

        public APIDMAName(int id, string name, Guid tech, Guid user)
        {
            Id = id;
            Name = name;
            Technician = tech;
            User = user;
        }
    }

    public class APIDMAStatus
    {
        public int Id { get; set; }
        public DMAStatus Status { get; set; }
        public Guid Technician { get; set; }
        public Guid User { get; set; }

        public APIDMAStatus(int id, DMAStatus status, Guid tech, Guid user)
        {
            Id = id;
            Status = status;
            Technician = tech;
            User = user;
        }
    }

    public class APIDMAID
    {
        public int Id { get; set; }
        public Guid Technician { get; set; }
        public Guid User { get; set; }

        /// <summary>
        /// The constructor leaves Today null.
        /// </summary>
        public string Today { get; set; }
        public APIDMAID(int id, Guid Tech, Guid user)
        {
            Id = id;
            Technician = Tech;
            User = user;

        }
    }

    public class APICreateDMA
    {
        public string Name { get; set; }
        public Guid User { get; set; }
        public Guid Technician { get; set; }

        public APICreateDMA(string name, Guid Tech, Guid user)
        {
            Name = name;
            Technician = Tech;
            User = user;

        }
    }

    /// <summary>
    /// Uses DMAID, TechnicianID and UserID, where the APIDMA* classes use Id, Technician and User.
    /// The constructor leaves Loggers null.
    /// </summary>
    public class APILoggersForDMA
    {
        public int DMAID { get; set; }
        public string DMAName { get; set; }
        public List<long> Loggers { get; set; }
        public Guid TechnicianID { get; set; }
        public Guid UserID { get; set; }

        public APILoggersForDMA(int id, string name, Guid Tech, Guid user)
        {
            DMAID = id;
            DMAName = name;
            TechnicianID = Tech;
            UserID = user;

        }
    }

    public class APILoggerDMA
    {
        public int DMAID { get; set; }
        public long LoggerID { get; set; }
        public Guid TechnicianID { get; set; }
        public Guid UserID { get; set; }

        public APILoggerDMA(int id, long loggerID, Guid Tech, Guid user)
        {
            DMAID = id;
            LoggerID = loggerID;
            TechnicianID = Tech;
            UserID = user;
        }
    }

    public class APISerialDMA
    {
        public int DMAID { get; set; }
        public string Serial { get; set; }
        public Guid TechnicianID { get; set; }
        public Guid UserID { get; set; }

        /// <summary>
        /// Parameter order is id, serial, Tech, user, even though the body assigns UserID before
        /// TechnicianID.
        /// </summary>
        public APISerialDMA(int id, string serial, Guid Tech, Guid user)
        {
            DMAID = id;
            Serial = serial;
            UserID = user;
            TechnicianID = Tech;
        }
    }
}
