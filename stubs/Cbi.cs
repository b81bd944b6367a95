// Stand-in of the NinjaTrader 8 host's accounts: the connected accounts and the values a broker
// connection last reported for them.
using System.Collections.Generic;

namespace NinjaTrader.Cbi
{
    public enum AccountItem { NetLiquidation, UnrealizedProfitLoss, SodLiquidatingValue }

    public enum Currency { UsDollar }

    public class Account
    {
        /// <summary>Every connected account. Callers lock it while they read it.</summary>
        public static readonly List<Account> All = new List<Account>();

        private readonly Dictionary<AccountItem, double> values = new Dictionary<AccountItem, double>();

        public string Name { get; set; }

        /// <summary>The value last set for the item, 0 before any.</summary>
        public double Get(AccountItem item, Currency currency)
        {
            double value;
            return values.TryGetValue(item, out value) ? value : 0;
        }

        /// <summary>The host's side: the broker connection reports a value.</summary>
        public void Set(AccountItem item, double value)
        {
            values[item] = value;
        }
    }
}
