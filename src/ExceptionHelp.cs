using System;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    /// <summary>
    /// Turns failures into GeneralExceptions naming the method and type that raised them
    /// </summary>
    internal static class ExceptionHelp
    {
        /// <summary>
        /// Name of the raising type, or the file name given where there is no instance yet
        /// </summary>
        private static string SourceName(object source)
        {
            return source as string ?? source.GetType().FullName;
        }

        /// <summary>
        /// Wraps e in a GeneralException with e's text
        /// </summary>
        internal static void GenerateException(object source, string method, Exception e)
        {
            throw new GeneralException(e.HResult, method, SourceName(source), e.Message, e);
        }

        /// <summary>
        /// Throws a GeneralException for a return code; a code not among the expected ones is traced
        /// </summary>
        internal static void GenerateException(object source, string method, ReturnCodeRobAPI code,
                                               ReturnCodeRobAPI[] expected, string error, string details = null)
        {
            if (Array.IndexOf(expected, code) < 0)
            {
                NetTrace.Write(string.Format("[Dcl.ExceptionHelp] Unexpected return code {0:X} in {1}.{2}\n",
                                             (int)code, SourceName(source), method));
            }
            if (details != null)
            {
                error = error + " " + details;
            }
            throw new GeneralException((int)code, method, SourceName(source), error);
        }

        /// <summary>
        /// Throws e's code and text again, naming the given method
        /// </summary>
        internal static void ReThrowException(object source, string method, GeneralException e)
        {
            GenerateException(source, method, e);
        }

        /// <summary>
        /// Reports the failure on the console, does not throw
        /// </summary>
        internal static void HandleException(object source, string method, Exception e)
        {
            DclConsole.WriteLine("[Dcl.ExceptionHelp] {0}.{1} FAILED: {2}", SourceName(source), method, e.Message);
        }
    }
}
