/*
 * Listens for one payment transaction and forwards everything to the owning VimConnector: the
 * final result, and the display, input and print requests the terminal raises while the payment
 * runs. A failure is passed on as the TransactionFailureResult itself with an empty message. A
 * timeout sends a null result with a message naming the terminal and ECR ids.
 */
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;

namespace OBRANIA
{
    class VimPayment : ITransactionResultListener, IInputRequestListener, IDisplayRequestListener, IPrintRequestListener
    {
        private VimConnector vimsession;
        public VimPayment(VimConnector parent)
        {
            vimsession = parent;
        }
        public void OnSuccess(TransactionResult result)
        {
            vimsession.PaymentResponse(result);
        }

        /// <summary>
        /// The failure object is forwarded as is with an empty message, in contrast to OnTimeout,
        /// which has no result object to pass.
        /// </summary>
        public void OnFailure(TransactionFailureResult result)
        {
            vimsession.PaymentFailure(result, "");
        }

        public void OnTimeout(TimeoutReason timeoutReason)
        {
            string sMsg = string.Format("Payment Timeout ({0}) {1}", timeoutReason.TerminalId, timeoutReason.EcrId);
            vimsession.PaymentFailure(null, sMsg);
        }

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
