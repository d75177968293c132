/*
 * Builds and drives the visible parts of one modal. It finds the content, overlay, background and
 * close-button children, creates the Modal model and its bus from the given options, and reacts to
 * attach and show events. Show starts the in animation and places the close button. Finish starts
 * the out animation, whose end calls back into FinishFeature to tell the node. Init must run
 * before anything else, since the other members read the model or the found children.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Navigation;
using Jalbelio.Modals;
using DG.Tweening;

namespace Jalbelio.Modals
{
    public class ModalViewModel : MHMonoBehaviour
    {
        public Modal modal { get; private set; }

        public IModalEventListener modalContent { get; private set; }
        public MHScreen screen { get; set; }
        public GameObject myContentGO;

        private GameObject myOverlayGO;
        private GameObject myBackgroundGO;
        private GameObject myCloseButton;

        private string slotName;
        private bool finished = false;
        public Node node = null;
        public ModalViewModelAnimations modalViewModelAnimations;

        /// <summary>
        /// The four children are looked up by exact name; a missing one makes FindChild return null
        /// and the .gameObject access throw. The animations object is created last because its
        /// constructor reads modal and myContentGO.
        /// </summary>
        public void Init(Options options, string slotName = null)
        {
            this.slotName = slotName;

            myContentGO = this.transform.FindChild("Content").gameObject;
            myOverlayGO = this.transform.FindChild("Overlay").gameObject;
            myBackgroundGO = this.transform.FindChild("Background").gameObject;
            myCloseButton = this.transform.FindChild("CloseButton").gameObject;

            modal = new Modal(options);
            modal.myBus.AddListener<ModalChannel.AtModalAttach>(this, this.AtAttach);
            modal.myBus.AddListener<ModalChannel.AtModalShow>(this, this.AtShow);
            modal.myBus.AddListener<ModalChannel.AtModalHide>(this, this.AtHide);
            modal.myBus.AddListener<ModalChannel.AtModalEnter>(this, this.AtEnter);
            modal.myBus.AddListener<ModalChannel.AtModalExit>(this, this.AtExit);

            BuildModal();
            modalViewModelAnimations = new ModalViewModelAnimations(this);
        }

        public Modal GetModel()
        {
            return this.modal;
        }

        private void BuildModal()
        {
            DrawOverlay();
            DrawBackground();
            DrawCloseButton();
        }

        private void DrawOverlay()
        {
            GameObject overlayGO = null;
            // Only FullScreen has a case; any other overlay type leaves overlayGO null and
            // activates no overlay.
            switch (this.modal.options.overlayType)
            {
                case OverlayType.FullScreen:
                    {
                        overlayGO = this.myOverlayGO.transform.FindChild("Fullscreen").gameObject;
                        break;
                    }
            }
            if (overlayGO != null)
            {
                overlayGO.SetActive(true);
                overlayGO.GetComponent<UnityEngine.UI.Image>().color = this.modal.options.overlayColor;
                overlayGO.GetComponent<ModalOverlay>().modalViewModel = this;
            }
        }

        private void DrawBackground()
        {
            if (this.myBackgroundGO != null)
            {
            }
        }

        /// <summary>
        /// Unity's GetComponentInChildren skips inactive objects by default, so the button is
        /// activated while the bus is handed to its ModalCloseButton, then hidden again until show.
        /// </summary>
        private void DrawCloseButton()
        {
            if (this.myCloseButton != null)
            {
                ShowCloseButton();
                this.myCloseButton.GetComponentInChildren<ModalCloseButton>().bus = this.modal.myBus;
                HideCloseButton();
            }
        }

        public void ShowCloseButton()
        {
            if (myCloseButton == null)
            {
                Debug.LogError("ShowCloseButton after modal close " + slotName);
                return;
            }
            this.myCloseButton.SetActive(true);
        }

        public void HideCloseButton()
        {
            if (myCloseButton == null)
            {
                Debug.LogError("HideCloseButton after modal close " + slotName);
                return;
            }
            this.myCloseButton.SetActive(false);
        }

        public void MoveCloseButtonToPosition(Vector3 newPosition)
        {
            myCloseButton.transform.position = newPosition;
        }

        private void AtAttach(ModalChannel.AtModalAttach e)
        {
            // The modal's content is taken to be the first child of Content; if that child has no
            // IModalEventListener, modalContent is null.
            this.modalContent = myContentGO.transform.GetChild(0).GetComponent<IModalEventListener>();
        }

        private void AtEnter(ModalChannel.AtModalEnter e)
        {
        }

        private void AtShow(ModalChannel.AtModalShow e)
        {
            this.modalViewModelAnimations.StartInAnimation();

            // When a custom position is given, the close button is reparented under it, then
            // centred with its local transform reset, so it sits on that anchor rather than
            // keeping its old offset.
            if (modal.options.customCloseButtonPosition != null)
            {
                myCloseButton.transform.SetParent(modal.options.customCloseButtonPosition.transform);
                GameObjectHelper.SetCenterd(myCloseButton);
                GameObjectHelper.ResetLocalPositionScaleRotation(myCloseButton);
            }

            if (modal.options.closeButtonAtShow)
            {
                ShowCloseButton();
            }
        }

        private void AtExit(ModalChannel.AtModalExit e)
        {
        }

        public void AtHide(ModalChannel.AtModalHide e)
        {
        }

        /// <summary>
        /// Only the first call starts the out animation; repeats return at once. When that
        /// animation ends, ModalViewModelAnimations calls FinishFeature.
        /// </summary>
        public void Finish()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            modalViewModelAnimations.StartOutAnimation();
        }

        /// <summary>
        /// node must be assigned by the time the out animation ends, or this throws.
        /// </summary>
        public void FinishFeature()
        {
            this.node.FeatureFinished();
        }

        private void OnDestroy()
        {
            // Clearing the model's bus also drops the subscriptions other components, such as
            // ModalInsertable, added to it.
            if (this.modal != null && this.modal.myBus != null)
            {
                this.modal.myBus.ClearAllEventListeners();
            }
        }
    }
}
