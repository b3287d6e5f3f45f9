// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// The simulated terminal: it reads one card, keeps its funds and the batch totals, and serves one request
// at a time on a thread of its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Content;
using Verifone.Vim.Api.Common.PaymentInstrumentData;
using Verifone.Vim.Api.Common.Receipt;
using Verifone.Vim.Api.Common.Token;
using Verifone.Vim.Api.DeviceRequests;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.Helpers;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Repository.Enums;
using Verifone.Vim.Api.Repository.Objects;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Services;

namespace Verifone.Vim
{
    internal class SimulatedTerminal
    {
        internal const string TerminalId = "80000001";
        private const int InputTimeoutInSeconds = 240;

        internal readonly TerminalInformation Information = new TerminalInformation("401-201-337", "3.0");
        private readonly SimulatedCard card;
        private readonly int cardDelayMs;
        private readonly CurrencyType defaultCurrency;
        private readonly VimLog log;
        private readonly IList<IVimListener> vimListeners;
        private readonly BlockingCollection<Action> requests = new BlockingCollection<Action>();
        private readonly ManualResetEventSlim abort = new ManualResetEventSlim();
        private readonly Random random = new Random();
        private readonly Thread thread;
        private bool waitingForCard;
        private BatchTotals totals;
        private int batchNumber = 1;
        private int sequence;

        internal SimulatedTerminal(SimulatedCard card, int cardDelayMs, CurrencyType defaultCurrency, VimLog log, IList<IVimListener> vimListeners)
        {
            this.card = card;
            this.cardDelayMs = cardDelayMs;
            this.defaultCurrency = defaultCurrency;
            this.log = log;
            this.vimListeners = vimListeners;
            totals = new BatchTotals(defaultCurrency);
            thread = new Thread(Run) { IsBackground = true, Name = "VIM terminal" };
            thread.Start();
        }

        internal void Enqueue(string request, Action serve)
        {
            log.Write("request " + request);
            requests.Add(serve);
        }

        private void Run()
        {
            foreach (Action serve in requests.GetConsumingEnumerable())
            {
                try
                {
                    serve();
                }
                catch (Exception e)
                {
                    Error(e);
                }
            }
        }

        internal void Error(Exception e)
        {
            log.Write("error " + e);
            foreach (IVimListener listener in vimListeners)
            {
                listener.OnVimError(new VimErrorEvent { ErrorMessage = "The terminal's request failed", Exception = e });
            }
        }

        /// <summary>Ends the request that waits for the card; with none waiting it does nothing.</summary>
        internal void Abort()
        {
            lock (abort)
            {
                if (waitingForCard) abort.Set();
            }
        }

        internal void Stop()
        {
            requests.CompleteAdding();
            Abort();
            thread.Join(5000);
        }

        internal void Login(LoginParameters parameters, ILoginResultListener listener)
        {
            log.Write("result LoginResult " + parameters.EcrId);
            listener.OnSuccess(new LoginResult
            {
                TerminalId = TerminalId, TerminalGlobalStatus = "OK", TerminalSoftwareManufacturer = "Verifone",
                TerminalSoftwareName = "VIM stand-in terminal", TerminalSoftwareVersion = GetType().Assembly.GetName().Version.ToString(),
                TerminalCapabilities = Enum.GetValues(typeof(TerminalCapabilitiesType)).Cast<TerminalCapabilitiesType>().ToList()
            });
        }

        internal void Logout(LogoutParameters parameters, ILogoutResultListener listener)
        {
            log.Write("result LogoutResult " + parameters.EcrId);
            listener.OnSuccess(new LogoutResult { EcrId = parameters.EcrId, TerminalId = TerminalId });
        }

        /// <summary>A purchase takes from the card's funds, a refund adds to them.</summary>
        internal void Transaction(TransactionParameters parameters, ITransactionResultListener listener, DeviceRequestSender device)
        {
            CurrencyType currency = parameters.Currency ?? defaultCurrency;
            decimal amount = Math.Round(parameters.Amount, 2);
            bool purchase = parameters.TransactionType == TransactionType.PURCHASE;
            if (!PresentCard(listener, device, parameters.TransactionType + "\n" + Money.Format(currency, amount)))
            {
                Fail(parameters, listener, FailureErrorType.ABORTED, "Aborted by the ECR");
                return;
            }
            // Approval is decided here from the configured card's check and funds alone; no
            // authorization goes to a card issuer, as it would from a real terminal.
            string refusal = CardholderCheck(listener, device) ?? (purchase && amount > card.Funds ? "Insufficient funds" : null);
            if (refusal != null)
            {
                Fail(parameters, listener, FailureErrorType.DECLINED, refusal);
                return;
            }
            card.Funds += purchase ? -amount : amount;
            totals.Add(parameters.TransactionType, currency, amount);
            sequence++;
            DateTime now = DateTime.Now;
            // The approval code is random here, whereas a real one comes from the issuer's
            // authorization.
            string approvalCode = random.Next(1000000).ToString("D6");
            var acquirerTransactionId = new TransactionId(batchNumber.ToString("D3") + sequence.ToString("D6"), now);
            string receipt = string.Join("\n", parameters.TransactionType, card.Brand + " " + card.MaskedPan, "AMOUNT " + Money.Format(currency, amount),
                "AID: " + card.Aid, "REF: " + acquirerTransactionId.Id, "APPROVED " + approvalCode) + "\n";
            bool signature = card.Check == "signature";
            string merchantCopy = "MERCHANT COPY\n" + receipt + (signature ? "SIGNATURE ________________\n" : "");
            device.Print(listener, DocumentType.MERCHANT_RECEIPT, merchantCopy);
            log.Write("result TransactionResult approved " + Money.Format(currency, amount) + " " + approvalCode);
            listener.OnSuccess(new TransactionResult
            {
                TransactionType = parameters.TransactionType, TerminalId = TerminalId, ServiceId = sequence.ToString(), EcrId = parameters.EcrId,
                AuthorizedAmount = amount, EcrTransactionId = parameters.EcrTransactionId, TerminalTransactionId = new TransactionId(sequence.ToString("D6"), now),
                AcquirerTransactionId = acquirerTransactionId, ApprovalCode = approvalCode, PaymentInstrumentData = card.InstrumentData(),
                Receipts = new List<Receipt> { PlainReceipt(DocumentType.CUSTOMER_RECEIPT, receipt, signature), PlainReceipt(DocumentType.MERCHANT_RECEIPT, merchantCopy, signature) },
                Tokens = parameters.TokenRequests.Select(request => card.Token(request.TokenType)).ToList()
            });
        }

        private static Receipt PlainReceipt(DocumentType documentType, string text, bool signature)
        {
            return new Receipt
            {
                DocumentType = documentType, SignatureRequired = signature,
                Content = new ReceiptContent { Format = ReceiptFormatType.PLAIN_TEXT, Text = new ContentText(text) }
            };
        }

        private void Fail(TransactionParameters parameters, ITransactionResultListener listener, FailureErrorType error, string reason)
        {
            log.Write("result TransactionFailureResult " + error + " " + reason);
            listener.OnFailure(new TransactionFailureResult
            {
                TransactionType = parameters.TransactionType, Error = error, AdditionalReason = reason,
                EcrTransactionId = parameters.EcrTransactionId, Receipts = new List<Receipt>(), Tokens = new List<Token>()
            });
        }

        internal void BalanceInquiry(BalanceInquiryParameters parameters, IBalanceInquiryResultListener listener, DeviceRequestSender device)
        {
            if (!PresentCard(listener, device, "BALANCE INQUIRY"))
            {
                log.Write("result BalanceInquiryFailureResult ABORTED");
                listener.OnFailure(new BalanceInquiryFailureResult { Error = FailureErrorType.ABORTED, AdditionalReason = "Aborted by the ECR" });
                return;
            }
            string balance = "BALANCE\n" + card.Brand + " " + card.MaskedPan + "\n" + Money.Format(defaultCurrency, card.Funds) + "\n";
            device.Display(listener, balance);
            device.Print(listener, DocumentType.CUSTOMER_RECEIPT, balance);
            log.Write("result BalanceInquiryResult " + Money.Format(defaultCurrency, card.Funds));
            listener.OnSuccess(new BalanceInquiryResult
            {
                TerminalId = TerminalId, EcrId = parameters.EcrId,
                PaymentAccountStatus = new PaymentAccountStatus { PaymentInstrumentData = card.InstrumentData(), CurrentBalance = card.Funds, CurrencyType = defaultCurrency }
            });
        }

        /// <summary>Prints the X, Y or Z report of the batch's totals.</summary>
        internal void Admin(AdminParameters parameters, IAdminResultListener listener, DeviceRequestSender device)
        {
            device.Print(listener, DocumentType.REPORT, TotalsReport(parameters.ServiceIdentification.ToString().Replace('_', ' ')));
            log.Write("result AdminResult " + parameters.ServiceIdentification);
            listener.OnSuccess(new AdminResult { ServiceIdentification = parameters.ServiceIdentification, TerminalId = TerminalId, EcrId = parameters.EcrId });
        }

        /// <summary>Prints the batch's totals and closes it: the next batch starts from zero.</summary>
        internal void Reconciliation(ReconciliationParameters parameters, IReconciliationResultListener listener, DeviceRequestSender device)
        {
            device.Print(listener, DocumentType.REPORT, TotalsReport("RECONCILIATION " + parameters.ReconciliationType));
            string batch = batchNumber.ToString();
            batchNumber++;
            totals = new BatchTotals(defaultCurrency);
            log.Write("result ReconciliationResult batch " + batch);
            listener.OnSuccess(new ReconciliationResult { ReconciliationType = parameters.ReconciliationType, ServiceId = batch, TerminalId = TerminalId });
        }

        /// <summary>The report of the open batch's totals under its title.</summary>
        private string TotalsReport(string title)
        {
            return title + "\nTERMINAL " + TerminalId + " BATCH " + batchNumber + "\n" + totals.Report();
        }

        /// <summary>Asks for the card and waits until it is presented; false where the request was aborted first.</summary>
        private bool PresentCard(object listener, DeviceRequestSender device, string request)
        {
            lock (abort)
            {
                abort.Reset();
                waitingForCard = true;
            }
            device.Display(listener, request + "\nPRESENT CARD");
            // The card counts as presented once cardDelayMs passes without an abort, whereas a
            // real terminal waits for a cardholder to present a card.
            bool presented = !abort.Wait(cardDelayMs);
            lock (abort)
            {
                waitingForCard = false;
            }
            if (presented)
            {
                log.Write("card " + card.Brand + " " + card.MaskedPan);
                foreach (IVimListener vimListener in vimListeners)
                {
                    vimListener.OnCardEvent(new CardEvent { TerminalId = TerminalId, Type = "CARD_INSERTED" });
                }
            }
            return presented;
        }

        /// <summary>The check that the card asks for; null where it passed, else why the card is declined.</summary>
        private string CardholderCheck(object listener, DeviceRequestSender device)
        {
            if (card.Check == "signature")
            {
                InputReceiver answer = device.Input(listener, InputRequestType.CONFIRMATION, "SIGNATURE OK?", null, InputTimeoutInSeconds);
                return answer.Confirmation == ConfirmType.YES ? null : "Signature not accepted";
            }
            if (card.Check == "lastfour")
            {
                InputReceiver answer = device.Input(listener, InputRequestType.GENERIC_NUMERIC, "ENTER THE CARD'S LAST FOUR DIGITS", 4, InputTimeoutInSeconds);
                return answer.Text == card.LastFour ? null : "Last four digits do not match";
            }
            return null;
        }
    }

    /// <summary>The card that the customer presents: VIM_STANDIN_CARD="&lt;brand&gt; &lt;PAN&gt; &lt;funds&gt; [signature|lastfour]".</summary>
    internal class SimulatedCard
    {
        private static readonly Dictionary<string, string> Aids = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "VISA", "A0000000031010" }, { "MASTERCARD", "A0000000041010" }, { "MAESTRO", "A0000000043060" }, { "AMEX", "A00000002501" }
        };

        internal string Brand { get; private set; }
        internal string Pan { get; private set; }
        internal decimal Funds { get; set; }
        internal string Check { get; private set; }

        internal static SimulatedCard FromEnvironment()
        {
            string value = Environment.GetEnvironmentVariable("VIM_STANDIN_CARD");
            string[] fields = (string.IsNullOrWhiteSpace(value) ? "VISA 4761739001010010 1000.00" : value)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 3 || fields.Length > 4 || fields[1].Length < 12 || !fields[1].All(char.IsDigit)
                || (fields.Length == 4 && fields[3] != "signature" && fields[3] != "lastfour"))
            {
                throw new FormatException("VIM_STANDIN_CARD is \"<brand> <PAN> <funds> [signature|lastfour]\", not \"" + value + "\"");
            }
            return new SimulatedCard
            {
                Brand = fields[0], Pan = fields[1], Funds = decimal.Parse(fields[2], NumberStyles.Number, CultureInfo.InvariantCulture),
                Check = fields.Length == 4 ? fields[3] : null
            };
        }

        internal string LastFour { get { return Pan.Substring(Pan.Length - 4); } }

        internal string MaskedPan { get { return Pan.Substring(0, 6) + new string('*', Pan.Length - 10) + LastFour; } }

        internal string Aid { get { return Aids.TryGetValue(Brand, out string aid) ? aid : "A0000000000000"; } }

        internal PaymentInstrumentData InstrumentData()
        {
            return new PaymentInstrumentData
            {
                PaymentInstrumentType = PaymentInstrumentType.CARD_DATA,
                CardData = new CardData { PaymentBrand = Brand, MaskedPan = MaskedPan, EntryMode = "ICC" }
            };
        }

        /// <summary>The same card gives the same token: a hash of its PAN.</summary>
        internal Token Token(TokenType type)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.ASCII.GetBytes(Pan));
                return new Token { Type = type, Value = string.Concat(hash.Take(16).Select(b => b.ToString("x2"))), SchemeId = Brand };
            }
        }
    }
}
