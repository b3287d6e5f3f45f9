// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// The VIM itself: it connects the simulated terminal and hands the ECR the terminal's API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Verifone.Vim.Api.Configuration;
using Verifone.Vim.Api.DeviceRequests;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Requests;
using Verifone.Vim.Api.Services;

namespace Verifone.Vim.Api
{
    public interface IVim
    {
        void SetTerminalConnectListener(ITerminalConnectListener listener);
        void AddVimListener(IVimListener listener);
        void Initialise();
        void UnInitialise();
    }

    /// <summary>The requests to a terminal: each returns at once, its result comes later from the terminal's thread.</summary>
    public interface IVimApi
    {
        void Login(LoginParameters parameters, ILoginResultListener listener);
        void Logout(LogoutParameters parameters, ILogoutResultListener listener);
        void StartTransaction(TransactionParameters parameters, ITransactionResultListener listener);
        void StartBalanceInquiry(BalanceInquiryParameters parameters, IBalanceInquiryResultListener listener);
        void StartAdmin(AdminParameters parameters, IAdminResultListener listener);
        void StartReconciliation(ReconciliationParameters parameters, IReconciliationResultListener listener);
        void Abort(AbortParameters parameters);
    }

    public static class VimFactory
    {
        /// <summary>A log location that can't be made is a configuration error.</summary>
        public static IVim CreateVim(VimConfig config)
        {
            try
            {
                return new Vim(config);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new VimConfigException("Invalid log location " + config.LogLocation + ": " + e.Message);
            }
        }
    }

    public class TerminalInformation
    {
        internal TerminalInformation(string serialNumber, string protocolVersion)
        {
            SerialNumber = serialNumber;
            ProtocolVersion = protocolVersion;
        }

        public string SerialNumber { get; }
        public string ProtocolVersion { get; }

        public override string ToString()
        {
            return "Serial number " + SerialNumber + ", protocol " + ProtocolVersion;
        }
    }

    public class Terminal
    {
        private readonly SimulatedTerminal terminal;
        private readonly VimLog log;

        internal Terminal(SimulatedTerminal terminal, VimLog log)
        {
            this.terminal = terminal;
            this.log = log;
        }

        public TerminalInformation TerminalInformation { get { return terminal.Information; } }

        public IVimApi GetVimApi(IVimApiListener listener)
        {
            return new VimApi(terminal, new DeviceRequestSender(listener, log), log);
        }
    }

    internal class Vim : IVim
    {
        private readonly VimConfig config;
        private readonly VimLog log;
        private readonly List<IVimListener> listeners = new List<IVimListener>();
        private ITerminalConnectListener connectListener;
        private SimulatedTerminal terminal;

        internal Vim(VimConfig config)
        {
            this.config = config;
            log = new VimLog(config.LogLocation, config.LogLevel.ToString());
        }

        public void SetTerminalConnectListener(ITerminalConnectListener listener) { connectListener = listener; }

        public void AddVimListener(IVimListener listener) { listeners.Add(listener); }

        /// <summary>Reads the simulated card and lets the terminal connect on a thread of its own.</summary>
        public void Initialise()
        {
            log.Write("Initialise");
            string delay = Environment.GetEnvironmentVariable("VIM_STANDIN_CARD_DELAY_MS");
            terminal = new SimulatedTerminal(SimulatedCard.FromEnvironment(), string.IsNullOrEmpty(delay) ? 1000 : int.Parse(delay),
                config.DefaultCurrency, log, listeners);
            new Thread(Connect) { IsBackground = true, Name = "VIM terminal connect" }.Start();
        }

        private void Connect()
        {
            try
            {
                var connectEvent = new TerminalConnectEvent(terminal.Information);
                log.Write("terminal connects: " + terminal.Information);
                connectListener.OnTerminalConnect(connectEvent);
                if (!connectEvent.Accepted)
                {
                    log.Write("terminal not accepted");
                    terminal.Stop();
                    return;
                }
                ConnectionChanged(ConnectionChangedEventType.CONNECTED);
                connectListener.OnTerminalReady(new TerminalReadyEvent { Terminal = new Terminal(terminal, log) });
            }
            catch (Exception e)
            {
                terminal.Error(e);
            }
        }

        public void UnInitialise()
        {
            log.Write("UnInitialise");
            if (terminal != null)
            {
                terminal.Stop();
                ConnectionChanged(ConnectionChangedEventType.DISCONNECTED);
            }
        }

        private void ConnectionChanged(ConnectionChangedEventType type)
        {
            log.Write("connection " + type);
            foreach (IVimListener listener in listeners)
            {
                listener.OnConnectionChangedEvent(new ConnectionChangedEvent { TerminalId = SimulatedTerminal.TerminalId, Type = type });
            }
        }
    }
}

namespace Verifone.Vim.Api.Requests
{
    /// <summary>The terminal's API for one ECR listener: logs each request and queues it for the terminal's thread.</summary>
    internal class VimApi : IVimApi
    {
        private readonly SimulatedTerminal terminal;
        private readonly DeviceRequestSender device;
        private readonly VimLog log;

        internal VimApi(SimulatedTerminal terminal, DeviceRequestSender device, VimLog log)
        {
            this.terminal = terminal;
            this.device = device;
            this.log = log;
        }

        public void Login(LoginParameters parameters, ILoginResultListener listener)
        {
            terminal.Enqueue("Login " + parameters.EcrId + " " + parameters.SoftwareName + " " + parameters.EcrSerial + " " + parameters.Language,
                () => terminal.Login(parameters, listener));
        }

        public void Logout(LogoutParameters parameters, ILogoutResultListener listener)
        {
            terminal.Enqueue("Logout " + parameters.EcrId, () => terminal.Logout(parameters, listener));
        }

        public void StartTransaction(TransactionParameters parameters, ITransactionResultListener listener)
        {
            terminal.Enqueue("StartTransaction " + parameters.TransactionType + " " + parameters.Amount + " " + parameters.EcrTransactionId,
                () => terminal.Transaction(parameters, listener, device));
        }

        public void StartBalanceInquiry(BalanceInquiryParameters parameters, IBalanceInquiryResultListener listener)
        {
            terminal.Enqueue("StartBalanceInquiry " + parameters.EcrId, () => terminal.BalanceInquiry(parameters, listener, device));
        }

        public void StartAdmin(AdminParameters parameters, IAdminResultListener listener)
        {
            terminal.Enqueue("StartAdmin " + parameters.ServiceIdentification, () => terminal.Admin(parameters, listener, device));
        }

        public void StartReconciliation(ReconciliationParameters parameters, IReconciliationResultListener listener)
        {
            terminal.Enqueue("StartReconciliation " + parameters.ReconciliationType, () => terminal.Reconciliation(parameters, listener, device));
        }

        public void Abort(AbortParameters parameters)
        {
            log.Write("request Abort " + parameters.EcrId);
            terminal.Abort();
        }
    }
}
