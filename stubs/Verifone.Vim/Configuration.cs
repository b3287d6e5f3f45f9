// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// The VIM's configuration.
using System;
using Verifone.Vim.Api.Common;

namespace Verifone.Vim.Api.Configuration
{
    public enum VimLogLevel { DEBUG }

    public class VimConfigException : ArgumentException
    {
        public VimConfigException(string message) : base(message) { }
    }

    public class VimConfig
    {
        internal string LogLocation { get; private set; }
        internal VimLogLevel LogLevel { get; private set; }
        internal CurrencyType DefaultCurrency { get; private set; }

        public class Builder
        {
            private readonly VimConfig config = new VimConfig();

            public Builder LogLocation(string value) { config.LogLocation = value; return this; }
            public Builder LogLevel(VimLogLevel value) { config.LogLevel = value; return this; }
            public Builder DefaultCurrency(CurrencyType value) { config.DefaultCurrency = value; return this; }

            public VimConfig Build()
            {
                if (string.IsNullOrEmpty(config.LogLocation))
                {
                    throw new VimConfigException("LogLocation is required");
                }
                return config;
            }
        }
    }
}
