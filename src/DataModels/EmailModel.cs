/*
 * Groups a DMA id, an email address and a technician id in one object.
 */
using System;

namespace AndroidPrimeDeploy.DataModels
{
    public class EmailModel
    {
        public int DMAID { get; set; }
        public string EmailAddress { get; set; }
        public Guid TechnicianID { get; set; } 
    }
}
