/*
 * Navigation node that decides whether a cross-promo interstitial may open and sets up its modal.
 * IsValid reads XPromoArgs and requires xpromo enabled, the banner manager initialized and a valid
 * banner for the placement. For flow requests it also applies one-shot placement rules and picks a
 * random type when none is given. Attach loads the prefab, and CustomModalSetup then labels it and
 * adds the modal component for the chosen type. That setup relies on the type and xpromoArgs
 * fields that IsValid stores.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

namespace CrossPromo
{

    #region Node
    public class XPromoInterstitialNode : Jalbelio.Navigation.Node
    {
        XPromoArgs xpromoArgs;
        /// <summary>
        /// Copied from the args. For flow requests without a type, it is replaced by a random pick
        /// for the placement.
        /// </summary>
        MHxPromo.Type type;

        /// <summary>
        /// One flag shared by START_APP and BEFORE_NAGGING flow requests. Whichever comes first may
        /// pass; every later request for either placement is refused. If START_APP passes first, a
        /// following BEFORE_NAGGING returns false.
        /// </summary>
        bool isStartApp = true;
        /// <summary>
        /// The first BEFORE_ROUND_SP flow request on this node is always refused; later ones follow
        /// the normal checks.
        /// </summary>
        bool isFirstRound = true;

        #region constructor

        public XPromoInterstitialNode()
        {
            ignoreEnterTransition = ignoreExitTransition = true;
        }

        #endregion
        #region IsValid and Attach

        public override bool IsValid(
            object args
        )
        {
            // The args must be XPromoArgs; any other type throws at the cast.
            xpromoArgs = (XPromoArgs) args;
            type = xpromoArgs.type;

            bool isEnabled = RenlaLor.isEnabled;
            bool initialized = RenlaLor.GetInstance().bannerManager.initialized;
            // A null type accepts any valid interstitial for the placement; otherwise only banners
            // of that type count.
            bool hasBannerToShow = type == null ?
                RenlaLor.GetInstance().HasAnyValidInterstitials(xpromoArgs.placementZone) :
                RenlaLor.GetInstance().HasValidBanners(type, xpromoArgs.placementZone);
            bool result = isEnabled && initialized && hasBannerToShow ;

            // Only the first failing check, in this order, is logged.
            if (!result) {
                if(!isEnabled) {
                    Log("xpromo failed because xpromo is disabled");
                } else if (!initialized) {
                    Log("xpromo failed because banner manager not initialized yet");
                } else if (!hasBannerToShow) {
                    Log("xpromo failed because has no valid interstitials for " + xpromoArgs.placementZone);
                }
            }

            if (xpromoArgs.fromFlow)
            {
                // The flags change even when result is already false, so a refused first request
                // still uses up the one-shot chance.
                if (xpromoArgs.placementZone == MHxPromo.PlacementZone.INTERSTITIAL_BEFORE_NAGGING)
                {
                    result = result && isStartApp;
                    isStartApp = false;
                }

                if (xpromoArgs.placementZone == MHxPromo.PlacementZone.INTERSTITIAL_START_APP)
                {
                    result = result && isStartApp;
                    isStartApp = false; 
                }

                if (xpromoArgs.placementZone == MHxPromo.PlacementZone.INTERSTITIAL_BEFORE_ROUND_SP)
                {
                    result = result && !isFirstRound;
                    isFirstRound = false;
                }

                // A random type is drawn only for valid requests without a type. Drawing
                // EMPTY_SLOT refuses the node.
                if (result)
                {
                    if (xpromoArgs.type == null)
                    {
                        type = RenlaLor.GetInstance().GetRandomInterstitialTypeForPlacement(xpromoArgs.placementZone);
                    }
                    if (type ==  MHxPromo.Type.EMPTY_SLOT)
                    {
                        Log("xpromo closing Interstitial because type is " + type.ToString());
                        return false;
                    }
                }
                Log("valid:" + result + " with XPromoArgs " + xpromoArgs.ToString() + " chosen type = " + type);
                return result;
            }
            else {
                // Requests from outside the flow skip the one-shot flags. An explicit EMPTY_SLOT
                // is refused with an error.
                if (type ==  MHxPromo.Type.EMPTY_SLOT)
                {
                    Debug.LogError("Trying to open an empty Interstitial slot when not coming from flow! Closing node!");
                    return false;
                }
            }

            return result;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("XPromoInterstitialPrefab"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }
        #endregion
        #region Feature and resources

        /// <summary>
        /// Labels the ModalInsertable and an XPromoSlot with the type and placement. The XPromoSlot
        /// is added to the root if no child has one.
        /// </summary>
        protected override void CustomModalSetup(GameObject go)
        {
            Jalbelio.Modals.ModalInsertable modalInsertable = go.GetComponent<Jalbelio.Modals.ModalInsertable>();
            modalInsertable.labels = new string[] { XPromoUtils.GetDefaultLabel(type, this.xpromoArgs.placementZone) };

            XPromoSlot xPromoSlot = go.transform.GetComponentInChildren<XPromoSlot>();

            if(xPromoSlot == null) {
                xPromoSlot = go.AddComponent<XPromoSlot>();
            }
            xPromoSlot.typeString = type.ToString();
            xPromoSlot.placementZoneString = xpromoArgs.placementZone.ToString();
            xPromoSlot.labels = new string[] { XPromoUtils.GetDefaultLabel(xPromoSlot) };

            if (xpromoArgs != null) {
                // MOBILE_SALE gets SaleInterstitialModal. Every other type gets
                // XPromoInterstitialModal with logging enabled.
                if(type == MHxPromo.Type.MOBILE_SALE) {
                    go.AddComponent<SaleInterstitialModal>();
                } else {
                    go.AddComponent<XPromoInterstitialModal>();
                    go.GetComponent<XPromoInterstitialModal>().enabledLogging = true;
                }
            } else {
                Log("xpromoArgs is null at xpromo node ");
            }
        }

        /// <summary>
        /// Pooled resources the modal uses. Slugs given a second "Common" argument are resolved
        /// through that overload of GetResourceSlug.
        /// </summary>
        public override Jalbelio.ResourceLoading.NodeResources GetResourcePaths()
        {
            var resourceList = new List<Jalbelio.ResourceLoading.ResourceOptions>();
            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(GetResourceSlug("XPromoBannerBackground"), Jalbelio.ResourceLoading.ResourceType.Pooled, 3));
            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(GetResourceSlug("XPromoBannerButton"), Jalbelio.ResourceLoading.ResourceType.Pooled, 3));
            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(GetResourceSlug("XPromoBannerColor", "Common"), Jalbelio.ResourceLoading.ResourceType.Pooled, 3));
            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(GetResourceSlug("XPromoBannerGroup", "Common"), Jalbelio.ResourceLoading.ResourceType.Pooled, 3));
            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(GetResourceSlug("XPromoBannerText"), Jalbelio.ResourceLoading.ResourceType.Pooled, 10));

            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(GetResourceSlug("XPromoBannerZone", "Common"), Jalbelio.ResourceLoading.ResourceType.Pooled, 20));
            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(GetResourceSlug("XPromoFloatingBannerBackground", "Common"), Jalbelio.ResourceLoading.ResourceType.Pooled, 2));
            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(GetResourceSlug("XPromoInterstitialBackground", "Common"), Jalbelio.ResourceLoading.ResourceType.Pooled, 2));
            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(GetResourceSlug("XPromoBannerCloseButton"), Jalbelio.ResourceLoading.ResourceType.Pooled, 3));
            resourceList.Add(new Jalbelio.ResourceLoading.ResourceOptions(new FeatureSkinElementSlugs("TopRibbon", "Ribbon"), Jalbelio.ResourceLoading.ResourceType.Pooled, 1));

            return new Jalbelio.ResourceLoading.NodeResources(resourceList);
        }

        public override string GetFeatureSlug()
        {
            return "XpromoModalsAndBanners";
        }
        #endregion
    }
    #endregion
}
