/*
 * Holds a process-wide flag that App sets true on exit before it stops its background threads.
 */
namespace Lorrator.LPAStatus
{
  class ShutdownHelper
  {
    public static bool ShuttingDown { get; set; } = false;
  }
}
