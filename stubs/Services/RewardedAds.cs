// Plain stand-in for the rewarded-ads service, which is not rebuilt: every ad is reported watched to the end.
using System;

namespace Ads
{
    public static class RewardedAds
    {
        public static void Show(Action<bool> onFinished)
        {
            onFinished(true);
        }
    }
}
