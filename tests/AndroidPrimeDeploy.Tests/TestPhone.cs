using System;
using System.IO;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidPrimeDeploy.Tests
{
    // a stand-in phone with storage of its own, the app launched as its user does
    public static class TestPhone
    {
        public static Device Start()
        {
            string data = Path.Combine(Path.GetTempPath(), "primedeploy-tests", Guid.NewGuid().ToString("N"));
            var device = new Device(typeof(MainActivity).Assembly, data);
            device.Launch();
            return device;
        }
    }
}
