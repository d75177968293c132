namespace CrossPromo
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using Jalbelio.Base;
	using Jalbelio.Events;
	using static Jalbelio.Events.StickyChannel;
	using Jalbelio.Navigation;
	using static Jalbelio.Navigation.NavigationChannel;

	using UnityEngine;

	/// <summary>
	/// Entry point for Jalbelio Cross Promo.
	/// Contains method to display banners at any location in the game.
	/// </summary>
	public class RenlaLor : MHObject
	{
		/// <summary>
		/// Created by the first GetInstance call and kept for the rest of the run.
		/// </summary>
		private static RenlaLor instance;

		public BannerManager bannerManager;

		/// <summary>
		/// Jalbelio Cross Promo SDK version.
		/// </summary>
		public static readonly string VERSION = "2.7";

		/// <summary>
		/// Platform and gamecode identification string.
		/// It is made to identify every xpromo config with a specific application.
		/// </summary>
		private static string APP_TYPE = string.Empty;
		/// <summary>
		/// Session identifier string. Each uniqueue user must have own Session ID.
		/// In case of device change/OS upgrade, Session ID should remain the same. In other words, Session ID must remain persisten.
		/// </summary>
		private static string SESSION_ID = string.Empty;
		/// <summary>
		/// Indicates if Jalbelio Cross Promo is enabled or disabled.
		/// </summary>
		public static bool isEnabled = true;
		/// <summary>
		/// The constructor reads this flag, so set it before the first GetInstance. Changing it
		/// later registers or loads nothing, though the public checks read it on every call.
		/// </summary>
		public static void SetIsEnabled(bool value)
		{
			isEnabled = value;
		}

		/// <summary>
		/// Updates parameter value.
		/// </summary>
		/// <param name="name">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public static void SetParam(MHxPromo.Param name, object value)
		{
			ValidatorData.GetInstance().Set(name, value);
		}

		/// <summary>
		/// Sets session identifier.
		/// </summary>
		/// <param name="value">Session identifier.</param>
		public static void SetSessionId(string value)
		{
			SESSION_ID = value;
		}
		/// <summary>
		/// Gets session identifier.
		/// </summary>
		/// <returns>Session identifier.</returns>
		public static string GetSessionId()
		{
			if (SESSION_ID == string.Empty)
			{
				throw new XPromoException("Session identifier was not set!");
			}
			return SESSION_ID;
		}

		/// <summary>
		/// Sets App Identificator.
		/// </summary>
		/// <param name="value">App identificator.</param>
		public static void SetIdentifier(string value)
		{
			APP_TYPE = value;
		}
		/// <summary>
		/// Gets App identifier.
		/// </summary>
		/// <returns>App identifier.</returns>
		public static string GetIdentifier()
		{
			if (APP_TYPE == string.Empty)
			{
				throw new XPromoException("App identifier was not set!");
			}
			return APP_TYPE;
		}

		public static RenlaLor GetInstance()
		{
			if (instance == null)
				instance = new RenlaLor();
			return instance;
		}

		/// <summary>
		/// When disabled, finishedLoading is set so that WaitForInit calls back at once instead of
		/// polling. No node is registered and bannerManager.Init is not run.
		/// </summary>
		private RenlaLor()
		{
			bannerManager = new BannerManager();

			if (!isEnabled)
			{
				// MHXP is disabled. We won't wait for xml download
				bannerManager.finishedLoading = true;
				return;
			}

			RegisterInNavigation();
			
			// A session id set before the first GetInstance is kept. Only an empty one is replaced
			// by MHSessionID.Get().
			if (SESSION_ID == string.Empty)
			{
				SetSessionId(MHSessionID.Get());
			}

			bannerManager.Init();
		}

		private void RegisterInNavigation()
		{
			// Cross Promo screen
			EventBus.Instance.Publish(new StickyChannel.RegisterNode(typeof(XPromoInterstitialScreen).Name, new XPromoInterstitialNode()));
		}

		/// <summary>
		/// Indicates if any banner is available for specified type and zone.
		/// </summary>
		/// <returns>Is any banner available.</returns>
		/// <param name="type">Banner type.</param>
		/// <param name="placementZone">Banner zone.</param>
		public bool HasValidBanners(MHxPromo.Type type, MHxPromo.PlacementZone placementZone)
		{
			// Answers false, rather than throwing, while disabled or not initialized.
			if (!isEnabled || !bannerManager.initialized)
			{
				return false;
			}
			return bannerManager.HasValidBanner(type, placementZone);
		}

		/// <summary>
		/// Gets random interstitial banner type for given placement zone.
		/// </summary>
		/// <returns>Banner type name.</returns>
		/// <param name="placementZone">Banner zone.</param>
		public MHxPromo.Type GetRandomInterstitialTypeForPlacement(MHxPromo.PlacementZone placementZone)
		{
			// Unlike the banner variant, this throws when not ready. ShowAnyInterstitialType
			// checks readiness itself before calling it.
			if (!isEnabled || !bannerManager.initialized)
			{
				throw new UnityException("GetRandomInterstitialTypeForPlacement banner manager not initialized");
			}

			// Only these types are drawn. They leave out the three types that
			// HasAnyValidInterstitials does not count as interstitials.
			var groupWeights = bannerManager.GetGroupWeights(placementZone, new List<MHxPromo.Type>
			{
				MHxPromo.Type.INTERSTITIAL,
				MHxPromo.Type.TRIPPLE_INTERSTITIAL,
				MHxPromo.Type.APPLOVIN_INTERSTITIAL,
				MHxPromo.Type.MOBILE_SALE,
				MHxPromo.Type.ADMOB_INTERSTITIAL,
                MHxPromo.Type.ADMOB_REWARDED,
                MHxPromo.Type.FAN_INTERSTITIAL,
                MHxPromo.Type.EMPTY_SLOT
			});

			return GetRandomTypeByWeight(groupWeights);
		}

		/// <summary>
		/// Gets random banner type for given placement zone.
		/// </summary>
		/// <returns>Banner type name.</returns>
		/// <param name="placementZone">Banner zone.</param>
		public MHxPromo.Type GetRandomBannerTypeForPlacement(MHxPromo.PlacementZone placementZone)
		{
			if (!isEnabled || !bannerManager.initialized)
			{
				Debug.LogError("GetRandomBannerTypeForPlacement banner manager not initialized");
				// Returns null instead of throwing, so callers must check the type they get back.
				return null;
			}

			var groupWeights = bannerManager.GetGroupWeights(placementZone, new List<MHxPromo.Type>
			{
				MHxPromo.Type.ADMOB_BANNER,
				MHxPromo.Type.BANNER,
				MHxPromo.Type.FAN_BANNER,
				MHxPromo.Type.FLOATING_BANNER
			});

			return GetRandomTypeByWeight(groupWeights);
		}

		/// <summary>
		/// Draws from 0 to weightsSum inclusive and takes the first index whose weight is at least
		/// the draw. For weights {3, 7} with a sum of 7, draws 0 to 3 pick index 0 and draws 4 to 7
		/// pick index 1. If no weight reaches the draw, index 0 is kept.
		/// </summary>
		protected static MHxPromo.Type GetRandomTypeByWeight(BannerManager.BannerWeights groupWeights)
		{
			int randomTypeIndex = 0;
			if (groupWeights.weightsSum > 0)
			{
				System.Random random = new System.Random();
				int randomIndex = random.Next(0, groupWeights.weightsSum + 1);
				for (int i = 0; i < groupWeights.weights.Count; i++)
				{
					if (randomIndex <= groupWeights.weights[i])
					{
						randomTypeIndex = i;
						break;
					}
				}
				return groupWeights.banners[randomTypeIndex].type;
			}

			// A sum of zero or less gives null.
			Logger.Warn("GetRandomInterstitialTypeForPlacement could not chose banner type based on weights");
			return null;
		}

		/// <summary>
		/// Shows random interstitial banner type for given placement zone.
		/// </summary>
		/// <param name="placementZone">Banner zone.</param>
		public void ShowAnyInterstitialType(MHxPromo.PlacementZone placementZone)
		{
			if (!isEnabled || !bannerManager.initialized)
			{
				return;
			}

			MHxPromo.Type screenType = GetRandomInterstitialTypeForPlacement(placementZone);
			ShowScreen(screenType, placementZone);
		}

		/// <summary>
		/// Indicates if any interstitial banner type is available for given placement zone.
		/// </summary>
		/// <param name="placementZone">Banner zone.</param>
		/// <returns>Is any interstitial banner type available.</returns>
		public bool HasAnyValidInterstitials(MHxPromo.PlacementZone placementZone)
		{
			if (!isEnabled || !bannerManager.initialized)
			{
				return false;
			}

			var availableCount = new List<MHxPromo.Type>();

			bool hasBanners;
			hasBanners = HasValidBanners(MHxPromo.Type.INTERSTITIAL, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.INTERSTITIAL);
			}
			hasBanners = HasValidBanners(MHxPromo.Type.TRIPPLE_INTERSTITIAL, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.TRIPPLE_INTERSTITIAL);
			}			
			hasBanners = HasValidBanners(MHxPromo.Type.APPLOVIN_INTERSTITIAL, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.APPLOVIN_INTERSTITIAL);
			}
			hasBanners = HasValidBanners(MHxPromo.Type.MOBILE_SALE, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.MOBILE_SALE);
			}
			hasBanners = HasValidBanners(MHxPromo.Type.DIRECT_BUTTON, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.DIRECT_BUTTON);
			}
			hasBanners = HasValidBanners(MHxPromo.Type.ADMOB_BANNER, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.ADMOB_BANNER);
			}			
			hasBanners = HasValidBanners(MHxPromo.Type.ADMOB_INTERSTITIAL, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.ADMOB_INTERSTITIAL);
			}

            hasBanners = HasValidBanners(MHxPromo.Type.ADMOB_REWARDED, placementZone);
            if (hasBanners)
            {
                availableCount.Add(MHxPromo.Type.ADMOB_REWARDED);
            }

            hasBanners = HasValidBanners(MHxPromo.Type.FAN_INTERSTITIAL, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.FAN_INTERSTITIAL);
			}
			hasBanners = HasValidBanners(MHxPromo.Type.FAN_NATIVE_BUTTON, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.FAN_NATIVE_BUTTON);
			}
			hasBanners = HasValidBanners(MHxPromo.Type.EMPTY_SLOT, placementZone);
			if (hasBanners)
			{
				availableCount.Add(MHxPromo.Type.EMPTY_SLOT);
			}

			// These types are counted above but do not make the result true. If only ADMOB_BANNER
			// is available, the answer is false.
			var nonInterstitialTypes = new List<MHxPromo.Type> { MHxPromo.Type.DIRECT_BUTTON, MHxPromo.Type.ADMOB_BANNER, MHxPromo.Type.FAN_NATIVE_BUTTON };
			return availableCount.Exists(t => !nonInterstitialTypes.Contains(t));
		}

		private void ShowScreen(MHxPromo.Type screenType, MHxPromo.PlacementZone screenPlacementZone)
		{
			var bus = EventBus.Instance;
			XPromoInterstitialScreen screen = new XPromoInterstitialScreen(Jalbelio.Navigation.Manager.ScreenType.Modal);

			XPromoArgs args = new XPromoArgs();
			args.type = screenType;
			args.placementZone = screenPlacementZone;
			args.fromFlow = false;

			bus.Publish(new Open(screen, args));
		}

		public delegate void InitDone(bool isAvailable, XPromoSlot slot, GameObject slotParentGO);
		/// <summary>
		/// Calls initDone exactly once: at once if loading already finished, when it finishes, or
		/// with false on timeout. Only the call made after polling has its exceptions caught and
		/// logged.
		/// </summary>
		public IEnumerator WaitForInit(InitDone initDone, int maxSecondsToWait, XPromoSlot slot, GameObject slotParentGO)
		{
			if (bannerManager.finishedLoading)
			{
				initDone(bannerManager.initialized, slot, slotParentGO);
				yield break;
			}
			// Polls every 0.1 s, so 2 seconds gives a max_retries of 20, and retry 0 to 20 makes
			// 21 checks.
			int max_retries = maxSecondsToWait * 10;
			int retry = 0;
			while (retry <= max_retries)
			{
				retry++;
				if (bannerManager.finishedLoading)
				{
					Logger.Info("MHXP Done loading...");

					try
					{
						initDone(bannerManager.initialized, slot, slotParentGO);
					}
					catch (Exception e)
					{
						Logger.Error("MHXP Ad Display failed.. " + e.Message);
						Logger.Exception(e);
					}

					yield break;
				}

				yield return new WaitForSeconds(0.1f);
			}

			// On timeout this reports unavailable, even if loading finishes later.
			initDone(false, slot, slotParentGO);
		}
	}

	public class XPromoException : Exception
	{
		/// <summary>
		/// Every message is prefixed, so "not set" becomes "MHXP: not set".
		/// </summary>
		public XPromoException(string message) : base("MHXP: " + message)
		{
		}
	}
}
