/*
 * Receives the outcome of a VIM logout and reports it to the owning VimConnector through
 * LogOutResponse. On success it passes the result with an empty message; on failure or timeout it
 * passes a null result with a formatted message.
 */
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;

namespace OBRANIA
{
    class LogoutVim : ILogoutResultListener //Logout Stuff
    {
        VimConnector vimsession;

        public LogoutVim(VimConnector parent)
        {
            vimsession = parent;
        }

        public void OnSuccess(LogoutResult result)
        {
            vimsession.LogOutResponse(result, "");
        }

        public void OnFailure(LogoutFailureResult result)
        {
            string sMsg = string.Format("Logout Failure ({0}) {1}", result.Error, result.AdditionalReason);
            vimsession.LogOutResponse(null, sMsg);
        }

        public void OnTimeout(TimeoutReason reason)
        {
            string sMsg = string.Format("Logout Timeout ({0}) {1}", reason.TerminalId, reason.EcrId);
            vimsession.LogOutResponse(null, sMsg);
        }
    }
}
