/*
 * Checks the X report, settlement and the states in which report calls are refused. A report
 * command returns 1 at once; the report then arrives as the next response, with its text in
 * ResponseCustReceiptTxt.
 */
using RentaTia;
using Xunit;

namespace OBRANIA.Tests
{
    public class ReportTests
    {
        [Fact]
        public void XReportHoldsTheTotalsOfTheBatch()
        {
            using (var caller = new Caller())
            {
                caller.Open();
                caller.Pay(100);
                caller.Pay(200.25);
                caller.Pay(-50);

                Assert.Equal(1, caller.Terminal.ExecuteCommand((int)ExecuteCommand.GenerateXReport));

                PP_MessageStruct report = caller.Response();
                Assert.Equal(1, report.ResponseStatus);
                // Worked totals: purchases 100 + 200.25 = 300.25 over 2, refunds 50 over 1, and
                // net 300.25 - 50 = 250.25.
                Assert.Equal("TERMINAL 80000001 BATCH 1\nPURCHASES 2 SEK 300.25\nREFUNDS 1 SEK 50.00\nNET SEK 250.25\n", report.ResponseCustReceiptTxt);
            }
        }

        [Fact]
        public void SettleReportsAndClosesTheBatch()
        {
            using (var caller = new Caller())
            {
                caller.Open();
                caller.Pay(80);

                Assert.Equal(1, caller.Terminal.MakeSettle(""));

                PP_MessageStruct settled = caller.Response();
                Assert.Equal(1, settled.ResponseStatus);
                // The settle receipt embeds the Y RAPPORT for batch 1, holding the single 80.00
                // purchase.
                Assert.StartsWith("SETTLE\nREF-NR. \t 1 - 80000001", settled.ResponseCustReceiptTxt);
                Assert.Contains("Y RAPPORT\nTERMINAL 80000001 BATCH 1\nPURCHASES 1 SEK 80.00\n", settled.ResponseCustReceiptTxt);
                // After settling, the extended report shows batch 2 with zero totals, so settling
                // closed batch 1.
                Assert.Equal(1, caller.Terminal.ExecuteCommandWithParam((int)ExecuteCommand.GenerateExtendedSettleReport, ""));
                Assert.Contains("BATCH 2\nPURCHASES 0 SEK 0.00\nREFUNDS 0 SEK 0.00\nNET SEK 0.00", caller.Response().ResponseCustReceiptTxt);
            }
        }

        [Fact]
        public void ReportCallsNeedAKnownCommandAndAnIdleOpenTerminal()
        {
            using (var caller = new Caller(cardDelayMs: 10000))
            {
                // Before Open, both report and settle calls return -1.
                Assert.Equal(-1, caller.Terminal.ExecuteCommand((int)ExecuteCommand.GenerateXReport));
                Assert.Equal(-1, caller.Terminal.MakeSettle(""));
                caller.Open();

                // An unknown command number returns -3, and the error text is kept for
                // GetLastMessage.
                Assert.Equal(-3, caller.Terminal.ExecuteCommand(123));
                Assert.Equal("COMMAND NOT 123 SUPPORTED", caller.Terminal.GetLastMessage(CBKMessageType.LogAsError));
                caller.StartPayment(10);
                // Settling while a payment runs returns -2.
                Assert.Equal(-2, caller.Terminal.MakeSettle(""));
                caller.WaitFor(m => m.Type == CBKMessageType.LogToDisplay && m.Text.Contains("PRESENT CARD"));
                // Cancelling and taking the response ends the running payment before the Caller is
                // disposed.
                caller.Terminal.TryCancelMakePayment();
                caller.Response();
            }
        }
    }
}
