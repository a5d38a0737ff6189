/*
 * Three status values, and None is first so it is the default.
 */
namespace AndroidPrimeDeploy.Data_Models
{
    public enum DMAStatus
    {
        None,
        Active,
        Recovery
    }
}
