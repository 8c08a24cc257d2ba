/*
 * Implements IAnalyticsService on top of Unity Analytics, passing custom events and transactions
 * straight through.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace LorleLia
{
    public class UnityAnalyticsService : IAnalyticsService
    {
        
        /// <summary>
        /// Unity Analytics needs no setup here, so this call has no effect.
        /// </summary>
        public void InitializeAnalytics()
        {
        }

        public void SendEvent(string actionName, Dictionary<string, object> parameters)
        {
            Analytics.CustomEvent(actionName, parameters);
        }

        public void SendTransaction(string productID, float price, string currency, string receipt, string signature)
        {
            // The float price is cast because Analytics.Transaction takes the amount as a decimal.
            Analytics.Transaction(productID, (decimal)price, currency, receipt, signature);
        }
    }
}
