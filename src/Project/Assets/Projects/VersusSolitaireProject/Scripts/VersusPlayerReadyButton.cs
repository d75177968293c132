/*
 * A toggle-style ready button for one player: each click flips a pressed flag, swaps the label and
 * sprite to match, and raises OnReadyButtonPressed with the new state. VersusStartGameRibbonVM
 * subscribes to that event to count ready players, and to AtShow to learn when the buttons become
 * visible.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalbelio;
using AlraVex;

namespace Jalbelio.VersusSolitaire
{
    public class VersusPlayerReadyButton : MHMonoBehaviour
    {
        private const string readyLanguageKey = "READY";
        private const string readyPressedLanguageKey = "READY_PRESSED";
        public Text readytext;
        private Button button;
        private Image image;
        private Sprite defaultSprite;
        private Sprite pressedSprite;
        private bool pressed;

        public delegate void ReadyButtonPressed(bool pressedState);

        public UnityEvent AtShow = new UnityEvent();

        public event ReadyButtonPressed OnReadyButtonPressed;

        void OnEnable()
        {
            // Raised on every enable, not only the first, so listeners hear each time the button
            // becomes visible.
            AtShow.Invoke();
        }

        void Start()
        {
            base.Start();

            button = GetComponent<Button>();
            image = button.targetGraphic as Image;
            SpriteState spriteState = button.spriteState;
            defaultSprite = image.sprite;
            pressedSprite = spriteState.pressedSprite;

            // The button's own sprite swap is switched off after its pressed sprite is cached,
            // because UpdateUI swaps the sprites itself to keep the pressed look while the button
            // is toggled.
            button.transition = Selectable.Transition.None;
        }

        public void OnClick()
        {
            pressed = !pressed;
            UpdateUI();

            if (OnReadyButtonPressed != null)
            {
                OnReadyButtonPressed(pressed);
            }
        }

        public void Disable()
        {
            button.interactable = false;
            // Clearing the subscribers as well as blocking input means no further state reaches
            // the ribbon.
            OnReadyButtonPressed = null;
        }

        private void UpdateUI()
        {
            if (pressed)
            {
                readytext.text = Language.Get(readyPressedLanguageKey);
                image.sprite = pressedSprite;
            }
            else
            {
                readytext.text = Language.Get(readyLanguageKey);
                image.sprite = defaultSprite;
            }
        }

        void OnDestroy()
        {
            OnReadyButtonPressed = null;
        }
    }
}
