/*
 * Holds the start time, commissioning delay and time-sync frequency (in tenths) passed to the
 * logger command builder.
 */
namespace AndroidPrimeDeploy.DataModels
{
    public class ConfigureModel
    {
        public int StartHours { get; set; }
        public int StartMinutes { get; set; }
        public int CommissionDelayMinutes { get; set; }
        public int TimeSyncFrequency { get; set; }
    }
}
