// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// The parameters of each request to the terminal, made by their Builders.
using System;
using System.Collections.Generic;
using Verifone.Vim.Api.Builders;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Token;

namespace Verifone.Vim.Api.Builders
{
    /// <summary>What every Builder does at Build(): a required value that is missing is an ArgumentException.</summary>
    internal static class Required
    {
        public static T Value<T>(T value, string name)
        {
            if (value == null || (value is string text && text.Length == 0))
            {
                throw new ArgumentException(name + " is required");
            }
            return value;
        }
    }
}

namespace Verifone.Vim.Api.Parameters
{
    public class LoginParameters
    {
        internal string EcrId { get; private set; }
        internal string SoftwareName { get; private set; }
        internal string EcrSerial { get; private set; }
        internal LanguageType Language { get; private set; }
        internal List<EcrCapabilitiesType> EcrCapabilities { get; } = new List<EcrCapabilitiesType>();

        public class Builder
        {
            private readonly LoginParameters parameters = new LoginParameters();
            private string manufacturer;
            private string version;

            public Builder EcrId(string value) { parameters.EcrId = value; return this; }
            public Builder SoftwareManufacturer(string value) { manufacturer = value; return this; }
            public Builder SoftwareName(string value) { parameters.SoftwareName = value; return this; }
            public Builder SoftwareVersion(string value) { version = value; return this; }
            public Builder EcrSerial(string value) { parameters.EcrSerial = value; return this; }
            public Builder AddEcrCapability(EcrCapabilitiesType value) { parameters.EcrCapabilities.Add(value); return this; }
            public Builder EcrLanguage(LanguageType value) { parameters.Language = value; return this; }

            public LoginParameters Build()
            {
                Required.Value(parameters.EcrId, "EcrId");
                Required.Value(manufacturer, "SoftwareManufacturer");
                Required.Value(parameters.SoftwareName, "SoftwareName");
                Required.Value(version, "SoftwareVersion");
                return parameters;
            }
        }
    }

    public class LogoutParameters
    {
        internal string EcrId { get; private set; }

        public class Builder
        {
            private readonly LogoutParameters parameters = new LogoutParameters();

            public Builder EcrId(string value) { parameters.EcrId = value; return this; }

            public LogoutParameters Build()
            {
                Required.Value(parameters.EcrId, "EcrId");
                return parameters;
            }
        }
    }

    public class AbortParameters
    {
        internal string EcrId { get; private set; }

        public class Builder
        {
            private readonly AbortParameters parameters = new AbortParameters();

            public Builder EcrId(string value) { parameters.EcrId = value; return this; }

            public AbortParameters Build()
            {
                Required.Value(parameters.EcrId, "EcrId");
                return parameters;
            }
        }
    }

    public class BalanceInquiryParameters
    {
        internal string EcrId { get; private set; }

        public class Builder
        {
            private readonly BalanceInquiryParameters parameters = new BalanceInquiryParameters();

            public Builder EcrId(string value) { parameters.EcrId = value; return this; }

            public BalanceInquiryParameters Build()
            {
                Required.Value(parameters.EcrId, "EcrId");
                return parameters;
            }
        }
    }

    public class AdminParameters
    {
        internal string EcrId { get; private set; }
        internal ServiceIdentificationType ServiceIdentification { get; private set; }

        public class Builder
        {
            private readonly AdminParameters parameters = new AdminParameters();
            private ServiceIdentificationType? service;

            public Builder EcrId(string value) { parameters.EcrId = value; return this; }
            public Builder ServiceIdentification(ServiceIdentificationType value) { service = value; return this; }

            public AdminParameters Build()
            {
                Required.Value(parameters.EcrId, "EcrId");
                parameters.ServiceIdentification = Required.Value(service, "ServiceIdentification").Value;
                return parameters;
            }
        }
    }

    public class ReconciliationParameters
    {
        internal string EcrId { get; private set; }
        internal ReconciliationType ReconciliationType { get; private set; }

        public class Builder
        {
            private readonly ReconciliationParameters parameters = new ReconciliationParameters();
            private ReconciliationType? type;

            public Builder EcrId(string value) { parameters.EcrId = value; return this; }
            public Builder ReconciliationType(ReconciliationType value) { type = value; return this; }

            public ReconciliationParameters Build()
            {
                Required.Value(parameters.EcrId, "EcrId");
                parameters.ReconciliationType = Required.Value(type, "ReconciliationType").Value;
                return parameters;
            }
        }
    }

    public class TransactionParameters
    {
        internal TransactionType TransactionType { get; private set; }
        internal string EcrId { get; private set; }
        internal TransactionId EcrTransactionId { get; private set; }
        internal decimal Amount { get; private set; }
        internal CurrencyType? Currency { get; private set; }
        internal List<TokenRequest> TokenRequests { get; } = new List<TokenRequest>();

        /// <summary>The values that a purchase and a refund both have.</summary>
        public abstract class TransactionBuilder<T> where T : TransactionBuilder<T>
        {
            internal readonly TransactionParameters parameters = new TransactionParameters();
            private decimal? amount;

            internal TransactionBuilder(TransactionType type)
            {
                parameters.TransactionType = type;
            }

            public T EcrId(string value) { parameters.EcrId = value; return (T)this; }
            public T EcrTransactionId(TransactionId value) { parameters.EcrTransactionId = value; return (T)this; }
            public T Amount(decimal value) { amount = value; return (T)this; }
            public T Currency(CurrencyType value) { parameters.Currency = value; return (T)this; }

            public TransactionParameters Build()
            {
                Required.Value(parameters.EcrId, "EcrId");
                Required.Value(parameters.EcrTransactionId, "EcrTransactionId");
                parameters.Amount = Required.Value(amount, "Amount").Value;
                return parameters;
            }
        }

        public class PurchaseBuilder : TransactionBuilder<PurchaseBuilder>
        {
            public PurchaseBuilder() : base(TransactionType.PURCHASE) { }

            public PurchaseBuilder AddTokenRequest(TokenRequest value) { parameters.TokenRequests.Add(value); return this; }
        }

        public class RefundBuilder : TransactionBuilder<RefundBuilder>
        {
            public RefundBuilder() : base(TransactionType.REFUND) { }
        }
    }
}
