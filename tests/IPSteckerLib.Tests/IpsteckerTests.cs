using System;
using System.Collections.Generic;
using System.Linq;
using IpsteckerDevice;
using Xunit;

namespace IPSteckerLib.Tests
{
    public class IpsteckerTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, read back through device.Port.
        /// </summary>
        private readonly DeviceListener device = new DeviceListener(0);

        public void Dispose()
        {
            device.Stop();
        }

        private Ipstecker Strip()
        {
            return new Ipstecker("127.0.0.1", "admin", "", device.Port);
        }

        private static Dictionary<int, Ipstecker.State> States(params int[] on)
        {
            // States(2) gives socket 2 ON and 1, 3, 4, 5, 6 OFF.
            return Enumerable.Range(1, 6).ToDictionary(n => n, n => on.Contains(n) ? Ipstecker.State.ON : Ipstecker.State.OFF);
        }

        [Fact]
        public void GetStateReportsSixSocketsAllOff()
        {
            Assert.Equal(States(), Strip().GetState());
        }

        [Fact]
        public void GetStateReadsRepliesThatArriveInPieces()
        {
            // With 20 ms between lines, each reply line arrives in a write of its own.
            device.LinePause = 20;
            Assert.Equal(States(), Strip().GetState());
        }

        [Fact]
        public void PlugSwitchToShowsInTheNextGetState()
        {
            var ipStecker = Strip();

            ipStecker.PlugSwitchTo(2, Ipstecker.State.ON);
            Assert.Equal(States(2), ipStecker.GetState());

            ipStecker.PlugSwitchTo(2, Ipstecker.State.OFF);
            Assert.Equal(States(), ipStecker.GetState());
        }
    }
}
