/*
 * Plain stand-ins for the two ad services: the mobile-ads plug-in's API (GoogleMobileAds.Api) and
 * Unity Ads (UnityEngine.Advertisements). No ad is fetched or shown: each call is written to the
 * engine's log, an interstitial is loaded as soon as it is asked for and, once shown, is closed in
 * the next frame, and a rewarded video reports Advertisement.result, Finished unless a test sets it
 * to Skipped or Failed.
 */
using System;
using System.Collections;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) => Engine.Log.Add("ads initialised: " + appId);
    }

    public class AdSize
    {
        public static AdSize Banner => new AdSize();
    }

    public enum AdPosition { Bottom }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class BannerView
    {
        AdPosition position;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { this.position = position; }

        public void LoadAd(AdRequest request) => Engine.Log.Add("banner loaded at the " + position.ToString().ToLower());
    }

    public class InterstitialAd
    {
        bool loaded, shown;

        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request)
        {
            loaded = true;
            Engine.Log.Add("interstitial requested");
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            shown = true;
            Engine.Log.Add("interstitial shown");
            Engine.Resume(Close());
        }

        /// <summary>The player closes the shown ad in the next frame, unless it was destroyed first.</summary>
        IEnumerator Close()
        {
            yield return null;
            if (!shown) yield break;
            shown = false;
            Engine.Log.Add("interstitial closed");
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            if (shown) Engine.Log.Add("interstitial destroyed while shown");
            loaded = shown = false;
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs { }

    public class CustomNativeEventArgs : EventArgs { }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static ShowResult result = ShowResult.Finished;

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Engine.Log.Add("video " + placementId + ": " + result);
            showOptions.resultCallback(result);
        }
    }
}
