/*
 * Drives the payment terminal from the point-of-sale side in tests. The constructor chooses the
 * simulated card through environment variables and registers Receive as the callback, Open
 * registers the terminal, and payments and dialogs are then awaited through WaitFor. Receive
 * appends each message to a list under that list's lock and pulses any waiter, while WaitFor scans
 * the same list from a shared read position. Environment variables are process-wide, which is why
 * the assembly turns off test parallelization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using RentaTia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBRANIA.Tests
{
    /// <summary>One message that reached the caller's callback.</summary>
    public class Message
    {
        public CBKMessageType Type;
        public string Text;
        public DialogOptionsType DialogOptions;
        public string Options;
        public PP_MessageStruct Response;
    }

    /// <summary>The point-of-sale program's side: a VIMmain with a registered callback that keeps every message it gets.</summary>
    public sealed class Caller : IDisposable
    {
        public readonly IClassPPTerminal Terminal = new VIMmain();
        public readonly string LogPath = Path.Combine(Path.GetTempPath(), "obrania-tests", Guid.NewGuid().ToString("N"));
        private readonly List<Message> messages = new List<Message>();
        private readonly NativeResponseCallback callback;
        private int read;

        public Caller(string card = null, int cardDelayMs = 50)
        {
            // A null card removes the variable, so SimulatedCard.FromEnvironment falls back to its
            // default card.
            Environment.SetEnvironmentVariable("VIM_STANDIN_CARD", card);
            Environment.SetEnvironmentVariable("VIM_STANDIN_CARD_DELAY_MS", cardDelayMs.ToString());
            // The delegate is held in a field so it stays reachable for as long as this Caller
            // does.
            callback = Receive;
            Terminal.RegisterCommandCallBack(callback);
        }

        private int Receive(int command, IntPtr commandPtr, int size)
        {
            var command_ = Marshal.PtrToStructure<PP_ResponseCommand>(commandPtr);
            var message = new Message
            {
                Type = (CBKMessageType)command,
                Text = Marshal.PtrToStringBSTR(command_.PtrResponseString),
                DialogOptions = command_.DialogOptions,
                Options = Marshal.PtrToStringBSTR(command_.PtrDialogOptionsParameterString)
            };
            // Only some messages carry a message struct; for the rest, Response keeps its default
            // value.
            if (command_.PtrMessageStruct != IntPtr.Zero)
            {
                message.Response = Marshal.PtrToStructure<PP_MessageStruct>(command_.PtrMessageStruct);
            }
            lock (messages)
            {
                messages.Add(message);
                // Wakes a WaitFor that is sleeping on this lock.
                Monitor.PulseAll(messages);
            }
            return 1;
        }

        /// <summary>The next message, after those already read, that matches.</summary>
        public Message WaitFor(Func<Message, bool> match)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            lock (messages)
            {
                while (true)
                {
                    // The read position persists across calls and also moves past messages that
                    // did not match, so a later WaitFor never sees them. For example, with
                    // messages [display, dialog, response] and a matcher for responses, read ends
                    // at 3 and the dialog is gone.
                    for (; read < messages.Count; read++)
                    {
                        if (match(messages[read]))
                        {
                            return messages[read++];
                        }
                    }
                    // The 20-second limit is checked only between waits, so a failure comes up to
                    // about 200 ms late. Monitor.Wait releases the lock, so Receive can add
                    // messages in the meantime.
                    Assert.True(DateTime.Now < end, "no such message came");
                    Monitor.Wait(messages, 200);
                }
            }
        }

        /// <summary>The next response on a command; the terminal's work is over shortly after it.</summary>
        public PP_MessageStruct Response()
        {
            Message message = WaitFor(m => m.Type == CBKMessageType.ResponseOnCommand);
            Thread.Sleep(200);
            return message.Response;
        }

        public Message Dialog()
        {
            return WaitFor(m => m.Type == CBKMessageType.LogToDisplay && m.DialogOptions != DialogOptionsType.NoResponseRequired);
        }

        public PP_MessageStruct Open(string settings = "")
        {
            // LogPath is unique for each Caller, so each test's logs stay apart, and the caller's
            // settings follow it in the same string.
            Assert.Equal(1, Terminal.RegisterTerminal("", 0, 0, "LogPath=" + LogPath + ";" + settings));
            return Response();
        }

        /// <summary>Starts a payment (a balance inquiry for 0) without waiting for its response.</summary>
        public void StartPayment(double amount, string reference = "R1")
        {
            Assert.Equal(1, Terminal.StartMakePayment(amount, 0, 0, "SEK", 752, reference, "Cashier", 0, ""));
        }

        public PP_MessageStruct Pay(double amount, string reference = "R1")
        {
            StartPayment(amount, reference);
            return Response();
        }

        public void Dispose()
        {
            Terminal.CloseTerminal();
        }
    }
}
