using System.Diagnostics;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    /// <summary>
    /// Trace output of the Dcl
    /// </summary>
    internal static class NetTrace
    {
        /// <summary>
        /// Writes the message to System.Diagnostics.Trace
        /// </summary>
        internal static void Write(string message)
        {
            Trace.Write(message);
        }
    }
}
