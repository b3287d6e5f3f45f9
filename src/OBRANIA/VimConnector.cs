/*
 * Connects a point-of-sale host to a payment terminal through the VIM API. It initialises VIM,
 * accepts terminals that connect and logs in to them, then sends purchases, refunds, balance
 * inquiries, admin reports, reconciliation and aborts when the host asks. Each request goes to the
 * terminal API with a result-handler object built around this connector. The public LoginResponse,
 * PaymentResponse, PaymentFailure, AdminResponse and other response methods take the results back
 * in, build a PP_MessageStruct and hand it to the CallbackHandle. RunStatus is the shared state
 * that ties a request to its response: it is set before sending, WaitForResponse polls it, and the
 * responses reset it to TerminalOpen. Print, display and input requests from the terminal are
 * answered inline, and input requests block until the host replies through
 * HandleResponseOnRequestCommand or a timeout passes.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.Linq;

using Verifone.Vim.Api;
using Verifone.Vim.Api.Configuration;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.PaymentInstrumentData;
using Verifone.Vim.Api.Common.Receipt;
using Verifone.Vim.Api.Common.Token;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Common.Content;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;

using RentaTia;


namespace OBRANIA
{
	/// <summary>
	/// Implements the three listener interfaces, so one instance gets connect requests, VIM-level
	/// events and terminal API requests. The terminal and terminalApi fields hold one terminal
	/// each, so a later ready terminal replaces the earlier one.
	/// </summary>
	internal class VimConnector:ITerminalConnectListener, IVimListener, IVimApiListener
	{
		
		/// <summary>
		/// Host callback used for all logging, display text, dialogs and response delivery. The
		/// constructor sets it and InitialiseVim replaces it, and most methods dereference it
		/// without a null check.
		/// </summary>
		private CallbackHandle cbk = null;
		/// <summary>
		/// Copied into the cached login parameters and into every later request builder, so
		/// changing it after the first login leaves the login parameters with the old value.
		/// </summary>
		public string EcrId = "Pos 1";
		public string EcrSerial = "PCkassa 123-23";
		/// <summary>
		/// Copied into the print document's printer name each time Printing runs, so it must be set
		/// before the terminal sends a print request.
		/// </summary>
		public string PrinterName = " ";
		/// <summary>
		/// The constructor overwrites this with SV. Set it, or Sprak, before the first login,
		/// because loginParameters reads it only once when it builds and caches the parameters.
		/// </summary>
		public LanguageType EcrLanguage = LanguageType.EN;
		/// <summary>
		/// Filled by the constructor from the assembly version and sent to the terminal as the
		/// software version at login.
		/// </summary>
		public string EcrVersion = "";
		
		/// <summary>
		/// Starts at NoConnection and stays there until a terminal is opened by OnTerminalReady.
		/// </summary>
		private RunStatusType m_RunStatus = RunStatusType.NoConnection;
		
		private string m_ErrorMessage;
		private IVim vim;
		private IVimApi terminalApi;
		/// <summary>
		/// Built lazily by loginParameters. It stays null when building fails, so the next access
		/// tries again.
		/// </summary>
		private LoginParameters _loginParameters = null;
		public Terminal terminal = null;
		
		
		/// <summary>
		/// Raised with ContinueWithReconciliation during a settle and with WaitOnUserInput before a
		/// terminal dialog, so the host knows to call back into this object.
		/// </summary>
		public event NotifyMessageEventHandler NotifyMessage;

		/// <summary>
		/// The null check keeps the call harmless when no handler is subscribed.
		/// </summary>
		protected virtual void SendNotifyMessage(string message, VimEventCommand command)
		{
			if (NotifyMessage != null)
				NotifyMessage(message, command);
		}
				
		/// <summary>
		/// A null handler simply leaves the event without subscribers. Both arguments are stored
		/// before any VIM call is made.
		/// </summary>
		public VimConnector(CallbackHandle _CallbackHandle, NotifyMessageEventHandler notifyMessageEventHandler)
		{
			cbk = _CallbackHandle;
			
			if (notifyMessageEventHandler != null)
			{
				NotifyMessage += notifyMessageEventHandler;
			}
			
			
			EcrVersion = string.Format("{0}",typeof(VimConnector).Assembly.GetName().Version);
			EcrLanguage = LanguageType.SV;
		}
		
		/// <summary>
		/// Write-only. Only the first letter counts, in any case: "svenska" gives SV, "n" gives NB,
		/// and null, empty or an unknown letter such as "X" gives EN.
		/// </summary>
		public string Sprak
		{
			set{
				if (string.IsNullOrEmpty(value))
				{
					EcrLanguage = LanguageType.EN;
					return;
				}
				switch  (value.ToUpper()[0] ){
					case 'N': EcrLanguage = LanguageType.NB; break;
					case 'S': EcrLanguage = LanguageType.SV; break;
					case 'D': EcrLanguage = LanguageType.DA; break;
					case 'F': EcrLanguage = LanguageType.FI; break;
					case 'E': EcrLanguage = LanguageType.EN; break;
					default:  EcrLanguage = LanguageType.EN; break;
				}
			}
		}
		
		public RunStatusType RunStatus {
			get{
				return m_RunStatus;
			}
			set {
				m_RunStatus = value;
			}
		}
		
		
		/// <summary>
		/// Setting this also shows the text as display info through the callback, so assigning it
		/// in a catch block reports the failure to the user.
		/// </summary>
		public string ErrorMessage {
			get { return m_ErrorMessage; }
			set { 
				m_ErrorMessage = value;
				cbk.LogAsDisplayInfo(m_ErrorMessage);
			}
		}
		
		/// <summary>
		/// LogToDisplay returns the callback's last display text and ResponseLargePrintOut returns
		/// the saved print text. Every other type falls back to the last error message.
		/// </summary>
		public string GetLastMessage(CBKMessageType iMessageType){
			if (iMessageType == CBKMessageType.LogToDisplay)
			{
				return cbk.LastDisplayMessage;
			}
			else if (iMessageType == CBKMessageType.ResponseLargePrintOut)
			{
				return PrintResultRequest;
			}
			
			return m_ErrorMessage;
		}

		/// <summary>
		/// Write-only shortcut that forwards the value to the callback's info log.
		/// </summary>
		public string LogMessage {
			set
			{
				cbk.LogAsInfo(value);
			}
		}

		/// <summary>
		/// Terminal print text saved by OnPrintRequestSaveResult. Each public request method resets
		/// it to empty, and the response methods read its Length and merge it into the receipt
		/// fields.
		/// </summary>
		public string PrintResultRequest{get;set;}
		
		/// <summary>
		/// Builds the login parameters once, with the ECR identity, language and display, print and
		/// input capabilities, and then reuses them for every later login.
		/// </summary>
		private LoginParameters loginParameters
		{
			get{
				if (_loginParameters==null){
					try {
						//Login to the terminal
						_loginParameters = new LoginParameters.Builder()
							.EcrId(EcrId)
							.SoftwareManufacturer("Zalnovio")
							.SoftwareName("OBRANIA")
							.SoftwareVersion(EcrVersion)
							.EcrSerial(EcrSerial)
							.AddEcrCapability(EcrCapabilitiesType.ALLOW_MERCHANT_TO_BE_PRINTED_ON_RECEIPT)
							.AddEcrCapability(EcrCapabilitiesType.DISPLAY_TEXT_RECEIVE)
							.AddEcrCapability(EcrCapabilitiesType.DISPLAY_CLEAR)
							.AddEcrCapability(EcrCapabilitiesType.PRINT_RECEIVE)
							.AddEcrCapability(EcrCapabilitiesType.INPUT_KEY_ACTIVATION_CHECK)
							.AddEcrCapability(EcrCapabilitiesType.INPUT_REQUEST)
							.AddEcrCapability(EcrCapabilitiesType.INPUT_STRING_PLAIN)
							.EcrLanguage(EcrLanguage)
							.Build();
					} catch (ArgumentException e) {
						cbk.LogAsWarning("CreateLoginParameters failed " + e.Message);
						// A failed build is not cached, so the caller gets null and the next
						// access builds again.
						_loginParameters = null;
					}
				}
				return _loginParameters;
			}
		}
		
		
		/// <summary>
		/// Returns 0 only when the VIM configuration is rejected. The callback passed here replaces
		/// the one given to the constructor.
		/// </summary>
		public int InitialiseVim(CallbackHandle callbackreference, string logLocation)
		{
			cbk = callbackreference;
			cbk.LogAsInfo("InitialiseVim");
			
			try {
				
				// Configure VIM
				vim = VimFactory.CreateVim(new VimConfig.Builder()
				                           .LogLocation(logLocation)
				                           .LogLevel(VimLogLevel.DEBUG)
				                           .DefaultCurrency(CurrencyType.SEK)
				                           .Build());
			}
			catch (VimConfigException e) {
				cbk.LogAsError("Unable to configure VIM " + e.Message);
				return 0;
			}
			
			// Register Vim listener   
			vim.SetTerminalConnectListener(this);
			// The listeners are attached before Initialise, so this object is in place for any
			// connect request that follows initialisation.
			vim.AddVimListener(this);

			
			// Initialize VIM 
			try {
				vim.Initialise();

			} 
			catch (InvalidOperationException  e) {
				cbk.LogAsError("Initialization failed " + e.Message);
			}
			// Returns 1 even when Initialise threw InvalidOperationException; that failure is only
			// logged.
			return 1;
		}
		
		
		/**
		* Called by Vim when a terminal has been selected
		* by the user and it is trying to connect to the
		* POS.
		*
		* @param connectEvent An object containing information
		* about the terminal that is about to connect as well
		* as methods available to reject or accept the connect
		* request.
		*/
		public void OnTerminalConnect(TerminalConnectEvent connectEvent) {
			String str = "Settings OnTerminalConnect \n";
			str += String.Format("  {0}  \n",connectEvent.TerminalInformation);
			cbk.LogAsInfo(str);
			// Every terminal that asks to connect is accepted, with its information logged first.
			connectEvent.AcceptTerminal();
		}
		/**  * Called by VIM when a terminal is ready to be used.  * * @param    readyEvent  */ 
		public void OnTerminalReady(TerminalReadyEvent readyEvent) {
			// now we have established a connection to a terminal.
			// Start sending commands to the terminal
			this.terminal = readyEvent.Terminal;
			// Registers this object as the API listener for the new terminal, so its print,
			// display and input requests arrive here. Login is then started at once.
			terminalApi =  terminal.GetVimApi(this);
			StartLogin();
			// Waits at most about 2 seconds for LoginResponse. The open response is sent
			// afterwards whether or not the login finished.
			WaitForResponse(RunStatusType.RequestLogin);
			SendOpenTerminalResponse(terminal);
			
		}
		
		
		
		/// <summary>
		/// With a terminal present, reports status 1 and sets RunStatus to TerminalOpen, with a
		/// message such as "&lt;serial&gt; TerminalOpen". The serial number goes in the reference
		/// and the protocol version in the AID field. With no terminal, reports status 0 along with
		/// the last error message.
		/// </summary>
		private void SendOpenTerminalResponse(Terminal terminalReady)
		{
			PP_MessageStruct MsgData = new PP_MessageStruct();
			MsgData.ResponseMessage = "";
			if (terminalReady != null)
			{
				RunStatus = RunStatusType.TerminalOpen;
				MsgData.ResponseStatus = 1;
				MsgData.ResponseMessage = String.Format("{0} {1}", terminalReady.TerminalInformation.SerialNumber, RunStatus);
				MsgData.ResponseReference = terminalReady.TerminalInformation.SerialNumber;
				MsgData.ResponseAID = terminalReady.TerminalInformation.ProtocolVersion;
			} else {
				RunStatus = RunStatusType.NoConnection;
				MsgData.ResponseStatus = 0;
				MsgData.ResponseMessage = String.Format("*** FAIL To Open Terminal *** \tError: {0}", ErrorMessage);
			}
			cbk.SendResponseMessage(MsgData.ResponseMessage, MsgData);	
		}
		
		/// <summary>
		/// RunStatus is set to RequestLogin before Login is called, so that WaitForResponse has a
		/// state to poll and LoginResponse has a state to clear. If the login parameters could not
		/// be built, null is passed on.
		/// </summary>
		private void StartLogin(){
			needLogin = true;
			RunStatus = RunStatusType.RequestLogin;
			LoginVim loginResultHandler = new LoginVim(this);
			terminalApi.Login(loginParameters, loginResultHandler);
		}

		/// <summary>
		/// Cleared only by a successful LoginResponse. A failed login or a DISCONNECTED event sets
		/// it again, so the next request logs in first.
		/// </summary>
		private bool needLogin = true;
		private void CheckNeedLogin(){
			if (needLogin) {
				StartLogin();
				WaitForResponse(RunStatusType.RequestLogin);
			}
		}

		
		/// <summary>
		/// Polls every 200 ms for at most 10 rounds, about 2 seconds, while RunStatus still equals
		/// the given state. It returns silently on timeout, so callers cannot tell a reply from a
		/// timeout. The wait ends early only when another thread changes RunStatus.
		/// </summary>
		private void WaitForResponse(RunStatusType breakOnChangedRequestType) {
			int w = 10;
			while (RunStatus == breakOnChangedRequestType && w >0) {
				cbk.LogAsInfo(String.Format("Wait {0} for {1} ",w, breakOnChangedRequestType));
				w--;
				System.Threading.Thread.Sleep(200);
			}
		}
		
		/// <summary>
		/// A null result means the login failed, and FailMessage explains why. In both cases the
		/// status leaves RequestLogin, which ends WaitForResponse.
		/// </summary>
		public void LoginResponse(LoginResult result, String FailMessage)
		{
			String str = String.Format("Login Status {0} ",RunStatus);
			
			// Only RequestLogin is moved to TerminalOpen, so a response that arrives after some
			// other request has started leaves that request's status alone.
			if (RunStatus == RunStatusType.RequestLogin) RunStatus = RunStatusType.TerminalOpen;
			if (result == null) {
				str += String.Format("  {0}\n",FailMessage);
				needLogin = true;
			}
			else
			{
				needLogin = false;
				str += String.Format(" Terminal : {0} Status:{1} \t",result.TerminalId,result.TerminalGlobalStatus);
				str += String.Format("  {0} SW {1} Ver: {2} \n",result.TerminalSoftwareManufacturer,result.TerminalSoftwareName,result.TerminalSoftwareVersion);
				List<TerminalCapabilitiesType> capabilities = result.TerminalCapabilities;
				if (capabilities != null && capabilities.Count > 0 )
				{
					str += String.Format("  {0} Capabilities => ",capabilities.Count);
					foreach (TerminalCapabilitiesType capability in capabilities ) {
						str += String.Format(" \t {0} ",capability);
					}
				}
				
			}
			cbk.LogAsStatus(str);
		}

		/// <summary>
		/// Logs out, waits for the logout reply and then uninitialises VIM. Only ArgumentException
		/// is caught, and it returns 0.
		/// </summary>
		public int CloseTerminal()
		{
			cbk.LogAsInfo("Close Vim Terminal");

			try {
				//Logout
				LogoutParameters logoutParameters = new LogoutParameters.Builder()
					.EcrId(EcrId)
					.Build();
				LogoutVim logoutResultHandler = new LogoutVim(this);
				// The logout reuses the RequestLogin state, so that WaitForResponse and
				// LogOutResponse handle it in the same way as a login.
				RunStatus = RunStatusType.RequestLogin;
				terminalApi.Logout(logoutParameters, logoutResultHandler);
				WaitForResponse(RunStatusType.RequestLogin);

				vim.UnInitialise();
			} catch (ArgumentException e) {
				cbk.LogAsWarning("Logout failed " + e.Message);
				return 0;
		}

			return 1;
		}
		/// <summary>
		/// Like LoginResponse it moves RequestLogin back to TerminalOpen, but it does not change
		/// needLogin.
		/// </summary>
		public void LogOutResponse(LogoutResult result,String FailMessage)
		{
			String str = String.Format("Logout Status {0} ",RunStatus);
			
			if (RunStatus == RunStatusType.RequestLogin) RunStatus = RunStatusType.TerminalOpen;
			if (result == null) {
				str += String.Format("  {0}\n",FailMessage);
			}
			else
				str += String.Format(" {0} from {1} -- {2}\n",result.EcrId,result.TerminalId,result.ToString());
			cbk.LogAsStatus(str);
		}
		
		/// <summary>
		/// A settle runs in two steps. RunStatus is set to RequestSettle and a Y_RAPPORT admin
		/// request is sent. AdminResponse sees RequestSettle and raises ContinueWithReconciliation.
		/// The host then calls ContinueExecuteAdminCommand, which sends the reconciliation, and
		/// ReconciliationResponse answers the host.
		/// </summary>
		public int Settle(string Account){
			cbk.LogAsDisplayInfo("Start Settle on cardterminal");
			PrintResultRequest = "";
			try {
				CheckNeedLogin();
				// Set before the admin request is sent, so that AdminResponse picks the
				// reconciliation branch.
				RunStatus = RunStatusType.RequestSettle;
				SendExecuteAdmin(ServiceIdentificationType.Y_RAPPORT);
			} catch (Exception e) {
				cbk.LogAsWarning("Reconciliation failed " + e.Message);
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Errors are logged and not rethrown, so a failure here sends no response message to the
		/// host.
		/// </summary>
		void SendReconciliation()
		{
			cbk.LogAsInfo("Call  Reconciliation");
			//Check login
			CheckNeedLogin();
			//Call Send Reconciliation
			try {
				ReconciliationParameters reconciliationParameters = new ReconciliationParameters.Builder()
					.EcrId(EcrId)
					.ReconciliationType(ReconciliationType.CARD_ONLY)
					.Build();
				VimReconciliation reconciliationResultHandler = new VimReconciliation(this);
				// ReconciliationResponse later resets RunStatus, which stays RequestSettle until
				// then.
				terminalApi.StartReconciliation(reconciliationParameters, reconciliationResultHandler);

			} catch (Exception e) {
				cbk.LogAsWarning("Send Reconciliation failed " + e.Message);
			}
		}
		/// <summary>
		/// Sends an abort with no result handler and leaves RunStatus unchanged. It returns 1 once
		/// the abort is sent and 0 if building or sending throws.
		/// </summary>
		public int AbortOngoingProcess()
		{
			
			cbk.LogAsInfo(String.Format ("*** Reqest Abort Ongoing Process {0}", RunStatus));
			cbk.LogAsDisplayInfo("Reqest Abort");
			try {
				AbortParameters abortParameters = new AbortParameters.Builder()
					.EcrId(EcrId)
					.Build();
				terminalApi.Abort(abortParameters);

			} catch (Exception e) {
				cbk.LogAsWarning("AbortOngoingProcess failed " + e.Message);
				return 0;
			}
			
			return 1;
		}
		
		/// <summary>
		/// Maps numeric currency codes to the VIM currency enum, for example 978 gives EUR. Any
		/// code not listed, such as 36, falls back to SEK, the same default currency set in
		/// InitialiseVim.
		/// </summary>
		private CurrencyType ConvertCurrencyCode(int CurrencyCode)
		{
			switch (CurrencyCode) {
				case 752 : return CurrencyType.SEK;
				case 978 : return CurrencyType.EUR;
				case 578 : return CurrencyType.NOK;
				case 826 : return CurrencyType.GBP;
				case 208 : return CurrencyType.DKK;
				case 840 : return CurrencyType.USD;
				case 352 : return CurrencyType.ISK;
				case 344 : return CurrencyType.HKD;
				default: return CurrencyType.SEK;
			}
		}
		
		
		/// <summary>
		/// The sign of Amount chooses the transaction. A negative amount gives a refund and zero or
		/// more gives a purchase. It returns -10 when the parameters cannot be built, -4 for any
		/// other exception and 1 once the transaction has been started. The outcome arrives later
		/// through PaymentResponse or PaymentFailure.
		/// </summary>
		public int StartPayment(double Amount, double Vat, double Cashback, string notUsedCurrency, int CurrencyCode, string ReceiptReference, string Cashier, int IsReversal, string Account)
		{
			PrintResultRequest = "";
			try {
				//Check login
				CheckNeedLogin();
				//Call StartPayment
				decimal amount = (decimal)Amount;
				
				TransactionParameters transactionParameters = null;
				// For example, -125.50 becomes a refund of 125.50, because the amount is
				// multiplied by -1 below.
				if (amount < 0) {
					try {
						// The ECR transaction id combines ReceiptReference with the current local
						// time.
						transactionParameters = new TransactionParameters.RefundBuilder()
							.EcrId(EcrId) // Matches the LoginParameters
							.EcrTransactionId(new Verifone.Vim.Api.Common.TransactionId(ReceiptReference, DateTime.Now))
							.Amount(amount * -1)
							.Currency(ConvertCurrencyCode( CurrencyCode))
							.Build();
					} catch (ArgumentException e) {
						cbk.LogAsWarning("Create Refund Parameters failed " + e.Message);
						// Returning here skips the outer catch, so ErrorMessage is not set for
						// builder failures.
						return -10;
					}
				} else {
					//Purchase
					try {
						// The purchase also asks for a PAN token; PaymentResponse logs any tokens
						// it gets back in masked form.
						transactionParameters = new TransactionParameters.PurchaseBuilder()
							.EcrId(EcrId) // Matches the LoginParameters
							.EcrTransactionId(new Verifone.Vim.Api.Common.TransactionId(ReceiptReference, DateTime.Now))
							.Amount(amount)
							.Currency(ConvertCurrencyCode( CurrencyCode))
							.AddTokenRequest(new Verifone.Vim.Api.Common.Token.TokenRequest.Builder().Type(TokenType.PAN).Build())
							.Build();
					} catch (ArgumentException e) {
						cbk.LogAsWarning("Create Purchase Parameters failed " + e.Message);
						return -10;
					}
				}
				VimPayment vimPayment = new VimPayment(this);
				terminalApi.StartTransaction(transactionParameters, vimPayment);
			} catch (Exception Ex)
			{
				ErrorMessage = "*** FAIL TO Make Payment Mode  *** Exception: " + Ex.Message;
				cbk.LogAsInfo(ErrorMessage);
				return -4; // TerminalRefusedOperation
			}
			return 1;	
		}

		
		/// <summary>
		/// Returns -5 when the inquiry cannot be built or started and -4 when the login check
		/// throws. The result arrives in BalanceInquiryResponse.
		/// </summary>
		public int SaldoRequest(double Amount, string Cashier, string Account)
		{
			PrintResultRequest = "";
			try {
				//Check login
				CheckNeedLogin();
				
				try {
				//create parameters
				BalanceInquiryParameters balanceInquiryParameters = 	new BalanceInquiryParameters.Builder()
					.EcrId(EcrId)
					.Build();
				VimBalanceInquiry vimBalanceInquiry = new VimBalanceInquiry(this);
				terminalApi.StartBalanceInquiry(balanceInquiryParameters, vimBalanceInquiry);
				} catch (Exception Ex)
				{
					cbk.LogAsWarning("Start Balance Inquiry command failed " + Ex.Message);
					return -5; // TerminalRefusedOperation
				}
			} catch (Exception Ex)
			{
				ErrorMessage = "*** FAIL TO Make Payment Mode  *** Exception: " + Ex.Message;
				cbk.LogAsInfo(ErrorMessage);
				return -4; // TerminalRefusedOperation
			}
			return 1;	
		}
		
		/// <summary>
		/// On failure it reports status 0 with the failure text and appends any saved print text to
		/// the customer receipt. On success it reports the balance as the amount with a "SALDO"
		/// header and an "ecrId - terminalId" reference. RunStatus is reset after the response is
		/// sent.
		/// </summary>
		public void BalanceInquiryResponse(BalanceInquiryResult result, String FailResult)
		{
			PP_MessageStruct MsgData = new PP_MessageStruct();
			MsgData.ResponseMessage = "";

			if (result == null)
			{
				MsgData.ResponseStatus = 0;
				MsgData.ResponseMessage = FailResult;
				if (PrintResultRequest.Length>0){
					MsgData.ResponseCustReceiptTxt += "\n" + PrintResultRequest;
				}
			}
			else
			{
				MsgData.ResponseStatus = 1;
				MsgData.ResponseMessage = "OK";
				MsgData.ResponseCustReceiptTxt = "";
				MsgData.ResponseStoreReceiptTxt = "";
				// The ?. operator gives a null instrument type when no instrument data came back,
				// and the card branch below is then skipped.
				PaymentInstrumentData pd = result.PaymentAccountStatus.PaymentInstrumentData;
				PaymentInstrumentType? instrumentType = pd?.PaymentInstrumentType;
				string str = String.Format("{0} \t TerminalId {1} \t EcrId {2}",instrumentType,result.TerminalId, result.EcrId.ToString());
				str +=     String.Format("\nSaldo \t {0} {1}",result.PaymentAccountStatus.CurrentBalance.ToString("N2"), result.PaymentAccountStatus.CurrencyType);	
				MsgData.ResponseReference = String.Format("{0} - {1}",result.EcrId, result.TerminalId);
				decimal amount = result.PaymentAccountStatus.CurrentBalance;
				MsgData.ResponseAmount = (double)amount;
				
				if (instrumentType == PaymentInstrumentType.CARD_DATA)
				{
					CardData cd = pd.CardData;
					MsgData.ResponseCardType = cd.PaymentBrand;
					str += String.Format("\n CARDDATA mode {0} paymentBrand {1} \t MaskedPan {2}",cd.EntryMode,cd.PaymentBrand, cd.MaskedPan);
				}
		
				// This overwrites any receipt text set above, so the customer receipt always
				// starts with the header.
				MsgData.ResponseCustReceiptTxt = "SALDO\n";
				MsgData.ResponseCustReceiptTxt += string.Format("REF-NR. \t {0} \n", MsgData.ResponseReference);
				if (PrintResultRequest.Length>0){
					PrintResultRequest = String.Format("{0}\n{1}",MsgData.ResponseCustReceiptTxt,PrintResultRequest);
					// For example, a 1200-character combined text goes out through
					// SendLargePrintOut and the customer receipt keeps only the header. At 1000
					// characters or fewer, the combined text becomes the receipt.
					if (PrintResultRequest.Length>1000){
						cbk.SendLargePrintOut(PrintResultRequest);
					}
					else
						MsgData.ResponseCustReceiptTxt = PrintResultRequest;
				}
				
				str += String.Format("\n{0}",MsgData.ResponseCustReceiptTxt);
								
				cbk.LogAsStatus(str);
			}
			cbk.SendResponseMessage(MsgData.ResponseMessage, MsgData);	
			RunStatus = RunStatusType.TerminalOpen;
		}
		
		/// <summary>
		/// Follows the same pattern as BalanceInquiryResponse but uses a "SETTLE" header and an
		/// amount of 0. It ends the settle that Settle started by resetting RunStatus.
		/// </summary>
		public void ReconciliationResponse(ReconciliationResult result, String FailResult)
		{
			PP_MessageStruct MsgData = new PP_MessageStruct();
			MsgData.ResponseMessage = "";

			if (result == null)
			{
				MsgData.ResponseStatus = 0;
				MsgData.ResponseMessage = FailResult;
				if (PrintResultRequest.Length>0){
					MsgData.ResponseCustReceiptTxt += "\n" + PrintResultRequest;
				}
			}
			else
			{
				MsgData.ResponseStatus = 1;
				MsgData.ResponseMessage = "OK";
				MsgData.ResponseCustReceiptTxt = "";
				MsgData.ResponseStoreReceiptTxt = "";
				// The reference is built as "serviceId - terminalId".
				MsgData.ResponseReference = String.Format("{0} - {1}",result.ServiceId, result.TerminalId);
				string str = String.Format("{0} Ref {1} - {2} \n {3} ",result.ReconciliationType, 
				                           result.ServiceId,
				                           result.TerminalId,
				                           result.ToString() );
				
				MsgData.ResponseCustReceiptTxt = "SETTLE\n";
				MsgData.ResponseCustReceiptTxt += string.Format("REF-NR. \t {0} \n", MsgData.ResponseReference);
				MsgData.ResponseAmount = 0;
				if (PrintResultRequest.Length>0){
					PrintResultRequest = String.Format("{0}\n{1}",MsgData.ResponseCustReceiptTxt,PrintResultRequest);
					if (PrintResultRequest.Length>1000){
						cbk.SendLargePrintOut(PrintResultRequest);
					}
					else
						MsgData.ResponseCustReceiptTxt = PrintResultRequest;
				}
				
				str += String.Format("\n{0}",MsgData.ResponseCustReceiptTxt);
								
				cbk.LogAsStatus(str);
			}
			cbk.SendResponseMessage(MsgData.ResponseMessage, MsgData);	
			RunStatus = RunStatusType.TerminalOpen;
		}
			
		
		
		/// <summary>
		/// GenerateXReport and GenerateExtendedSettleReport map to X_RAPPORT and GenerateZReport
		/// maps to Y_RAPPORT. Every other value, GetLastTransaction included, maps to Z_RAPPORT. It
		/// returns 0 and restores TerminalOpen if anything throws.
		/// </summary>
		public int ExecuteAdminCommand(int command)
		{
			PrintResultRequest = "";
			
			cbk.LogAsDisplayInfo(String.Format("Start Admin command {0} ", command));
			try 
			{
				//Check login
				CheckNeedLogin();
				ServiceIdentificationType adminCommand = ServiceIdentificationType.Z_RAPPORT;
				// PrintRequest tells AdminResponse to build and send a full response to the host.
				RunStatus = RunStatusType.PrintRequest;
				switch (command)
				{
					case (int)ExecuteCommand.GenerateXReport:
					case (int)ExecuteCommand.GenerateExtendedSettleReport: adminCommand = ServiceIdentificationType.X_RAPPORT; break;
					case (int)ExecuteCommand.GenerateZReport: adminCommand = ServiceIdentificationType.Y_RAPPORT; break;
					case (int)ExecuteCommand.GetLastTransaction: adminCommand = ServiceIdentificationType.Z_RAPPORT; break;
					default: adminCommand = ServiceIdentificationType.Z_RAPPORT; break;
				}
				SendExecuteAdmin(adminCommand);
			}
			catch (Exception e) 
			{
				cbk.LogAsWarning("Admin command failed " + e.Message);
				RunStatus = RunStatusType.TerminalOpen;
				return 0;
			}
			return 1;
		}
		
		/// <summary>
		/// Only ContinueWithReconciliation triggers any work. Every other command is ignored, and 1
		/// is always returned.
		/// </summary>
		public int ContinueExecuteAdminCommand(VimEventCommand command)
		{
			if (command == VimEventCommand.ContinueWithReconciliation)
			{
				SendReconciliation();				
			}
			return 1;
		}
		
		private void SendExecuteAdmin(ServiceIdentificationType VIMcommand)
		{
			CheckNeedLogin();
			
			try 
			{
				AdminParameters startAdminParameters = new AdminParameters.Builder()
					.EcrId(EcrId)
					.ServiceIdentification(VIMcommand)
					.Build();
				VIMadmin adminResultHandler = new VIMadmin(this);
				terminalApi.StartAdmin(startAdminParameters, adminResultHandler);
			}
			catch (Exception e) 
			{
				cbk.LogAsWarning("Admin command failed " + e.Message);
				// The exception is rethrown, so that Settle and ExecuteAdminCommand log it again
				// and return 0.
				throw;
			}
			
		}
		
		/// <summary>
		/// Branches on the RunStatus that the caller set. RequestSettle moves on to reconciliation,
		/// and any status other than PrintRequest is just reset. In those two branches the result,
		/// even a failure, is not read, and no response goes to the host from here.
		/// </summary>
		public void AdminResponse(AdminResult result, String FailResult)
		{
			if (RunStatus == RunStatusType.RequestSettle)
			{
				SendNotifyMessage("CONTINUE SendReconciliation", VimEventCommand.ContinueWithReconciliation);
			}
			else if (RunStatus != RunStatusType.PrintRequest)
			{
				RunStatus = RunStatusType.TerminalOpen;
			}
			else
			{
				String str = "AdminResponse";
				
				PP_MessageStruct MsgData = new PP_MessageStruct();
				MsgData.ResponseMessage = "";
				MsgData.ResponseStatus = 1;
				MsgData.ResponseCustReceiptTxt = "";
				MsgData.ResponseStoreReceiptTxt = "";
				MsgData.ResponseCardType = "";
				MsgData.ResponseAID = "";
				MsgData.ResponseReference = "";
				// The failure text becomes the response message with status 0, and no receipt text
				// is added.
				if (result == null)
				{
					MsgData.ResponseStatus = 0;
					MsgData.ResponseMessage = FailResult;
					str = String.Format("AdminResponse {0}",FailResult);
					
				}
				else
				{
					str = String.Format("{0} TerminalId {1} \t TerminalId {2} \tEcrId {3}",
					                    result.ServiceIdentification,
					                    result.TerminalId,
					                    result.TerminalId,result.EcrId.ToString());
					
					if (PrintResultRequest.Length>0){
						str += String.Format("\n{0}",MsgData.ResponseCustReceiptTxt);
						// Saved print text over 1000 characters goes out as a large printout and
						// the customer receipt stays empty. Shorter text becomes the customer
						// receipt.
						if (PrintResultRequest.Length>1000){
							cbk.SendLargePrintOut(PrintResultRequest);
						}
						else
							MsgData.ResponseCustReceiptTxt = PrintResultRequest;
					}
				}
				cbk.LogAsInfo(str);
				cbk.SendResponseMessage(MsgData.ResponseMessage, MsgData);	
				RunStatus = RunStatusType.TerminalOpen;
			}
		}
		
		
		//Response on Payment Event
		public void PaymentResponse(TransactionResult result)
		{
			// Status is fixed at 1 here; failed transactions go to PaymentFailure instead. The
			// authorised amount is converted from decimal to double for the response.
			PP_MessageStruct MsgData = new PP_MessageStruct();
			MsgData.ResponseMessage = "";
			MsgData.ResponseStatus = 1;
			MsgData.ResponseCustReceiptTxt = "";
			MsgData.ResponseStoreReceiptTxt = "";
			MsgData.ResponseCardType = "";
			MsgData.ResponseAID = "";
			MsgData.ResponseReference = "";
			
			
			String str = String.Format("{0} TerminalId {1} \t ServiceId {2} \tEcrId {3}",result.TransactionType, result.TerminalId,result.ServiceId, result.EcrId.ToString());

			str += String.Format("\nAmount \t {0} Tip \t {1}",result.AuthorizedAmount.ToString("N2"), result.TipAmount.ToString("N2"));
			str += String.Format("\n EcrTransactionId {0} \t TerminalTransactionId {1} ",result.EcrTransactionId.ToString(), result.TerminalTransactionId.ToString());
			str += String.Format("\n AcquirerTransactionId {0} \t OrgAID {1} ",result.AcquirerTransactionId.ToString(), result.OriginalAcquirerTransactionId?.ToString());
			// The AID field starts as the acquirer transaction id. GetRecieptLines replaces it
			// when the customer receipt contains an "AID:" line.
			MsgData.ResponseAID = result.AcquirerTransactionId.Id;
			MsgData.ResponseReference = String.Format("{0} - {1}",result.TerminalId, result.AcquirerTransactionId.Id);
			decimal amount = result.AuthorizedAmount;
			MsgData.ResponseAmount = (double)amount;
			str += String.Format("\n approvalCode {0} ", result.ApprovalCode);
			
			PaymentInstrumentData pd = result.PaymentInstrumentData;
			PaymentInstrumentType? instrumentType = pd?.PaymentInstrumentType;
			if (instrumentType == PaymentInstrumentType.CARD_DATA)
			{
				CardData cd = pd.CardData;
				MsgData.ResponseCardType = cd.PaymentBrand;
				str += String.Format("\n CARDDATA mode {0} paymentBrand {1} \t MaskedPan {2}",cd.EntryMode,cd.PaymentBrand, cd.MaskedPan);
			}
			
			IList<Receipt> receipts = result.Receipts;
			// Fills the store and customer receipt fields and appends the receipt text to the log
			// string.
			str = GetRecieptLines(ref MsgData, str, receipts);

			IList<Token> tokens = result.Tokens;
			str += String.Format("\n Token List {0} items",tokens.Count());
			foreach (Token token in tokens ) {
				// Token values are logged as asterisks of the same length, so a 16-character value
				// shows as 16 '*'.
				str += String.Format("\n Token {0} Value:{1} Expiry:{2} SchemeId:{3}",token.Type,(token.Value == null ? "" : new string('*', token.Value.Length)),token.Expiry,token.SchemeId);
			}
			cbk.LogAsInfo(str);
			cbk.SendResponseMessage(MsgData.ResponseMessage, MsgData);	
			RunStatus = RunStatusType.TerminalOpen;
		}
		
		/// <summary>
		/// Only plain-text receipts are read. A merchant receipt goes to the store field and any
		/// other document type goes to the customer field, and a later receipt of the same kind
		/// overwrites an earlier one. Saved print text, when present, replaces the store receipt.
		/// </summary>
		private String GetRecieptLines(ref PP_MessageStruct msgData, String status, IList<Receipt> receipts)
		{
			status += String.Format("\n Receipt List {0} items",receipts.Count());

			foreach (Receipt receipt in receipts ) {
				DocumentType dt = receipt.DocumentType;
				bool? signatureRequired = receipt.SignatureRequired;
				if (signatureRequired == true) {
					status += "\n *** Signature Required ";
				}
				ReceiptContent rc = receipt.Content;
				ReceiptFormatType? receiptFormatType = rc.Format;
				if (receiptFormatType == ReceiptFormatType.PLAIN_TEXT)
				{
					ContentText text = rc.Text;
					if (dt == DocumentType.MERCHANT_RECEIPT)
						msgData.ResponseStoreReceiptTxt = text.PlainText.Replace("\r\n", "\n");
					else
						msgData.ResponseCustReceiptTxt = text.PlainText.Replace("\r\n", "\n");
					status += String.Format("{0}" , text.PlainText.Replace("\r\n", "\n"));
				}
			}
			if (PrintResultRequest.Length>0){
				msgData.ResponseStoreReceiptTxt = PrintResultRequest;
			}
			
			// Takes the text after the "AID:" label, with leading spaces trimmed, up to the next
			// newline. For example "...\nAID: X1\nTVR..." gives "X1".
			Int32 p = msgData.ResponseCustReceiptTxt.IndexOf("AID:");
			if (p>0){
				p += 4;
				msgData.ResponseAID = msgData.ResponseCustReceiptTxt.Substring(p).TrimStart();
				p = msgData.ResponseAID.IndexOf("\n");
				if (p>0)
				{
					msgData.ResponseAID = msgData.ResponseAID.Substring(0,p).Trim();
				}
			}
			return status;
		}
				

	
		/// <summary>
		/// Always reports status 0, with a message such as "&lt;type&gt; Fail &lt;error&gt; -
		/// &lt;reason&gt;". The reference is built from whichever ids are present, for example "E1
		/// - T9" or just "E1".
		/// </summary>
		public void PaymentFailure(TransactionFailureResult result, String FailResult)
		{
			String str = "";
			
			PP_MessageStruct MsgData = new PP_MessageStruct();

			MsgData.ResponseMessage = "";
			MsgData.ResponseStatus = 0;
			
			if (result == null)
			{
				MsgData.ResponseMessage = FailResult;
				str = String.Format("Fail {0}",FailResult);
			}
			else
			{
				MsgData.ResponseStatus = 0;
				MsgData.ResponseCustReceiptTxt = "";
				MsgData.ResponseStoreReceiptTxt = "";
				
				str = String.Format("{0} Fail {1} - {2}",result.TransactionType, result.Error, result.AdditionalReason);
				MsgData.ResponseMessage = String.Format("{0} Fail {1} - {2}",result.TransactionType, result.Error, result.AdditionalReason);
				MsgData.ResponseReference = "";
				
				if (result.EcrTransactionId!=null){
					str += String.Format("\n EcrId {0}",result.EcrTransactionId.ToString());
					MsgData.ResponseReference += String.Format("{0}",result.EcrTransactionId.Id);
				}
				
				if (result.TerminalTransactionId != null){
					str += String.Format("\n TerminalId {0}",result.TerminalTransactionId.ToString());
					MsgData.ResponseReference += String.Format(" - {0}",result.TerminalTransactionId.Id);
				}
				// Receipts are parsed here too, so a declined transaction's receipt text still
				// reaches the host.
				str = GetRecieptLines(ref MsgData, str, result.Receipts);
			}
			// The response is sent before the log line is written, and RunStatus is reset
			// afterwards.
			cbk.SendResponseMessage(MsgData.ResponseMessage, MsgData);	
			cbk.LogAsInfo(str);
			RunStatus = RunStatusType.TerminalOpen;
		}		
		
		/**
		* OBS: Since this the POS is the server side of the
		* interface with the terminal the methods that needs
		* a response from the POS are solved by responding on
		* VimApi instead of VimApiListener.
		*
		*
		* Called by VIM to display a specific text on the
		* terminal. * This event is useful when you have messages * need to display to the consumer.
		*
		* @param     requestData
		*/
		public void OnDisplayRequest(DisplayRequestData displayRequestData)
		{
			// Each output is shown in order, so a later output replaces an earlier one wherever
			// the callback keeps only the latest text.
			List<DisplayOutput> outputs = displayRequestData.DisplayOutput;
			foreach (DisplayOutput displayOutput in outputs) {
				ShowDisplayRequest(displayOutput);
			}
		}
		
		/// <summary>
		/// While a cashier dialog is open, terminal display text goes to the status row instead of
		/// the display info.
		/// </summary>
		private void ShowDisplayRequest(DisplayOutput displayMessage)
		{
			if (IsWaitingForCashierResponse)
			{
				cbk.LogToStatusRow(GetDisplayInfo(displayMessage));
			}
			else
				cbk.LogAsDisplayInfo(GetDisplayInfo( displayMessage));
		}
		
		/// <summary>
		/// Returns an empty string for a null output or a format other than plain text. CRLF pairs
		/// become single newlines.
		/// </summary>
		private String GetDisplayInfo(DisplayOutput displayMessage)
		{
			if (displayMessage != null) {
				DisplayContent displayContent = displayMessage.Content;
				DisplayFormatType? format = displayContent.Format;
				if (format == DisplayFormatType.PLAIN_TEXT )
				{
					ContentText text = displayContent.Text;
					return text.PlainText.Replace("\r\n", "\n");
				} 
			}
			return "";
		}
		
		/// <summary>
		/// Sends the full saved text as a large printout first. It then rebuilds the text from
		/// PrintLines and, if the result is still longer than 1020 characters, splits it in two at
		/// the last newline at or before index 1020.
		/// </summary>
		private void SplitPrintLinesForLargePrint(out String Reciept1, out String Reciept2)
		{
			int maxNetsTextLength = 1020;
			
			cbk.SendLargePrintOut(PrintResultRequest);
			
			Reciept1 = ""; 
			Reciept2 ="";
			String str = String.Format("Print Size {0}",PrintResultRequest.Length);
			PrintResultRequest = String.Join("\n",PrintLines);
			// A single Replace pass does not collapse long runs: four newlines become three, not
			// two.
			PrintResultRequest = PrintResultRequest.Replace("\n\n\n", "\n\n");
			str += String.Format(" => Reduced To {0}",PrintResultRequest.Length);
			if (PrintResultRequest.Length > maxNetsTextLength)
			{
				// For example, with 1500 characters and the last newline before the limit at index
				// 998, Reciept1 holds characters 0 to 997 and Reciept2 starts at 999. The newline
				// itself is dropped.
				Int32 index = PrintResultRequest.LastIndexOf("\n",maxNetsTextLength);
				if (index <0 ) index = maxNetsTextLength;
				Reciept1 = PrintResultRequest.Substring(0, index);
				Reciept2 = PrintResultRequest.Substring(index+1); 
				str += String.Format(" \n Split 1 {0} 2 {1}",Reciept1.Length, Reciept2.Length);
				str += String.Format("\n{0}\n------------------\n{1}",Reciept1,Reciept2);
			}
			else
			{
				Reciept1 = PrintResultRequest;
			}
			cbk.LogAsStatus(str);
			
		}
		
		/// <summary>
		/// Holds the filtered lines of the latest saved print text. Only OnPrintRequestSaveResult
		/// clears it.
		/// </summary>
		List<string> PrintLines = new List<string>();
		
		
		/// <summary>
		/// Trims trailing whitespace from each line and drops report-title lines. For example "X
		/// RAPPORT\nTotal 10  " leaves only "Total 10".
		/// </summary>
		private void AddPrintInfo (string message)
		{
			if (message.Length==0) return;
			const string z_RAPPORT ="Z RAP";
			const string x_RAPPORT ="X RAP";
			
			// CR and LF are separate separators, so a CRLF pair would produce an empty line.
			// Callers normalise CRLF before calling.
			string[] columns = message.Split(new char[] { '\r', '\n' });
			for (int i = 0; i < columns.Count(); i++)
			{
				
				string line = columns[i].TrimEnd();
				// The check ignores case, because the line is upper-cased before Contains.
				if (line.ToUpper().Contains(z_RAPPORT))
				{
					continue;
				}
				if (line.ToUpper().Contains(x_RAPPORT))
				{
					continue;
				}
				PrintLines.Add(line);
			}
			
		}
		

		/// <summary>
		/// Plain-text content goes to the local printer. PrintSuccess is reported whatever the
		/// format, and Printing swallows its own exceptions.
		/// </summary>
		public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
		{
			cbk.LogAsStatus(String.Format("START OnPrintRequest {0} ",requestData.DocumentType));

			PrintContent printContent = requestData.Content;
			PrintFormatType? format = printContent.Format;
			if (format == PrintFormatType.PLAIN_TEXT)
			{
				ContentText text = printContent.Text;
				Printing(text.PlainText.Replace("\r\n", "\n"));
			}
			
			printReceiver.PrintSuccess();
		}
		
		/// <summary>
		/// Saves the text instead of printing it, replacing any earlier saved text. The response
		/// methods later merge it into the receipt fields, so it must arrive before the matching
		/// result.
		/// </summary>
		public void OnPrintRequestSaveResult(PrintRequestData requestData, IPrintReceiver printReceiver)
		{
			cbk.LogAsStatus(String.Format("START OnPrintRequestSaveResult {0} ",requestData.DocumentType));
			PrintContent printContent = requestData.Content;
			PrintFormatType? format = printContent.Format;
			if (format == PrintFormatType.PLAIN_TEXT)
			{
				ContentText text = printContent.Text;
				PrintLines.Clear();
				AddPrintInfo(text.PlainText.Replace("\r\n", "\n"));

				PrintResultRequest = String.Join("\n",PrintLines);
				
			}
			printReceiver.PrintSuccess();
		}
		
		/**
		* Called by VIM when status of the connection has
		* changed.
		*
		* @param     connectionChangedEvent
		*/
		public void OnConnectionChangedEvent(ConnectionChangedEvent connectionChangedEvent) {
			// Handle Connection changed events
			cbk.LogAsStatus(String.Format("Connection Changed {0} : {1} " ,connectionChangedEvent.TerminalId,connectionChangedEvent.Type));	
			// After a disconnect the next request logs in again through CheckNeedLogin.
			if (connectionChangedEvent.Type==ConnectionChangedEventType.DISCONNECTED)
				needLogin = true;
		}
		/**
		* Called by VIM when a communication error event has occurred.
		*
		* @param     communicationErrorEvent
		*/
		public void OnCommunicationErrorEvent(CommunicationErrorEvent communicationErrorEvent)
		{
			// Communication errors are only logged. RunStatus and needLogin are left as they are.
			cbk.LogAsWarning(String.Format("Communication Error {0} : {1} " ,communicationErrorEvent.TerminalId,communicationErrorEvent.Type));	
		}
		/**
		* Called by VIM when a card has been swiped, inserted or removed
		* at the terminal.
		*
		* @param     cardEvent
		*/
		public void OnCardEvent(CardEvent cardEvent)
		{
			cbk.LogAsWarning(String.Format("Card Event {0} : {1} " ,cardEvent.TerminalId,cardEvent.Type));	
		}
		/**
		* Called by VIM when a user has initiated a maintenance event
		* (peripheral was connected or removed)
		*
		* @param     maintenanceEvent
		*/
		public void OnTerminalMaintenanceEvent(MaintenanceEvent maintenanceEvent)
		{
			cbk.LogAsWarning(String.Format("Card Event {0} : {1} " ,maintenanceEvent.TerminalId,maintenanceEvent.Type));	
		}
		/**
		* Called by VIM when a user has scanned a barcode at the terminal.
		*
		* @param     barcodeScanEvent
		*/
		public void OnBarcodeScanEvent(BarcodeScanEvent barcodeScanEvent)
		{
			cbk.LogAsWarning(String.Format("Card barcodeScanEvent {0} : {1} " ,barcodeScanEvent.TerminalId,barcodeScanEvent.Barcode));	
		}
		/**
		* Called when VIM request information about a customer.
		*
		* @param     accountSearchEvent
		*/
		public void OnAccountSearchEvent(AccountSearchEvent accountSearchEvent)
		{
			cbk.LogAsWarning(String.Format("Card OnAccountSearchEvent {0} : {1} " ,accountSearchEvent.TerminalId,accountSearchEvent.AccountSearchCriteria));	
			
		}
		/**
		* Called by Vim when an error occurs and VIM no longer can
		* recover.
		*
		* @param     Event
		*/
		public void OnVimError(VimErrorEvent Event) {
			// An unrecoverable error has occurred
			cbk.LogAsWarning(String.Format("Vim Error {0} : {1} " ,Event.ErrorMessage,Event.Exception.Message));
		}

		/// <summary>
		/// Answers the terminal synchronously, blocking for up to about 200 seconds in
		/// SendDialogRequest. Text and numeric inputs return the host's text or cancel. A
		/// confirmation answers YES or NO, and a menu, information or any other type is cancelled.
		/// </summary>
		public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
		{
			cbk.LogAsStatus (String.Format("InputRequest {0} {1} \n {2}  \n {3}",requestData.InputType, requestData.TerminalId, requestData.ToString(), inputReceiver.ToString()));

			// The prompt is shown before the dialog starts. IsWaitingForCashierResponse is still
			// false at this point, so it goes to display info.
			ShowDisplayRequest(requestData.DisplayOutput);
			switch (requestData.InputType)
			{
				case InputRequestType.GENERIC_KEYS:
					if (SendDialogRequest(requestData, requestData.InputType))
					{
						inputReceiver.InputText(ResponseOnCommand);
					}
					else
					{
						inputReceiver.InputCancel();
					}
					break;
				case InputRequestType.GENERIC_NUMERIC:
					if (SendDialogRequest(requestData, requestData.InputType))
					{
						inputReceiver.InputText(ResponseOnCommand);
					}
					else
					{
						inputReceiver.InputCancel();
					}
					break;
				// A timeout or cancel gives NO here rather than an input cancel.
				case InputRequestType.CONFIRMATION:
					if (SendDialogRequest(requestData, requestData.InputType))
					{
						inputReceiver.InputConfirmation(ConfirmType.YES);
					}
					else
					{
						inputReceiver.InputConfirmation(ConfirmType.NO);
					}
					break;
				case InputRequestType.MENU_SELECT:

					cbk.LogAsWarning(String.Format("NOT IMPLEMENTED {0} cancel the request ",requestData.InputType));
					inputReceiver.InputCancel();
					break;
				case InputRequestType.INFORMATION:
					cbk.LogAsWarning(String.Format("NOT IMPLEMENTED {0} cancel the request ",requestData.InputType));
					inputReceiver.InputCancel();
					break;
				default:
					inputReceiver.InputCancel();
					break;
			}
		}
		
		public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
		{
			cbk.LogAsWarning(String.Format ("InputRequest aborted {0} \n {1}  ", inputRequestAbortedData.TerminalId, inputRequestAbortedData.ToString() ));
		}
		
		
		/// <summary>
		/// Resets the dialog options, picks the dialog kind, marks the wait as open, notifies the
		/// host and shows the prompt, then blocks. It returns true only when the host left a
		/// non-empty ResponseOnCommand.
		/// </summary>
		private bool SendDialogRequest(InputRequestData requestData, InputRequestType inputType) {
			String info = GetDisplayInfo( requestData.DisplayOutput);
			cbk.DialogOptionsMethods.MyDialogOptions.Clear();
			cbk.DialogOptionsMethods.DialogOptions = DialogOptionsType.NoResponseRequired;
			switch (inputType) {
				case InputRequestType.GENERIC_KEYS:
					cbk.DialogOptionsMethods.DialogOptions = DialogOptionsType.ResponseTextEntry;
					break;
				case InputRequestType.GENERIC_NUMERIC:

					cbk.DialogOptionsMethods.DialogOptions = DialogOptionsType.ResponseTextEntry;
					break;
				case InputRequestType.CONFIRMATION:
					
					cbk.DialogOptionsMethods.DialogOptions = DialogOptionsType.ResponseConfirmation;
					break;
			}
			if (cbk.DialogOptionsMethods.MyDialogOptions.Count>0)
			{
				info = cbk.DialogOptionsMethods.GetActiveResponseOptions;
			}			
			// The answer is cleared and the waiting flag set before the host is notified. A reply
			// given from inside the notification handler is then kept and not wiped out
			// afterwards.
			ResponseOnCommand = "";
			ResponseRequestedOnCommand = -10;
			// The notification is raised synchronously on this thread.
			SendNotifyMessage("", VimEventCommand.WaitOnUserInput);
			cbk.LogAsDisplayInfo(GetDisplayInfo( requestData.DisplayOutput),info);
			WaitForCashierResponse();
			// An empty reply, a cancel, a "no" answer or a timeout all give false.
			return ResponseOnCommand.Length > 0;
		}
		
		
		private String ResponseOnCommand {get;set;}
		
		/// <summary>
		/// A negative value means a dialog is waiting. 0 means cancelled or answered no, 1 means
		/// confirmed and 2 means text was entered.
		/// </summary>
		private int ResponseRequestedOnCommand = 0;
		/// <summary>
		/// Also read by ShowDisplayRequest to decide where terminal display text goes.
		/// </summary>
		public bool IsWaitingForCashierResponse
		{
			get {
				return ResponseRequestedOnCommand <0; 
			}
		}
		
		/// <summary>
		/// Polls every 200 ms for at most 1000 rounds, about 200 seconds. On timeout
		/// ResponseOnCommand stays empty, so the dialog is treated as cancelled.
		/// </summary>
		private void WaitForCashierResponse() {
			int w = 1000;
			while (IsWaitingForCashierResponse && w >0) {
				w--;
				System.Threading.Thread.Sleep(200);
			}
		}
		
		/// <summary>
		/// Ends the wait in WaitForCashierResponse by making ResponseRequestedOnCommand
		/// non-negative. A null reply counts as an empty string.
		/// </summary>
		public void HandleResponseOnRequestCommand(string sInComminResponse) {
			cbk.LogAsStatus(String.Format("********** HandleResponseOnRequestCommand {0} ",sInComminResponse));
			ResponseOnCommand = "";
			if(sInComminResponse != null)
			{
				ResponseOnCommand = sInComminResponse.Trim();
			}
			
			// A reply that starts with "CNL" in any case, such as "cnl", cancels whatever kind of
			// dialog is open.
			if (ResponseOnCommand.StartsWith("CNL",StringComparison.CurrentCultureIgnoreCase))
			{
				ResponseRequestedOnCommand = 0;
				ResponseOnCommand = "";
			}
			else
			{
				ResponseRequestedOnCommand = 2;
				// For text entry the trimmed reply is kept as it is. An empty reply still ends the
				// wait but counts as cancelled.
				if (cbk.DialogOptionsMethods.DialogOptions == DialogOptionsType.ResponseTextEntry)
				{
					return;
				}
				// For confirmation, " 1 " trims to "1" and confirms. Any other reply, such as "0",
				// is cleared and answers NO.
				if (ResponseOnCommand.StartsWith("1",StringComparison.CurrentCultureIgnoreCase))
				{
					ResponseRequestedOnCommand = 1;
				}
				else
				{
					ResponseOnCommand = "";					
					ResponseRequestedOnCommand = 0;
				}
			}
		}	
		
		
		#region Printing text

		private string printline;
		/// <summary>
		/// Draws the whole text on one page in Arial 10 at left 1 and top 8. Because count is 0
		/// when yPos is computed, yPos is just the top margin.
		/// </summary>
		private void pd_PrintPage(object sender, PrintPageEventArgs ev)
		{
			float yPos = 0;
			int count = 0;
			float leftMargin = 1;
			float topMargin = 8;

			Font f = new Font("Arial", 10);
			LogMessage = String.Format("PRINT Size {0} - {1} DPI ", f.Size, f.SizeInPoints );
			LogMessage = String.Format("PRINT Size {0} - {1} DPI ", f.Size, f.SizeInPoints );

			//Calculate the starting position based on the number of lines per page and the font height

			yPos = topMargin + (count * f.GetHeight(ev.Graphics));
			
			//Draw the lines
			
			ev.Graphics.DrawString(printline, f, Brushes.Black, leftMargin, yPos, new StringFormat());
			count++;
			// Printing stops after this page, so text that does not fit on one page is cut off.
			ev.HasMorePages = false;
		}
	
		
		/// <summary>
		/// Exceptions are swallowed, so a printer failure never reaches OnPrintRequest and the
		/// terminal still gets PrintSuccess.
		/// </summary>
		public void Printing(string cprintline)
		{
			try
			{
				// The text is stored in a field before Print, because the page handler reads it
				// from there.
				printline = cprintline;
				PrintDocument pd = new PrintDocument();
				
				pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
				
				this.LogMessage = String.Format("PRINTER {0} ", pd.PrinterSettings.PrinterName);
				pd.PrinterSettings.PrinterName = PrinterName;

				this.LogMessage = String.Format("RECIEPT PRINTER {0} ", pd.PrinterSettings.PrinterName);

				
				// The print document has the default printer's name until the line above replaces
				// it with PrinterName, so the two log lines show the printer before and after the
				// change.
				pd.Print();
				
			}
			catch (Exception)
			{
			}
		}
		#endregion Printing text
	}
	
}
