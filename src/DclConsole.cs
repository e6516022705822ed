using System;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    /// <summary>
    /// Console output of the Dcl
    /// </summary>
    internal static class DclConsole
    {
        /// <summary>
        /// Writes the formatted line to the console
        /// </summary>
        internal static void WriteLine(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }
}
