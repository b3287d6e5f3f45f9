/*
 * Implements the COM-visible terminal component. Each IClassPPTerminal call checks the run state
 * and then forwards to the VimConnector held in VIM, while logging and dialog output go to the
 * host through a shared CallbackHandle. RegisterTerminal must come first, because Initilize
 * creates VIM and the settings parser writes straight into it; until then RunStatus reads
 * NoConnection and ErrorMessage writes are dropped. The run state and the last error live on VIM,
 * so changes made by the connector show here at once. Notifications from VIM drive a
 * System.Timers.Timer that reminds the host to answer a pending prompt and finally answers it with
 * "CNL".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;  // DllImport
using System.IO;

using Verifone.Vim.Api.Listeners;

using OBRANIA;

namespace RentaTia
{
    //Flag the class as ComVisible, define a GUID, choose a COM 
    //interface type (ClassInterfaceType.None) and define the class 
    //events.
    [System.Runtime.InteropServices.GuidAttribute("15DF47D3-CEAE-4AB5-B6C8-6BFD6A0817ED")]
    [System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IClassPPTerminalEvents))]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class VIMmain : IClassPPTerminal, IDisposable
    {
        /// <summary>
        /// Chosen by the Protocol setting. ParseSettingRow casts any parsed integer, so values
        /// outside 1 to 3 are kept as they are.
        /// </summary>
        enum ProtocolMode
        {
            UseComInterface = 1,
            UseSocketListener = 2,
            UseDeviceSettings = 3
        }
        /// <summary>
        /// ResponseModeIsReversal can only set Normal and Isreversal. The current mode appears in
        /// the payment exception message.
        /// </summary>
        enum ResponseModeType
        {
            Normal=0,
            Isreversal,
            BalanceInquiry,
            Deposit
        }
        /// <summary>
        /// These are the keys recognised in the settings string given to RegisterTerminal.
        /// ParseSettingRow matches them exactly and case-sensitively.
        /// </summary>
        private const string cLogPath = "LogPath";
        private const string cTerminalId = "TerminalId";
        private const string cTerminalName = "TerminalName";
        private const string cLanguage = "Sprak";
        private const string cPrinter = "Printer";
        private const string cDeviceString = "DeviceString";
        private const string cVerifySignature = "Verify Signature";
        private const string cProtocol = "Protocol";
        private const string cIPPort = "Port";
        /// <summary>
        /// The numeric keys 1001 to 1003 override the three prompt texts below, which are also
        /// echoed in the settings log.
        /// </summary>
        private const string cIsSignatureCorrect = "1001";
        private const string cStoreReciept = "1002";
        private const string cSaveReciept = "1003"; 
       /// <summary>
       /// Created on the first positive PostEventCommand and reused afterwards, so its Interval
       /// carries over from one prompt cycle to the next.
       /// </summary>
       System.Timers.Timer timer = null;
        VimConnector VIM = null;
        private string m_LogPath = "";
        private ProtocolMode m_Protocol = ProtocolMode.UseComInterface;
        private string m_DeviceString = "";
        private int m_IPPort=0;
        private bool m_VerifySignature = true;
       private ResponseModeType m_ResponseMode = ResponseModeType.Normal;
        /// <summary>
        /// Created along with the object, so the host can register callbacks before
        /// RegisterTerminal creates VIM.
        /// </summary>
        private CallbackHandle _CallbackHandle = new CallbackHandle();
        private DialogOptionsMethods _DialogOptions = null;
        private List<ClassTerminalResponse> m_MyDialogOptions = null;
        private string res_IsSignatureCorrect = "Underskrift godkendt?";
        private string res_StoreReciept = "BUTIKK EXSEMPLAR";
        private string res_SaveReciept = "Behold kopi";
        /// <summary>
        /// SettleAccountOperId renders this as a zero-padded four-digit string.
        /// </summary>
        private int settleOperId = 9999;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// When called from the finalizer with false, this does nothing. Only an explicit Dispose
        /// releases the timer, drops VIM and disposes the callback handle.
        /// </summary>
        protected virtual void Dispose(bool isItSafeToAlsoFreeManagedResources)
        {
            if (isItSafeToAlsoFreeManagedResources)
            {
                if (timer != null)
                {
                    timer.Dispose(); GC.SuppressFinalize(timer); timer = null;
                }
                if (VIM != null)
                {
                    VIM = null;
                }
                _CallbackHandle.Dispose();
            }
        }

        ~VIMmain()
        {
            Dispose(false);
        }

        public int AddRecieptRow(string cReceiptReference, double cAmountToPay, double cQuantity, int cVaruGrupp,
            double cVATpercent,
            string cArticleGroup, string cVarukod, string cArticleText, string cArticleNo, string cBarcode,
            string cValidationKey, double cDiscountValue, int cDiscountQuantity)
        {
            // ErrorMessage is stored on VIM. Before RegisterTerminal this text is therefore
            // discarded, and readers get "NO CONNECTION".
            ErrorMessage = "Method not supported";
            return -1;
        }

        public int GetVersionNumber()
        {
            return 1;
        }

        /// <summary>
        /// Before RegisterTerminal there is no connector to ask, so a fixed text is returned.
        /// </summary>
        public string GetLastMessage(CBKMessageType iMessageType)
        {
            if (VIM == null)
            {
                return "VIM NOT INITIALISED";
            }
            return VIM.GetLastMessage(iMessageType);
        }

        /// <summary>
        /// Returns 1 on success, -3 without a callback, -5 when InitialiseVim reports anything but
        /// 1, and -2 on an exception.
        /// </summary>
        public int RegisterTerminal(string sComInterFace, int iComParam, int callbackPointer, string sAdditionalSettings)
        {
            // Register to Terminal    Open Comport
            ErrorMessage = "";
            // Must run before SetupAdditionalSettings, which writes terminal settings into the VIM
            // object that Initilize creates.
            Initilize();

            // Setup Callback
            if (callbackPointer != 0)
            {
                // A zero pointer keeps whatever callback was registered earlier. If there is none,
                // the next check fails with -3.
                RegisterNativeCallBack(callbackPointer);
            }
            if (_CallbackHandle.IsNull())
            {
                ErrorMessage = "*** Callback not registered ***";
                _CallbackHandle.LogAsWarning(ErrorMessage);
                return -3;
            }
            _CallbackHandle.LogAsStatus(string.Format("## Callbackpointer - {0}", callbackPointer));

            // Register Listeners and Setup Main Settings
            SetupAdditionalSettings(sAdditionalSettings);
            // RunStatus is stored on VIM. If InitialiseVim fails or throws, the state is put back
            // to NoConnection so the guarded methods keep returning -1.
            try
            {
                RunStatus = RunStatusType.RequestOpenTerminal;
                LogAsDisplayInfo(RunStatus.ToString());
                int init_status = VIM.InitialiseVim(_CallbackHandle, m_LogPath);
                if (init_status != 1)
                {
                    RunStatus = RunStatusType.NoConnection;
                    return -5;
                }

    
            }
            catch (Exception e)
            {
                        RunStatus = RunStatusType.NoConnection;
                ErrorMessage = "*** FAIL TO OPEN *** Exception Register Terminal " + e.Message;
                LogAsWarning(ErrorMessage);
                return -2;
            }
            // InitialiseVim may already have changed the state. The host is told to wait for the
            // terminal's reply only if the state is still RequestOpenTerminal.
            if (RunStatus == RunStatusType.RequestOpenTerminal)
            {
                LogAsDisplayInfo("Wait For Register Terminal Response");
            }

            return 1;
        }



        /// <summary>
        /// ExecuteCommand - Generate Reports
        /// </summary>
        /// <param name="iCommand">
        /// Command number, see the ExecuteCommand enum.
        /// </param>
        /// <returns></returns>
        public int ExecuteCommand(int iCommand)
        {
            // Execute Commands

            if (iCommand == (int)RentaTia.ExecuteCommand.TerminalIsIntestMode)
            {
            //TerminalInstestMode
                if (IsTerminalOpen == false) return -1;
                // When the terminal is open, 888 reports 0 without sending anything to VIM.
                return 0;
            }
            // 997 lies inside the 995 to 999 range below, so it must be tested first. It returns 1
            // without calling VIM.
            if (iCommand == (int)RentaTia.ExecuteCommand.ReversalLastTransaction)
            {
                if (IsTerminalOpen == false) return -1;
                return 1;
            }
            if (iCommand >= (int)RentaTia.ExecuteCommand.GenerateXReport && iCommand <= (int)RentaTia.ExecuteCommand.GenerateExtendedSettleReport)
            {
                if (IsTerminalOpen == false) return -1;        // terminal open? return none.

                // Any ExecuteAdminCommand result other than 1 becomes 0, which keeps it distinct
                // from -1 for a closed terminal.
                if (VIM.ExecuteAdminCommand(iCommand) != 1) return 0;
                return 1;
            }
            // Unlisted numbers, including 700 to 702, 900, 901, 1000 and 1001, end here with -3.
            ErrorMessage = "COMMAND NOT " + iCommand.ToString() + " SUPPORTED";
            return -3;
        }

        public int ExecuteCommandWithParam(int iCommand, string extraparameter)
        {
            // Ignores the extra parameter, so the behaviour and return codes match ExecuteCommand.
            return ExecuteCommand(iCommand);
        }

        private void SetupAdditionalSettings(string sAdditionalSettings)
        {
            // Setup Listeners
            m_Protocol = ProtocolMode.UseComInterface;
            m_DeviceString = "";
            // Entries are split on semicolon, comma or tab; for example,
            // "LogPath=D:\Logs;Protocol=2" gives two rows. sAdditionalSettings must not be null.
            string[] sParams = sAdditionalSettings.Split(new char[] { ';', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            // Put each row into a string
            foreach (var s in sParams)
            {
                string[] x = s.Split('=');
                // Only entries that split into exactly two parts are used. A value that itself
                // contains '=' is dropped, and so is a bare key.
                if (x.Count() == 2)
                {
                    ParseSettingRow(x[0], x[1]);
                }
            }


            // m_LogPath is not reset on each call, so a path set by an earlier RegisterTerminal
            // stays in force. If no path was ever given, a Logs folder is created under the
            // current directory.
            if (m_LogPath == "")
            {
                m_LogPath = Directory.GetCurrentDirectory() + @"\Logs";
                if (!Directory.Exists(m_LogPath))
                {
                    Directory.CreateDirectory(m_LogPath);
                }
            }

            // The values are read back from VIM after parsing, so the summary shows the
            // connector's defaults for any key that was missing or empty.
            string s2 = string.Format("\n--- Assembly Version {0} ", typeof(VIMmain).Assembly.GetName().Version);
            s2 += string.Format("\n--- {0} Version {1} ", typeof(IVimListener).Assembly.GetName().Name, typeof(IVimListener).Assembly.GetName().Version);
            LogAsStatus(s2);
            string s1 = "Settings \n";
            s1 += string.Format("  {0}: {1} \n", cProtocol, m_Protocol.ToString());
            s1 += string.Format("  {0}: {1} \n", cLogPath, m_LogPath);
            s1 += string.Format("  {0}: {1} \n", cTerminalId, VIM.EcrId);
            s1 += string.Format("  {0}: {1} \n", cTerminalName, VIM.EcrSerial);
            s1 += string.Format("  {0}: {1} \n", cPrinter, VIM.PrinterName);
            s1 += string.Format("  {0}: {1} \n", cVerifySignature, m_VerifySignature.ToString());
            s1 += string.Format("  {0}: {1} \n", cLanguage, VIM.EcrLanguage);
            s1 += string.Format("  {0}: {1} \n", cIsSignatureCorrect, res_IsSignatureCorrect);
            s1 += string.Format("  {0}: {1} \n", cStoreReciept, res_StoreReciept);
            s1 += string.Format("  {0}: {1} \n", cSaveReciept, res_SaveReciept);
            LogAsStatus(s1);
        }

        /// <summary>
        /// For every known key an empty value is ignored and the earlier setting stays. Unknown
        /// keys are skipped without a message.
        /// </summary>
        private void ParseSettingRow(string key, string value)
        {
            if (key.CompareTo(cLogPath) == 0)
            {
                if (value.Length > 0)
                {
                    m_LogPath = value;
                }
            }
            else if (key.CompareTo(cTerminalId) == 0)
            {
                if (value.Length > 0)
                {
                    VIM.EcrId = value;
                }
            }
            else if (key.CompareTo(cPrinter) == 0)
            {
                if (value.Length > 0)
                {
                    VIM.PrinterName = value;
                }
            }
            else if (key.CompareTo(cTerminalName) == 0)
            {
                if (value.Length > 0)
                {
                    VIM.EcrSerial= value;
                }
            }
            else if (key.CompareTo(cLanguage) == 0)
            {
                if (value.Length > 0)
                {
                    VIM.Sprak = value;
                }
            }
            else if (key.CompareTo(cIsSignatureCorrect) == 0)
            {
                if (value.Length > 0)
                {
                    res_IsSignatureCorrect = value;
                }
            }
            else if (key.CompareTo(cStoreReciept) == 0)
            {
                if (value.Length > 0)
                {
                    res_StoreReciept = value;
                }
            }
            else if (key.CompareTo(cSaveReciept) == 0)
            {
                if (value.Length > 0)
                {
                    res_SaveReciept = value;
                }
            }
            else if (key.CompareTo(cProtocol) == 0)
            {
                if (value.Length > 0)
                {
                    int parsedValue;
                    // A non-numeric Protocol falls back to 1 (UseComInterface). A numeric one is
                    // cast unchecked, so "7" yields an undefined ProtocolMode.
                    if (!int.TryParse(value, out parsedValue))
                    {
                        parsedValue = (int)ProtocolMode.UseComInterface;
                    }
                    m_Protocol = (ProtocolMode)parsedValue;
                }
            }
            else if (key.CompareTo(cVerifySignature) == 0)
            {
                if (value.Length > 0)
                {
                    int parsedValue;
                    // Only 1 enables verification: "0" or "2" turns it off, while a non-numeric
                    // value counts as 1.
                    if (!int.TryParse(value, out parsedValue))
                    {
                        parsedValue = 1;
                    }
                    m_VerifySignature =( parsedValue == 1);
                }
            }
            else if (key.CompareTo(cIPPort) == 0)
            {
                if (value.Length > 0)
                {
                    int parsedValue;
                    // A non-numeric Port becomes 6001.
                    if (!int.TryParse(value, out parsedValue))
                    {
                        parsedValue = 6001;
                    }
                    m_IPPort = parsedValue;
                }
            }
         
            else if (key.CompareTo(cDeviceString) == 0)
            {
                if (value.Length > 0)
                {
                    m_DeviceString = value;
                }
            }
        }



        // Response On Payment
        public bool ResponseModeIsReversal 
        { 
            // Reading gives true only for Isreversal, so BalanceInquiry and Deposit also read as
            // false. Writing maps true to Isreversal and false to Normal.
            get 
            {
                return ResponseMode == ResponseModeType.Isreversal;
            }
            set
            {
                if (value)
                {
                    ResponseMode = ResponseModeType.Isreversal;
                }
                else
                {
                    ResponseMode = ResponseModeType.Normal;
                }
            }

        }
        private ResponseModeType ResponseMode  
        {
            get 
            {
                return m_ResponseMode;
            }
            set
            {
                m_ResponseMode = value;
            }
        }

        
        // Make Payment
        private int ConvertToBamboraInt(double Amount)
        {
            // Converts to hundredths with Math.Round's default round-half-to-even. For example,
            // 12.5 yields 1250, while 0.125 gives 12.5, which rounds to 12.
            return (int)Math.Round(100 * Amount);
        }
        private static bool IsSameAmount(double Amount1, double Amount2)
        {
            // The 0.001 tolerance is inclusive, so an Amount of 0.0005 counts as zero and
            // StartMakePayment sends a balance inquiry.
            return Math.Abs(Amount1 - Amount2)<=0.001;
        }


        /// <summary>
        /// Returns -1 when the terminal is closed, -2 when a payment is already running, -3 without
        /// a callback, -8 when the balance inquiry is refused, -6 when the payment is refused, -4
        /// on an exception and 1 once the request is started.
        /// </summary>
        public int StartMakePayment(double Amount, double Vat, double Cashback, string Currency, int CurrencyCode, string ReceiptReference,
            string Cashier, int IsReversal, string Account)
        {
            if (IsTerminalOpen == false) return -1;        // terminal open? return none.

            // Only PayInProgress is rejected here. States such as RequestSettle pass on to the
            // request below.
            if (RunStatus == RunStatusType.PayInProgress)
            {
                // already in progress error 
                ErrorMessage = "FAIL " + RunStatus.ToString();
                return -2;
            }
            if (_CallbackHandle.IsNull())
            {
                ErrorMessage = "Callback not registered";
                return -3;
            }

            // Each new request clears the reversal response mode left by the previous transaction.
            ResponseModeIsReversal = false; //last transaction failed function

            try
            {
                if (IsReversal == 2 || IsSameAmount(Amount, 0.00))
                {
                    LogAsStatus("Balance inquiry");
                    // The state is set before VIM is called, so the request is already marked
                    // busy. Each failure path returns it to TerminalOpen.
                    RunStatus = RunStatusType.PayInProgress;
                    if (VIM.SaldoRequest(Amount, Cashier, Account) < 0)
                    {
                        RunStatus = RunStatusType.TerminalOpen;
                        return -8;
                    }

                }
                else
                {
                    RunStatus = RunStatusType.PayInProgress;
                    if (VIM.StartPayment(Amount, Vat, Cashback, Currency, CurrencyCode, ReceiptReference, Cashier, IsReversal, Account) < 0)
                    {
                        RunStatus = RunStatusType.TerminalOpen;
                        return -6;
                    }
                }
            }
            catch (Exception e)
            {
                RunStatus = RunStatusType.TerminalOpen;
                ErrorMessage = string.Format("*** FAIL TO Make Payment Mode {0} *** ", ResponseMode) +"Exception: " + e.Message;
                LogAsInfo(ErrorMessage);
                return -4;
            }
            return 1;
        }


        /// <summary>
        /// Right-justifies to six characters. "123" becomes three spaces followed by "123", and
        /// "12345678" keeps its last six characters, "345678". A null reference throws.
        /// </summary>
        private string BuildExternalReference(string ReceiptReference)
        {
            // right justify
            String s1 = string.Empty;
            if (ReceiptReference.Length < 7)
            {
                String s2 = new String(' ', 6 - ReceiptReference.Length);
                s1 = s2 + ReceiptReference;
            }
            else
            {
                s1 = ReceiptReference.Substring(ReceiptReference.Length - 6, 6);
            }
            return s1;
        }

         // Cancel Active
        public int TryCancelMakePayment()
        {
            // Cancel Authorisation  
            LogAsInfo("*** TryCancelMakePayment " + RunStatus.ToString());
            if (IsTerminalOpen == false) return -1;        // terminal open? return none.
            // Combined with the open check, this rejects only the idle TerminalOpen state.
            // RequestLogin and every later state count as busy.
            if (RunStatus < RunStatusType.RequestLogin)
            {
                ErrorMessage = "FAIL NOT BUSY " + RunStatus.ToString();
                return -2;
            }

            // When the terminal is waiting on a cashier prompt, cancelling means answering it with
            // "CNL". The reminder timer is stopped first so it cannot send a second answer.
            if (VIM.IsWaitingForCashierResponse)
            {
                if (timer != null)
                {
                    timer.Enabled = false; LoopNr = 2;
               }
                VIM.HandleResponseOnRequestCommand("CNL");
                return 1;
            }
            try
            {
                // The connector's own result is passed back unchanged.
                int iRetVal = VIM.AbortOngoingProcess();
                return iRetVal;
               
            }

            catch (Exception e)
            {
                LogAsInfo("*** FAIL CancelRequest " + e.Message);
                return -10;
            }
        }


        // after timeout
      public int TryStopOngoingProcessAtTimeOut()
        {
            // Cancel Authorisation 
            LogAsInfo("*** Stop Ongoing Process " + RunStatus.ToString());
            // Unlike TryCancelMakePayment, this needs no open or busy state, so any state other
            // than NoConnection proceeds. Because RunStatus reads NoConnection whenever VIM is
            // null, VIM is set past this line.
            if (RunStatus == RunStatusType.NoConnection) return -1;

            if(VIM.IsWaitingForCashierResponse)
            {
                if (timer != null) 
                { 
                    timer.Enabled = false; 
                    LoopNr = 2; 
                }
                VIM.HandleResponseOnRequestCommand("CNL");
                return 1;
            }
           
            try
            {
                int iRetVal = VIM.AbortOngoingProcess();
                return iRetVal;

            }

            catch (Exception e)
            {
                LogAsInfo("*** FAIL TryStopOngoingProcessAtTimeOut " + e.Message);
                return -10;
            }
        }


        // MakeSettle
        public int MakeSettle(string Account)
        {
            if (IsTerminalOpen == false) return -1;        // terminal open? return none.

            // Settlement starts only from the idle TerminalOpen state. Any request already running
            // gives -2.
            if (RunStatus != RunStatusType.TerminalOpen)
            {
                // already in progress error 
                ErrorMessage = "FAIL " + RunStatus.ToString() + " IN PROCESS";
                return -2;
            }
            try
            {
                int ibamboraAnswer = VIM.Settle(Account);
                if (ibamboraAnswer != 1)
                {
                    ErrorMessage = VIM.ErrorMessage;
                    RunStatus = RunStatusType.TerminalOpen;
                    return -3;
                }

            }

            catch (Exception e)
            {
                RunStatus = RunStatusType.TerminalOpen;
                ErrorMessage = "*** FAIL TO Make Settle *** Exception: " + e.Message;
                LogAsInfo(ErrorMessage);
                return -4;
            }
            return 1;
        }

        // CloseTerminal
        public int CloseTerminal()
        {
            // This message is logged while the callback is still set; the callback is cleared
            // further down.
            LogAsInfo("Terminal Closed");
            try
            {
                if (VIM != null)
                {
                    VIM.CloseTerminal();
                
                }

            }
            catch (Exception e)
            {
                LogAsWarning("CloseTerminal \n " + e.Message);
            }
            _CallbackHandle.Callback = null;
            // Returns 1 even when VIM.CloseTerminal throws. Afterwards VIM is null, so RunStatus
            // reads NoConnection and the guarded methods return -1.
            Dispose();  
            return 1;
        }



        /// <summary>
        /// RegisterCommandCallBack 
        /// This function is used from VFI to register a callbackfunczion in the using dll/exe
        /// </summary>
        public int RegisterCommandCallBack(NativeResponseCallback CommandCallBack)
        {
            return _CallbackHandle.RegisterCommandCallBack(CommandCallBack);
        }

        // Register Callback Function
        public int RegisterNativeCallBack(int callbackPointer)
        {
            return _CallbackHandle.RegisterNativeCallBack(callbackPointer);
        }





        // Response from GUI 
        public int SendResponseOnDialogCommand(string sCommand)
        {
            if (IsTerminalOpen == false) return -1;        

            // Answers are accepted only while a payment is running.
            if (RunStatus != RunStatusType.PayInProgress)
            {
                ErrorMessage = "FAIL NOT " + RunStatus.ToString();
                return -2;
            }
            
            try
            {
                // Stops the reminder timer and resets LoopNr before the answer is forwarded, so no
                // reminder or automatic "CNL" follows it.
                InCommingRequest = false;

                VIM.HandleResponseOnRequestCommand(sCommand);


            }
            catch (Exception e)
            {
                // An exception here also ends the payment state, returning the object to
                // TerminalOpen.
                RunStatus = RunStatusType.TerminalOpen;
                ErrorMessage = "*** FAIL TO Send DialogResponse *** Exception: " + e.Message;
                LogAsInfo(ErrorMessage);
                return -4;
            }
            return 1;
        }




        /// <summary>
        /// Returns true only for a result of 0, and in that case logs the stored ErrorMessage.
        /// </summary>
        private bool FailToExecuteBaxiCMD(int baxiresult, string cmdinfo)
        {

            if (baxiresult == 0)
            {
                LogAsWarning(ErrorMessage);
            }
            return baxiresult == 0;
        }
        

        /// <summary>
        /// Each call creates a new DialogOptionsMethods and hands it to the callback handle, but
        /// VIM is created only once. Passing IncommingNotifyMessage routes the connector's
        /// notifications into the timer logic below.
        /// </summary>
        private void Initilize()
        {
            _DialogOptions = new DialogOptionsMethods();
            _CallbackHandle.DialogOptionsMethods = _DialogOptions;
            if (VIM == null)
            {
                VIM = new VimConnector(_CallbackHandle, IncommingNotifyMessage);
            }
        }


        // Logs, Display, Responses
        private void LogAsInfo(string s, CBKMessageType cmd)
        {
            _CallbackHandle.LogAsInfo(s, cmd);
        }
        private void LogAsInfo(string s)
        {
            LogAsInfo(s, CBKMessageType.LogAsInfo);
        }
        private void LogAsWarning(string s)
        {
            LogAsInfo(s, CBKMessageType.LogAsWarning);
        }

        private void LogAsStatus(string s)
        {
            LogAsInfo(s, CBKMessageType.LogAsStatus);
        }
        private void LogToStatusRow(string s)
        {
            LogAsInfo(s, CBKMessageType.LogToStatusRow);
        }


        private void LogAsDisplayInfo(string s, string sResponseOption)
        {

            _CallbackHandle.LogAsDisplayInfo(s, sResponseOption);
        }
        private void LogAsDisplayInfo(string s)
        {
            LogAsDisplayInfo(s, "");
        }
        private void SendResponseMessage(string s, PP_MessageStruct msgData)
        {
            _CallbackHandle.SendResponseMessage(s, msgData);
        }


        //DialogOptions
        private DialogOptionsType DialogOptions { get; set; }

        // Dialog Options
        private List<ClassTerminalResponse> MyDialogOptions
        {
            // Created on first use, so callers never see null.
            get
            {
                if (m_MyDialogOptions == null)
                {
                    m_MyDialogOptions = new List<ClassTerminalResponse>();
                }
                return m_MyDialogOptions;
            }
        }

        private void AddSelectionOption(string sKey, string sValue)
        {
            ClassTerminalResponse _s = new ClassTerminalResponse();
            _s.Prompt = sValue;
            _s.KeyValue = sKey;
            MyDialogOptions.Add(_s);
        }



        // rundstatus 
        private RunStatusType RunStatus
        {
            get
            {
                // With no connector, the state reads NoConnection and writes are ignored. Every
                // guard can therefore run safely before RegisterTerminal.
                if (VIM == null) return RunStatusType.NoConnection;
                return VIM.RunStatus;
            }
            set
            {
                if (VIM != null)
                {
                    VIM.RunStatus = value;
                }
            }
        }


        private bool IsTerminalOpen
        {
            get
            {

                // Relies on the declaration order in RunStatusType: TerminalOpen and every later
                // state count as open. A false result also records "Terminal Is Not Open" as the
                // error, unless VIM is null.
                if (RunStatus >= RunStatusType.TerminalOpen)
                {
                    return true;
                }
                ErrorMessage = "Terminal Is Not Open";
                return false;
            }


        }


        private string ErrorMessage
        {
            get
            {
                // Errors are kept on VIM, so a message set by the connector and one set here share
                // the same slot.
                if (VIM == null)
                {
                    return "NO CONNECTION";
                }
                return VIM.ErrorMessage;
            }
            set
            {
                if (VIM != null)
                {
                    VIM.ErrorMessage = value;
                }
            }
        }

        private string LastDisplayMessage
        {
            get
            {
                if (_CallbackHandle == null)
                {
                    return "NO CONNECTION";
                }
                return _CallbackHandle.LastDisplayMessage;
            }
            set
            {
                if (_CallbackHandle != null)
                {
                    _CallbackHandle.LastDisplayMessage = value;
                }
            }
        }


        private void IncommingNotifyMessage(string message, VimEventCommand command)
        {

            // WaitOnUserInput starts the reminder cycle at LoopNr 1. ContinueWithReconciliation
            // arms the timer with 99, so the admin command continues about a second later. Any
            // other command, including NotSpecified, only logs the message.
            switch (command)
            {
                case VimEventCommand.WaitOnUserInput:
                    InCommingRequest = true;
                    break;
                case VimEventCommand.ContinueWithReconciliation:
                    PostEventCommand = (int)VimEventCommand.ContinueWithReconciliation;
                    break;
                default:

                    LogAsInfo(message);
                    break;
            }
        }


        private string SettleAccountOperId()
        {
            // PadLeft(4) followed by replacing spaces gives zero padding, so 42 becomes "0042" and
            // 9999 stays "9999".
            return settleOperId.ToString().PadLeft(4).Replace(" ", "0");
        }



        /// <summary>
        /// Clears the option list and resets DialogOptions, then picks the answer format from
        /// DialogType. Type 0 needs no answer. Type 2 builds No=0 and Yes=1 and returns
        /// "Confirmation". Values above 3 ask for free text under "ENTER". Types 1 and 3, and
        /// negative values, add no options and return an empty title.
        /// </summary>
        private string SetupTerminalResponse(int DialogType)
        {
            string PaymentTitle = "";
            DialogOptions = DialogOptionsType.NoResponseRequired;

            MyDialogOptions.Clear();

            if (DialogType == 0)
            {
                return PaymentTitle;         // Information
            }

            if (DialogType == 2)
            {
                // Yes - No - Question
                AddSelectionOption("0", "No");
                AddSelectionOption("1", "Yes");


            }
            else if (DialogType > 3)
            {
                // Free Input - Text
                PaymentTitle = "ENTER";

                DialogOptions = DialogOptionsType.ResponseTextEntry;
                return PaymentTitle;
            }

            // With a single option, its prompt becomes the title. With several options outside
            // type 2, the title lists them as prompt=key pairs, for example "No=0;Yes=1;".
            if (MyDialogOptions.Count == 0) return PaymentTitle;

            if (MyDialogOptions.Count == 1)
            {
                ClassTerminalResponse _s = MyDialogOptions[0];
                PaymentTitle = _s.Prompt;
                DialogOptions = DialogOptionsType.ResponseOneParameter;
                return PaymentTitle;
            }

            // Type 2 always has two options at this point, so it gets here after both count
            // checks.
            if (DialogType == 2)
            {
                PaymentTitle = "Confirmation";
                DialogOptions = DialogOptionsType.ResponseConfirmation;
                return PaymentTitle;
            }
            for (int i = 0; i < MyDialogOptions.Count; i++)
            {
                ClassTerminalResponse _s = MyDialogOptions[i];
                PaymentTitle += _s.Prompt + "=" + _s.KeyValue + ";";
            }
            DialogOptions = DialogOptionsType.ResponseSelectOption;
            return PaymentTitle;
        }


        /// <summary>
        /// Clears the previous display text and posts the title with the answer format from
        /// SetupTerminalResponse. It then starts the reminder timer, which
        /// SendResponseOnDialogCommand stops.
        /// </summary>
        private void xxSendDialogRequest(string PaymentTitle, int DialogType)
        {
            try
            {
                LastDisplayMessage = string.Empty;
                string sResponse = SetupTerminalResponse(DialogType);
                LogAsDisplayInfo(PaymentTitle , sResponse);    // Post Dialog 

                InCommingRequest = true;   //Important - must have one to load and connect to dll problem and GUI after selection is done.
                // dont do any thing Wait for Terminal Response

            }
            catch (Exception e)
            {
                LogAsInfo("### HandleDialogRequest Exception " + e.Message);
            }
        }
        private int LoopNr { get; set; }
        /// <summary>
        /// Write-only switch: true starts the reminder cycle at LoopNr 1, and false stops the
        /// timer.
        /// </summary>
        private bool InCommingRequest
        {
            set
            {
                if (value) PostEventCommand = 1;
                else PostEventCommand = 0;
            }
        }
        /// <summary>
        /// Write-only. A positive value becomes LoopNr and starts the timer, which is created with
        /// a 2000 ms interval only the first time. Zero or less stops the timer and resets LoopNr
        /// to 2.
        /// </summary>
        private int PostEventCommand
        {
            set
            {
                if (value > 0)
                {
                    LoopNr = value;
                    if (timer == null)
                    {
                        timer = new System.Timers.Timer(2000);
                        timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                    }
                    // Values above 10, such as 99, shorten the interval to 1000 ms. Otherwise the
                    // interval stays as the previous cycle left it, so a later prompt may first
                    // fire after 15000 or 1000 ms instead of 2000.
                    if (LoopNr > 10)
                    {
                        timer.Interval = 1000;
                    }
                    timer.Enabled = true;
                }
                else
                {
                    if (timer != null)
                    {
                        timer.Enabled = false;
                        LoopNr = 2;
                    }
                }
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread and disables the timer at once. Traced with a fresh timer,
        /// a prompt goes as follows: the tick at 2 s sets LoopNr to 2 and the interval to 15 s; the
        /// ticks at 17, 32 and 47 s post "RESPONSE WANTED" and count up to 5; the tick at 62 s
        /// answers "CNL" and stops.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            timer.Enabled = false;
            // Reconciliation fires only once: the admin command continues and the timer stays off.
            if (LoopNr == (int)VimEventCommand.ContinueWithReconciliation)
            {
                VIM.ContinueExecuteAdminCommand(VimEventCommand.ContinueWithReconciliation);
                LoopNr = 2;
                return;
            }
            else if (LoopNr == 1)
            {
                timer.Interval = 15000;     // First time only 
                LoopNr = 2;
            }
            else if (LoopNr < 5)
            {
                LogToStatusRow("*** RESPONSE WANTED ***");
                LoopNr++;
            }
            else if (LoopNr == 5)
            {
                // After three reminders, the prompt is answered with "CNL" and the timer is left
                // off.
                VIM.HandleResponseOnRequestCommand("CNL");
                return;
            }
            else if (LoopNr != 10) LoopNr = 2;
            // Values above 5 other than 10 restart the reminder count at 2, while 10 re-arms the
            // timer without change.
            timer.Enabled = true;
        }



    }

}
