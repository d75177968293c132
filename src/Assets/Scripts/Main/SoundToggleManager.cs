/*
 * Waits half a second after it is constructed, then asks the slot system to attach the volume
 * button prefab as a popup under its toggle parent.
 */
using DG.Tweening;
using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlraVex
{
    public class SoundToggleManager : MHObject
    {
        public SoundToggleManager()
        {
            // The constructor returns at once, and the attach runs later from the tween callback.
            float duration = 0.5f;
            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(duration);
            sequence.AppendCallback(AttachVolumePrefab);
            sequence.Play();
        }

        void AttachVolumePrefab()
        {
            EventBus.Instance.Publish(new SlotChannel.ForceAttachGameObject("slot_toggle_volume", Jalbelio.Navigation.Manager.ScreenType.Popup, "VolumeButton", "VolumeToggleParent"));
        }
    }
}
