using System;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Base of the Dcl classes: the controller settings shared by every connection and the dispose pattern
    /// </summary>
    public abstract class DclBase : IDisposable
    {
        /// <summary>
        /// Address of the robot controller, set by the caller before the first connection
        /// </summary>
        public static string ControllerUrl { get; set; }
        /// <summary>
        /// Client id passed to the controller, set by the caller before the first connection
        /// </summary>
        public static uint ClientID { get; set; }

        /// <summary>
        /// True once Dispose(bool) of this class has run
        /// </summary>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Finaliser, releases what a holder never disposed
        /// </summary>
        ~DclBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Calls Dispose(true); finalisation is suppressed only once the object is disposed
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            if (IsDisposed)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Marks the object disposed; derived classes release their resources before calling it
        /// </summary>
        /// <param name="disposing">False when called from the finaliser</param>
        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }
}
