/*
 * Outcomes of a login attempt: success, no WiFi, or rejected credentials.
 */
namespace AndroidPrimeDeploy.BackgroundAPITasks
{

    public enum LoginResult
    {
        OK,
        NoWIFI,
        InvalidLogin
    }
}
