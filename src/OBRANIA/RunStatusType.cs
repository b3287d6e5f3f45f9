/*
 * Declares the connection run states, the notification command codes and the delegate that carries
 * a message with its command. VIMmain compares the run states with < and >=, so their declaration
 * order matters.
 */
namespace OBRANIA
{
    /// <summary>
    /// Run state of the terminal connection
    /// </summary>
    internal enum RunStatusType
    {
        NoConnection,
        RequestOpenTerminal,
        TerminalOpen,
        RequestLogin,
        RequestAdminCommand,
        RequestSettle,
        PrintRequest,
        PayInProgress
    }

    internal enum VimEventCommand
    {
        NotSpecified = 0,
        WaitOnUserInput = 10,
        ContinueWithReconciliation = 99
    }

    internal delegate void NotifyMessageEventHandler(string message, VimEventCommand command);
}
