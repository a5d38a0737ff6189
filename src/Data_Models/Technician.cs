/*
 * Holds the technician and user Guids and a reset-password flag from login.
 */
using System;

namespace AndroidPrimeDeploy.Data_Models
{
    public class LoginModel
    {
        public Guid TechnicianID { get; set; }
        public Guid UserID { get; set; }
        public bool ResetPassword { get; set; }
    }
}
