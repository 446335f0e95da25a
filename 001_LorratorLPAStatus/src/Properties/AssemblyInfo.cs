using System.Runtime.CompilerServices;

// The tests start and stop the status and MQTT comms threads.
[assembly: InternalsVisibleTo("Lorrator.Tests")]
