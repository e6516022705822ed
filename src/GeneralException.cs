using System;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Failure of a Dcl call: the return code as HResult, the error text as Message
    /// </summary>
    public class GeneralException : Exception
    {
        /// <summary>
        /// Method that raised the exception
        /// </summary>
        public string Method { get; private set; }
        /// <summary>
        /// Type (or file) that raised the exception
        /// </summary>
        public string Type { get; private set; }

        /// <param name="hRes">Return code</param>
        /// <param name="method">Method that raised it</param>
        /// <param name="type">Type that raised it</param>
        /// <param name="error">Error text</param>
        /// <param name="inner">The wrapped exception, if any</param>
        public GeneralException(int hRes, string method, string type, string error, Exception inner = null)
            : base(error, inner)
        {
            HResult = hRes;
            Method = method;
            Type = type;
        }
    }
}
