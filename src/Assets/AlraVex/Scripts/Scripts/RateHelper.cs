using UnityEngine;

public class RateHelper : MonoBehaviour
{
    public enum RateModalType {
        likeUs,
        rateUs
    }

    /// <summary>
    /// A single persisted flag shared by both modal types. It reads false until set.
    /// </summary>
    private static string alreadyShownRateModalPrefsKey = "alreadyShownRateModalPrefsKey";

    public static bool WasRateModalShown()
    {
        var value = (bool) MHPlayerPrefs.GetPref(PrefType.BOOL, alreadyShownRateModalPrefsKey, false);
        return value;
    }

    /// <summary>
    /// Se fija que el usuario ya vio la pantalla de Rate.
    /// </summary>
    public static void SetRateModalShown(bool wasShown)
    {
        MHPlayerPrefs.SetPref(PrefType.BOOL, alreadyShownRateModalPrefsKey, wasShown);
    }

}
