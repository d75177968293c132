/*
 * Applies inspector-set device and rendering settings once at Start: multitouch, screen sleep
 * timeout, target frame rate and anti-aliasing, followed by DOTween initialization.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

public class UIConfig : MonoBehaviour
{
    public enum SleepTimeoutEnum
    {
        NeverSleep = 0,
        SystemSetting = 1,
        FixedValue = 2
    };

    public bool multiTouchEnabled;
    public int antiAliasing;
    public SleepTimeoutEnum sleepTimeout;
    public int sleepTimeoutInSeconds;

    public int targetFrameRate = 30;

    void Start ()
    {
        Input.multiTouchEnabled = multiTouchEnabled;

        switch(sleepTimeout)
        {
            case SleepTimeoutEnum.NeverSleep:
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                break;
            case SleepTimeoutEnum.SystemSetting:
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                break;
            case SleepTimeoutEnum.FixedValue:
                // Only FixedValue uses sleepTimeoutInSeconds; the other two choices map to Unity's
                // SleepTimeout constants and ignore it.
                Screen.sleepTimeout = sleepTimeoutInSeconds;
                break;
            default:
                // Reached only for an integer outside the three enum values, such as a bad
                // serialized value.
                throw new UnityException("Unknown sleep timout setting!");
        }

        Application.targetFrameRate = targetFrameRate;
        QualitySettings.antiAliasing = antiAliasing;

        //BEGIN Needed to avoid errors and other unexpected behaviour with Dotween
        DG.Tweening.DOTween.Init (recycleAllByDefault: false, useSafeMode: false, logBehaviour: DG.Tweening.LogBehaviour.Default);
        // Preallocates room for 400 tweeners and 100 sequences.
        DG.Tweening.DOTween.SetTweensCapacity (400, 100);
        //END Needed to avoid errors and other unexpected behaviour with Dotween
    }
}
