/*
 * Drives a currency-conversion slider and its convert button, leaving what a value means to
 * subclasses. A subclass calls Init once to wire the controls. Slider changes are rounded to whole
 * numbers and passed to OnSliderValueChanged. Button clicks pass through a named ThrottleCallback
 * and then a one-frame coroutine before reaching OnConvertButtonPressed. EnableSlider and
 * DisableSlider switch interactivity and bar sprites together, while StartAnimations and
 * StopAnimations share the animationPlaying flag so each acts only when the state changes.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Jalbelio.Currencies.Converters{
    //Base class for all conversion sliders
    //Handles slider value, slider min and max values, fillbar and fillbarBackground sprites, animation and visuals, etc.
    public class ConversionSliderVM : MHMonoBehaviour {

        // Slider's value convertion to smth. and fillbar automatic filling cannot be handled by this class as it requires business logic 
        // only a project with a specific implementation can handle correctly
        public Button convertButton;
        public Slider slider;
        public Image fillBarImage;
        public Image fillBarBackgroundImage;

        public Sprite disabledBarSprite;
        /// <summary>
        /// Protected fields like this one and enabledBarBackgroundSprite are not serialized by
        /// Unity's inspector, so a subclass must assign them before EnableSlider copies them onto
        /// the images.
        /// </summary>
        protected Sprite enabledBarSprite;

        public Sprite disabledBarBackgroundSprite;
        protected Sprite enabledBarBackgroundSprite;

        private ThrottleCallback convertAction;
        /// <summary>
        /// Set by StartAnimations and cleared by StopAnimations, so a second start or a second stop
        /// in a row does nothing.
        /// </summary>
        protected bool animationPlaying;

        public string startAnimationTriggerName;
        public string stopAnimationTriggerName;
        public GameObject animationContainer;

        /// <summary>
        /// Must run once before the controls are used; calling it again adds second listeners, so
        /// each change or click would be handled twice.
        /// </summary>
        protected void Init () {
            slider.onValueChanged.AddListener(internalSliderValueChanged);

            convertAction = new ThrottleCallback(delegate
            {
                // The throttled action only schedules the call; StartCoroutine needs this
                // component's GameObject to be active.
                StartCoroutine(TriggerClickWithDelay());
            },
            "ConvertSliderButton");
            convertButton.onClick.AddListener(ConvertButtonClicked);
        }

        /// <summary>
        /// The ints widen to the slider's float range; set these before relying on sliderValue,
        /// since Slider clamps its value into this range.
        /// </summary>
        protected void SetSliderSettings(int minValue, int maxValue)
        {
            slider.minValue = minValue;
            slider.maxValue = maxValue;
        }

        protected void EnableSlider()
        {
            convertButton.interactable = true;
            slider.interactable = true;
            SwitchBarSprite(true);
        }

        protected void DisableSlider()
        {
            convertButton.interactable = false;
            slider.interactable = false;
            SwitchBarSprite(false);
        }

        public void StartAnimations()
        {
            // With no container nothing happens and animationPlaying stays false, so a later
            // StopAnimations also does nothing.
            if (animationContainer != null && !animationPlaying)
            {
                animationPlaying = true;
                if(!string.IsNullOrEmpty(startAnimationTriggerName))
                {
                    AnimationHelper.StartAllAnimationsInChildren(animationContainer, startAnimationTriggerName);
                }
                // Particles start even when no trigger name is set; only the animator trigger is
                // optional.
                AnimationHelper.StartAllParticleSystemsInChildren(animationContainer);
            }
        }

        public void StopAnimations()
        {
            if (animationContainer != null && animationPlaying)
            {
                animationPlaying = false;
                if(!string.IsNullOrEmpty(stopAnimationTriggerName))
                {
                    AnimationHelper.StartAllAnimationsInChildren(animationContainer, stopAnimationTriggerName);
                }
                AnimationHelper.StopAllParticleSystemsInChildren(animationContainer);
            }
        }

        private void SwitchBarSprite(bool active)
        {
            if(active)
            {
                fillBarBackgroundImage.sprite = enabledBarBackgroundSprite;
                fillBarImage.sprite = enabledBarSprite;
            }
            else
            {
                fillBarBackgroundImage.sprite = disabledBarBackgroundSprite;
                fillBarImage.sprite = disabledBarSprite;
            }
        }

        /// <summary>
        /// Reads round the float to the nearest int, so 2.6 gives 3. Writes go through
        /// Slider.value, so they are clamped to the range and raise onValueChanged when the value
        /// changes.
        /// </summary>
        protected int sliderValue
        {
            get
            {
                return Mathf.RoundToInt(slider.value);
            }
            set
            {
                slider.value = value;
            }
        }

        private void ConvertButtonClicked()
        {
            convertAction.Trigger();
        }

        /// <summary>
        /// Listener added in Init; it rounds the same way as sliderValue, so subclasses only ever
        /// see ints.
        /// </summary>
        private void internalSliderValueChanged (float value)
        {
            OnSliderValueChanged(Mathf.RoundToInt(value));
        }

        private void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        private IEnumerator TriggerClickWithDelay()
        {
            // delay the click by one frame.
            yield return true;

            OnConvertButtonPressed();
        }

        /// <summary>
        /// Empty hook that runs one frame after a click the throttle let through.
        /// </summary>
        protected virtual void OnConvertButtonPressed()
        {

        }

        protected virtual void OnSliderValueChanged(int value)
        {

        }
    }
}
