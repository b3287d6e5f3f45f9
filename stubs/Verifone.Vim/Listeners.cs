// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// What the ECR implements to hear from the VIM and the terminal.
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.Results;

namespace Verifone.Vim.Api.Listeners
{
    public interface IDisplayRequestListener
    {
        void OnDisplayRequest(DisplayRequestData requestData);
    }

    public interface IInputRequestListener
    {
        void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver);
        void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData);
    }

    public interface IPrintRequestListener
    {
        void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver);
    }

    /// <summary>Takes the display, input and print requests of the terminal while it serves the ECR's request.</summary>
    public interface IVimApiListener : IDisplayRequestListener, IInputRequestListener, IPrintRequestListener
    {
    }

    public interface ITerminalConnectListener
    {
        void OnTerminalConnect(TerminalConnectEvent connectEvent);
        void OnTerminalReady(TerminalReadyEvent readyEvent);
    }

    public interface IVimListener
    {
        void OnConnectionChangedEvent(ConnectionChangedEvent connectionChangedEvent);
        void OnCommunicationErrorEvent(CommunicationErrorEvent communicationErrorEvent);
        void OnCardEvent(CardEvent cardEvent);
        void OnTerminalMaintenanceEvent(MaintenanceEvent maintenanceEvent);
        void OnBarcodeScanEvent(BarcodeScanEvent barcodeScanEvent);
        void OnAccountSearchEvent(AccountSearchEvent accountSearchEvent);
        void OnVimError(VimErrorEvent vimErrorEvent);
    }

    public interface ILoginResultListener
    {
        void OnSuccess(LoginResult result);
        void OnFailure(LoginFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    public interface ILogoutResultListener
    {
        void OnSuccess(LogoutResult result);
        void OnFailure(LogoutFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    public interface ITransactionResultListener : IDisplayRequestListener, IInputRequestListener, IPrintRequestListener
    {
        void OnSuccess(TransactionResult result);
        void OnFailure(TransactionFailureResult result);
        void OnTimeout(TimeoutReason timeoutReason);
    }

    public interface IBalanceInquiryResultListener : IDisplayRequestListener, IInputRequestListener, IPrintRequestListener
    {
        void OnSuccess(BalanceInquiryResult result);
        void OnFailure(BalanceInquiryFailureResult result);
        void OnTimeout(TimeoutReason timeoutReason);
    }

    public interface IAdminResultListener : IDisplayRequestListener, IInputRequestListener, IPrintRequestListener
    {
        void OnSuccess(AdminResult adminResult);
        void OnFailure(AdminFailureResult result);
        void OnTimeout(TimeoutReason timeoutReason);
    }

    public interface IReconciliationResultListener : IDisplayRequestListener, IInputRequestListener, IPrintRequestListener
    {
        void OnSuccess(ReconciliationResult result);
        void OnFailure(ReconciliationFailureResult result);
        void OnTimeout(TimeoutReason timeoutReason);
    }
}
