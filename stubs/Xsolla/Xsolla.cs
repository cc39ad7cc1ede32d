// Stand-in for the Xsolla store SDK (a store and billing service, not rebuilt): the inventory answers with the
// balances it holds, none unless a test's own call adds one; there is no token service to refresh with.
using System;
using System.Collections.Generic;

namespace Xsolla.Core
{
    public class Error
    {
        public Error(string errorMessage) => this.errorMessage = errorMessage;
        public string errorMessage;
        public override string ToString() => errorMessage;
    }

    public static class TokenAutoRefresher
    {
        /// <summary>
        /// Always hands the error to onError; the SDK instead refreshes an expired token and then
        /// calls onSuccess.
        /// </summary>
        public static void Check(Error error, Action<Error> onError, Action onSuccess) => onError?.Invoke(error);
    }
}

namespace Xsolla.Inventory
{
    using Xsolla.Core;

    [Serializable]
    public class VirtualCurrencyBalance
    {
        public string sku;
        public int amount;
    }

    [Serializable]
    public class VirtualCurrencyBalances
    {
        public VirtualCurrencyBalance[] items;
    }

    public static class XsollaInventory
    {
        private static readonly List<VirtualCurrencyBalance> _balances = new List<VirtualCurrencyBalance>();

        /// <summary>The store's error for the next requests, or null; set only by a test's own call.</summary>
        public static Error Failure { get; set; }

        /// <summary>Stand-in call for a test: the store now holds this balance of the SKU.</summary>
        public static void AddBalance(string sku, int amount)
        {
            _balances.RemoveAll(balance => balance.sku == sku);
            _balances.Add(new VirtualCurrencyBalance { sku = sku, amount = amount });
        }

        public static void GetVirtualCurrencyBalance(Action<VirtualCurrencyBalances> onSuccess, Action<Error> onError, string appId)
        {
            if (Failure != null) onError?.Invoke(Failure);
            else onSuccess?.Invoke(new VirtualCurrencyBalances { items = _balances.ToArray() });
        }
    }
}
