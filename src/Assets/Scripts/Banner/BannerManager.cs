/*
 * Creates AdMob banner, interstitial and rewarded-video requests from per-ad master data looked up
 * in GlobalData. Each request method resolves the platform's unit id the same way. It then acts
 * only if the entry's ad_type matches that method, and otherwise returns null without loading
 * anything. Banners are registered with GlobalData so scene changes can destroy them. Rewarded
 * video uses one shared instance whose events are hooked once in the static constructor and
 * forwarded to the callbacks most recently passed to RequestReward.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using UnityEngine.Events;
using System;

public static class BannerManager {

    /// <summary>
    /// Auto has no case of its own in RequestBanner, so it falls to the default there and the
    /// banner is placed at the bottom.
    /// </summary>
    public enum MyAdPosition {Auto, Top, Bottom}
    public enum MyAdType {
        Banner = 0, // 320 * 50
        BannerMedium = 1, // 300 * 250
        Interstitial = 2,
        Reward = 3,
    }
    public enum MyAdId {
        TownBannerBottom = 1,
        TownReard,
        TipsBannerMedium,
        DungeonInterstitial,
    }

    public static RewardBasedVideoAd rewardBasedVideo{get; private set;}
    public static UnityAction<object, Reward> onAdRewarded;
    public static UnityAction<object, EventArgs> onAdClosed;

    public static string appId = "YOUR_ADMOB_APP_ID";
    public static string testDeviceId = "YOUR_TEST_DEVICE_ID";   

    /// <summary>
    /// Runs once, on first use of BannerManager, so the SDK is initialized and the reward handlers
    /// are attached a single time; later RequestReward calls only swap the callback fields instead
    /// of adding handlers.
    /// </summary>
    static BannerManager () {
        MyDebug.Log( "before BannerManager Initialize.");
        MobileAds.Initialize(appId);
        MyDebug.Log("after BannerManager Initialize.");

        rewardBasedVideo = RewardBasedVideoAd.Instance;

        // リワードの視聴成功結果と、閉じた時の結果
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
    }

    /// <summary>
    /// Returns null when the entry's ad_type is neither Banner nor BannerMedium. A null closed
    /// callback becomes an empty handler so the subscription below always adds a delegate.
    /// </summary>
    public static BannerView RequestBanner (MyAdId ad, EventHandler<EventArgs> onAdClosed = null) {
        BannerView bannerView = null;
        MyDebug.Log ("in RequestBanner.");
        if (onAdClosed == null) {
            onAdClosed = (object sender, EventArgs args) => {};
        }

        BannerData data = GlobalData.GetBannerData(ad);
        // Kept when platformType is Editor or Unexpected, since only the Android and Ios cases
        // assign a real unit id.
        string unit_id = "unexpected_platform";

        switch (GlobalData.platformType) {
            case GlobalData.PlatformType.Android:
                unit_id = data.android_unit_id;
                break;
            case GlobalData.PlatformType.Ios:
                unit_id = data.ios_unit_id;
                break;
        }

        if (data.ad_type == MyAdType.Banner || data.ad_type == MyAdType.BannerMedium) {
            AdPosition adPosition;
            switch (data.ad_position) {
                case MyAdPosition.Top:
                    adPosition = AdPosition.Top;
                    break;
                case MyAdPosition.Bottom:
                    adPosition = AdPosition.Bottom;
                    break;
                default:
                    adPosition = AdPosition.Bottom;
                    break;
            }

            MyDebug.Log("before BannerView Create.");
            if (data.ad_type == MyAdType.BannerMedium) {
                int bannerWidth = AdSize.MediumRectangle.Width;
                // Centers the medium rectangle horizontally by taking the content width divided by
                // the DPI scale, subtracting the rectangle width and halving it. A scaled width of
                // 360 with a width of 300 gives (360 - 300) / 2 = 30, and the vertical offset is
                // fixed at 20.
                int marginX = ((int)(Utility.GetContentsArea().x / Utility.GetScalingByDPI() - bannerWidth )) / 2;
                bannerView = new BannerView (unit_id, AdSize.MediumRectangle, marginX, 20);
            } else {
                bannerView = new BannerView (unit_id, AdSize.Banner, adPosition);
            }
            AdRequest request = new AdRequest.Builder().Build();
            MyDebug.Log( "before banner load.");
            bannerView.LoadAd (request);
            bannerView.OnAdClosed += onAdClosed;
            MyDebug.Log("after banner load.");
            // Registered so GlobalData.RemoveAllBanner can destroy it during ChangeScene.
            GlobalData.AddBanner(bannerView);
        }
        return bannerView;
    }

    /// <summary>
    /// Only loads the interstitial and leaves showing it to the caller. The returned object is null
    /// when the entry's ad_type is not Interstitial.
    /// </summary>
    public static InterstitialAd RequestInterstitial (MyAdId ad, EventHandler<EventArgs> onAdClosed = null) {
        InterstitialAd interstitial = null;
        if (onAdClosed == null) {
            onAdClosed = (object sender, EventArgs args) => {};
        }

        BannerData data = GlobalData.GetBannerData(ad);
        string unit_id = "unexpected_platform";

        switch (GlobalData.platformType) {
            case GlobalData.PlatformType.Android:
                unit_id = data.android_unit_id;
                break;
            case GlobalData.PlatformType.Ios:
                unit_id = data.ios_unit_id;
                break;
        }

        if (data.ad_type == MyAdType.Interstitial) {
            interstitial = new InterstitialAd (unit_id);
            AdRequest request = new AdRequest.Builder().Build();
            MyDebug.Log($"バナー型広告、プラットフォーム：{GlobalData.platformType}、appId：" + appId + "、adnitId：" + unit_id);
            interstitial.LoadAd (request);
            interstitial.OnAdClosed += onAdClosed;
        }
        return interstitial;
    }

    // リワードの視聴成功結果
    public static void HandleRewardBasedVideoRewarded(object sender, Reward args) {
        // Forwards the shared rewarded-video event to onAdRewarded, which RequestReward assigns,
        // so RequestReward must have run before the video raises events.
        onAdRewarded.Invoke(sender, args);
    }

    // リワード広告の閉じた時の結果
    public static void HandleRewardBasedVideoClosed(object sender, EventArgs args) {
        onAdClosed.Invoke(sender, args);
    }

    /// <summary>
    /// Overwrites both static callbacks before loading, so only the latest caller is notified, and
    /// a null argument becomes an empty handler. Results arrive through those callbacks; the
    /// returned local is never assigned and is null.
    /// </summary>
    public static Reward RequestReward (MyAdId ad, UnityAction<object, Reward> _onAdRewarded = null, UnityAction<object, EventArgs> _onAdClosed = null) {
        Reward reward = null;
        if (_onAdRewarded == null) {
            _onAdRewarded = (object sender, Reward args) => {};
        }
        onAdRewarded = _onAdRewarded;
        if (_onAdClosed == null) {
            _onAdClosed = (object sender, EventArgs args) => {};
        }
        onAdClosed = _onAdClosed;

        BannerData data = GlobalData.GetBannerData(ad);
        string unit_id = "unexpected_platform";

        switch (GlobalData.platformType) {
            case GlobalData.PlatformType.Android:
                unit_id = data.android_unit_id;
                break;
            case GlobalData.PlatformType.Ios:
                unit_id = data.ios_unit_id;
                break;
        }

        if (data.ad_type == MyAdType.Reward) {
            AdRequest request = new AdRequest.Builder().Build();
            rewardBasedVideo.LoadAd (request, unit_id);
        }
        return reward;
    }
}
