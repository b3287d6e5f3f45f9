// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// Common values that the requests, results and device requests carry.
using System;
using System.Globalization;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Content;

namespace Verifone.Vim.Api.Common
{
    public enum LanguageType { EN, NB, SV, DA, FI }

    public enum CurrencyType { SEK, EUR, NOK, GBP, DKK, USD, ISK, HKD }

    public enum EcrCapabilitiesType
    {
        ALLOW_MERCHANT_TO_BE_PRINTED_ON_RECEIPT, DISPLAY_TEXT_RECEIVE, DISPLAY_CLEAR, PRINT_RECEIVE,
        INPUT_KEY_ACTIVATION_CHECK, INPUT_REQUEST, INPUT_STRING_PLAIN
    }

    public enum TerminalCapabilitiesType { PURCHASE, REFUND, BALANCE_INQUIRY, RECONCILIATION }

    public enum ServiceIdentificationType { X_RAPPORT, Y_RAPPORT, Z_RAPPORT }

    public enum ReconciliationType { CARD_ONLY }

    public enum TransactionType { PURCHASE, REFUND }

    public enum DocumentType { CUSTOMER_RECEIPT, MERCHANT_RECEIPT, REPORT }

    public enum DeviceType { CASHIER_DISPLAY, CASHIER_KEYBOARD }

    public class TimeoutReason
    {
        public string TerminalId { get; internal set; }
        public string EcrId { get; internal set; }
    }

    public class TransactionId
    {
        public TransactionId(string id, DateTime timestamp)
        {
            Id = id;
            Timestamp = timestamp;
        }

        public string Id { get; }
        internal DateTime Timestamp { get; }

        public override string ToString()
        {
            return Id + " " + Timestamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}

namespace Verifone.Vim.Api.Common.Content
{
    public class ContentText
    {
        internal ContentText(string plainText)
        {
            PlainText = plainText;
        }

        public string PlainText { get; }
    }
}

namespace Verifone.Vim.Api.Common.Receipt
{
    public enum ReceiptFormatType { PLAIN_TEXT }

    public class ReceiptContent
    {
        public ReceiptFormatType? Format { get; internal set; }
        public ContentText Text { get; internal set; }
    }

    public class Receipt
    {
        public DocumentType DocumentType { get; internal set; }
        public bool? SignatureRequired { get; internal set; }
        public ReceiptContent Content { get; internal set; }
    }
}

namespace Verifone.Vim.Api.Common.Token
{
    public enum TokenType { PAN }

    public class Token
    {
        public TokenType Type { get; internal set; }
        public string Value { get; internal set; }
        public DateTime? Expiry { get; internal set; }
        public string SchemeId { get; internal set; }
    }

    public class TokenRequest
    {
        internal TokenType TokenType { get; private set; }

        public class Builder
        {
            private TokenType? type;

            public Builder Type(TokenType value)
            {
                type = value;
                return this;
            }

            public TokenRequest Build()
            {
                return new TokenRequest { TokenType = Builders.Required.Value(type, "Type").Value };
            }
        }
    }
}

namespace Verifone.Vim.Api.Common.PaymentInstrumentData
{
    public enum PaymentInstrumentType { CARD_DATA }

    public class CardData
    {
        public string PaymentBrand { get; internal set; }
        public string MaskedPan { get; internal set; }
        public string EntryMode { get; internal set; }
    }

    public class PaymentInstrumentData
    {
        public PaymentInstrumentType PaymentInstrumentType { get; internal set; }
        public CardData CardData { get; internal set; }
    }
}

namespace Verifone.Vim.Api.Repository.Enums
{
    public enum FailureErrorType { DECLINED, ABORTED }
}
