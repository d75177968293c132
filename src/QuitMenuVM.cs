/*
 * Runs the app-quit confirmation modal. With custom animations, attach plays ENTER and builds a
 * throttled closer. The closer stops ENTER, locks the buttons, plays EXIT, publishes
 * QuitAppMenuClosed and finishes the modal. Finish and ExitApp trigger the closer only after the
 * in-animation has finished, so earlier presses are ignored. Without custom animations, both close
 * the menu at once. quitButtonPressed records which path closed the menu, and when it is set, the
 * end of the out-animation quits the application.
 */
using Jalbelio.Modals;
using System.Collections;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;

public class QuitMenuVM : MHMonoBehaviour, IModalEventListener {

    private ModalViewModel myModalView;

    public Button[] buttons;
    public bool hasCustomAnimations = true;
    public float exitDelay = 3;
    protected ThrottleCallback finishDebouncer;
    protected bool entered = false;
    private bool quitButtonPressed = false;

    public void AtModalAttach(ModalChannel.AtModalAttach e) {
        myModalView = e.modalViewModel;
        if (hasCustomAnimations) {
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "ENTER");
            finishDebouncer = new ThrottleCallback(() => {
                AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, "ENTER");
                foreach (Button buttonButton in buttons) {
                    buttonButton.interactable = false;
                }

                AnimationHelper.StartAllAnimationsInChildren(gameObject, "EXIT");
                // Reports the value quitButtonPressed has when the closer runs.
                EventBus.Instance.Publish(new QuitScreenChannel.QuitAppMenuClosed(quitButtonPressed));
                myModalView.Finish();
            }, "QuitMenuVM");
            finishDebouncer.throttleTime = exitDelay;
        }
    }

    public void AtModalShow(ModalChannel.AtModalShow e) {
        EventBus.Instance.Publish(new QuitScreenChannel.QuitAppMenuOpened());
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
        Finish();
    }

    public void AtModalHide(ModalChannel.AtModalHide e) {
    }

    public void AtModalDetach(ModalChannel.AtModalDetach e) {
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e) {
    }

    public void AtModalExit(ModalChannel.AtModalExit e) {
    }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) {
        foreach (Button buttonButton in buttons) {
            buttonButton.interactable = true;
        }
        // The buttons stay disabled and close requests are ignored until this runs.
        entered = true;
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e) {
        if (quitButtonPressed) {
            // The string must match the coroutine's method name.
            StartCoroutine("SlowQuit");
        }
    }

    private IEnumerator SlowQuit() {
		Application.Quit();
		yield return true;
    }

    public void Finish() {
        // Reset so that a plain close reports false even after an earlier ExitApp press.
        quitButtonPressed = false;
        if (hasCustomAnimations) {
            if (entered) {
                finishDebouncer.Trigger();
            }
        } else {
            EventBus.Instance.Publish(new QuitScreenChannel.QuitAppMenuClosed(false));
            myModalView.Finish();
        }
    }

    public void ExitApp() {
        // Set before the closer runs, so both the closed event and the out-animation handler see
        // it.
        quitButtonPressed = true;
        if (hasCustomAnimations) {
            if (entered) {
                finishDebouncer.Trigger();
            }
        } else {
            EventBus.Instance.Publish(new QuitScreenChannel.QuitAppMenuClosed(true));
            myModalView.Finish();
        }
    }

}
