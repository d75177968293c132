/*
 * Turns the cross-promo JSON into banners grouped by placement zone and picks banners to show from
 * them. Init creates the banners dictionary and calls Load, which first parses any cached JSON,
 * then registers success and failure listeners on the promo request channel and starts the
 * request; each outcome feeds either the new response or the cache into LoadContentAndInit.
 * LoadContent fills the pending tmpBanners dictionary, starts image downloads through an
 * ImageManager and registers sale packages, and LoadContentAndInit copies the pending groups into
 * banners only when parsing succeeded. The selection methods read banners, so Init must run before
 * them, and they filter by banner type and by CanShow for the current screen orientation.
 */
using CrossPromo;
using static CrossPromo.MHxPromo;
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Jalbelio.Base;
using Jalbelio.Events;
using Type = CrossPromo.MHxPromo.Type;

namespace CrossPromo
{
    public class BannerManager : MHObject
    {
        // Data storage
        private Dictionary<PlacementZone, BannerGroup> banners;
        /// <summary>
        /// Every banner the last LoadContent call parsed without error, in JSON order, including
        /// banners whose placeholders named no known zone; a new list is made on each call.
        /// </summary>
        private List<Banner> bannerList;

        // Banners parsed from the latest content are collected here first.
        // When loading succeeds, the contents of the tmp dictionary are moved
        // into the banners dictionary.
        private Dictionary<PlacementZone, BannerGroup> tmpBanners;

        // Is the manager loaded.
        public bool finishedLoading = false;
        /// <summary>
        /// Set true when a load succeeds; Init sets it false, and a failed load sets it false only
        /// when no banners are held, so older banners stay usable after a bad update.
        /// </summary>
        public bool initialized = false;

        // IAP layer.
        public static bool iapLayerLoaded = false;
        
        /// <summary>
        /// Banners with cumulative weights: weights[i] is the sum of the chances of banners 0 to i
        /// and weightsSum the total. Example: chances 3, 5 and 2 give weights 3, 8, 10 and
        /// weightsSum 10.
        /// </summary>
        public struct BannerWeights
        {
            public BannerWeights(List<Banner> banners, List<int> weights, int weightsSum)
            {
                this.banners = banners;
                this.weights = weights;
                this.weightsSum = weightsSum;
            }
            public List<Banner> banners;
            public List<int> weights;
            public int weightsSum;
        }

        // Constructor
        public BannerManager()
        {

        }

        /// <summary>
        /// The test path only creates an empty banners dictionary: nothing is loaded, no listeners
        /// are registered and no request starts, so tests fill groups through
        /// GetDummyBannersForTesting or LoadContent.
        /// </summary>
        public void Init(bool testScenario)
        {

            if (testScenario)
            {
                banners = new Dictionary<PlacementZone, BannerGroup>();
            }
            else
            {
                Init();
            }
        }
        
        /// <summary>
        /// Returns the live dictionary, not a copy, so changes a test makes are seen by the
        /// selection methods.
        /// </summary>
        public Dictionary<PlacementZone, BannerGroup> GetDummyBannersForTesting()
        {
            return banners;
        }

        /// <summary>
        /// Returns the live pending dictionary, which is null before the first LoadContent and
        /// again after LoadContentAndInit moves a successful parse into banners.
        /// </summary>
        public Dictionary<PlacementZone, BannerGroup> GetDummyTempBannersForTesting()
        {
            return tmpBanners;
        }

        /// <summary>
        /// Replaces banners with an empty dictionary and clears initialized before Load, so groups
        /// from an earlier load are dropped even if the new load yields nothing.
        /// </summary>
        public void Init()
        {
            banners = new Dictionary<PlacementZone, BannerGroup>();
            initialized = false;

            Load();
        }

        /// <summary>
        /// Returns true at the first banner in the zone whose type matches and whose CanShow
        /// accepts the current orientation; an unknown zone or no such banner gives false.
        /// </summary>
        public bool HasValidBanner(Type type, PlacementZone placementZone)
        {
            MHBannerVersion.Orientation orientation = GetOrientation();

            if (!banners.ContainsKey(placementZone)) return false;

            BannerGroup group = banners[placementZone];
            foreach (Banner banner in group.banners)
            {
                if (banner.type == type && banner.CanShow(orientation))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws up to maxBanners distinct banners of the given type by weight, one GetRandomBanner
        /// call per draw. Example: with four showable banners and maxBanners 2 it returns two
        /// different ones; with only one showable it returns a list of one.
        /// </summary>
        public List<Banner> GetRandomBanners(int maxBanners, Type type, PlacementZone placementZone)
        {
            List<Banner> result = new List<Banner>();
            if (!banners.ContainsKey(placementZone))
            {
                Log("failed to find placement id '" + placementZone.ToString() + "'");
                return null;
            }
            // Works on a copy so removing drawn banners never changes the zone's own group list.
            List<Banner> safeList = new List<Banner>(banners[placementZone].banners);

            while (result.Count < maxBanners)
            {
                Banner banner = GetRandomBanner(safeList, type, placementZone);
                if (banner != null)
                {
                    result.Add(banner);
                    // Removing the drawn banner from the copy keeps it from being drawn twice, and
                    // the next draw weights only the remaining banners.
                    safeList.Remove(banner);
                } else
                {
                    break;
                }
            }
            // An empty result becomes null, the same as an unknown zone, so maxBanners of zero or
            // less also yields null; callers test for null, not for an empty list.
            if (result.Count > 0) return result;
            return null;
        }

        /// <summary>
        /// Weighted pick from the given list, which shadows the banners field. Banners of the type
        /// that pass CanShow get cumulative weights, n is drawn from 0 to the total inclusive, and
        /// the first banner whose cumulative weight is at least n wins. Example: chances 3, 5, 2
        /// give 3, 8, 10; n of 0 to 3 picks the first, 4 to 8 the second, 9 to 10 the third.
        /// Returns null when nothing qualifies.
        /// </summary>
        private Banner GetRandomBanner(List<Banner> banners, Type type, PlacementZone placementZone)
        {
            MHBannerVersion.Orientation orientation = GetOrientation();

            int totalChances = 0;
            int validIndex = 0;
            List<Banner> validBanners = new List<Banner>();
            List<int> validWeights = new List<int>();

            foreach (Banner b in banners)
            {
                if (b.type == type && b.CanShow(orientation))
                {
                    validBanners.Add(b);
                    // Stores the running total including this banner, so the list never decreases
                    // and its last entry equals totalChances.
                    validWeights.Add(totalChances + b.chance);
                    totalChances += b.chance;
                }
                else
                {
                    Log("Banner not valid:" + b.slug + "/" + b.type.ToString());
                }
            }

            if (validBanners.Count == 0)
            {
                return null;
            }

            System.Random r = new System.Random();
            // Next excludes its upper bound, so adding 1 lets n reach totalChances. When every
            // chance is 0, n is 0 and the first valid banner is picked.
            int n = r.Next(0, totalChances + 1);

            for (int i = 0; i < validWeights.Count; ++i)
            {
                if (n <= validWeights[i])
                {
                    validIndex = i;
                    break;
                }
            }

            // The loop always finds a match because the last cumulative weight equals
            // totalChances, which is at least n; a zero-chance banner after index 0 is never
            // chosen, since its cumulative weight equals that of the entry before it.
            return validBanners[validIndex];
        }

        /// <summary>
        /// Parses content and, on success, makes a shallow copy of the pending groups the new
        /// banners and sets initialized. On failure the banners held so far stay in use, and
        /// initialized is cleared only if there are none. fromRequest is passed on to LoadContent,
        /// where it decides whether unused cached images are deleted.
        /// </summary>
        void LoadContentAndInit(string content, bool fromRequest)
        {
            bool success = LoadContent(content, fromRequest);
            if (success)
            {
                if (tmpBanners != null) { 
                    banners = new Dictionary<PlacementZone, BannerGroup>(tmpBanners);
                }
                tmpBanners = null;
                initialized = true;
            }
            else if (banners.Count == 0)
            {
                // If we have new banners, it will initialize again
                initialized = false;
            }
        }

        /// <summary>
        /// Parses any cached JSON first, so banners from the last session are ready before the
        /// network answers, then registers the response listeners and starts the request. With
        /// status OK the new JSON is saved and parsed; with NOT_MODIFIED or a failure the cached
        /// JSON is parsed again; any other status only marks loading finished.
        /// </summary>
        public void Load()
        {
            // Load the cached json content
            string cachedContent = JsonManager.Get();

            if (cachedContent != null && cachedContent != string.Empty)
            {
                LoadContentAndInit(cachedContent, false);
            }

            EventBus.Instance.AddListener<XPromoChannel.OnSuccess>(this, (XPromoChannel.OnSuccess ev) => {
                if (ev.response.statusCode == Api.StatusCodes.OK)
                {
                    // Saved before parsing, so the cache holds the raw response even when parsing
                    // it fails.
                    JsonManager.Save(ev.response.response);
                    LoadContentAndInit(ev.response.response, true);
                }
                else if (ev.response.statusCode == Api.StatusCodes.NOT_MODIFIED)
                {
                    // Ok - response is result of Content-Length/ETag request
                    string jsonString = JsonManager.Get();
                    // No cached JSON to fall back to: the stored request hash is cleared and
                    // finishedLoading stays false.
                    if (jsonString == null || jsonString == string.Empty)
                    {
                        MHPlayerPrefs.SetPref(PrefType.STRING, "mhxp_req_hash", string.Empty);
                        InitializeSoomla();
                        return;
                    }
                    // Parses the cache with fromRequest false, so cached images are checked again
                    // but none are deleted.
                    LoadContentAndInit(jsonString, false);
                }
                // Reached for OK, for NOT_MODIFIED with a cache, and for any other status code,
                // which parses nothing.
                finishedLoading = true;
                InitializeSoomla();
            });

            // On a failed request the cache is parsed as on NOT_MODIFIED, with the same handling
            // when no cache exists.
            EventBus.Instance.AddListener<XPromoChannel.OnFail>(this, (XPromoChannel.OnFail ev) => {
                string jsonString = JsonManager.Get();
                if (jsonString == null || jsonString == string.Empty)
                {
                    MHPlayerPrefs.SetPref(PrefType.STRING, "mhxp_req_hash", string.Empty);
                    InitializeSoomla();
                    return;
                }
                LoadContentAndInit(jsonString, false);
                finishedLoading = true;
                InitializeSoomla();
            });

            // Get the json from the specified url
            mono.StartCoroutine(Api.GetCrossPromos());

            return;
        }

        /// <summary>
        /// Every branch of both response listeners calls this once, so each response starts IAP
        /// initialization again. It does nothing unless the IAP module is present and enabled;
        /// otherwise it starts IAP layer initialization, whose callback publishes InitReady and
        /// then sets iapLayerLoaded.
        /// </summary>
        private void InitializeSoomla()
        {
            if (MHObject.GetMHModule<IAPMHModule>() == null || !MHObject.GetMHModule<IAPMHModule>().enabled.AsBool) return;

            DRADAFEN.IAPLayer.Instance.Init(() => {
                EventBus.Instance.Publish<DRADAFEN.IAPChannel.InitReady>(new DRADAFEN.IAPChannel.InitReady());
                iapLayerLoaded = true;
            });
        }

        /// <summary>
        /// Collects the showable banners of the listed types from every group whose own
        /// placementZone equals the requested one, then builds cumulative weights over them. Sale
        /// banners take priority: once a MOBILE_SALE banner is found, the non-sale banners gathered
        /// so far are dropped and later ones skipped. Example: showable A (normal, 4), S (sale, 2),
        /// B (normal, 3) give banners [S], weights [2], sum 2. With no match the lists are empty
        /// and the sum is 0.
        /// </summary>
        public BannerWeights GetGroupWeights(PlacementZone placementZone, List<Type> validTypes)
        {
            bool foundSale = false;
            MHBannerVersion.Orientation orientation = GetOrientation();
            List<Banner> validBanners = new List<Banner>();

            foreach (var b in banners)
            {
                if (b.Value.placementZone == placementZone)
                {
                    foreach (var banner in b.Value.banners)
                    {
                        if (!validTypes.Contains(banner.type)) continue;
                        if (!banner.CanShow(orientation)) continue;
                        if (banner.type == Type.MOBILE_SALE)
                        {
                            if (!foundSale)
                            {
                                validBanners.Clear();
                                foundSale = true;
                            }
                            validBanners.Add(banner);
                            continue;
                        }
                        if (foundSale) continue;
                        validBanners.Add(banner);
                    }
                }
            }

            List<int> weights = new List<int>();
            int weightSum = 0;
            foreach (var banner in validBanners)
            {
                weights.Add(weightSum + banner.chance);
                weightSum += banner.chance;
            }
            return new BannerWeights(validBanners, weights, weightSum);
        }

        /// <summary>
        /// Builds a fresh pending dictionary and banner list from the JSON, returning false for
        /// null or empty input or when the top-level parse throws. Each banner is parsed in its own
        /// try block, so one bad entry is logged and skipped without failing the rest. Image
        /// downloads start here but finish later, and only content from a request triggers deletion
        /// of cached images no longer referenced.
        /// </summary>
        public bool LoadContent(string jsonContent, bool fromRequest)
        {
            if (jsonContent == null || jsonContent == string.Empty) return false;

            tmpBanners = new Dictionary<PlacementZone, BannerGroup>();
            bannerList = new List<Banner>();

            // One ImageManager for the whole parse, so its list of requested hashes covers every
            // image this content uses before cleanup runs.
            ImageManager imageManager = new ImageManager();

            try
            {
                JSONNode root = JSON.Parse(jsonContent);

                // This local shadows the banners field; it is the JSON array, not the dictionary.
                JSONNode banners = root["data"]["banners"];
                for (int i = 0; i < banners.Count; ++i)
                {
                    try
                    {
                        JSONNode banner = banners[i];
                        Banner currentBanner = null;

                        // Types not listed below are built as a plain MHBanner; if GetEnum throws,
                        // the catch at the end of this banner skips it.
                        Type bannerType = Type.GetEnum(banner["type"].Value);
                        if (bannerType == Type.APPLOVIN_INTERSTITIAL) currentBanner = new AppLovinBanner();
                        else if (bannerType == Type.DIRECT_BUTTON) currentBanner = new MHDirectButton();
                        else if (bannerType == Type.ADMOB_BANNER) currentBanner = new AdMobBanner();
                        else if (bannerType == Type.ADMOB_INTERSTITIAL) currentBanner = new AdMobInterstitial();
                        else if (bannerType == Type.ADMOB_REWARDED) currentBanner = new AdMobRewarded();
                        else if (bannerType == Type.FAN_BANNER) currentBanner = new Jalbelio.FAN.AdFANBanner();
                        else if (bannerType == Type.FAN_INTERSTITIAL) currentBanner = new Jalbelio.FAN.AdFANInterstitial();
                        else if (bannerType == Type.FAN_NATIVE_BUTTON)
                        {
                            Log("Creating AdFANNativeAd");
                            currentBanner = new Jalbelio.FAN.AdFANNativeAd();
                        }
                        else if (bannerType == Type.EMPTY_SLOT) currentBanner = new MHEmptyBanner();
                        else currentBanner = new MHBanner();

                        currentBanner.type = bannerType;
                        currentBanner.url = banner["url"].Value;
                        // chance is required: int.Parse throws on a missing or non-numeric value,
                        // which skips the whole banner.
                        currentBanner.chance = int.Parse(banner["chance"].Value);
                        currentBanner.slug = banner["slug"].Value;
                        if (banner["date"] != null)
                        {
                            currentBanner.dateStart = System.Convert.ToInt64(banner["date"]["start"].Value);
                            currentBanner.dateEnd = System.Convert.ToInt64(banner["date"]["end"].Value);
                        }

                        try
                        {
                            currentBanner.ios_app_id = banner["ios_app_id"].Value;
                        }
                        catch (Exception) { }
                        try
                        {
                            currentBanner.bundle_id = banner["bundle_id"].Value;
                        }
                        catch (Exception) { }

                        JSONNode versions = banner["versions"];

                        JSONNode current_version = null;
                        for (int j = 0; j < versions.Count; j++)
                        {
                            current_version = versions[j];
                            MHBannerVersion version = new MHBannerVersion();

                            // https: is prefixed to the first baseUrls entry plus the image's
                            // short path, so that entry is expected to start with // and carry no
                            // scheme.
                            version.image = "https:" + root["data"]["baseUrls"][0].Value + current_version["image"]["short"].Value;
                            // The full image size is required; a parse failure here skips the
                            // whole banner, unlike the optional fields in the try blocks below.
                            version.size.width = int.Parse(current_version["image"]["size"]["width"].Value);
                            version.size.height = int.Parse(current_version["image"]["size"]["height"].Value);

                            try
                            {
                                version.bannerSize.width = int.Parse(current_version["image"]["mobile_size"]["width"].Value);
                                version.bannerSize.height = int.Parse(current_version["image"]["mobile_size"]["height"].Value);
                            } catch (Exception) { }
                            try
                            {
                                // The JSON integer is cast straight to Orientation; when missing
                                // or not numeric, the version keeps its default orientation.
                                version.orientation = (MHBannerVersion.Orientation) int.Parse(current_version["orientation"].Value);
                            }
                            catch (Exception) { }

                            try
                            {
                                version.slug = current_version["slug"].Value;
                            }
                            catch (Exception) { }

                            version.backgroundColor = current_version["background_color"].Value;
                            version.backgroundGradientStart = current_version["background_gradient_start"].Value;
                            version.backgroundGradientEnd = current_version["background_gradient_end"].Value;

                            // The MD5 of the full URL names the cached file. The callback that
                            // sets downloaded may run inside Download when a valid cached copy
                            // exists, later when a download succeeds, or not at all if both
                            // attempts fail.
                            string fileHash = XPromoUtils.Md5(version.image);
                            imageManager.Download(version.image, fileHash, () =>
                            {
                                version.downloaded = true;
                            });
                            // After the download is queued, version.image holds the local file
                            // path instead of the URL.
                            version.image = imageManager.expandImageHash(fileHash);

                            JSONNode zones = current_version["zones"];
                            JSONNode zone = null;

                            for (int k = 0; k < zones.Count; k++)
                            {
                                zone = zones[k];
                                MHBannerVersionZone vzone = new MHBannerVersionZone();
                                vzone.name = zone["name"].Value;

                                // Commas become dots and the invariant culture is used, so 0,25
                                // and 0.25 both parse as 0.25 on any device locale. Position and
                                // size are required; a failure skips the banner.
                                vzone.bounds.top = float.Parse(zone["position"]["top"].Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                vzone.bounds.left = float.Parse(zone["position"]["left"].Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                vzone.bounds.width = float.Parse(zone["size"]["width"].Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                vzone.bounds.height = float.Parse(zone["size"]["height"].Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

                                try
                                {
                                    vzone.type = MHBannerVersionZone.Type.GetEnum(zone["type"].Value);
                                }
                                catch (System.Exception)
                                {
                                    vzone.type = MHBannerVersionZone.Type.NORMAL;
                                }

                                try
                                {
                                    // Only the value 1 makes the zone clickable; if reading fails,
                                    // clickable keeps its default.
                                    vzone.clickable = zone["clickable"].AsInt == 1 ? true : false;
                                }
                                catch (Exception)
                                {

                                }

                                try
                                {
                                    // The path is trimmed and, when not empty, made into an https
                                    // URL, downloaded under its MD5 name and replaced by the local
                                    // path, as for the version image.
                                    vzone.image_normal = zone["image_normal"].Value.Trim();
                                    if (vzone.image_normal != string.Empty)
                                    {
                                        vzone.image_normal = "https:" + root["data"]["baseUrls"][0].Value + vzone.image_normal;
                                        string img_normal_filehash = XPromoUtils.Md5(vzone.image_normal);
                                        imageManager.Download(vzone.image_normal, img_normal_filehash, () =>
                                        {
                                            vzone.downloaded_normal = true;
                                        });
                                        vzone.image_normal = imageManager.expandImageHash(img_normal_filehash);
                                    }
                                    else
                                    {
                                        // A zone without a normal image counts as already
                                        // downloaded.
                                        vzone.downloaded_normal = true;
                                    }
                                }
                                catch (Exception)
                                {

                                }

                                try
                                {
                                    // Same handling as image_normal, for the pressed-state image;
                                    // an empty path sets downloaded_pressed at once.
                                    vzone.image_pressed = zone["image_pressed"].Value.Trim();
                                    if (vzone.image_pressed != string.Empty)
                                    {
                                        vzone.image_pressed = "https:" + root["data"]["baseUrls"][0].Value + vzone.image_pressed;
                                        string img_pressed_filehash = XPromoUtils.Md5(vzone.image_pressed);
                                        imageManager.Download(vzone.image_pressed, img_pressed_filehash, () =>
                                        {
                                            vzone.downloaded_pressed = true;
                                        });
                                        vzone.image_pressed = imageManager.expandImageHash(img_pressed_filehash);
                                    }
                                    else
                                    {
                                        vzone.downloaded_pressed = true;
                                    }
                                }
                                catch (Exception)
                                {

                                }

                                try
                                {
                                    // Backslash-escaped apostrophes become plain ones; see
                                    // UnEscapeString.
                                    vzone.text = UnEscapeString(zone["text"].Value);
                                }
                                catch (Exception)
                                {

                                }

                                try
                                {
                                    vzone.other_text = UnEscapeString(zone["other_text"].Value);
                                }
                                catch (Exception)
                                {

                                }

                                try
                                {
                                    if (vzone.type != MHBannerVersionZone.Type.BUTTON)
                                    {
                                        vzone.color = zone["color"].Value;
                                    }
                                }
                                catch (Exception)
                                {

                                }

                                try
                                {
                                    vzone.fontSize = float.Parse(zone["fontSize"].Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                }
                                catch (Exception)
                                {

                                }

                                // Each of url, ios_app_id and bundle_id is taken from the zone
                                // when non-blank after trimming, else inherited from the banner.
                                // Example: a zone url of two spaces uses the banner's url.
                                vzone.url = zone["url"].Value.Trim() == String.Empty ? currentBanner.url : zone["url"].Value.Trim();
                                vzone.ios_app_id = zone["ios_app_id"].Value.Trim() == String.Empty ? currentBanner.ios_app_id : zone["ios_app_id"].Value.Trim();
                                vzone.bundle_id = zone["bundle_id"].Value.Trim() == String.Empty ? currentBanner.bundle_id : zone["bundle_id"].Value.Trim();

                                vzone.closeModal = zone["close_modal"].AsInt == 1 ? true : false;

                                version.zones.Add(vzone);
                            }

                            // Six package ids per version: new and old ones for non-payer, regular
                            // and dolphin players.
                            JSONNode packages = current_version["packages"];

                            // Add the new packages.
                            version.packNonPayer = packages["nonpayer"].Value;
                            version.packRegular = packages["regular"].Value;
                            version.packDolphin = packages["dolphin"].Value;

                            // Add the old packages.
                            version.oldPackNonPayer = packages["nonpayer_old"].Value;
                            version.oldPackRegular = packages["regular_old"].Value;
                            version.oldPackDolphin = packages["dolphin_old"].Value;

                            List<DRADAFEN.ShopType> occurrances;
                            // Each non-empty package id is registered as a sale-offer package for
                            // its paying status, with the sale shop type as its only occurrence.
                            // Old and new ids are registered the same way, and registration
                            // happens even when the version is not kept below.
                            if (version.packNonPayer != string.Empty) {
                                occurrances = new List<DRADAFEN.ShopType>();
                                occurrances.Add(DRADAFEN.ShopType.sale);
                                DRADAFEN.DefaultMagicPackages.Instance.AddPackage(version.packNonPayer, DRADAFEN.PayingStatus.nonPayer, DRADAFEN.OfferType.sale, occurrances);
                            }

                            if (version.packRegular != string.Empty) {
                                occurrances = new List<DRADAFEN.ShopType>();
                                occurrances.Add(DRADAFEN.ShopType.sale);
                                DRADAFEN.DefaultMagicPackages.Instance.AddPackage(version.packRegular, DRADAFEN.PayingStatus.regular, DRADAFEN.OfferType.sale, occurrances);
                            }

                            if (version.packDolphin != string.Empty) {
                                occurrances = new List<DRADAFEN.ShopType>();
                                occurrances.Add(DRADAFEN.ShopType.sale);
                                DRADAFEN.DefaultMagicPackages.Instance.AddPackage(version.packDolphin, DRADAFEN.PayingStatus.dolphin, DRADAFEN.OfferType.sale, occurrances);
                            }

                            if (version.oldPackNonPayer != string.Empty) {
                                occurrances = new List<DRADAFEN.ShopType>();
                                occurrances.Add(DRADAFEN.ShopType.sale);
                                DRADAFEN.DefaultMagicPackages.Instance.AddPackage(version.oldPackNonPayer, DRADAFEN.PayingStatus.nonPayer, DRADAFEN.OfferType.sale, occurrances);
                            }

                            if (version.oldPackRegular != string.Empty) {
                                occurrances = new List<DRADAFEN.ShopType>();
                                occurrances.Add(DRADAFEN.ShopType.sale);
                                DRADAFEN.DefaultMagicPackages.Instance.AddPackage(version.oldPackRegular, DRADAFEN.PayingStatus.regular, DRADAFEN.OfferType.sale, occurrances);
                            }

                            if (version.oldPackDolphin != string.Empty) {
                                occurrances = new List<DRADAFEN.ShopType>();
                                occurrances.Add(DRADAFEN.ShopType.sale);
                                DRADAFEN.DefaultMagicPackages.Instance.AddPackage(version.oldPackDolphin, DRADAFEN.PayingStatus.dolphin, DRADAFEN.OfferType.sale, occurrances);
                            }

                            // Versions are attached only to MHBanner instances; for other Banner
                            // types such as AdMobBanner the version is still built, its images
                            // downloaded and its packages registered, but it is not stored.
                            if (currentBanner is MHBanner) {
                                ((MHBanner)currentBanner).AddVersion(version);
                            }
                        }

                        JSONNode conditionsJsonObject = banner["conditions"];
                        // conditionsToModel returns null when the conditions object has neither an
                        // OR nor an AND key or cannot be processed.
                        currentBanner.condition = this.conditionsToModel(conditionsJsonObject);

                        JSONNode placeholders = banner["placeholders"];
                        PlacementZone placementZone = null;

                        // The same banner object is added to the group of each recognised
                        // placeholder; unknown names are logged and skipped, and the first banner
                        // naming a zone creates its group.
                        for (int j = 0; j < placeholders.Count; ++j)
                        {
                            try
                            {
                                placementZone = PlacementZone.GetEnum(placeholders[j].Value);
                                if (placementZone == null)
                                {
                                    throw new XPromoException("Unknown placementZone '" + placeholders[j].Value + "'");
                                }
                            }
                            catch (System.Exception e)
                            {
                                Logger.Info("MHXP: Error! " + e.Message);
                                continue;
                            }

                            BannerGroup bannerGroup = null;

                            if (!tmpBanners.ContainsKey(placementZone))
                            {
                                bannerGroup = new BannerGroup(placementZone);
                                tmpBanners.Add(placementZone, bannerGroup);
                            }
                            else
                            {
                                bannerGroup = tmpBanners[placementZone];
                            }

                            bannerGroup.Add(currentBanner);
                        }

                        // Added even when no placeholder named a known zone, so bannerList can
                        // hold banners that appear in no group.
                        bannerList.Add(currentBanner);
                    }
                    catch (Exception e)
                    {
                        // A failure before the placeholder loop keeps the banner out of every
                        // group and of bannerList, while packages already registered by its
                        // versions stay registered.
                        Logger.Error("MHXP: Error at banner " + i);
                        Debug.LogException(e);
                    }
                }
                
                try {
                    // The response hash is stored only after all banners are processed; without a
                    // readable hash an empty value is stored.
                    MHPlayerPrefs.SetPref(PrefType.STRING, "mhxp_req_hash", root["hash"].Value);
                } catch (Exception e) {
                    MHPlayerPrefs.SetPref(PrefType.STRING, "mhxp_req_hash", string.Empty);
                    Debug.LogException(e);
                }


            }
            catch (Exception e)
            {
                // Returns false with tmpBanners left holding whatever was parsed before the
                // failure; LoadContentAndInit then keeps the previous banners.
                Logger.Error("MHXP: Error!");
                Debug.LogException(e);
                
                return false;
            }

            // Deletes every file in the image folder whose name was not requested during this
            // parse; reloads of the cached JSON skip this.
            if (fromRequest) imageManager.cleanup();

            return true;
        }

        /// <summary>
        /// OR is checked before AND, so an object carrying both keys is read as OR only. Exceptions
        /// are logged and give null, as does an object with neither key.
        /// </summary>
        private Condition conditionsToModel(JSONNode conditionObject)
        {
            try
            {
                if (conditionObject["OR"] != null)
                {
                    return this.processCondition(conditionObject, Condition.Operation.OR);
                }

                if (conditionObject["AND"] != null)
                {
                    return this.processCondition(conditionObject, Condition.Operation.AND);
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("MHXP Condition processing failure: " + e.Message);
                Debug.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Builds one Condition for the given operator from the array under that key. Each element
        /// holding an OR or AND key becomes a nested condition through conditionsToModel; any other
        /// element becomes a ConditionParam leaf. The type field is overwritten per element, so
        /// mixed children leave the type of whichever element set it last.
        /// </summary>
        private Condition processCondition(JSONNode conditionObject, Condition.Operation operatorType)
        {
            Condition condition = new Condition();
            condition.op = operatorType;
            JSONNode conditions = conditionObject[operatorType.ToString()];
            for (int j = 0; j < conditions.Count; ++j)
            {
                conditionObject = conditions[j];
                if (conditionObject[Condition.Operation.OR.ToString()] != null ||
                    conditionObject[Condition.Operation.AND.ToString()] != null)
                {
                    condition.type = Condition.Type.OPERATOR;
                    // A nested object that fails to process adds null to the list.
                    condition.conditions.Add(this.conditionsToModel(conditionObject));
                }
                else
                {
                    // A leaf needs param, op and val; if a lookup throws, the param name is logged
                    // and the partly filled ConditionParam is still added, without setting the
                    // type.
                    ConditionParam conditionParam = new ConditionParam();
                    try
                    {
                        conditionParam.name = Param.GetEnum(conditionObject["param"].Value);
                        conditionParam.op = ConditionParam.Operation.GetEnum(conditionObject["op"].Value);
                        conditionParam.value = conditionObject["val"].Value;
                        condition.type = Condition.Type.PARAM;
                    }
                    catch (System.Exception)
                    {
                        Logger.Info("MHXP: Missing param '" + conditionObject["param"].Value + "')");
                    }

                    condition.conditionParams.Add(conditionParam);
                }
            }

            return condition;
        }

        /// <summary>
        /// Turns every backslash followed by an apostrophe into a plain apostrophe, so it\'s
        /// becomes it's; null and empty input are returned unchanged.
        /// </summary>
        private string UnEscapeString(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;

            try
            {
                input = input.Replace("\\\'", "\'");
            }
            catch (Exception e)
            {
                Logger.Warn("Cound not unescape string " + input + ". " + e.Message);
            }

            return input;
        }

        #region Orientation

        /// <summary>
        /// Maps the screen orientation to a banner orientation: both portrait modes to PORTRAIT,
        /// both landscape modes to LANDSCAPE, and anything else, including every non-mobile
        /// platform, to ANY. Each call that ends in ANY logs a warning.
        /// </summary>
        public static MHBannerVersion.Orientation GetOrientation()
        {
            MHBannerVersion.Orientation orientation = MHBannerVersion.Orientation.ANY;

            if (Application.isMobilePlatform)
            {
                switch (Screen.orientation)
                {
                    case ScreenOrientation.Portrait:
                    case ScreenOrientation.PortraitUpsideDown:
                        orientation = MHBannerVersion.Orientation.PORTRAIT;
                        break;

                    case ScreenOrientation.LandscapeLeft:
                    case ScreenOrientation.LandscapeRight:
                        orientation = MHBannerVersion.Orientation.LANDSCAPE;
                        break;

                    default:
                        Debug.LogWarning("Unknown orientation " + Screen.orientation.ToString());
                        break;
                }
            }
            else
            {
                Debug.LogWarning("GetOrientation works only on mobile.");
            }

            return orientation;
        }

        #endregion
    }
}
