using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;

using Jalbelio.Currencies.Converters;

using Jalbelio.Currencies;
using static Jalbelio.Currencies.CurrenciesChannel;

using DRADAFEN;
using static DRADAFEN.IAPChannel;
using AlraVex;


namespace Jalbelio.Diamonds
{
    /// <summary>
    /// Converter logic for Diamonds to Magic Conversion Slider
    /// Updates the Diamonds Needed and Quantity of Magic for each convertion of diamonds to magic
    /// </summary>
    public class DiamondsToMagicConversionSliderVM : ConversionSliderVM
    {
        /// <summary>
        /// GameObject encapsulating the diamonds and magic canvases
        /// </summary>
        public GameObject conversionDescriptionContainer;

        /// <summary>
        /// RectTransform of the container for the diamonds and magic canvases
        /// </summary>
        public RectTransform conversionDescriptionMovableContainer;

        /// <summary>
        /// Margin fo the marginable conteiner for the diamods and magic canvases
        /// </summary>
        public float movableContainerMarginPercentage = 10f;

        /// <summary>
        /// Text for displaying the value of diamonds necessary for the coversion
        /// </summary>
        public Text diamondsQuantityText;

        /// <summary>
        /// Text for displaying the value of magic gained with the coversion
        /// </summary>
        public Text magicQuantityText;

        /// <summary>
        /// The coverter used to check conversion
        /// </summary>
        private ICurrencyConverter converter;

        /// <summary>
        /// Reference to the diamonds manager for getting how many diamonds are available
        /// </summary>
        private DiamondsManager diamondsManager;

        /// <summary>
        /// Reference to the module where we get the values of coversions min_value and rate
        /// </summary>
        private ConverterDiamondsToMagicMHModule module;

        /// <summary>
        /// Flag that tells if the player has move the slider to resize the movable container
        /// </summary>
        private bool sliderMoved = false;

        /// <summary>
        /// Local variable for storing the canvas RectTransform
        /// </summary>
        private RectTransform canvasContainer;    


        /// <summary>
        /// Convertion Status
        /// </summary>
        private bool purchaseRunning = false;

        /// <summary>
        /// Magic manager for checking the number of magic available
        /// </summary>
        private MagicManager magicManager;

        /// <summary>
        /// To check if there was a magic purchase
        /// </summary>
        private int diamondsValueBeforePurchase = 0;

        /// <summary>
        /// To check if there was a magic purchase
        /// </summary>
        private int diamondsValueAfterPurchase = 0;

        /// <summary>
        /// Setup of the slider on start
        /// </summary>
        private void Start()
        {
            base.Start();

            //init the slider
            this.Init();

            // The bar and background sprites are captured here, after Init, as the enabled look.
            enabledBarSprite = fillBarImage.sprite;
            enabledBarBackgroundSprite = fillBarBackgroundImage.sprite;

            //recover the module
            module = GetMHModule<ConverterDiamondsToMagicMHModule>();

            //get the convert 
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CurrencyConverter<Currency.Diamonds, Currency.Magic>>>(this,
                e =>
                {
                    converter = e.instance;
                }
            );

            //get the magic manager
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MagicManager>>(this,
                e =>
                {
                    magicManager = e.instance;
                }
            );

            //recover the diamonds manager
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DiamondsManager>>(this,
                e =>
                {
                    // UpdateSliderValues reads converter, magicManager and module, so it runs from
                    // the last of the three provider listeners. All three must be set by then.
                    diamondsManager = e.instance;
                    //call to update the slider every time this view is reset     
                    UpdateSliderValues();
                }
            );

            // Listeners are added after the providers are requested, because their callbacks call
            // UpdateSliderValues.
            AddListeners();

            //recover the canvas RectTransform
            canvasContainer = this.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            
        }

        /// <summary>
        /// Calls to the function for controlling the movable container
        /// </summary>
        private void LateUpdate()
        {
            // Repositioning is deferred to LateUpdate, so it runs at most once per frame however
            // often the flag was set.
            if (sliderMoved)
            {
                sliderMoved = false;
                CheckMovableContainer();
            }
        }

        /// <summary>
        /// Add all MH Event listeners for the Diamonds to Magic Conversion
        /// </summary>
        private void AddListeners()
        {
            //Update Diamonds and Magic value on screen
            EventBus.Instance.AddListener<CurrencyQuantityHasBeenUpdated<Currency.Diamonds>>(this, AtDiamondsUpdated);

            //means the users has a pending purchase in progress
            EventBus.Instance.AddListener<PurchaseStart>(this,
                e =>
                {
                    // The before and after values are cleared so an earlier update cannot satisfy
                    // the threshold-crossing check in AnimationShouldPlay.
                    diamondsValueBeforePurchase = 0;
                    diamondsValueAfterPurchase = 0;
                    DisableSlider();
                    StopAnimations();
                    // While this flag is set, the update methods neither re-enable the slider nor
                    // start animations.
                    purchaseRunning = true;
                }
            );

            //means the users purchase has ended
            EventBus.Instance.AddListener<PurchaseEnd>(this,
                e =>
                {
                    // A canceled or failed purchase clears the flag at once. Any other result
                    // keeps it set until a currency animation finished event clears it.
                    if (e.result == PurchaseResult.canceled || e.result == PurchaseResult.failed)
                    {
                        purchaseRunning = false;
                        UpdateSliderValues();
                    }
                    else
                    {
                        UpdateSliderValues();
                    }
                }
            );

            //detect if the magic animation has finished
            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, AtMagicAnimationFinished);

            //detect if the diamonds animation has finished
            EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>>(this, AtDiamondsAnimationFinished);

            //detect if we have a help bubble opened
            EventBus.Instance.AddListener<TournamentChannel.ShopHelpBubbleClicked>(this, e =>
            {
                // Opening the help bubble stops the animations. Closing it restarts them only if
                // they should play and the convert button is interactable.
                if (e.open)
                {
                    StopAnimations();
                }
                else
                {
                    if (AnimationShouldPlay())
                    {
                        if (convertButton.interactable)
                        {
                            StartAnimations();
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Fires after the diamonds are updated
        /// </summary>
        private void AtDiamondsUpdated(CurrencyQuantityHasBeenUpdated<Currency.Diamonds> e)
        {
            // The old and new values are recorded for the threshold-crossing check in
            // AnimationShouldPlay.
            diamondsValueBeforePurchase = e.oldValue;
            diamondsValueAfterPurchase = e.newValue;
            UpdateSliderValues();
        }

        /// <summary>
        /// Animation finished for magic
        /// </summary>
        private void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
        {
            // The end of either currency animation ends the purchase state and refreshes the
            // slider.
            purchaseRunning = false;
            UpdateSliderValues();
        }

        /// <summary>
        /// Animation finished for diamonds
        /// </summary>
        private void AtDiamondsAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Diamonds> e)
        {            
            purchaseRunning = false;
            UpdateSliderValues();
        }

        /// <summary>
        /// Update the Slider Max and Min values for correct conversion
        /// </summary>
        protected void UpdateSliderValues()
        {

            //recover the user available diamonds
            int availableDiamonds = diamondsManager.GetAvailableDiamonds();

            //get the user amount of magic that he can convert
            int availableConvertableMagic = converter.GetMaximumConvertableValue(availableDiamonds);

            //if the user has less than the required diamonds we will set the slider accordingly
            if (availableDiamonds < module.conversion_min_value.AsInt)
            {
                //fake slider to prevent conecutive updates
                SetSliderSettings(0, 1);
                // Below the minimum, the range is 0..1 at value 0. A magic of 0 then makes the
                // convert button non-interactable.
                sliderValue = (int)slider.minValue;

                // The slider is disabled here only when no purchase is running, because a running
                // purchase has already disabled it.
                if (!purchaseRunning)
                {
                    DisableSlider();
                    StopAnimations();
                }
                //disable the join canvas
                conversionDescriptionContainer.SetActive(false);
            }
            else
            {
                if (!purchaseRunning)
                {
                    if (AnimationShouldPlay())
                    {
                        StartAnimations();
                    }
                    EnableSlider();
                }
                //active the join canvases                
                conversionDescriptionContainer.SetActive(true);

                // With exactly one convertible magic, the range stays 0..1.
                if (availableConvertableMagic == 1)
                {
                
                    //fake slider to prevent conecutive updates
                    SetSliderSettings(0, 1);
                }
                else
                {
                    // Otherwise the range is 0 to the maximum convertible magic. For example, a
                    // maximum of 5 gives 0..5.
                    SetSliderSettings(0, converter.GetMaximumConvertableValue(availableDiamonds));
                }
                // The slider starts at its maximum, so the default offer converts everything that
                // can be converted.
                sliderValue = (int)slider.maxValue;
            }

            // The diamond count shown is derived from the magic value through the conversion rate.
            UpdateConvertDetails(MagicToDiamonds(sliderValue), sliderValue);

            //set flag to true to accket size for the movable container (side of the screen)
            sliderMoved = true;
        }

        /// <summary>
        /// Sets all the details to update based on the diamonds value
        /// </summary>
        /// <param name="diamonds">The amount of diamonds</param>
        protected void UpdateConvertDetails(int diamonds, int magic)
        {
            //set the Text to inform the player how much magic he will gain
            diamondsQuantityText.text = diamonds.ToString();

            //Fill the magic needed text
            magicQuantityText.text = magic.ToString();

            //IF THE TOTAL MAGIC CONVERTABLE IS ZERO THEN THE "CONVERT NOW" SHOULD BE DISABLED
            //Thats because the user have not enough diamonds to make this magic
            if (!purchaseRunning)
            {               
                // With 0 magic selected there is nothing to convert, so the button is disabled.
                if (magic == 0)
                {
                    convertButton.interactable = false;
                    StopAnimations();
                }
                else
                {
                    convertButton.interactable = true;
                    if (AnimationShouldPlay())
                    {
                        StartAnimations();
                    }
                }
            }
        }

        /// <summary>
        /// Called when the convertButton is pressed.         
        /// </summary>
        protected override void OnConvertButtonPressed()
        {
            //Announce the magic pack coming from the conversion container
            EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(conversionDescriptionMovableContainer.position, false, true));

            // The pack announcement is published before the conversion, so the magic animation
            // starts from the container position. The slider stays disabled until the purchase
            // state is cleared.
            DisableSlider();
            StopAnimations();
            purchaseRunning = true;
            //Call to convert some of the users diamonds into magic
            converter.Convert(MagicToDiamonds(sliderValue));
        }

        /// <summary>
        /// Called when the slider value changes. Updates the displayed magic value.  
        /// </summary>
        protected override void OnSliderValueChanged(int value)
        {
            //update the millage of all the labales based on the magic value
            UpdateConvertDetails(MagicToDiamonds(value), value);

             //set flag to true to accket size for the movable container (side of the screen)
            sliderMoved = true;
        }

        /// <summary>
        /// Converts the input or available magic value to a diamonds value
        /// </summary>
        /// <param name="magic">The magic value to convert to diamonds</param>
        /// <returns>The converted value of diamonds</returns>
        protected int MagicToDiamonds(int magic)
        {
            // Diamonds are magic divided by the rate, rounded. For example, a rate of 0.25 turns 3
            // magic into 12 diamonds.
            return Mathf.RoundToInt(magic * (1f / module.conversion_rate.AsFloat));
        }

        /// <summary>
        /// Move the movable container based on the margin percentage and screen limits 
        /// </summary>
        private void CheckMovableContainer()
        {
            // Each side loses half the margin percentage. For example, width 1000 with 10% gives a
            // boundary of 500 − 50 = 450.
            float lhsCanvasBoundary = canvasContainer.rect.width / 2f - canvasContainer.rect.width * (movableContainerMarginPercentage / 200f);
            // This is half the container width, used to test its left and right edges.
            float margin = conversionDescriptionMovableContainer.rect.width / 2f;

            // The container is reset to zero before measuring, so each check starts from its
            // unshifted position.
            conversionDescriptionMovableContainer.localPosition = Vector3.zero;

            // The symmetric ±boundary test treats the canvas pivot as its horizontal centre.
            Vector3 containerPos = canvasContainer.InverseTransformPoint(conversionDescriptionMovableContainer.position);

            float movedPosition = 0f;
            // The container shifts right by the overflow. For example, boundary 450, centre −420
            // and half width 60 put the left edge at −480, so the shift is +30.
            if (containerPos.x - margin < -lhsCanvasBoundary)
            {
                movedPosition = -lhsCanvasBoundary - (containerPos.x - margin);
            }
            else if (containerPos.x + margin > lhsCanvasBoundary)
            {
                // This mirrors the case above, shifting left by the amount the right edge
                // overflows.
                movedPosition = lhsCanvasBoundary - (containerPos.x + margin);
            }

            Vector3 newPosition = conversionDescriptionMovableContainer.localPosition;
            // Only x is changed. It stays 0 when the container already fits.
            newPosition.x = movedPosition;
            conversionDescriptionMovableContainer.localPosition = newPosition;
        }

        /// <summary>
        /// Check that the animation should play
        /// </summary>
        private bool AnimationShouldPlay()
        {
            int availableDiamonds = diamondsManager.GetAvailableDiamonds();

            // The animation plays when the user is out of magic but has at least the minimum
            // diamonds. It also plays when the last diamond update, with both values nonzero,
            // crossed from below the minimum to at or above it. For example, with a minimum of 10,
            // going from 5 to 12 qualifies.
            if (magicManager.GetAvailableMagic() == 0 && availableDiamonds >= module.conversion_min_value.AsInt ||

                diamondsValueBeforePurchase != 0 && diamondsValueAfterPurchase != 0 &&

                diamondsValueBeforePurchase < module.conversion_min_value.AsInt && diamondsValueAfterPurchase >= module.conversion_min_value.AsInt)
            {
                return true;
            }

            return false;
        }

    }
}
