using UnityEngine;
using Jalbelio.Navigation;
using Jalbelio.Events;
using Jalbelio.ResourceLoading;
using Jalbelio.Modals;
using Jalbelio.Base;
using System;
using Jalbelio.Framework.Modules;

/// <summary>
/// A screen's identity is its runtime type name. Two instances of the same class are equal under
/// both Equals and ==.
/// </summary>
public class MHScreen : GameEvent
{
    public Jalbelio.Navigation.Manager.ScreenType screenType;

    public object args;
    public bool IsMetaScreen;
    public bool markedForClosing;

    string name;

    public MHScreen(bool metaScreen) {
        IsMetaScreen = metaScreen;
        screenType = Jalbelio.Navigation.Manager.ScreenType.Screen;
    }

    public MHScreen(bool metaScreen, Jalbelio.Navigation.Manager.ScreenType _screenType) {
        IsMetaScreen = metaScreen;
        screenType = _screenType;
    }

    public override String ToString() {
        // The type name is cached on first use.
        if (name == null) {
            name = this.GetType().Name;
        }
        return name;
    }

    public override bool Equals(System.Object obj)
    {
        if (obj == null) {
            return false;
        }

        MHScreen otherObj = obj as MHScreen;

        // Casting to object keeps the overloaded == from being called here.
        if ((object)otherObj == null) {
            return false;
        }

        return this.ToString() == otherObj.ToString();
    }

    /// <summary>
    /// Lets a screen index string-keyed dictionaries directly, as in nodeList[screen].
    /// </summary>
    public static implicit operator string(MHScreen value) {
        return value.ToString();
    }

    public static bool operator ==(MHScreen lft, MHScreen rgt)
    {
        // Also covers both sides being null.
        if (System.Object.ReferenceEquals(lft, rgt)) {
            return true;
        }

        // The object casts keep the null checks from recursing into this operator.
        if((object)lft == null || (object)rgt == null) {
            return false;
        }

        return lft.ToString().Equals(rgt.ToString());
    }

    public static bool operator !=(MHScreen lft, MHScreen rgt)
    {
        return !(lft == rgt);
    }
}

/// <summary>
/// ResetStack stops at the nearest RootScreen and leaves it, and everything below it, open.
/// </summary>
public class RootScreen : MHScreen {
    public RootScreen(bool metaScreen) : base(metaScreen) { }
    public RootScreen(bool metaScreen, Manager.ScreenType _screenType) : base(metaScreen, _screenType) { }

}

namespace Jalbelio.Navigation
{
    /// <summary>
    /// Base for screen controllers. The manager calls Attach, Deattach, Pause and Resume as the
    /// stack changes.
    /// </summary>
    public abstract class Node : MHObject
    {
        //Component References
        protected GameObject go;

        public Modal modal { get; private set; }
        public ModalViewModel modalView { get; private set; }

        private static IMHModuleManager moduleMaster;
        protected bool destroyModalImmediatelyAtDetach = false;
        public bool ignoreEnterTransition;
        public bool ignoreExitTransition;

        protected IEventBus eventBus;

        public bool isAttached;

        public bool hasModal = true;

        public MHScreen screen {get; protected set;}

        protected bool featureFinished;

        public Node()
        {
            eventBus = EventBus.Instance;
        }

        public virtual bool IsValid(System.Object args) {
            // The default is false. A node that does not override IsValid never opens, and the
            // Open callback gets false.
            return false;
        }

        public abstract void Attach(MHScreen screen, System.Object args);
        public abstract void Deattach(MHScreen screen, System.Object args);
        public abstract string GetFeatureSlug();

        public virtual void Resume(System.Object args)
        {
            AttachDefaultListeners ();
        }

        public virtual void Pause()
        {
        }

        public void AttachDefaultListeners()
        {
        }

        /// <summary>
        /// Anything modifiable on the modal but not by the modal can be placed here.
        /// for example, where to place the modal. Setting those positions can't be accessed abstractedly by the slot
        /// and or the modal manager (Modals), so by defining it here you just keep the Abstracted application
        /// of the slot (AttachOnScene)
        /// ATTENTION: go will not be instatiated before this method is called!
        /// </summary>
        /// <param name="go">The GameObject containing the model (nothing has been attached yet</param>
        protected virtual void CustomModalSetup(GameObject go)
        {

        }

        /// <summary>
        /// Do not override this method anymore. Override ignores this, and uses the modal field from
        /// ModalController's ModalNodeOptions instead!
        /// </summary>
        public virtual ResourceLoading.NodeResources GetResourcePaths()
        {
            return null;
        }

        /// <summary>
        /// Get's the slugs for a resource of this node's feature
        /// Must be called from override of AttachModal() method and/or GetResourcePaths()
        /// </summary>
        /// <returns>The resource slugs.</returns>
        /// <param name="resourceSlug">Resource slug.</param>
        /// <param name="skinSlug">Skin slug.</param>
        protected FeatureSkinElementSlugs GetResourceSlug(string resourceSlug, string skinSlug = null) {
            return new FeatureSkinElementSlugs(GetFeatureSlug(), resourceSlug, skinSlug);
        }

        protected void AttachModalWithCallback(FeatureSkinElementSlugs slugs, MHScreen screen)
        {
            // screen is set first so it is recorded even if a later check throws. The prefab must
            // have a ModalInsertable, and its first label names the slot.
            this.screen = screen;
            go = ResourceLoader.LoadPrefab(slugs);
            if (go == null) {
                throw new UnityException ("AttachModal - ResourceLoader did not found prefab "+ slugs);
            }

            if (eventBus == null) {
                throw new UnityException("Node does not have an event bus, the Node() constructor was not called (base for " + this.GetType().Name);
            }

            ModalInsertable modalInsertable = go.GetComponent<ModalInsertable>();
            if (modalInsertable == null) {
                throw new UnityException("Prefab " + slugs + " must have a ModalInsertable component, because is used as a Modal.");
            }

            // The slot calls AfterAttachOnScene once the modal is placed. CustomModalSetup runs
            // before the modal's own setup.
            eventBus.PublishWithFeedback(new SlotChannel.AttachModal(modalInsertable, modalInsertable.labels[0], screen, this, AfterAttachOnScene, CustomModalSetup));
        }

        /// <summary>
        /// The enter animation needs both a ready modal and permission. Whichever of the two
        /// arrives last starts it.
        /// </summary>
        protected virtual void AfterAttachOnScene(Modal model, ModalViewModel modalView)
        {
            modal = model;
            this.modalView = modalView;
            StartEnterAnimationIfAllowed ();
        }

        protected void beforeDetachFromScene()
        {
            StartExitAnimationIfAllowed ();
        }

        public void FeatureFinished()
        {
            // Close is published at most once per attach cycle. The flag is reset in
            // AfterExitAnimationFinished.
            if (featureFinished) {
                // we never wants to send that twice!
                return;
            }
            featureFinished = true;
            EventBus.Instance.Publish(new NavigationChannel.Close (screen));
        }

        private bool startEnterAnimationAllowed;
        private UnityEngine.Events.UnityAction afterEnterCallback;

        public void SetStartEnterAnimationAllowed( UnityEngine.Events.UnityAction callback )
        {
            // The callback runs once, right after the enter status is set, and is then dropped.
            afterEnterCallback = callback;

            startEnterAnimationAllowed = true;
            StartEnterAnimationIfAllowed ();

        }

        private void StartEnterAnimationIfAllowed()
        {
            bool modalReady = modal != null;
            if(hasModal && modalReady && startEnterAnimationAllowed) {

                modal.Init(Status.Enter);

                if (afterEnterCallback != null) {
                    afterEnterCallback ();
                    afterEnterCallback = null;
                }
            }
        }


        public void AfterEnterAnimationFinished()
        {
            if (hasModal && modal != null) {
                modal.CurrentStatus = Status.Visible;
            }
        }

        private bool startExitAnimationAllowed;
        private UnityEngine.Events.UnityAction afterExitCallback;

        public void SetStartExitAnimationAllowed( UnityEngine.Events.UnityAction callback )
        {
            afterExitCallback = callback;

            startExitAnimationAllowed = true;
            StartExitAnimationIfAllowed ();

        }

        private void StartExitAnimationIfAllowed()
        {
            if (!hasModal) {
                return;
            }

            if (startExitAnimationAllowed) {

                if (modal != null) {
                    // As soon as the modal status is set to Exit this NavigationNode cannot start the enter transition anymore
                    // because as soon the modal reports its exit status again it will be destroyed!
                    modal.CurrentStatus = Status.Exit;
                }

            }
        }

        public void AfterExitAnimationFinished()
        {
            if (hasModal && modal != null) {
                modal.CurrentStatus = Status.Hidden;
                modal.myBus.Publish (new Jalbelio.Events.ModalChannel.AtModalDetach ());

                // The slot label is read from go, so this must run before go is cleared below.
                eventBus.Publish (new SlotChannel.DetachModal (go.GetComponent<ModalInsertable>().labels[0], screen, destroyModalImmediatelyAtDetach));
            }

            // Clears per-cycle state so the node can be attached again. The exit callback runs
            // after the reset.
            go = null;
            modal = null;

            featureFinished = false;
            startEnterAnimationAllowed = false;
            startExitAnimationAllowed = false;

            if (afterExitCallback != null) {
                afterExitCallback ();
                afterExitCallback = null;
            }
        }

        public virtual void HideModal()
        {
            if (!hasModal || modal == null) { return; }

            modalView.gameObject.SetActive(false);
        }

        public virtual void ShowModal()
        {
            if (!hasModal || modal == null) { return; }

            modalView.gameObject.SetActive(true);
        }

        public bool isVisible()
        {
            // I tried to rely on the status, but if same Node for different screens modal status is not enough anyway
            return modalView != null && modalView.gameObject.activeInHierarchy;
        }
    }
}
