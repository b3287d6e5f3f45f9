/*
 * Receives the outcome of an admin request from the Verifone VIM API and hands it back to the
 * VimConnector passed in at construction, which is the only state kept. Success passes the result
 * with an empty message, while failure and timeout pass null with a formatted text, so the
 * connector tells the cases apart by which argument is set. Display, input, aborted-input and
 * print callbacks raised by the terminal during the request are forwarded to the connector.
 */
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;

namespace OBRANIA
{
    class VIMadmin : IAdminResultListener
    {
        /// <summary>
        /// Set once by the constructor and dereferenced by every callback without a null check, so
        /// a null parent fails on the first callback.
        /// </summary>
        private VimConnector vimsession = null;

        public VIMadmin(VimConnector parent)
        {
            vimsession = parent;
        }

        public void OnSuccess(AdminResult adminResult)
        {
            vimsession.AdminResponse(adminResult, "");
        }

        public void OnFailure(AdminFailureResult result)
        {
            // Produces text shaped as "<service> Fail <error> - <reason>".
            string fresult = string.Format("{0} Fail {1} - {2}",
               result.ServiceIdentification,
               result.Error,
               result.AdditionalReason);
            vimsession.AdminResponse(null, fresult);
        }

        public void OnTimeout(TimeoutReason timeoutReason)
        {
            string result = string.Format("Admin Timeout ({0}) {1}",
               timeoutReason.TerminalId,
               timeoutReason.EcrId);
            vimsession.AdminResponse(null, result);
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
            // Print output goes to OnPrintRequestSaveResult rather than to the OnPrintRequest used
            // by the balance inquiry listener.
            vimsession.OnPrintRequestSaveResult(requestData, printReceiver);
        }
    }
} 
