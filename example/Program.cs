/*
 * Turns each line read from a TextReader into one call on an IClassPPTerminal, writes what that
 * call returned, and uses Print to write out whatever arrives through the registered callback. Run
 * splits a line into a command word, the trimmed rest, and the rest's space-separated words.
 * Execute chooses the call by the command word and converts the words with int.Parse, Number or
 * Enum.Parse. Bad numbers, missing words and unknown commands all end in one of four exception
 * types, which Run catches so it can show the usage text and read on. The callback is registered
 * only by "open", and both Run and Print write through one synchronized writer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using RentaTia;

namespace OBRANIA.Example
{
    /// <summary>
    /// A small point-of-sale console: it does the caller's part for OBRANIA, one typed command a call of
    /// IClassPPTerminal, and prints every message that the library's callback brings.
    /// </summary>
    public class Program
    {
        private const string Usage = @"Commands:
  open <settings>                     RegisterTerminal, e.g. open TerminalId=Pos 1;TerminalName=Till 1;Printer=receipts
  pay <amount> <currency code> <ref>  StartMakePayment, a negative amount refunds, e.g. pay 125.50 752 R1
  balance                             StartMakePayment as a balance inquiry
  answer <text>                       SendResponseOnDialogCommand, e.g. answer 1 (yes), answer 0 (no), answer 0010
  cancel                              TryCancelMakePayment
  timeout                             TryStopOngoingProcessAtTimeOut
  settle                              MakeSettle
  command <number> [parameter]        ExecuteCommand / ExecuteCommandWithParam, e.g. command 995 (X report)
  last <message type>                 GetLastMessage, e.g. last LogAsError
  version                             GetVersionNumber
  row <ref> <amount> <quantity> <text>  AddRecieptRow
  close                               CloseTerminal
  quit";

        private readonly IClassPPTerminal terminal = new VIMmain();
        private readonly TextWriter output;
        /// <summary>
        /// Kept in a field so that each "open" registers the same delegate instance, and that
        /// instance stays referenced for as long as this Program lives.
        /// </summary>
        private readonly NativeResponseCallback callback;

        public Program(TextWriter output)
        {
            // Writes from Run and from Print go through one lock, so a callback message is never
            // split by a command's result line.
            this.output = TextWriter.Synchronized(output);
            // A pointer in an int would not hold in a 64-bit process: the delegate is registered instead.
            callback = Print;
        }

        public static void Main()
        {
            new Program(Console.Out).Run(Console.In);
        }

        public void Run(TextReader input)
        {
            output.WriteLine(Usage);
            string line;
            // The loop ends at end of input or at a line that trims to exactly "quit"; "Quit" or
            // "quit now" go on to Execute and get the usage text.
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0) continue;
                // With a limit of 2, "pay 125.50 752 R1" gives "pay" and "125.50 752 R1"; extra
                // spaces after the word are trimmed off rest, and a tab does not separate words.
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string rest = words.Length > 1 ? words[1].Trim() : "";
                // Execute runs before WriteLine, so a failing command prints only the usage; the
                // filter also catches these four types when the terminal call throws them, and any
                // other exception leaves Run.
                try
                {
                    output.WriteLine("{0} returned {1}", words[0], Execute(words[0], rest, rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    output.WriteLine(Usage);
                }
            }
        }

        private object Execute(string command, string rest, string[] args)
        {
            switch (command)
            {
                case "open":
                    // CloseTerminal lets go of the callback: it is registered again before each open.
                    terminal.RegisterCommandCallBack(callback);
                    // The settings go over unsplit, so values with spaces survive, e.g.
                    // "TerminalName=Till 1".
                    return terminal.RegisterTerminal("", 0, 0, rest);
                case "pay":
                    // "pay 125.50 752 R1" passes 125.5, 752 and "R1"; words after the third are
                    // ignored, and fewer than three throw IndexOutOfRangeException.
                    return terminal.StartMakePayment(Number(args[0]), 0, 0, "", int.Parse(args[1]), args[2], "Cashier", 0, "");
                case "balance": return terminal.StartMakePayment(0, 0, 0, "", 752, "", "Cashier", 2, "");
                case "answer": return terminal.SendResponseOnDialogCommand(args[0]);
                case "cancel": return terminal.TryCancelMakePayment();
                case "timeout": return terminal.TryStopOngoingProcessAtTimeOut();
                case "settle": return terminal.MakeSettle("");
                case "command":
                    // "command 995" calls ExecuteCommand(995); "command 995 x y" calls
                    // ExecuteCommandWithParam(995, "x"), since only the second word is used.
                    return args.Length > 1 ? terminal.ExecuteCommandWithParam(int.Parse(args[0]), args[1]) : terminal.ExecuteCommand(int.Parse(args[0]));
                // The name is matched without regard to case, so "logaserror" works too; an
                // unknown name throws ArgumentException.
                case "last": return terminal.GetLastMessage((CBKMessageType)Enum.Parse(typeof(CBKMessageType), args[0], true));
                case "version": return terminal.GetVersionNumber();
                case "row":
                    // "row R1 2.5 3 Cola light" passes "R1", 2.5, 3 and "Cola light"; the text
                    // words are rejoined with single spaces, and exactly three words give empty
                    // text.
                    return terminal.AddRecieptRow(args[0], Number(args[1]), Number(args[2]), 0, 0, "", "", string.Join(" ", args, 3, args.Length - 3), "", "", "", 0, 0);
                case "close": return terminal.CloseTerminal();
                default: throw new ArgumentException(command);
            }
        }

        private static double Number(string text)
        {
            // A decimal point is always read, whatever the machine's culture, so "125.50" is 125.5
            // even where a comma marks decimals.
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private int Print(int command, IntPtr commandPtr, int size)
        {
            var response = Marshal.PtrToStructure<PP_ResponseCommand>(commandPtr);
            // A command number with no CBKMessageType name prints as the number itself.
            output.WriteLine("[{0}] {1}", (CBKMessageType)command, Marshal.PtrToStringBSTR(response.PtrResponseString));
            if (response.SizeDialogOptionsParameter > 0)
            {
                output.WriteLine("  dialog {0}: {1}", response.DialogOptions, Marshal.PtrToStringBSTR(response.PtrDialogOptionsParameterString));
            }
            if (response.PtrMessageStruct != IntPtr.Zero)
            {
                // Boxed once, so that each GetValue reads the same copy; every public field is
                // printed in GetFields order.
                object message = Marshal.PtrToStructure<PP_MessageStruct>(response.PtrMessageStruct);
                foreach (FieldInfo field in typeof(PP_MessageStruct).GetFields())
                {
                    output.WriteLine("  {0}: {1}", field.Name, field.GetValue(message));
                }
            }
            return 1;
        }
    }
}
