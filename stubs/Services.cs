// Stand-ins for the store (billing) and the ad service, which are not rebuilt here. They answer on
// the next frame, as a store or an ad would, through the player loop.
using System;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    // The store answers unpaid; only a test's own call sets paid.
    public static class Store
    {
        public static bool paid;

        public static void Purchase(string productId, Action<bool, string> onResult)
        {
            var receipt = productId + "-" + Guid.NewGuid().ToString("N");
            Ticker.Add(() => { onResult(paid, receipt); return false; });
        }
    }
}

namespace UnityEngine.Advertisements
{
    // Nothing to show: the video counts as watched to the end, unless a test's own call sets skipped.
    public static class Advertisement
    {
        public static bool skipped;

        public static void ShowRewardedVideo(Action<bool> onFinished) =>
            Ticker.Add(() => { onFinished(!skipped); return false; });
    }
}
