// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// What the terminal answers to each request.
using System.Collections.Generic;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.PaymentInstrumentData;
using Verifone.Vim.Api.Common.Receipt;
using Verifone.Vim.Api.Common.Token;
using Verifone.Vim.Api.Repository.Enums;

namespace Verifone.Vim.Api.Results
{
    public class LoginResult
    {
        public string TerminalId { get; internal set; }
        public string TerminalGlobalStatus { get; internal set; }
        public string TerminalSoftwareManufacturer { get; internal set; }
        public string TerminalSoftwareName { get; internal set; }
        public string TerminalSoftwareVersion { get; internal set; }
        public List<TerminalCapabilitiesType> TerminalCapabilities { get; internal set; }
    }

    public class LoginFailureResult
    {
        public FailureErrorType Error { get; internal set; }
        public string AdditionalReason { get; internal set; }
    }

    public class LogoutResult
    {
        public string EcrId { get; internal set; }
        public string TerminalId { get; internal set; }
    }

    public class LogoutFailureResult
    {
        public FailureErrorType Error { get; internal set; }
        public string AdditionalReason { get; internal set; }
    }

    public class TransactionResult
    {
        public TransactionType TransactionType { get; internal set; }
        public string TerminalId { get; internal set; }
        public string ServiceId { get; internal set; }
        public string EcrId { get; internal set; }
        public decimal AuthorizedAmount { get; internal set; }
        public decimal TipAmount { get; internal set; }
        public decimal CashbackAmount { get; internal set; }
        public TransactionId EcrTransactionId { get; internal set; }
        public TransactionId TerminalTransactionId { get; internal set; }
        public TransactionId AcquirerTransactionId { get; internal set; }
        public TransactionId OriginalAcquirerTransactionId { get; internal set; }
        public string ApprovalCode { get; internal set; }
        public PaymentInstrumentData PaymentInstrumentData { get; internal set; }
        public IList<Receipt> Receipts { get; internal set; }
        public IList<Token> Tokens { get; internal set; }
    }

    public class TransactionFailureResult
    {
        public TransactionType TransactionType { get; internal set; }
        public FailureErrorType Error { get; internal set; }
        public string AdditionalReason { get; internal set; }
        public TransactionId EcrTransactionId { get; internal set; }
        public TransactionId TerminalTransactionId { get; internal set; }
        public IList<Receipt> Receipts { get; internal set; }
        public IList<Token> Tokens { get; internal set; }
    }

    public class PaymentAccountStatus
    {
        public PaymentInstrumentData PaymentInstrumentData { get; internal set; }
        public decimal CurrentBalance { get; internal set; }
        public CurrencyType CurrencyType { get; internal set; }
    }

    public class BalanceInquiryResult
    {
        public PaymentAccountStatus PaymentAccountStatus { get; internal set; }
        public string TerminalId { get; internal set; }
        public string EcrId { get; internal set; }
    }

    public class BalanceInquiryFailureResult
    {
        public FailureErrorType Error { get; internal set; }
        public string AdditionalReason { get; internal set; }
    }

    public class AdminResult
    {
        public ServiceIdentificationType ServiceIdentification { get; internal set; }
        public string TerminalId { get; internal set; }
        public string EcrId { get; internal set; }
    }

    public class AdminFailureResult
    {
        public ServiceIdentificationType ServiceIdentification { get; internal set; }
        public FailureErrorType Error { get; internal set; }
        public string AdditionalReason { get; internal set; }
    }

    public class ReconciliationResult
    {
        public ReconciliationType ReconciliationType { get; internal set; }
        public string ServiceId { get; internal set; }
        public string TerminalId { get; internal set; }
    }

    public class ReconciliationFailureResult
    {
        public FailureErrorType Error { get; internal set; }
        public string AdditionalReason { get; internal set; }
    }
}
