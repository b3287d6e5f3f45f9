/*
 * Checks that opening the terminal logs in and closing it logs out, with both requests written to
 * vim.log. It also checks how RegisterTerminal refuses a terminal that has no callback or no
 * usable log path.
 */
using System.IO;
using RentaTia;
using Xunit;

namespace OBRANIA.Tests
{
    public class TerminalTests
    {
        [Fact]
        public void RegisterTerminalOpensTheTerminalAndCloseTerminalLogsOut()
        {
            using (var caller = new Caller())
            {
                // The TerminalId and TerminalName given here appear in the Login request line in
                // vim.log.
                PP_MessageStruct opened = caller.Open("TerminalId=Pos 7;TerminalName=Till 3");

                Assert.Equal(1, opened.ResponseStatus);
                Assert.Equal("401-201-337", opened.ResponseReference);
                Assert.Contains("401-201-337 TerminalOpen", opened.ResponseMessage);
                Assert.Equal(1, caller.Terminal.CloseTerminal());
                // The test waits for the logout status before reading vim.log, so it can check the
                // logout request there.
                caller.WaitFor(m => m.Type == CBKMessageType.LogAsStatus && m.Text.Contains("Logout Status") && m.Text.Contains("Pos 7 from 80000001"));
                string log = File.ReadAllText(Path.Combine(caller.LogPath, "vim.log"));
                Assert.Contains("request Login Pos 7 OBRANIA Till 3", log);
                Assert.Contains("request Logout Pos 7", log);
            }
        }

        [Fact]
        public void RegisterTerminalWithoutCallbackOrUsableLogPathIsRefused()
        {
            IClassPPTerminal terminal = new VIMmain();

            // A bare VIMmain that was never given a callback refuses registration with -3.
            Assert.Equal(-3, terminal.RegisterTerminal("", 0, 0, "TerminalId=Pos 7"));
            using (var caller = new Caller())
            {
                // Path.GetTempFileName creates a file, so no log folder can be made beneath it.
                // RegisterTerminal then returns -5 and reports "Invalid log location" as an error.
                Assert.Equal(-5, caller.Terminal.RegisterTerminal("", 0, 0, "LogPath=" + Path.Combine(Path.GetTempFileName(), "logs")));
                caller.WaitFor(m => m.Type == CBKMessageType.LogAsError && m.Text.Contains("Unable to configure VIM Invalid log location"));
            }
        }
    }
}
