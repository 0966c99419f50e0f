/*
 * Checks that IsAdvertise turns true after Start and false after Stop for a valid profile, that
 * Start and Stop throw ArgumentNullException before any profile is advertised, and that a profile
 * without a name is left unadvertised.
 */
using System;
using Xunit;

namespace ServiceDiscovery.Tests
{
    public class ServiceDiscoveryTests
    {
        [Fact]
        public void AdvertiseStartStop()
        {
            var discovery = new ServiceDiscovery();
            discovery.Advertise(new ServiceProfile("Printer._ipp._tcp.local", "printer.local", 631));
            discovery.Start();
            Assert.True(discovery.IsAdvertise);
            discovery.Stop();
            Assert.False(discovery.IsAdvertise);
        }

        [Fact]
        public void RefusesWhatCannotBeAnnounced()
        {
            var discovery = new ServiceDiscovery();
            Assert.Throws<ArgumentNullException>(discovery.Start);
            Assert.Throws<ArgumentNullException>(discovery.Stop);
            discovery.Advertise(new ServiceProfile(null, "printer.local", 631));
            // Start does not throw for the nameless profile; the refusal shows only in
            // IsAdvertise.
            discovery.Start();
            Assert.False(discovery.IsAdvertise);
        }
    }
}
