// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// The simulated terminal's batch totals and the amounts that its receipts and reports show.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Helpers;

namespace Verifone.Vim.Api.Helpers
{
    internal static class Money
    {
        /// <summary>"SEK 125.50", whatever the machine's culture.</summary>
        public static string Format(CurrencyType currency, decimal amount)
        {
            return currency + " " + amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}

namespace Verifone.Vim.Api.Repository.Objects
{
    /// <summary>Count and sum of the approved purchases and refunds of one batch, a currency each.</summary>
    internal class BatchTotals
    {
        private class Sums
        {
            public int Purchases, Refunds;
            public decimal Purchased, Refunded;
        }

        private readonly Dictionary<CurrencyType, Sums> totals = new Dictionary<CurrencyType, Sums>();

        /// <summary>The default currency stands in the report even with nothing in it.</summary>
        internal BatchTotals(CurrencyType defaultCurrency)
        {
            totals[defaultCurrency] = new Sums();
        }

        internal void Add(TransactionType type, CurrencyType currency, decimal amount)
        {
            if (!totals.TryGetValue(currency, out Sums sums))
            {
                totals[currency] = sums = new Sums();
            }
            if (type == TransactionType.PURCHASE)
            {
                sums.Purchases++;
                sums.Purchased += amount;
            }
            else
            {
                sums.Refunds++;
                sums.Refunded += amount;
            }
        }

        internal string Report()
        {
            var text = new StringBuilder();
            foreach (CurrencyType currency in totals.Keys.OrderBy(c => c))
            {
                Sums sums = totals[currency];
                text.AppendFormat("PURCHASES {0} {1}\n", sums.Purchases, Money.Format(currency, sums.Purchased));
                text.AppendFormat("REFUNDS {0} {1}\n", sums.Refunds, Money.Format(currency, sums.Refunded));
                text.AppendFormat("NET {0}\n", Money.Format(currency, sums.Purchased - sums.Refunded));
            }
            return text.ToString();
        }
    }
}
