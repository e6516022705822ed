using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Dcl.Internal 
{
    /// <summary>
    /// This class is intended for debugging only, it is offering a freetext command interface with the robot
    /// </summary>
    /// 
    internal class CmdServer : DclBase, IDisposable
    {
        /// <summary>
        /// Number of callers currently holding the shared instance
        /// </summary>
        private static int _noOfInstances;
        /// <summary>
        /// True while the native connection is open
        /// </summary>
        private bool _bConnected;
        /// <summary>
        /// Static CmdServer weak reference
        /// </summary>
        /// <remarks>
        /// When the assembly is reloaded it will lose the static hold
        /// </remarks>
        private static WeakReference _wr_cmdServer;
        /// <summary>
        /// Lock object, created in the static constructor.
        /// </summary>
        private static object _lockObj;


        /// <summary>
        /// Imports from cpp dll
        /// <para>
        /// The conversion rule:
        /// In C++ null-terminated strings are most commonly manipulated using wide
        /// character pointers (wchar_t*).
        /// In Visual Basic and other .NET languages, the String data type is most
        /// commonly used. However, in binary structs, you might usually declare
        /// type String as a fixed-length string or pointer to a null-terminated
        /// string.
        /// </para>
        /// </summary>
        #region Native part

        //
        //HRESULT Connect(string url, int client, [In][Out] ref int hClient)
        //
        [DllImport("AdaptCmd.dll", 
                  CharSet = System.Runtime.InteropServices.CharSet.Unicode, 
                  EntryPoint="Connect")]
        static extern Int32  AdtConnect(string url, uint clientID, ref Int32 client);

        //
        //HRESULT Disconnect(int client)
        //
        [DllImport("AdaptCmd.dll", 
                   EntryPoint="Disconnect")]
        static extern void AdtDisconnect(Int32 client);

        //
        //HRESULT Send(int client, string Cmd, string Url, string Prop, string Arg, [In][Out] ref IntPtr result)
        //
        [DllImport("AdaptCmd.dll",
                   CharSet = System.Runtime.InteropServices.CharSet.Unicode, 
                   EntryPoint = "Send")]
        static extern Int32 SendCmd(Int32 client, string Cmd, string Url, string Prop, string Arg,
                                       ref IntPtr result);
        //
        //HRESULT FreeString(IntPtr pbuf)
        //
        [DllImport("AdaptCmd.dll",
                    EntryPoint = "FreeString")]
        static extern Int32 FreeString(IntPtr  bstr);


        [DllImport("AdaptCmd.dll", 
                   EntryPoint="GetLastErrorInfo")]
        internal static extern Int32  GetLastErrorInfo(Int32 client, ref IntPtr refName);

         [DllImport("AdaptCmd.dll", 
                   EntryPoint="GetLastErrorInfoGeneral")]
        internal static extern Int32  GetLastErrorInfoGeneral(ref IntPtr refName); 
        /// <summary>
        /// Get current instance or create a new one
        /// </summary>
        /// <remarks>
        /// Use this method to get an instance we are using weak reference to allow the
        /// freeing of the memory otherwise once we use the sigleton we are for ever
        /// stuck with the dll.
        /// <para>
        /// By using this method we keep our standard sigleton construction
        /// </para>
        /// </remarks>
        /// <returns>
        /// </returns>        
        public static CmdServer CreateCmdServer()
        {
            CmdServer c = null; 
            
            lock (_lockObj)
            {
                if (_wr_cmdServer == null)
                {
                    // Construction runs inside the lock, so two first callers cannot both open a
                    // native connection.
                    c = new CmdServer();
                    _wr_cmdServer = new WeakReference(c);
            
                }
                else
                {
                    // The target is read once into a local, so a collection between the null check
                    // and its use cannot drop the instance.
                    c = (_wr_cmdServer.Target as CmdServer);

                    // The previous instance was collected, so a new one is created and opens a
                    // fresh native connection.
                    if (c == null)
                    {
                        c = new CmdServer();
                        _wr_cmdServer = new WeakReference(c);
                    }
                }

                // The count is raised for every call that returns an instance, including calls that
                // reuse the existing one, so each returned reference needs its own Dispose; a failed
                // construction throws before it and holds no count.
                _noOfInstances++;
            }
            return c;
        }
        #endregion

        static CmdServer()
        {
            // A static constructor runs once per type, so the lock object exists before
            // CreateCmdServer can first be called.
            if (_lockObj == null)
            {
                _lockObj = new object();
            }
        }

        /// <summary>
        /// -1 marks a handle that has not been assigned; Connect writes the real handle through the
        /// ref argument.
        /// </summary>
        private Int32 _clientId = -1;
        /// <summary>
        /// Private constructor, connects to the controller
        /// </summary>
        /// <remarks>
        /// Instances are only created through CreateCmdServer
        /// </remarks>
        private CmdServer()
        {  
            Int32 hRes = 0;
            
            try
            {
                hRes = AdtConnect(DclBase.ControllerUrl, DclBase.ClientID, ref _clientId);

                // A negative HRESULT means failure; zero and positive values both count as
                // success.
                if (hRes >= 0) 
                {
                    _bConnected = true;
                }
                else
                {
                    DclConsole.WriteLine("[Dcl.CmdServer] AdtConnect FAILED (error code: {0:X})",hRes);
                    // Never handed out nor counted, so its finaliser must not release the shared count
                    GC.SuppressFinalize(this);
                }
            }
            catch(Exception e)
            {
                // An exception here leaves hRes at 0, so the return-code check below does not run
                // for it.
                GC.SuppressFinalize(this);
                ExceptionHelp.GenerateException("CmdServer.cs","CmdServer",e);
            }
            // This is checked outside the try so a failed connect raises an error even though the
            // native call returned normally. ErrorAddNotValid is passed in the list given to
            // GenerateException.
            if (hRes < 0)
                ExceptionHelp.GenerateException("CmdServer.cs","CmdServer",
                                          (ReturnCodeRobAPI)hRes,
                                          new ReturnCodeRobAPI[]{ReturnCodeRobAPI.ErrorAddNotValid},
                                          GetLastErrorGeneral(hRes));
        }

        private string GetLastError(Int32 client, Int32 hRes)
        {
            string sError = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                IntPtr result = IntPtr.Zero;
                // The message pointer is read and freed only when the native call succeeds;
                // otherwise the fallback text with the numeric code is kept.
                if(GetLastErrorInfo(client, ref result)>=0)
                {
                    sError = Marshal.PtrToStringUni(result);
                    // The native string is copied into a managed string first and only then
                    // released, because the pointer must not be read after FreeString.
                    FreeString(result);
                }
            }
            catch(Exception )
            {
            }

            return sError;
        }
        private string GetLastErrorGeneral(Int32 hRes)
        {
            string sError = string.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                IntPtr result = IntPtr.Zero;
                // Unlike GetLastError this takes no client handle, so it can be used when the
                // connection failed and no handle exists.
                if(GetLastErrorInfoGeneral(ref result)>=0)
                {
                    sError = Marshal.PtrToStringUni(result);
                    FreeString(result);
                }
            }
            catch(Exception )
            {
            }

            return sError;
        }
        /// <summary>
        /// Applies the Property and Args to the specified Url without return result
        /// </summary>
        /// <remarks>
        /// Correspond to Set method of RAPI Command class. 
        /// </remarks>
        /// <param name="Url">Specify the object path</param>
        /// <param name="Property">Specify the set property.</param>
        /// <param name="Arg">Specify the set parameters </param>
        /// <exception cref="System.Runtime.InteropServices.ExternalException">
        /// If the external cpp call failed
        /// </exception>       
        public void Set(string Url, string Property, string Arg)
        {
            try
            {
                // No returned data expected
                string refResult;

                // The result is discarded; this overload exists for commands that return no data.
                Send("Set", Url, Property, Arg, out refResult);
                
            }
            catch(GeneralException e)
            {
                ExceptionHelp.ReThrowException(this,"Set",e);
            }
            catch(Exception e)
            {
                ExceptionHelp.GenerateException(this,"Set",e);
            }
        }
        /// <summary>
        /// Applies the Property and Args to the specified Url and return a result
        /// </summary>
        /// <remarks>
        /// Correspond to Set method of RAPI Command class. 
        /// </remarks>
        /// <param name="Url">Specify the Url, or path to an object attribute associated to the DCL</param>
        /// <param name="Property">Specify the set property.</param>
        /// <param name="Arg">Specify the set parameters </param>
        /// <param name="refResult"></param>
        /// <exception cref="System.Runtime.InteropServices.ExternalException">
        /// If the external cpp call failed
        /// </exception>   
        public void Set(string Url, string Property, string Arg, out string refResult)
        {
            refResult = null;

            try 
            {   
                Send("Set", Url, Property, Arg, out refResult);
            }
            catch(GeneralException e)
            {
                ExceptionHelp.ReThrowException(this,"Set",e);
            }
            catch(Exception e)
            {
                ExceptionHelp.GenerateException(this,"Set",e);
            }
        }
        /// <summary>
        /// Gets the value of the specified Url and return a result
        /// </summary>
        /// <remarks>
        /// Correspond to Get of Rapi Command class. 
        /// </remarks>
        /// <param name="Url">Specify the Url, or path to an object attribute associated to the DCL</param>
        /// <param name="Property">Specify the property to retrive (per instance)</param>
        /// <param name="Arg">Specify the arguments to retrive the property (if any)</param>
        /// <param name="refResult"></param>
        /// <exception cref="System.Runtime.InteropServices.ExternalException">
        /// If the external cpp call failed
        /// </exception>
        /// <returns>
        /// Code defines in Rapi_Command (Get_NoInstance, Get_Success...)
        /// </returns>
        public int Get(string Url, string Property, string Arg, out string refResult)
        {
            refResult = null;
            Int32 hRes = -1;
            
            try
            {
                hRes = Send("Get", Url, Property, Arg, out refResult);
            }
            catch(GeneralException e)
            {
                ExceptionHelp.ReThrowException(this,"Get",e);
            }
            catch(Exception e)
            {
                ExceptionHelp.GenerateException(this,"Get",e);
            }

            // Returns the raw non-negative code from Send; -1 is returned only if the error
            // handlers above do not throw.
            return hRes;
        }

        /// <summary>
        /// Sends the specified Arg to the specified Url and return value in refResult
        /// </summary>
        /// <param name="Property"></param>
        /// <param name="Url"></param>
        /// <param name="Arg"></param>
        /// <param name="Cmd">Only expected commands are Set and Get</param>
        /// <param name="refResult"></param>
        /// <exception cref="System.Runtime.InteropServices.ExternalException">
        /// If the external cpp call failed
        /// </exception>
        /// <returns></returns>
        private Int32 Send(string Cmd, string Url, string Property, string Arg, out string refResult)
        {
            Int32 hRes = 0;
            refResult = null;

            try
            {   
                IntPtr result = IntPtr.Zero;
                // Empty rather than null when the call succeeds but returns no buffer, so callers
                // of Get see "" instead of null.
                refResult = string.Empty;
                hRes = SendCmd(_clientId, Cmd, Url, Property, Arg, ref result);

                if (hRes >= 0)
                {
                    // A successful call may return no buffer; in that case there is nothing to
                    // read or free.
                    if (result != IntPtr.Zero)
                    {
                        refResult = Marshal.PtrToStringUni(result);
                        FreeString(result);
                    }
                }
            }
            catch(Exception e)
            {
                // A managed exception here leaves hRes at whatever it was, so the return-code
                // check below does not run for it.
                ExceptionHelp.GenerateException(this,"Send",e);
            }
            
            if(hRes < 0)
            {
                // Url, property and argument are added to the native message so the thrown error
                // shows which request failed.
                string error = string.Format("{0} 'Url:{1} Prop:{2} Arg:{3}';",
                    GetLastError(_clientId,hRes),Url,Property,Arg);

                //Check is robot is joggin or stopped by user
                if(hRes == (int)(ReturnCodeRobAPI.MpSystemNotMotionTasks) 
                    || hRes == (int)(ReturnCodeRobAPI.MpSystemNotInAuto) // [ROB-20186]
                    || hRes == (int)(ReturnCodeRobAPI.MpSystemMotionTaskNameIsEmpty) 
                    || hRes == (int)(ReturnCodeRobAPI.MpSystemMotionTaskNameIsNotValid)
                    || hRes == (int)(ReturnCodeRobAPI.MpSystemMotionTasksNoMotion)
                    || hRes == (int)(ReturnCodeRobAPI.MpMainMotionUnitNoMotion)  // [DCLCS-2605] 
                    || hRes == (int)(ReturnCodeRobAPI.MpMainMotionUnitNoController) // [DCLCS-2605] 
                    || hRes == (int)(ReturnCodeRobAPI.MpMainAdaptersErr) // [DCLCS-2605] 
                    || hRes == (int)(ReturnCodeRobAPI.MpMainMotionTasksBusy) // [DCLCS-2605] 
                    || hRes == (int)(ReturnCodeRobAPI.MpMainMotionTaskBusy) // [DCLCS-2605] 
                    || hRes == (int)(ReturnCodeRobAPI.MpMainMotionTasksErr))// [DCLCS-2605] 
                {
                    ExceptionHelp.GenerateException(this,"Send",
                        (ReturnCodeRobAPI)hRes,
                        new ReturnCodeRobAPI[]{ReturnCodeRobAPI.MpMainMotionUnitNoController, 
                                                  ReturnCodeRobAPI.MpMainAdaptersErr, 
                                                  ReturnCodeRobAPI.MpMainMotionTasksBusy,
                                                  ReturnCodeRobAPI.MpMainMotionTaskBusy, 
                                                  ReturnCodeRobAPI.MpMainMotionTasksErr
                        },
                        GetLastError(_clientId,hRes),
                        string.Format("{0} {1} {2}",Url,Property,Arg));
                }
                else
                {
                    // Get and Set catch GeneralException and rethrow it with their own method
                    // name, so this text reaches the caller.
                    throw new GeneralException(hRes, "Send", this.GetType().ToString(), error);
                }
            }

            return hRes;
        }   

        #region IDispose implementaion
 
        protected override void Dispose(bool disposing)
        {
            try
            {
                if( this.IsDisposed == false )
                {
                    // Starts at 1 so that, if the lock block throws, the finally below does not
                    // call base.Dispose for an instance other callers may still hold.
                    int noOfInstances = 1;

                    lock( _lockObj )
                    {
                        _noOfInstances--;
                        
                        // A finalizer runs only when no caller holds a strong reference, so the
                        // count is forced to zero and the native connection is closed even when
                        // some callers never disposed.
                        if( disposing == false )
                        {
                            // If we are finalizing then override.
                            if( _noOfInstances > 0 )
                            {
                                _noOfInstances = 0;
                            }
                        }

                        // The count is copied inside the lock so the disconnect decision below
                        // uses one snapshot, although the native call itself runs outside the
                        // lock.
                        noOfInstances = _noOfInstances;

                        // We can never free this instance because we 
                        // are not allowed to clean up static classes without release
                        if( _noOfInstances <= 0 )
                        {
                            // Release static
                            _wr_cmdServer = null;
                            // Make sure we are not negative
                            _noOfInstances = 0; 
                        }
                    }

                    try
                    {
                        // Only the last release closes the connection; earlier releases only
                        // decrement the shared count and leave the instance open for the remaining
                        // callers.
                        if( noOfInstances <= 0 )
                        {
                            if( _bConnected )
                            {
                                _bConnected = false;
                                // Free resources
                                AdtDisconnect(_clientId);
                            }
                        }        

                        if(noOfInstances < 0)
                        {
                            NetTrace.Write("[Dcl.CmdServer] Too many Dispose()\n");
                        }
                    }
                    finally
                    {
                        // base.Dispose is skipped while other callers remain, so IsDisposed stays
                        // false and each further Dispose still decrements the count.
                        if( noOfInstances <= 0 )
                        {
                            //Shall always be called
                            base.Dispose( disposing );
                        }
                    }
                }
            }
            catch(Exception e)
            {
                ExceptionHelp.HandleException(this,"Dispose",e);
            }
        }

        /// <summary>
        /// Dispose() calls Dispose(true)
        /// </summary>
        /// <implements>IDisposable.Dispose</implements>
        void IDisposable.Dispose()
        { 
            // This goes through DclBase, which is expected to call the override above with
            // disposing true; cleanup added here would bypass the reference counting.
            base.Dispose(); // Do NOT change this code. Put Cleanup code in Dispose(bool disposing) above.
        }

        #endregion

    }
    /// <summary>
    /// This class handles parsing of multiple objects from the form:
    /// obj1.prop1.prop1.prop1; obj2.prop1.prop1.prop1; objN.prop1.propN.praopN;
    /// ItemCallback - delegate to handle callback with obj
    /// </summary>
    public class CmdServerEnumParser
    {
    	private int _noProp;
    	public ItemCallback ItemFound;
    	private char _propSeparator;
    	private char _itemSeparator;

    	/// <summary>
    	/// constructor
    	/// </summary>
    	/// <param name="noProp">Number of expected properies</param>
    	/// <param name="propSeparator">separator for properties</param>
    	/// <param name="itemSeparator">separator fo items</param>
    	public CmdServerEnumParser(int noProp, char propSeparator, char itemSeparator)
    	{
    		_noProp = noProp;
    		_propSeparator = propSeparator;
    		_itemSeparator = itemSeparator;
    	}
    	/// <summary>
    	/// Parses the input and calls ItemFound for each item
    	/// </summary>
    	/// <param name="input">String to be parsed</param>
    	public void Parse(string input, object state, out int noItems)
    	{
            noItems = 0;
    		try
    		{
    			// A null input throws here and is reported through the outer catch; a blank input
    			// returns with zero items.
    			input = input.Trim();

    			if (input == string.Empty)
    			{
                    noItems = 0;
    				return;
    			}
    			string[] items;
    			string[] properties;
    			//split obj1.prop1.prop2; obj2.prop1.prop2; obj3.prop1.prop2; 
    			items = input.Trim().Split(_itemSeparator);
                // noItems is the raw split count, set before the callbacks run, so it includes
                // empty items and items whose callback threw.
                noItems = items.Length;
                for (int i = 0 ; i <items.Length; i++)
    			{
    				//split obj1.prop1.prop2
    				properties = items[i].Split(_propSeparator);
    				
    				// A wrong property count is only logged; the item is still passed to the
    				// callback, which must handle arrays of any length.
    				if (_noProp != properties.Length)
    				{
    					DclConsole.WriteLine("[Dcl.CmdServerEnumParser] Error: The number of expected properties"+
                                            " from an item is different. Expected {0} and Found {1}",  
    									 _noProp.ToString(),
    									 properties.Length.ToString());
    				}

    				try
    				{
    					// Each callback failure is caught separately, so one bad item does not
    					// stop the remaining items from being parsed.
    					if (ItemFound != null)
    						ItemFound(state, properties);
    				}
    				catch (Exception e)
    				{
    					DclConsole.WriteLine("[Dcl.CmdServerEnumParser] Error: calling the "+
                                            " ItemFound of type ItemCallback. Exception: {0}", e.Message);
    				}

    			} //for loop

    		}
    		catch (Exception e)
    		{
    			ExceptionHelp.GenerateException(this, "Parse", e);
    		}


    	}
    } //class CmdServerEnumParser

    /// <summary>
    /// The properties arrive as a string array, which the params object[] parameter accepts
    /// unchanged, so each item's parts come through as one array rather than one argument.
    /// </summary>
    public delegate void ItemCallback(object state, params object[] properties);
}
