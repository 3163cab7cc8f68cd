// Stand-in for Google AdMob (GoogleMobileAds.Api; the ad network is not available here): ads load at once, are "shown"
// by raising their events, and banners are recorded so that the host can list what is on screen.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        // Nothing to set up: the stand-in's ads need no account.
        public static void Initialize(string appId) { }
    }

    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize MediumRectangle = new AdSize(300, 250);

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    public enum AdPosition
    {
        Top,
        Bottom
    }

    public class BannerView
    {
        private static readonly List<BannerView> onScreen = new List<BannerView>();

        private readonly string adUnitId;
        private readonly AdSize adSize;
        private readonly string place;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
            this.adSize = adSize;
            place = position.ToString();
        }

        public BannerView(string adUnitId, AdSize adSize, int x, int y)
        {
            this.adUnitId = adUnitId;
            this.adSize = adSize;
            place = "(" + x + ", " + y + ")";
        }

        // Nobody closes a banner here: the stand-in never raises it.
        public event EventHandler<EventArgs> OnAdClosed;

        // The banners loaded and not yet destroyed, in the order they appeared.
        public static IReadOnlyList<BannerView> OnScreen => onScreen;

        // A banner shows as soon as its ad has loaded.
        public void LoadAd(AdRequest request)
        {
            if (!onScreen.Contains(this)) onScreen.Add(this);
        }

        public void Destroy() => onScreen.Remove(this);

        public override string ToString() => "banner " + adUnitId + " " + adSize.Width + "x" + adSize.Height + " at " + place;
    }

    public class InterstitialAd
    {
        private bool loaded;

        public InterstitialAd(string adUnitId)
        {
        }

        // Set only by a test's own call: no connection to the ad network, so no interstitial loads.
        internal static bool TestNoNetwork;

        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request) => loaded = !TestNoNetwork;

        public bool IsLoaded() => loaded;

        // The ad is watched and closed at once; a shown ad has to be loaded again.
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Reward : EventArgs
    {
        public Reward(string type, double amount)
        {
            Type = type;
            Amount = amount;
        }

        public string Type { get; }

        public double Amount { get; }
    }

    public class RewardBasedVideoAd
    {
        private bool loaded;

        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        // What a video watched to its end pays (the stand-in's setting for the reward unit).
        public static Reward RewardForUnit { get; } = new Reward("マニー", 100);

        public event EventHandler<Reward> OnAdRewarded;

        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request, string adUnitId) => loaded = true;

        public bool IsLoaded() => loaded;

        // The video is watched to its end: the reward is paid, then the ad closes; a shown ad has to be loaded again.
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            OnAdRewarded?.Invoke(this, RewardForUnit);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
