// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// The display, input and print requests that the terminal sends to the ECR, and the sender that routes them.
using System.Collections.Generic;
using System.Threading;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Content;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Services;

namespace Verifone.Vim.Api.DeviceRequests.Display
{
    public enum DisplayFormatType { PLAIN_TEXT }

    public class DisplayContent
    {
        public DisplayFormatType? Format { get; internal set; }
        public ContentText Text { get; internal set; }
    }

    public class DisplayOutput
    {
        public DeviceType DeviceType { get; internal set; }
        public DisplayContent Content { get; internal set; }
    }

    public class DisplayRequestData
    {
        public List<DisplayOutput> DisplayOutput { get; internal set; }
    }
}

namespace Verifone.Vim.Api.DeviceRequests.Input
{
    public enum InputRequestType { GENERIC_KEYS, GENERIC_NUMERIC, CONFIRMATION, MENU_SELECT, INFORMATION }

    public enum ConfirmType { YES, NO }

    public interface IInputReceiver
    {
        void InputText(string text);
        void InputCancel();
        void InputConfirmation(ConfirmType confirmType);
    }

    public class InputRequestData
    {
        public InputRequestType InputType { get; internal set; }
        public string TerminalId { get; internal set; }
        public DeviceType DeviceType { get; internal set; }
        public string DefaultInputString { get; internal set; }
        public int? TimeoutInSeconds { get; internal set; }
        public int? MinLength { get; internal set; }
        public int? MaxLength { get; internal set; }
        public DisplayOutput DisplayOutput { get; internal set; }
    }

    public class InputRequestAbortedData
    {
        public string TerminalId { get; internal set; }
    }
}

namespace Verifone.Vim.Api.DeviceRequests.Print
{
    public enum PrintFormatType { PLAIN_TEXT }

    public class PrintContent
    {
        public PrintFormatType? Format { get; internal set; }
        public ContentText Text { get; internal set; }
    }

    public class PrintRequestData
    {
        public DocumentType DocumentType { get; internal set; }
        public PrintContent Content { get; internal set; }
    }

    public interface IPrintReceiver
    {
        void PrintSuccess();
    }
}

namespace Verifone.Vim.Api.DeviceRequests
{
    /// <summary>
    /// Sends the terminal's device requests to the listener of the request being served where it takes
    /// them, else to the IVimApiListener given to Terminal.GetVimApi, and waits for the ECR's input.
    /// </summary>
    internal class DeviceRequestSender
    {
        private readonly IVimApiListener apiListener;
        private readonly VimLog log;

        internal DeviceRequestSender(IVimApiListener apiListener, VimLog log)
        {
            this.apiListener = apiListener;
            this.log = log;
        }

        internal void Display(object requestListener, string text)
        {
            log.Write("display " + text.Replace("\n", " / "));
            var data = new DisplayRequestData { DisplayOutput = new List<DisplayOutput> { Output(text) } };
            (requestListener as IDisplayRequestListener ?? apiListener).OnDisplayRequest(data);
        }

        internal void Print(object requestListener, DocumentType documentType, string text)
        {
            log.Write("print " + documentType);
            var content = new PrintContent { Format = PrintFormatType.PLAIN_TEXT, Text = new ContentText(text) };
            var receiver = new PrintReceiver();
            (requestListener as IPrintRequestListener ?? apiListener).OnPrintRequest(new PrintRequestData { DocumentType = documentType, Content = content }, receiver);
            log.Write(receiver.Printed ? "printed" : "print not confirmed");
        }

        /// <summary>Asks the ECR for input; an answer that does not come in time aborts the request and counts as a cancel.</summary>
        internal InputReceiver Input(object requestListener, InputRequestType type, string prompt, int? length, int timeoutInSeconds)
        {
            log.Write("input " + type + " " + prompt);
            var data = new InputRequestData
            {
                InputType = type, TerminalId = SimulatedTerminal.TerminalId, DeviceType = DeviceType.CASHIER_KEYBOARD, DefaultInputString = "",
                TimeoutInSeconds = timeoutInSeconds, MinLength = length, MaxLength = length, DisplayOutput = Output(prompt)
            };
            var listener = requestListener as IInputRequestListener ?? apiListener;
            var receiver = new InputReceiver();
            listener.OnInputRequest(data, receiver);
            if (!receiver.Answered.Wait(timeoutInSeconds * 1000))
            {
                receiver.InputCancel();
                listener.OnInputRequestAborted(new InputRequestAbortedData { TerminalId = SimulatedTerminal.TerminalId });
            }
            log.Write("input answer " + (receiver.Confirmation?.ToString() ?? receiver.Text ?? "cancel"));
            return receiver;
        }

        private static DisplayOutput Output(string text)
        {
            var content = new DisplayContent { Format = DisplayFormatType.PLAIN_TEXT, Text = new ContentText(text) };
            return new DisplayOutput { DeviceType = DeviceType.CASHIER_DISPLAY, Content = content };
        }
    }

    /// <summary>The ECR's answer to one input request: the first answer counts.</summary>
    internal class InputReceiver : IInputReceiver
    {
        internal readonly ManualResetEventSlim Answered = new ManualResetEventSlim();
        internal string Text { get; private set; }
        internal ConfirmType? Confirmation { get; private set; }

        public void InputText(string text) { Answer(text, null); }
        public void InputCancel() { Answer(null, null); }
        public void InputConfirmation(ConfirmType confirmType) { Answer(null, confirmType); }

        private void Answer(string text, ConfirmType? confirmation)
        {
            lock (Answered)
            {
                if (Answered.IsSet) return;
                Text = text;
                Confirmation = confirmation;
                Answered.Set();
            }
        }
    }

    internal class PrintReceiver : IPrintReceiver
    {
        internal bool Printed { get; private set; }

        public void PrintSuccess() { Printed = true; }
    }
}
