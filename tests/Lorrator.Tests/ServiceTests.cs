/*
 * Starts the MODTCP interface service in-process with the configured startup settings and an event
 * collector, then waits for event text the service reports. One test expects six named processors
 * to answer a test message. The other starts the service again while it runs and expects the
 * refusal to arrive as an event. Both tests stop the service in finally so that a failed assertion
 * does not leave the bus running.
 */
using Lorrator.MODTCPInterfaceServiceLibrary;
using Xunit;

namespace Lorrator.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void ServiceStartsEveryProcessorAndStops()
        {
            var events = new EventCollector();
            var service = new MODTCPInterfaceService();
            service.Start(MODTCPInterfaceService.RunType.FromConsole, Startup.FromConfig(), events);
            try
            {
                foreach (string processor in new[] { "MODTCP processor", "Database processor", "Status Controller", "LiveUpdate processor", "Network Discovery processor", "LP processor" })
                {
                    Assert.True(events.WaitFor(processor + " received test message: I'm alive"), processor + " answered");
                }
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void ServiceModeStartFailureIsReported()
        {
            var events = new EventCollector();
            var service = new MODTCPInterfaceService();
            service.Start(MODTCPInterfaceService.RunType.FromService, Startup.FromConfig(), events);
            try
            {
                Assert.True(events.WaitFor("Database processor received test message: I'm alive"), "bus running");
                // Same instance, still running: the second start must not throw, and must instead
                // report the refusal through the event collector.
                service.Start(MODTCPInterfaceService.RunType.FromService, Startup.FromConfig(), events);
                Assert.True(events.WaitFor("Cannot Start Service: Already Running"), "second start reported");
            }
            finally
            {
                service.Stop();
            }
        }
    }
}
