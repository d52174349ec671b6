/*
 * Kinds of native ad; only a custom template kind exists.
 */
namespace GoogleMobileAds.Api
{
    public enum NativeAdType
    {
        CustomTemplate
    }
}
