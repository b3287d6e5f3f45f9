/*
 * Drives the example program end to end: it feeds typed commands from a scripted reader and
 * captures everything the program prints. Cashier blocks each ReadLine until the shared Screen
 * text shows an expected piece of output, then returns the next scripted line. Its steps therefore
 * alternate between text to wait for and text to type. Screen locks every write and read because
 * the program writes from other threads while the reader polls it. After Run returns, the test
 * checks the captured output as a whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using OBRANIA.Example;
using Xunit;

namespace OBRANIA.Tests
{
    public class ExampleTests
    {
        /// <summary>What the example prints, read while it is written from the terminal's threads.</summary>
        private class Screen : StringWriter
        {
            /// <summary>
            /// Each override locks the same instance, so ToString never sees a buffer that is only
            /// partly appended.
            /// </summary>
            public override void Write(char value) { lock (this) base.Write(value); }
            public override void Write(char[] buffer, int index, int count) { lock (this) base.Write(buffer, index, count); }
            public override void Write(string value) { lock (this) base.Write(value); }
            public override string ToString() { lock (this) return base.ToString(); }
        }

        /// <summary>Types each line once the screen shows what it waits for, as the cashier would.</summary>
        private class Cashier : TextReader
        {
            private readonly Screen screen;
            private readonly Queue<string> steps;
            /// <summary>
            /// Offset just past the last matched text. Searching from here keeps an earlier match
            /// from satisfying a later wait for the same text, such as the two waits for
            /// "Commands:".
            /// </summary>
            private int seen;

            public Cashier(Screen screen, params string[] steps)
            {
                this.screen = screen;
                this.steps = new Queue<string>(steps);
            }

            public override string ReadLine()
            {
                // Once the script is used up, null reports end of input, as TextReader does.
                if (steps.Count == 0) return null;
                string waitFor = steps.Dequeue();
                // Assert.True throws from inside ReadLine once 20 seconds pass, so a missing
                // prompt fails the test instead of hanging it.
                DateTime end = DateTime.Now.AddSeconds(20);
                int at;
                while ((at = screen.ToString().IndexOf(waitFor, seen, StringComparison.Ordinal)) < 0)
                {
                    Assert.True(DateTime.Now < end, "the screen never showed " + waitFor);
                    Thread.Sleep(50);
                }
                // For example, if "Commands:" is found at offset 40, seen becomes 49, and the next
                // wait for "Commands:" must find a later occurrence.
                seen = at + waitFor.Length;
                // The answer comes 300 ms after the prompt appears, the way a person typing would
                // reply.
                Thread.Sleep(300);
                return steps.Dequeue();
            }
        }

        [Fact]
        public void TypedCommandsOpenPayAnswerReportSettleAndClose()
        {
            // The card the terminal reads, including its signature option, is set through the
            // environment before Program starts. The script's "answer 1" step relies on the
            // SIGNATURE OK? dialog this card produces.
            Environment.SetEnvironmentVariable("VIM_STANDIN_CARD", "VISA 4761739001010010 1000.00 signature");
            Environment.SetEnvironmentVariable("VIM_STANDIN_CARD_DELAY_MS", "50");
            var screen = new Screen();
            // A fresh GUID folder under the temp path gives each run its own log location.
            string logPath = Path.Combine(Path.GetTempPath(), "obrania-tests", Guid.NewGuid().ToString("N"));

            // Steps pair a wait with a typed line. The session opens, pays with the signature
            // answered yes, and runs command 995. It then settles and sends two lines that are
            // each followed by a wait for the command list. Finally it closes, reopens and closes
            // again.
            new Program(screen).Run(new Cashier(screen,
                "quit", "open LogPath=" + logPath + ";TerminalId=Pos 1;TerminalName=Till 1",
                "401-201-337 TerminalOpen", "pay 100 752 R1",
                "dialog ResponseConfirmation: SIGNATURE OK?", "answer 1",
                "ResponseAmount: 100", "command 995",
                "PURCHASES 1 SEK 100.00", "settle",
                "Y RAPPORT", "pay 100",
                "Commands:", "command 99999999999",
                "Commands:", "close",
                "close returned 1", "open LogPath=" + logPath + ";TerminalId=Pos 1;TerminalName=Till 1",
                "401-201-337 TerminalOpen", "close"));

            string shown = screen.ToString();
            Assert.Contains("ResponseAID: A0000000031010", shown);
            Assert.Contains("ResponseCustReceiptTxt: SETTLE", shown);
            Assert.Contains("close returned 1", shown);
            // Splitting yields one more piece than there are matches, so Length - 1 == 2 means
            // both opens reported success.
            Assert.Equal(2, shown.Split(new[] { "open returned 1" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("returned -3", shown);
        }
    }
}
