/*
 * Relays the outcome of a balance inquiry from the Verifone VIM API to the VimConnector passed in
 * at construction. Success hands over the result with an empty message, while failure and timeout
 * hand over null plus a formatted text, so the connector distinguishes them by which argument
 * carries data. Display, input, aborted-input and print callbacks raised by the terminal during
 * the inquiry go straight to the connector methods of the same names.
 */
using System;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;


namespace OBRANIA
{
    class VimBalanceInquiry : IBalanceInquiryResultListener
    {
        /// <summary>
        /// This is the only state, and each callback uses it without a null check, so a null parent
        /// fails on the first callback.
        /// </summary>
        private VimConnector vimsession = null;

        public VimBalanceInquiry(VimConnector parent)
        {
            vimsession = parent;
        }

        public void OnSuccess(BalanceInquiryResult result)
        {
            vimsession.BalanceInquiryResponse(result, "");
        }

        public void OnFailure(BalanceInquiryFailureResult result)
        {
            // The error goes in parentheses, followed by the additional reason.
            string value = String.Format("BalanceInquiry Failure ({0}) {1}",
               result.Error, result.AdditionalReason);
            vimsession.BalanceInquiryResponse(null, value);
        }

        public void OnTimeout(TimeoutReason timeoutReason)
        {
            // Puts the terminal id in parentheses, followed by the ECR id, and passes a null
            // result just as the failure path does.
            string value = String.Format("Reconciliation Timeout ({0}) {1}",
               timeoutReason.TerminalId,
               timeoutReason.EcrId);
            vimsession.BalanceInquiryResponse(null, value);
        }

        public void OnDisplayRequest(DisplayRequestData displayRequestData)
        {
            vimsession.OnDisplayRequest(displayRequestData);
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
