// Plain stand-in for the store's billing service, which is not rebuilt: purchases answer unpaid unless a test sets paid.
using System;

namespace Billing
{
    public static class BillingService
    {
        /// <summary>The answer to every purchase; only a test's own call sets it.</summary>
        public static bool paid;

        public static void Purchase(string productId, Action<bool> onResult)
        {
            onResult(paid);
        }
    }
}
