/*
 * Listens for a reconciliation request and forwards its outcome, plus the terminal's display,
 * input and print requests, to the owning VimConnector. Success passes the ReconciliationResult
 * with an empty message. Failure and timeout both pass null together with formatted text, so a
 * null result always comes with a non-empty message.
 */
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;

namespace OBRANIA
{
    class VimReconciliation : IReconciliationResultListener, IInputRequestListener, IDisplayRequestListener, IPrintRequestListener
    {
        private VimConnector vimsession;
        public VimReconciliation(VimConnector parent)
        {
            vimsession = parent;
        }
        public void OnSuccess(ReconciliationResult result)
        {
            vimsession.ReconciliationResponse(result, "");
        }

        public void OnFailure(ReconciliationFailureResult result)
        {
            string sMsg = string.Format("Reconciliation Failure ({0}) {1}", result.Error, result.AdditionalReason);
            vimsession.ReconciliationResponse(null, sMsg);
        }

        public void OnTimeout(TimeoutReason timeoutReason)
        {
            string sMsg = string.Format("Reconciliation Timeout ({0}) {1}", timeoutReason.TerminalId, timeoutReason.EcrId);
            vimsession.ReconciliationResponse(null, sMsg);
        }

        /// <summary>
        /// Device requests go straight to the same connector handlers that VimPayment uses.
        /// </summary>
        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            vimsession.OnDisplayRequest(requestData);
        }

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
            vimsession.OnInputRequest(requestData, inputReceiver);
        }

        public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
        {
            vimsession.OnInputRequestAborted(inputRequestAbortedData);
        }

        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            vimsession.OnPrintRequest(requestData, printReceiver);
        }
    }
}
