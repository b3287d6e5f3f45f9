// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// The events that the VIM and the terminal raise to the listeners.
using System;

namespace Verifone.Vim.Api.Events
{
    public enum ConnectionChangedEventType { CONNECTED, DISCONNECTED }

    public class TerminalConnectEvent
    {
        internal TerminalConnectEvent(TerminalInformation information)
        {
            TerminalInformation = information;
        }

        public TerminalInformation TerminalInformation { get; }
        internal bool Accepted { get; private set; }

        public void AcceptTerminal()
        {
            Accepted = true;
        }
    }

    public class TerminalReadyEvent
    {
        public Terminal Terminal { get; internal set; }
    }

    public class ConnectionChangedEvent
    {
        public string TerminalId { get; internal set; }
        public ConnectionChangedEventType Type { get; internal set; }
    }

    public class CardEvent
    {
        public string TerminalId { get; internal set; }
        public string Type { get; internal set; }
    }

    public class VimErrorEvent
    {
        public string ErrorMessage { get; internal set; }
        public Exception Exception { get; internal set; }
    }

    // Named by IVimListener; the simulated terminal has no link, peripheral, scanner or customer search that raises them.
    public class CommunicationErrorEvent
    {
        public string TerminalId { get; internal set; }
        public string Type { get; internal set; }
    }

    public class MaintenanceEvent
    {
        public string TerminalId { get; internal set; }
        public string Type { get; internal set; }
    }

    public class BarcodeScanEvent
    {
        public string TerminalId { get; internal set; }
        public string Barcode { get; internal set; }
    }

    public class AccountSearchEvent
    {
        public string TerminalId { get; internal set; }
        public string AccountSearchCriteria { get; internal set; }
    }
}
