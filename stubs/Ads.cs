// Stand-ins for the ad and reward services (the Chartboost helper, the ad adapter and the Giftiz binding):
// each writes a line where an ad, the more-apps page or a reward would show, and on pause and disable.
using System;

public static class CBHelper
{
    public static void ShowAd() => Console.WriteLine("ad: interstitial");
    public static void ShowMoreApps() => Console.WriteLine("ad: more apps");
    public static void CBPause(bool paused) => Console.WriteLine("ads: paused " + paused);
    public static void CBDisable() => Console.WriteLine("ads: disabled");
    public static void CBUpdate() { }
}

public static class AdAdapter
{
    public static void StartShowAds() => Console.WriteLine("ads: started");
}

public static class GiftizBinding
{
    public static void missionComplete() => Console.WriteLine("reward: mission complete");
}
