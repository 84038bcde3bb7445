// Stand-in for the ad service: no ads are fetched or shown; it keeps whether the banner shows.
using UnityEngine;

public class AdMedManager {
    public static readonly AdMedManager Instance = new AdMedManager();
    public bool bannerShowing;

    public void ShowBanner() {
        bannerShowing = true;
        Debug.Log("ad banner shown");
    }

    public void HideBanner() {
        bannerShowing = false;
        Debug.Log("ad banner hidden");
    }
}
