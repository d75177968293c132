/*
 * Shows a player's avatar under a "PhotoMask" child, either a downloaded photo in a RawImage or a
 * sprite in an Image, with only one of the two active at a time. AttachModel caches the child
 * references through Init, subscribes to the player's bus, picks a photo, bundled opponent image
 * or default sprite by player kind, shows the "me" ribbon for the local player and makes the mask
 * visible. Photo downloads go through LeanLoader, whose error callback sets couldNotLoadImage so
 * that the load callback falls back to a default. Release methods detach listeners, clear both
 * images and return the object to the pool, either at once or after a number of frames.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    /**
     * <p><code> BaseAvatarView </code> is the base class for the avatar components.</p>
     */
    public class BaseAvatarView : Jalbelio.Base.MHMonoBehaviour
    {
        /// <summary>
        /// Width and height sent with Facebook picture requests and used when building opponent
        /// sprites.
        /// </summary>
        public int AvatarWidth = 134;
        public int AvatarHeight = 134;
        public bool useCustomFBPictureSize;
        public bool hasMeRibbon;
        /// <summary>
        /// Pool for default pictures; SetDefaultAvatar picks from it by an index stored on the
        /// player.
        /// </summary>
        public Sprite[] defaultAvatars;

        protected Player playerModel;
        protected GameObject avatarGO;
        protected RawImage avatarAsRaw;
        protected Image avatarAsImage;
        protected GameObject meRibbon;
        protected GameObject meRibbonBackground;
        /// <summary>
        /// Set by the download error callback and read then cleared by the load callback.
        /// </summary>
        protected bool couldNotLoadImage = false;
        protected string photoPath = String.Empty;
        /// <summary>
        /// Kept from Awake so recycled objects are renamed from the first name rather than from
        /// "Avatar &lt;name&gt;".
        /// </summary>
        private string originalName;
    
        void Awake()
        {
            if (string.IsNullOrEmpty(originalName))
            {
                originalName = this.gameObject.name;
            }
        }

        private void Start()
        {
            base.Start();
            this.Init();
        }

        protected virtual void Init()
        {
            // Once PhotoMask has been found, further calls do nothing; if it was missing, the Find
            // result throws, the exception is logged and avatarGO stays null so the next call
            // tries again.
            if (this.avatarGO != null) return;

            try
            {
                this.avatarGO = this.transform.Find("PhotoMask").gameObject;
                this.avatarAsRaw =
                    this.transform.Find("PhotoMask/PhotoRaw").GetComponent<RawImage>();
                this.avatarAsImage =
                    this.transform.Find("PhotoMask/PhotoImage").GetComponent<Image>();

                if (this.hasMeRibbon)
                {
                    this.meRibbon = this.transform.Find("MeRibbon").gameObject;
                    if (this.meRibbon != null)
                        this.meRibbon.SetActive(false);

                    this.meRibbonBackground = this.transform.Find("MeRibbonBackground").gameObject;
                    if (this.meRibbonBackground != null)
                        this.meRibbonBackground.SetActive(false);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Init must run before the model's pictures are set, and listeners are attached before any
        /// download starts.
        /// </summary>
        public virtual void AttachModel(Player newModel)
        {
            this.Init();
            this.playerModel = newModel;
            this.AttachListeners();
            

            // Players flagged isLocalPlayer or isLdbPlayer download their photo only when they
            // have a Facebook id and a non-empty photo path; other players with a Facebook id get
            // a bundled image, and the rest get a default.
            if (this.playerModel.isLocalPlayer || this.playerModel.isLdbPlayer)
            {
                if (this.playerModel.HasFacebookId() && this.playerModel.GetPhotoPath() != null &&
                    this.playerModel.GetPhotoPath().Length > 0)
                {
                    this.photoPath = this.playerModel.GetPhotoPath();
                    this.StartDownloadingPhoto();
                }
                else
                {
                    this.SetDefaultAvatar();
                }
            }
            else if (this.playerModel.GetFacebookId() != null)
            {
                //opponent
                this.SetRealOpponentAvatar();
            }
            else
            {
                this.SetDefaultAvatar();
            }

            // Only the local player shows the ribbon and its background; everyone else has both
            // hidden.
            if (this.hasMeRibbon)
            {
                if (this.playerModel.isLocalPlayer)
                {
                    if (this.meRibbon != null)
                        this.meRibbon.SetActive(true);

                    if (this.meRibbonBackground != null)
                        this.meRibbonBackground.SetActive(true);
                }
                else
                {
                    if (this.meRibbon != null)
                        this.meRibbon.SetActive(false);

                    if (this.meRibbonBackground != null)
                        this.meRibbonBackground.SetActive(false);
                }
            }
            this.SetActualAvatarVisible(true);
            // Renames the object, for example "Avatar Sam", which Reset does not undo; only the
            // release paths rename it again.
            this.gameObject.name = "Avatar " + newModel.GetFirstName();
        }

        protected void AttachListeners()
        {
            if (this.playerModel != null)
            {
                playerModel.myBus.AddListener<PrivateChannel.PropertyUpdate<String>>(this, this.AtPlayerPropertyStringChanged);
                playerModel.myBus.AddListener<PrivateChannel.PropertyUpdate<Int32>>(this, this.AtPlayerPropertyIntChanged);
            }
        }

        public Player GetModel()
        {
            return this.playerModel;
        }

        protected virtual void AtPlayerPropertyStringChanged(PrivateChannel.PropertyUpdate<String> e)
        {
            // Only the "avatar" property matters: an empty or null path switches to a default
            // picture, any other value starts a new download.
            if (e.name == "avatar")
            {
                if (e.newValue == null || e.newValue.Length == 0)
                {
                    this.SetDefaultAvatar();
                }
                else
                {
                    this.photoPath = e.newValue;
                    this.StartDownloadingPhoto();
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses that react to int property changes.
        /// </summary>
        protected virtual void AtPlayerPropertyIntChanged(PrivateChannel.PropertyUpdate<Int32> e)
        { }

        protected void StartDownloadingPhoto()
        {
            // Without a path no request is made and the current picture stays as it is.
            if (this.photoPath == null || this.photoPath.Length == 0)
            {
                return;
            }

            string url = this.photoPath;

            if (this.useCustomFBPictureSize)
            {
                // Appends size parameters built from AvatarWidth and AvatarHeight, 134 by 134
                // unless changed in the inspector.
                url += FacebookManager.GetFBAvatarUrlSizeParams(AvatarWidth, AvatarHeight);
            }

            LLOptions options = new LLOptions();
            options.setOnLoad(this.OnPhotoFinishDownload);
            options.setUseCache(true);
            options.setOnError(this.OnDownloadFailed);
            LeanLoader.load(url, options);
        }

        private void OnPhotoFinishDownload(Texture2D tex)
        {
            // A reported error, a null texture or an 8x8 texture all count as failure and lead to
            // a default picture.
            if ((this.couldNotLoadImage == false) && tex != null && !BaseAvatarView.IsDefaultUnityTexture((Texture)tex))
            {
                this.SetRealAvatar(tex);
            }
            else
            {
                this.SetDefaultAvatar();
            }

            // Cleared so the next download starts without a stale failure.
            this.couldNotLoadImage = false;
        }

        private void OnDownloadFailed(string errorString)
        {
            this.couldNotLoadImage = true;
        }

        protected void SetDefaultAvatar()
        {
            try
            {
                if (this.playerModel == null)
                {
                    UnityEngine.Debug.LogError("SetDefaultAvatar but no playerModel");
                    return;
                }

                // Init is retried when references are missing, and the method gives up quietly if
                // they are still missing.
                if (this.avatarAsRaw == null ||
                    this.avatarAsImage == null)
                {
                    this.Init();
                }

                if (this.avatarAsRaw == null ||
                    this.avatarAsImage == null)
                {
                    return;
                }

                this.avatarAsRaw.gameObject.SetActive(false);
                this.avatarAsImage.gameObject.SetActive(true);

                // The index is stored on the player so the same default is reused for that player;
                // a negative or too large index is replaced by a random one in [0, Length), for
                // example 0 to 4 with five sprites.
                if (this.playerModel.defaultPictureAvatarIndex < 0 ||
                    this.playerModel.defaultPictureAvatarIndex >= this.defaultAvatars.Length)
                {
                    this.playerModel.defaultPictureAvatarIndex = UnityEngine.Random.Range(0,
                        this.defaultAvatars.Length);
                }
                this.avatarAsImage.sprite = this.defaultAvatars[this.playerModel.defaultPictureAvatarIndex];
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        protected virtual void SetRealAvatar(UnityEngine.Texture tex)
        {
            // A null texture is logged and ignored, leaving the current picture in place.
            if (tex == null)
            {
                UnityEngine.Debug.LogError("SetRealAvatar with a null texture :|");
                return;
            }

            if (this.avatarAsRaw == null ||
                this.avatarAsImage == null)
            {
                Init();
            }

            try
            {
                this.avatarAsRaw.gameObject.SetActive(true);
                this.avatarAsImage.gameObject.SetActive(false);

                this.avatarAsRaw.texture = tex;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Does nothing without a model; subclasses can override what becomes visible.
        /// </summary>
        protected virtual void SetActualAvatarVisible(bool newValue)
        {
            //parameterized for child overrides
            if (this.playerModel == null)
            {
                return;
            }
            this.avatarGO.SetActive(newValue);
        }

        protected virtual void Reset()
        {
            // Listeners are detached before playerModel is cleared, because DetachListeners finds
            // the bus through the model.
            this.DetachListeners();
            this.playerModel = null;
            this.couldNotLoadImage = false;

            if (this.avatarAsRaw != null)
            {
                this.avatarAsRaw.texture = null;
                this.avatarAsRaw.gameObject.SetActive(false);
            }
            if (this.avatarAsImage != null)
            {
                this.avatarAsImage.sprite = null;
                this.avatarAsImage.gameObject.SetActive(false);
            }
        }

        private void SetRealOpponentAvatar()
        {
            try
            {
                this.avatarAsRaw.gameObject.SetActive(false);
                this.avatarAsImage.gameObject.SetActive(true);

                // Builds the sprite through ImageUtil.LoadSpriteFromBytes from the
                // "Images/opponents_avatar/" path plus the Facebook id; an 8x8 result or any
                // exception falls back to a default picture.
                this.avatarAsImage.sprite = ImageUtil.LoadSpriteFromBytes(this.GetAvatarByFbID(playerModel.GetFacebookId()), AvatarWidth, AvatarHeight);

                // If unable to load the avatar from disk
                if (BaseAvatarView.IsDefaultUnityTexture(this.avatarAsImage.sprite))
                {
                    this.SetDefaultAvatar();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                this.SetDefaultAvatar();
            }
        }

        private String GetAvatarByFbID(String fbID)
        {
            return "Images/opponents_avatar/" + fbID;
        }

        /// <summary>
        /// Resets, renames with " (Recycled)", removes any NodeTransitionCommonElement and returns
        /// the object to the pool; if any step throws, the object is destroyed instead.
        /// </summary>
        public void ReleaseObject()
        {
            try
            {
                this.Reset();
                this.gameObject.name = this.originalName + " (Recycled)";
                NodeTransitionCommonElement elem = this.GetComponent<NodeTransitionCommonElement>();
                if (elem != null)
                {
                    UnityEngine.Object.Destroy(elem);
                }
                PoolManager.ReleaseObject(this.gameObject);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Detaches and drops the model immediately so no player events arrive during the wait,
        /// moves the object under the pool root, and leaves the rest of the cleanup to the
        /// coroutine.
        /// </summary>
        public void ReleaseObjectDelayed(int delayInFrames)
        {
            DetachListeners();
            playerModel = null;
            couldNotLoadImage = false;

            this.transform.SetParent(Singleton<PoolManager>.Instance.root);
            this.StartCoroutine(this.ResetDelayedCoroutine(delayInFrames));
        }

        /// <summary>
        /// Yields once per frame, so 2 means two frames pass before cleanup; 0 or less runs cleanup
        /// straight away inside StartCoroutine.
        /// </summary>
        private IEnumerator ResetDelayedCoroutine(int delayInFrames)
        {
            int i = 0;
            while (i < delayInFrames)
            {
                yield return true;
                i++;
            }
            try
            {
                this.Reset();
                this.gameObject.name = this.originalName + " (Recycled)";
                NodeTransitionCommonElement elem = this.GetComponent<NodeTransitionCommonElement>();
                if (elem != null)
                {
                    UnityEngine.Object.Destroy(elem);
                }
                // Stops every other coroutine on this component before it goes back to the pool.
                this.StopAllCoroutines();
                PoolManager.ReleaseObject(this.gameObject);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }

        protected void DetachListeners()
        {
            if (this.playerModel != null)
            {
                // Removes every listener this view registered on the player's bus in one call.
                this.playerModel.myBus.RemoveAllListeners(this);
            }
        }

        private void OnDestroy()
        {
            this.DetachListeners();
        }

        public static bool IsDefaultUnityTexture(UnityEngine.Texture tex)
        {
            // A square texture of exactly 8 pixels a side counts as a placeholder: 8x8 gives true,
            // while 8x16 and 134x134 give false.
            return (tex.height == tex.width) && tex.height == 8;
        }

        public static bool IsDefaultUnityTexture(Sprite sprite)
        {
            // Checks the sprite's underlying texture with the same 8x8 rule.
            return BaseAvatarView.IsDefaultUnityTexture((UnityEngine.Texture)sprite.texture);
        }
    }
}
