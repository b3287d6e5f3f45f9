/*
 * Exercises payments against the terminal through the Caller helper: purchases, refunds given as
 * negative amounts, a balance query given as amount 0, card-holder dialogs, cancelling and
 * stopping, and calls made in the wrong state. A test builds a Caller, optionally with a card
 * description or card delay, and opens the terminal. Pay runs a whole payment and returns its
 * response. StartPayment is followed by Dialog, WaitFor and Response to step through a flow and
 * act midway. The using block disposes the Caller when each test ends.
 */
using RentaTia;
using Xunit;

namespace OBRANIA.Tests
{
    public class PaymentTests
    {
        [Fact]
        public void PurchaseIsApprovedThenRefunded()
        {
            using (var caller = new Caller())
            {
                caller.Open();

                // With the default Caller card, the response carries the VISA card type, its AID
                // and a masked number. The customer receipt has no merchant copy, while the store
                // receipt begins with one.
                PP_MessageStruct purchase = caller.Pay(125.50);
                Assert.Equal(1, purchase.ResponseStatus);
                Assert.Equal(125.50, purchase.ResponseAmount);
                Assert.Equal("VISA", purchase.ResponseCardType);
                Assert.Equal("A0000000031010", purchase.ResponseAID);
                Assert.Contains("SEK 125.50", purchase.ResponseCustReceiptTxt);
                Assert.Contains("476173******0010", purchase.ResponseCustReceiptTxt);
                Assert.DoesNotContain("MERCHANT COPY", purchase.ResponseCustReceiptTxt);
                Assert.StartsWith("MERCHANT COPY\nPURCHASE\n", purchase.ResponseStoreReceiptTxt);

                // A negative amount runs a refund, and the response reports it as the positive 25.
                PP_MessageStruct refund = caller.Pay(-25);
                Assert.Equal(1, refund.ResponseStatus);
                Assert.Equal(25, refund.ResponseAmount);
                Assert.Contains("REFUND", refund.ResponseCustReceiptTxt);
            }
        }

        [Fact]
        public void PurchaseAboveTheFundsIsDeclined()
        {
            // This card holds 50.00, so 50.01 is declined while exactly 50.00 is then approved:
            // the funds limit is inclusive.
            using (var caller = new Caller("MASTERCARD 5413330089010434 50.00"))
            {
                caller.Open();

                PP_MessageStruct declined = caller.Pay(50.01, "R9");

                Assert.Equal(0, declined.ResponseStatus);
                Assert.Equal("PURCHASE Fail DECLINED - Insufficient funds", declined.ResponseMessage);
                // The reference passed to Pay comes back in the response even on a decline.
                Assert.Equal("R9", declined.ResponseReference);
                Assert.Equal(1, caller.Pay(50.00).ResponseStatus);
            }
        }

        [Fact]
        public void BalanceShowsTheFundsLessWhatWasBought()
        {
            using (var caller = new Caller())
            {
                caller.Open();
                caller.Pay(125.50);

                // Amount 0 asks for the balance. After the 125.50 purchase it shows 874.50, so the
                // default card starts with 874.50 + 125.50 = 1000.00.
                caller.StartPayment(0, "R2");

                caller.WaitFor(m => m.Type == CBKMessageType.LogToDisplay && m.Text.Contains("BALANCE\nVISA 476173******0010\nSEK 874.50"));
                PP_MessageStruct balance = caller.Response();
                Assert.Equal(1, balance.ResponseStatus);
                Assert.Equal(874.50, balance.ResponseAmount);
                Assert.Equal("VISA", balance.ResponseCardType);
            }
        }

        [Fact]
        public void SignatureAnsweredYesApprovesAndNoDeclines()
        {
            using (var caller = new Caller("VISA 4761739001010010 1000.00 signature"))
            {
                caller.Open();

                // The "signature" option makes the terminal raise a confirmation dialog. Answering
                // "1" approves the payment, and "0" on the second payment declines it.
                caller.StartPayment(10);
                Message question = caller.Dialog();
                Assert.Equal(DialogOptionsType.ResponseConfirmation, question.DialogOptions);
                Assert.Equal("SIGNATURE OK?", question.Text);
                Assert.Equal(1, caller.Terminal.SendResponseOnDialogCommand("1"));
                Assert.Equal(1, caller.Response().ResponseStatus);

                caller.StartPayment(10, "R2");
                caller.Dialog();
                Assert.Equal(1, caller.Terminal.SendResponseOnDialogCommand("0"));
                PP_MessageStruct declined = caller.Response();
                Assert.Equal(0, declined.ResponseStatus);
                Assert.Contains("Signature not accepted", declined.ResponseMessage);
            }
        }

        [Fact]
        public void LastFourDigitsMustMatchTheCard()
        {
            using (var caller = new Caller("VISA 4761739001010010 1000.00 lastfour"))
            {
                caller.Open();

                caller.StartPayment(10);
                // The "lastfour" option asks for text entry. "0010", matching the card number's
                // end, approves, while "1234" declines.
                Assert.Equal(DialogOptionsType.ResponseTextEntry, caller.Dialog().DialogOptions);
                caller.Terminal.SendResponseOnDialogCommand("0010");
                Assert.Equal(1, caller.Response().ResponseStatus);

                caller.StartPayment(10, "R2");
                caller.Dialog();
                caller.Terminal.SendResponseOnDialogCommand("1234");
                PP_MessageStruct declined = caller.Response();
                Assert.Equal(0, declined.ResponseStatus);
                Assert.Contains("Last four digits do not match", declined.ResponseMessage);
            }
        }

        [Fact]
        public void CancelWhileTheTerminalWaitsForTheCardEndsThePayment()
        {
            // A 10000 ms card delay keeps the terminal at PRESENT CARD long enough for the cancel
            // to land during that wait.
            using (var caller = new Caller(cardDelayMs: 10000))
            {
                caller.Open();

                caller.StartPayment(10);
                caller.WaitFor(m => m.Type == CBKMessageType.LogToDisplay && m.Text.Contains("PRESENT CARD"));

                // The cancel call itself returns 1; the payment then ends through the normal
                // response with status 0 and ABORTED.
                Assert.Equal(1, caller.Terminal.TryCancelMakePayment());
                PP_MessageStruct cancelled = caller.Response();
                Assert.Equal(0, cancelled.ResponseStatus);
                Assert.Contains("ABORTED", cancelled.ResponseMessage);
            }
        }

        [Fact]
        public void StopAtTimeOutWhileTheTerminalAsksDeclinesThePayment()
        {
            using (var caller = new Caller("VISA 4761739001010010 1000.00 signature"))
            {
                caller.Open();

                caller.StartPayment(10);
                caller.Dialog();
                // Stopping while the dialog is unanswered ends the payment with status 0.
                Assert.Equal(1, caller.Terminal.TryStopOngoingProcessAtTimeOut());
                Assert.Equal(0, caller.Response().ResponseStatus);
            }
        }

        [Fact]
        public void PaymentCallsNeedAnOpenTerminalAndARunningPayment()
        {
            using (var caller = new Caller())
            {
                // Before Open, StartMakePayment is refused with -1.
                Assert.Equal(-1, caller.Terminal.StartMakePayment(10, 0, 0, "SEK", 752, "R1", "Cashier", 0, ""));
                caller.Open();

                // Once open, a dialog answer with no payment running is refused with -2.
                Assert.Equal(-2, caller.Terminal.SendResponseOnDialogCommand("1"));
            }
        }
    }
}
