/*
 * Drives one quest row in a list, looking up its child widgets by name on first use. It then shows
 * either a placeholder, which is a loading spinner or "no quest" text, or a filled quest with
 * text, icon, progress, reward, a countdown and a button. Callers can block clicks with a button
 * spinner while work runs, and stop the countdown when the row is done. A missing child leaves its
 * field null, and most updates skip null widgets.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Timers;
using Jalbelio.UI;
using UnityEngine;
using UnityEngine.UI;

public class QuestListItemSlideViewModel : MHMonoBehaviour
{
    /// <summary>
    /// Guards the one-time child lookup in InitComponents.
    /// </summary>
    private bool init = false;

    /// <summary>
    /// Checked inside the click handler, so the spinner state blocks clicks without removing the
    /// listener.
    /// </summary>
    private bool canClick = true;

    private Text questName;
    private Text questDescription;
    private Image questIcon;
    private Button button;
    private Text buttonText;
    private Image buttonLoader;
    private Image backgroundImage;
    private Slider progressBar;
    private Text rewardCount;
    private Image rewardImage;
    private Text timeRemaining;
    private Text noQuest;
    private GameObject loader;

    /// <summary>
    /// Only the countdown from the latest filled update is kept, and StopTimer acts on this one
    /// alone.
    /// </summary>
    private SmarterCountdown countdown;

	// Use this for initialization
	void Start ()
	{
	    base.Start();
	}

    void InitComponents()
    {
        // The lookup happens once, so children added or renamed later are not picked up.
        if (init)
        {
            return;
        }
        init = true;

        // Only direct children are matched by name. The icon is the one exception: it is reached
        // two fixed levels below QuestIconBackground.
        foreach (Transform t in transform)
        {
            if (t.name == "Background")
            {
                backgroundImage = t.GetComponent<Image>();
            }
            if (t.name == "QuestName")
            {
                questName = t.GetComponent<Text>();
            }
            if (t.name == "QuestDescription")
            {
                questDescription = t.GetComponent<Text>();
            }
            if (t.name == "QuestIconBackground")
            {
                questIcon = t.GetChild(0).GetChild(0).GetComponent<Image>();
            }
            if (t.name == "Button")
            {
                button = t.GetComponent<Button>();
                // The first Text anywhere under the button becomes its label.
                buttonText = t.GetComponentInChildren<Text>();
                Transform loaderTransform = t.FindChild("Loader");
                if (loaderTransform != null)
                {
                    buttonLoader = loaderTransform.GetComponent<Image>();
                }
            }
            if (t.name == "Progress")
            {
                progressBar = t.GetComponent<Slider>();
            }
            if (t.name == "TimeRemaining")
            {
                timeRemaining = t.GetComponent<Text>();
            }
            if (t.name == "Reward")
            {
                rewardCount = t.GetComponent<Text>();
            }
            if (t.name == "NoQuest")
            {
                noQuest = t.GetComponent<Text>();
            }
            if (t.name == "RewardImage")
            {
                rewardImage = t.GetComponent<Image>();
            }
            if (t.name == "Loader")
            {
                loader = t.gameObject;
            }
        }
    }

    /// <summary>
    /// Placeholder state: hides the quest widgets, then shows the loader when loading is true or
    /// the "no quest" text when it is false. The reward image and the button spinner are left as
    /// they were.
    /// </summary>
    public void UpdateUI(Color backgroundColor, bool loading)
    {
        InitComponents();

        if (backgroundImage != null)
        {
            backgroundImage.color = backgroundColor;
        }

        if (questName != null)
        {
            questName.gameObject.SetActive(false);
        }

        if (questDescription != null)
        {
            questDescription.gameObject.SetActive(false);
        }

        if (questIcon != null)
        {
            questIcon.gameObject.SetActive(false);
        }

        if (button != null)
        {
            button.gameObject.SetActive(false);
        }

        if (progressBar != null)
        {
            progressBar.gameObject.SetActive(false);
        }

        if (timeRemaining != null)
        {
            timeRemaining.gameObject.SetActive(false);
        }

        if (rewardCount != null)
        {
            rewardCount.gameObject.SetActive(false);
        }
        
        if (loading)
        {
            if (loader != null)
            {
                loader.SetActive(true);
            }

            if (noQuest != null)
            {
                noQuest.gameObject.SetActive(false);
            }
        }
        else
        {
            if (loader != null)
            {
                loader.SetActive(false);
            }

            if (noQuest != null)
            {
                noQuest.gameObject.SetActive(true);
            }
        }
    }

    public void UpdateUI(Color backgroundColor, string questName, string questDescription, Sprite questIcon, string buttonText, UnityEngine.Events.UnityAction onClick, float progressBarValue, string timeRemaining, DateTime? questTime, string rewardCount, Sprite rewardSprite)
    {
        // Resets clickability, so a row reused after ShowButtonLoader becomes clickable again.
        canClick = true;

        InitComponents();

        if (backgroundImage != null)
        {
            backgroundImage.color = backgroundColor;
        }

        if (this.questName != null)
        {
            this.questName.text = questName;
        }

        if (this.questDescription != null)
        {
            this.questDescription.text = questDescription;
        }

        if (this.questIcon != null)
        {
            this.questIcon.sprite = questIcon;
        }

        if (button != null)
        {
            this.buttonText.gameObject.SetActive(true);
            if (buttonLoader != null) buttonLoader.gameObject.SetActive(false);
            this.buttonText.text = buttonText;
            
            // Replaces any handler from an earlier update, so a click runs only the latest
            // callback.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                if (canClick)
                {
                    onClick();
                }
            });
        }

        if (progressBar != null)
        {
            progressBar.value = progressBarValue;
        }

        if (this.timeRemaining != null)
        {
            string cooldownText = string.Empty;
            if (questTime != null)
            {
                countdown = new SmarterCountdown(questName + "QuestCountdown");
                // The absolute gap is used, so a quest time 90 seconds in the future or 90 seconds
                // in the past both give a 90-second countdown.
                int seconds = (int)(DateTime.UtcNow - questTime.Value).TotalSeconds;
                if (seconds < 0)
                {
                    seconds = -seconds;
                }
                countdown.countToSeconds = seconds;
                countdown.periodsDisplayCount = 1;
                countdown.StartCount();
                // Each step rewrites the label as the caller's prefix, a space, then the current
                // step text.
                countdown.StepChanged.AddListener((e) =>
                {
                    cooldownText = e.GetCurrentStepAsText();
                    this.timeRemaining.text = timeRemaining + " " + cooldownText;
                });
                cooldownText = countdown.GetCurrentStepAsText();
            }
            // With no quest time, the label is the prefix followed by a trailing space.
            this.timeRemaining.text = timeRemaining + " " + cooldownText;
        }

        if (this.rewardCount != null)
        {
            this.rewardCount.text = rewardCount;
        }

        if (rewardImage != null)
        {
            rewardImage.sprite = rewardSprite;
            // Resizes the image to the sprite's own pixel size.
            rewardImage.SetNativeSize();
        }

        if (noQuest != null)
        {
            noQuest.gameObject.SetActive(false);
        }

        if (loader != null)
        {
            loader.SetActive(false);
        }
    }

    public void ShowButtonLoader()
    {
        // Called before any UpdateUI, the widget fields are still null and nothing changes on
        // screen. Clicks stay blocked until the next filled update or HideButtonLoader.
        canClick = false;
        if (buttonLoader != null)
        {
            buttonLoader.gameObject.SetActive(true);
        }
        if (buttonText != null)
        {
            buttonText.gameObject.SetActive(false);
        }
    }

    public void HideButtonLoader()
    {
        canClick = true;
        if (buttonLoader != null)
        {
            buttonLoader.gameObject.SetActive(false);
        }
        if (buttonText != null)
        {
            buttonText.gameObject.SetActive(true);
        }
    }

    public void StopTimer()
    {
        if (countdown != null)
        {
            countdown.StopCount();
        }
    }
}
