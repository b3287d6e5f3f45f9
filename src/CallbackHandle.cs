/*
 * Delivers log lines, display prompts and response data from managed code to a single native
 * function pointer registered at runtime. Every public logging method funnels into the private
 * SendCommandCallBack. That method packs the command code, a BSTR copy of the text, an optional
 * pointer to a marshalled message struct and optional dialog options into a PP_ResponseCommand,
 * copies it into unmanaged memory and invokes the callback. A callback must be registered through
 * Callback, RegisterCommandCallBack or RegisterNativeCallBack before anything is sent; until then,
 * and after Dispose, every send is skipped. All unmanaged memory is released before a send
 * returns.
 */
using System;
using System.Runtime.InteropServices;

namespace RentaTia
{
    class CallbackHandle : IDisposable
    {
        public const int CBKLogToDisplay = 1;
        public const int CBKResponseOneParameter = 5;

        /// <summary>
        /// Supplies the DialogOptions value copied into the outgoing struct whenever a non-empty
        /// options string is sent. It must be set before such a send, since it is dereferenced
        /// without a check.
        /// </summary>
        public DialogOptionsMethods DialogOptionsMethods { get; set; }

        /// <summary>
        /// The one delegate that all sends go through; null means nothing is registered.
        /// </summary>
        NativeResponseCallback m_CommandCallBack = null;

        public CallbackHandle()
        {
            m_CommandCallBack = null;
        }
        public void Dispose()
        {
            m_CommandCallBack = null;
        }



        /// <summary>
        /// Both strParam and sResponseOptions must be non-null, because their Length is read. The
        /// BSTRs and the struct buffer are freed in the finally block as soon as the callback
        /// returns, so the native side has to copy any string or data it wants to keep during the
        /// call.
        /// </summary>
        private void SendCommandCallBack(CBKMessageType cmd, string strParam, IntPtr intDataPtr, int DataSize,  string sResponseOptions)
        {
            if (m_CommandCallBack != null)
            {
                int CommandAsInt = (int)cmd;
               PP_ResponseCommand pp_ResponseCommand;
                pp_ResponseCommand = new PP_ResponseCommand();
                pp_ResponseCommand.ResponseCommand = CommandAsInt;
                // BSTR IBM or Visual Basic (Only used for IBM).  Stored in memory used by COM-compliant systems, 
                // such as OLE, Automation, Visual Basic.
                // Use when you must pass the address of a string to a function that cannot accessmanaged memory.
                // Release memory managed by client with Marshal.FreeBSTR.
                pp_ResponseCommand.PtrResponseString = Marshal.StringToBSTR(strParam);
                // This is a character count, not the byte length of the BSTR.
                pp_ResponseCommand.SizeResponseString = strParam.Length;

                pp_ResponseCommand.PtrMessageStruct = intDataPtr;
                pp_ResponseCommand.SizeMessageStruct = DataSize;

                pp_ResponseCommand.PtrDialogOptionsParameterString = Marshal.StringToBSTR(sResponseOptions);
                // With an empty options string the dialog fields keep their default values, so the
                // receiver gets no dialog.
                if (sResponseOptions.Length > 0)
                {
                    pp_ResponseCommand.DialogOptions = DialogOptionsMethods.DialogOptions;
                    pp_ResponseCommand.SizeDialogOptionsParameter = sResponseOptions.Length;               
                }

                int intStructSizeToSend = Marshal.SizeOf(pp_ResponseCommand);
                IntPtr ppmsgToSendCommandStructPtr = Marshal.AllocHGlobal(intStructSizeToSend);
                try
                {
                    Marshal.StructureToPtr(pp_ResponseCommand, ppmsgToSendCommandStructPtr, true);

                    int RecTimes = 0;
                    // A negative return triggers one more call with the same buffer, and whatever
                    // that second call returns is ignored.
                    int ret = m_CommandCallBack(CommandAsInt, ppmsgToSendCommandStructPtr, intStructSizeToSend);
                    if (ret < 0)
                        if (RecTimes < 5)
                        {
                            RecTimes++;
                            ret = m_CommandCallBack(CommandAsInt, ppmsgToSendCommandStructPtr, intStructSizeToSend);
                        }

                    if (RecTimes >= 5)
                    {
                        RecTimes = 0;
                    }
                }
                finally
                {
                    Marshal.FreeBSTR(pp_ResponseCommand.PtrResponseString);
                    Marshal.FreeBSTR(pp_ResponseCommand.PtrDialogOptionsParameterString);

                    Marshal.FreeHGlobal(ppmsgToSendCommandStructPtr);
                }
            }
        }

        /// <summary>
        /// Overload for sends that carry no dialog options.
        /// </summary>
        private void SendCommandCallBack(CBKMessageType cmd, string strParam, IntPtr intDataPtr, int DataSize)
        {
            this.SendCommandCallBack(cmd, strParam, intDataPtr, DataSize, "");
        }

        /// <summary>
        /// Sends plain text under the given command code with no message struct attached; the
        /// fixed-code Log methods below all pass through here.
        /// </summary>
        public void LogAsInfo(string s, CBKMessageType cmd)
        {
            this.SendCommandCallBack(cmd, s, IntPtr.Zero, 0);
        }

        public void LogAsInfo(string s)
        {
            LogAsInfo(s, CBKMessageType.LogAsInfo);
        }
        public void LogAsWarning(string s)
        {
            LogAsInfo(s, CBKMessageType.LogAsWarning);
        }


        public void LogAsStatus(string s)
        {
            LogAsInfo(s, CBKMessageType.LogAsStatus);
        }

        public void LogToStatusRow(string s)
        {
            LogAsInfo(s, CBKMessageType.LogToStatusRow);
        }


        public void LogAsError(string s)
        {
            LogAsInfo(s, CBKMessageType.LogAsError);
        }


        /// <summary>
        /// LastDisplayMessage keeps a one-line copy, while the original text is sent with its line
        /// breaks intact; for example "Insert\r\ncard" is stored as "Insert  card" with two spaces.
        /// The copy is updated even when no callback is registered.
        /// </summary>
        public void LogAsDisplayInfo(string s, string sResponseOption)
        {
            LastDisplayMessage = s.Replace("\n", " ").Replace("\r", " ");
            this.SendCommandCallBack(CBKMessageType.LogToDisplay, s, IntPtr.Zero, 0, sResponseOption);
        }

        public string LastDisplayMessage { get; set; }

        public void LogAsDisplayInfo(string s)
        {
            LogAsDisplayInfo(s, "");
        }

        public void SendLargePrintOut(string s)
        {
            LogAsInfo(s, CBKMessageType.ResponseLargePrintOut);
        }


        /// <summary>
        /// Marshals msgData into a temporary unmanaged block and passes its address and size as the
        /// message struct of a ResponseOnCommand send. The block is freed after the callback
        /// returns, and nothing is allocated when no callback is registered.
        /// </summary>
        public void SendResponseMessage(string s, PP_MessageStruct msgData)
        {
            if (m_CommandCallBack != null)
            {
                int intStructSize = Marshal.SizeOf(msgData);
                IntPtr ptrStruct = Marshal.AllocHGlobal(intStructSize);
                try
                {
                    Marshal.StructureToPtr(msgData, ptrStruct, true);
                    SendCommandCallBack(CBKMessageType.ResponseOnCommand, s, ptrStruct, intStructSize);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrStruct);
                }
            }
        }



        public bool IsNull()
        {
            return m_CommandCallBack == null;
        }

        /// <summary>
        /// Setting goes through RegisterCommandCallBack, so assigning null unregisters the
        /// callback.
        /// </summary>
        public NativeResponseCallback Callback
        {
            get
            {
                return m_CommandCallBack;
            }

            set
            {
                RegisterCommandCallBack(value);
            }

        }

        /// <summary>
        /// Regiter Delegate Fucntion
        /// </summary>
        /// <param name="CommandCallBack"></param>
        /// <returns></returns>
        public int RegisterCommandCallBack(NativeResponseCallback CommandCallBack)
        {
            m_CommandCallBack = CommandCallBack;
            if (m_CommandCallBack != null)
                return 1;
            return 0;
        }

        /// <summary>
        /// Wraps a raw native function address as a NativeResponseCallback, and zero clears the
        /// registration. Like RegisterCommandCallBack, it returns 1 when a callback is now
        /// registered and 0 otherwise.
        /// </summary>
        public int RegisterNativeCallBack(int callbackPointer)
        {
            if (callbackPointer != 0)
            {
                IntPtr callbackPtr = new IntPtr(callbackPointer);
                NativeResponseCallback cv = (NativeResponseCallback)Marshal.GetDelegateForFunctionPointer(callbackPtr, typeof(NativeResponseCallback));
                m_CommandCallBack = cv;
            }
            else
                m_CommandCallBack = null;

            if (m_CommandCallBack != null)
                return 1;
            return 0;
        }

    }
}
