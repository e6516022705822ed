/*
 * Tests the shared CmdServer. Each CreateCmdServer hands out the same instance while it is
 * connected, each Dispose releases one creation, and only the last release disconnects. After
 * that, calls fail and the next creation builds a new instance. The tests also cover Set and Get
 * round trips and how command failures become GeneralExceptions that carry the method, the code
 * and the request text.
 */
using System;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Internal.Tests
{
    /// <summary>
    /// CmdServer through the AdaptCmd stand-in (stubs/AdaptCmd.cpp); one class, as the shared instance is static
    /// </summary>
    public class CmdServerTests
    {
        public CmdServerTests()
        {
            // Every test starts from a valid address, since xUnit builds a new instance per test
            // and one test empties it.
            DclBase.ControllerUrl = "localhost";
        }

        [Fact]
        public void ConnectSharesOneInstanceAndRejectsAnEmptyAddress()
        {
            CmdServer first = CmdServer.CreateCmdServer();
            CmdServer second = CmdServer.CreateCmdServer();
            Assert.Same(first, second);
            ((IDisposable)first).Dispose();
            ((IDisposable)second).Dispose();

            DclBase.ControllerUrl = "";
            // An empty address fails with ErrorAddNotValid as HResult and the address quoted in
            // the message.
            GeneralException e = Assert.Throws<GeneralException>(() => CmdServer.CreateCmdServer());
            Assert.Equal((int)ReturnCodeRobAPI.ErrorAddNotValid, e.HResult);
            Assert.Contains("controller address '' is not valid", e.Message);

            // The failed creation holds no count, and its half-made instance's finaliser leaves the
            // shared one alone: one Dispose per creation disconnects.
            DclBase.ControllerUrl = "localhost";
            CmdServer live = CmdServer.CreateCmdServer();
            // Forcing a collection runs the finaliser of the instance whose creation failed; the
            // next assertion shows the shared instance is still handed out.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Same(live, CmdServer.CreateCmdServer());
            ((IDisposable)live).Dispose();
            ((IDisposable)live).Dispose();
            string result;
            // The two Disposes balance the two creations, so the connection is gone and a call
            // throws.
            Assert.Throws<GeneralException>(() => live.Get("robot/io", "NeverSet", "", out result));
        }

        [Fact]
        public void SetStoresAndGetReturnsTheValue()
        {
            using (CmdServer cmd = CmdServer.CreateCmdServer())
            {
                string result;
                cmd.Set("robot/io", "DO1", "1");
                Assert.Equal(0, cmd.Get("robot/io", "DO1", "", out result));
                Assert.Equal("1", result);

                // This Set overload returns the value held before the write.
                cmd.Set("robot/io", "DO1", "2", out result);
                Assert.Equal("1", result);

                // A property never set gives code 1 and an empty string, not an exception.
                Assert.Equal(1, cmd.Get("robot/io", "NeverSet", "", out result));
                Assert.Equal("", result);
            }
        }

        [Fact]
        public void CommandErrorsBecomeGeneralExceptions()
        {
            using (CmdServer cmd = CmdServer.CreateCmdServer())
            {
                string result;
                // After 'Fail' is set on 'stub', the next command throws even with a code outside
                // ReturnCodeRobAPI, and the message quotes the url, property and argument.
                cmd.Set("stub", "Fail", unchecked((int)0x80070057).ToString());
                GeneralException e = Assert.Throws<GeneralException>(() => cmd.Get("robot/io", "DO2", "x", out result));
                Assert.Equal("Get", e.Method);
                Assert.Contains("'Url:robot/io Prop:DO2 Arg:x'", e.Message);

                cmd.Set("stub", "Fail", ((int)ReturnCodeRobAPI.MpMainMotionTasksBusy).ToString());
                e = Assert.Throws<GeneralException>(() => cmd.Set("robot/io", "DO2", "1"));
                Assert.Equal("Set", e.Method);
                // A driver code reaches the caller unchanged as HResult.
                Assert.Equal((int)ReturnCodeRobAPI.MpMainMotionTasksBusy, e.HResult);
            }
        }

        [Fact]
        public void OnlyTheLastReleaseDisconnects()
        {
            string result;
            CmdServer first = CmdServer.CreateCmdServer();
            CmdServer second = CmdServer.CreateCmdServer();

            ((IDisposable)first).Dispose();
            // After one of two Disposes the instance still answers.
            Assert.Equal(1, first.Get("robot/io", "NeverSet", "", out result));

            ((IDisposable)second).Dispose();
            Assert.Throws<GeneralException>(() => first.Get("robot/io", "NeverSet", "", out result));

            using (CmdServer next = CmdServer.CreateCmdServer())
            {
                // After the last release, creation builds a new instance instead of reviving the
                // disconnected one.
                Assert.NotSame(first, next);
                Assert.Equal(1, next.Get("robot/io", "NeverSet", "", out result));
            }
        }
    }
}
