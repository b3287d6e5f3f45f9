/*
 * Receives the outcome of a VIM login and reports it to the owning VimConnector through
 * LoginResponse. On success it passes the result with an empty message; on failure or timeout it
 * passes a null result with a readable message.
 */
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;

namespace OBRANIA
{
    class LoginVim : ILoginResultListener //Login Stuff
    {
        VimConnector vimsession;

        public LoginVim(VimConnector parent)
        {
            vimsession = parent;
        }

        public void OnSuccess(LoginResult result)
        {
            vimsession.LoginResponse(result, "");
        }

        public void OnFailure(LoginFailureResult result)
        {
            string sMsg = string.Format("Login Failure ({0}) {1}", result.Error, result.AdditionalReason);

            vimsession.LoginResponse(null, sMsg);
        }

        public void OnTimeout(TimeoutReason reason)
        {
            string sMsg = string.Format("Login Timeout ({0}) {1}", reason.TerminalId, reason.EcrId);
            vimsession.LoginResponse(null, sMsg);
        }

    }
}
