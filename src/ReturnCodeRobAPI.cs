/*
 * Names the int codes that ExceptionHelp compares with its expected list and that GeneralException
 * carries as HResult, so a caller can test e.HResult against (int)ReturnCodeRobAPI values.
 */
namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Failure codes (negative HRESULTs) returned by the controller's driver
    /// </summary>
    public enum ReturnCodeRobAPI
    {
        /// <summary>
        /// Each literal is above int.MaxValue, so it needs the unchecked cast to fit the enum's int
        /// type; without it the constant would not compile.
        /// </summary>
        ErrorAddNotValid = unchecked((int)0xC0040001),
        MpSystemNotMotionTasks = unchecked((int)0xC0041001),
        MpSystemNotInAuto = unchecked((int)0xC0041002),
        MpSystemMotionTaskNameIsEmpty = unchecked((int)0xC0041003),
        MpSystemMotionTaskNameIsNotValid = unchecked((int)0xC0041004),
        MpSystemMotionTasksNoMotion = unchecked((int)0xC0041005),
        MpMainMotionUnitNoMotion = unchecked((int)0xC0042001),
        MpMainMotionUnitNoController = unchecked((int)0xC0042002),
        MpMainAdaptersErr = unchecked((int)0xC0042003),
        MpMainMotionTasksBusy = unchecked((int)0xC0042004),
        MpMainMotionTaskBusy = unchecked((int)0xC0042005),
        MpMainMotionTasksErr = unchecked((int)0xC0042006)
    }
}
