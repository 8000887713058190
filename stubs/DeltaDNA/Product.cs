// Stand-in for the DeltaDNA SDK's transaction products (DeltaDNA.Product<T>, Product): items,
// virtual currencies and a real currency amount in minor units.
using System;
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Product<T> : IEventValue where T : Product<T>
    {
        private readonly List<object> m_items = new List<object>();
        private readonly List<object> m_virtualCurrencies = new List<object>();
        private Dictionary<string, object> m_realCurrency;

        internal Product()
        {
        }

        public T AddItem(string name, string type, int amount)
        {
            m_items.Add(new Dictionary<string, object>
            {
                ["item"] = new Dictionary<string, object>
                {
                    ["itemName"] = name, ["itemType"] = type, ["itemAmount"] = amount
                }
            });
            return (T)this;
        }

        public T AddVirtualCurrency(string name, string type, int amount)
        {
            m_virtualCurrencies.Add(new Dictionary<string, object>
            {
                ["virtualCurrency"] = new Dictionary<string, object>
                {
                    ["virtualCurrencyName"] = name, ["virtualCurrencyType"] = type, ["virtualCurrencyAmount"] = amount
                }
            });
            return (T)this;
        }

        /// <summary>Sets the real money paid, in minor units of the currency (see ConvertCurrency).</summary>
        public T SetRealCurrency(string type, int amount)
        {
            m_realCurrency = new Dictionary<string, object> { ["realCurrencyType"] = type, ["realCurrencyAmount"] = amount };
            return (T)this;
        }

        /// <summary>Converts a price to minor units, taking every currency to have 2 decimals.</summary>
        public static int ConvertCurrency(string code, decimal value)
        {
            // The code argument is ignored here: unlike the SDK, which scales by each currency's
            // ISO 4217 minor unit, a currency with none, such as JPY, is still multiplied by 100.
            return decimal.ToInt32(Math.Round(value * 100m, MidpointRounding.AwayFromZero));
        }

        object IEventValue.ToPlain()
        {
            var plain = new Dictionary<string, object>();
            if (m_realCurrency != null)
            {
                plain["realCurrency"] = new Dictionary<string, object>(m_realCurrency);
            }
            if (m_items.Count > 0)
            {
                plain["items"] = new List<object>(m_items);
            }
            if (m_virtualCurrencies.Count > 0)
            {
                plain["virtualCurrencies"] = new List<object>(m_virtualCurrencies);
            }
            return plain;
        }
    }

    public class Product : Product<Product>
    {
    }
}
