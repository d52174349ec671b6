/*
 * Sets up AdMob on Start, loading a bottom banner and an interstitial, and uses Unity Ads for
 * rewarded videos. The interstitial is a static shared instance: closing a shown one requests a
 * replacement, and each request destroys the previous one first. A finished rewarded video pays 50
 * coins, advances a watch counter that unlocks a random knife every third finish, and saves prefs.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using GoogleMobileAds.Api;

public class Ads : MonoBehaviour {
	//Call Adveristments,

	private BannerView bannerView;
    public static InterstitialAd Interstitial;

	void Start() {
        string appId = "YOUR_ADMOB_APP_ID";
        MobileAds.Initialize(appId);

        RequestBanner();
        RequestInterstitial();
    }

    private void RequestBanner()
    {
        string adUnitId = "YOUR_ADMOB_BANNER_UNIT_ID";
        bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);

        AdRequest request = new AdRequest.Builder().Build();
        bannerView.LoadAd(request);
    }

    public static void RequestInterstitial()
    {
        string adUnitId = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";

        // Destroying the old ad before replacing the static reference releases it, since nothing
        // else keeps it.
        if (Interstitial != null)
        {
            Interstitial.Destroy();
        }

        Interstitial = new InterstitialAd(adUnitId);
        AdRequest request = new AdRequest.Builder().Build();
        Interstitial.LoadAd(request);

    }

    public static void ShowAdMobInterstitial()
    {
        // Shows nothing when the ad hasn't finished loading, and no new request is made in that
        // case.
        if (Interstitial.IsLoaded())
        {
            Interstitial.Show();
            Interstitial.OnAdClosed += (sender, args) => RequestInterstitial();
        }
    }

    //Unity Ads
    public static void ShowRewardedVideo() {
		ShowOptions options = new ShowOptions ();
		options.resultCallback = HandleShowResult;
		Advertisement.Show ("rewardedVideo", options);
	}

	static void HandleShowResult(ShowResult result) {
		if (result == ShowResult.Finished) {
			SceneController.WatchedAds++;
			SceneController.CoinsCount += 50;
			SceneController.CoinsText.text = SceneController.CoinsCount.ToString ();

			// Reward user
			if (SceneController.WatchedAds > 2) {
				SceneController.WatchedAds = 0;
				SceneController.UnlockRandomKnife ();
			}

			SceneController.SavePrefs ();
		} else if (result == ShowResult.Skipped) {
			Debug.LogWarning ("Video was skipped - Do NOT reward the player");
		} else if (result == ShowResult.Failed) {
			Debug.LogError ("Video failed to show");
		}
	}
}
