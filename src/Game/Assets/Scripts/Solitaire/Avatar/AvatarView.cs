/*
 * Avatar widget that adds a country flag, loading indicator, highlight, glow and photo mask on top
 * of BaseAvatarView. Init looks up the child objects by name once. AttachModel and country
 * property changes load the flag texture from a resource path built from the country ID.
 * AttachModelWithDelay hides the avatar and can show the loading indicator; after a coroutine wait
 * it calls back and reveals the avatar. Reset returns all of these parts to their default look.
 */
using UnityEngine;
using System;
using System.Collections;
using Jalbelio.Events;

namespace AlraVex
{
	public class AvatarView : BaseAvatarView 
	{
		public int FlagWidth = 14;
		public int FlagHeight = 22;

		private GameObject flagGO;
		private UnityEngine.UI.Image avatarMaskImage;
		private Sprite avatarMaskDefaultImage;
		private UnityEngine.UI.Mask avatarMask;
		private UnityEngine.UI.RawImage ui_flag;

		private GameObject loadingGO;
		private GameObject hightlightGO;
		private GameObject glowGO;

		//utils
		private bool inited = false;

		protected override void Init ()
		{
				base.Init();
			
				// base.Init runs on every call, but the child lookups below run only once.
				if (inited)
				{
						return;
				}

				avatarMaskImage = transform.Find("PhotoMask").GetComponent<UnityEngine.UI.Image>();
				avatarMaskDefaultImage = avatarMaskImage.sprite;
				avatarMask = transform.Find("PhotoMask").GetComponent<UnityEngine.UI.Mask>();
				loadingGO = transform.Find("Loading").gameObject;
				hightlightGO = transform.Find("Hightlight").gameObject;
				flagGO = transform.Find("FlagMask").gameObject;
				glowGO = transform.Find("Glow").gameObject;
				// Passing true includes inactive children, so the flag image is found even while
				// the flag object is hidden.
				ui_flag = flagGO.GetComponentsInChildren<UnityEngine.UI.RawImage>(true)[0]; //take only the first from the list. there should only be one

				inited = true;
		}

		public override void AttachModel (Player newModel)
		{
				base.AttachModel (newModel);

				UpdateFlagWith(playerModel.GetCountry());
		}

		protected override void SetActualAvatarVisible (bool newValue)
		{
				base.SetActualAvatarVisible (newValue);

				// The flag follows avatar visibility only for a real country; for DEFAULT it stays
				// hidden as UpdateFlagWith left it.
				if (playerModel != null && playerModel.GetCountry() != (int) CountryCode.DEFAULT)
				{
						flagGO.SetActive(newValue);
				}
		}

		public void SetLoadingVisible(bool isVisible)
		{
				// loadingGO is set only in Init, so it is looked up here if Init has not run yet.
				if (loadingGO == null)
				{
						loadingGO = transform.Find("Loading").gameObject;
				}

				loadingGO.SetActive(isVisible);
		}

		public void AttachModelWithDelay(Player newModel, float loadingTime, BoardChannel.AtFinish finishLoadingCallback, bool loadAnimation = false)
		{
				AttachModel(newModel);
				// The avatar stays hidden until the wait ends.
				SetActualAvatarVisible(false);

				if (loadAnimation)
				{
					SetLoadingVisible(true);
				}

				StartCoroutine(LoadThenCallback(loadingTime, finishLoadingCallback));
		}

		private IEnumerator LoadThenCallback(float loadingTime, BoardChannel.AtFinish finishLoadingCallback)
		{
				yield return new WaitForSeconds(loadingTime);

				// The callback fires with true before the loading indicator hides and the avatar
				// appears.
				finishLoadingCallback(true);
				SetLoadingVisible(false);
				SetActualAvatarVisible(true);
		}

		protected override void AtPlayerPropertyIntChanged (Jalbelio.Events.PrivateChannel.PropertyUpdate<int> e)
		{
				base.AtPlayerPropertyIntChanged (e);

				// Only the country property affects the flag; other int properties are left to the
				// base.
				if (e.name == "country")
				{
						UpdateFlagWith(e.newValue);
				}
		}

		private void UpdateFlagWith(int newFlag)
		{
				// DEFAULT means no flag, so the flag object is hidden instead.
				if (newFlag != (int) CountryCode.DEFAULT)
				{
					flagGO.SetActive(true);
					
					if (ui_flag == null)
					{
						Logger.Error("av-- UpdateFlagWith cannot find GO flag "  + gameObject.name + " in " + transform.parent.gameObject.name);
						return;
					}

					Texture2D tex = null;

					try {
						// For country 42 this loads Images/flags/flag_42 at FlagWidth by
						// FlagHeight, 14 by 22 by default; a failure is logged and the previous
						// texture stays.
						tex = ImageUtil.LoadTextureFromBytes(GetFlagByCountryID(newFlag), FlagWidth, FlagHeight);
					} catch(UnityException ex) {
						Logger.Exception(ex);
					}
					
					if (tex == null) 
					{
						Logger.Error("av-- Flag texture is null for country " + newFlag);
					}
					else
					{
						ui_flag.texture = tex;
					}
				}
				else
				{
						flagGO.SetActive(false);
				}
		}

		protected override void SetRealAvatar (Texture tex)
		{
				// A null texture is rejected before the base class sees it.
				if (tex == null)
				{
						Debug.LogError("SetRealAvatar with a null texture :|");
						return;
				}
			
				base.SetRealAvatar(tex);

				try 
				{
						// The mask is enabled once a real photo is set.
						avatarMaskImage.enabled = true;
						avatarMask.enabled = true;
				} 
				catch(Exception e) 
				{
						Debug.LogException(e);
				}
		}

		private string GetFlagByCountryID(int countryID)
		{
			return "Images/flags/flag_" + countryID;
		}

		public void SetHightlight(bool newValue)
		{
				if (hightlightGO != null)
				{
						hightlightGO.SetActive(newValue);
				}
		}

		public void SetGlow(bool newValue)
		{
				if (glowGO != null)
				{
						glowGO.SetActive(newValue);
				}
		}

		public void SetMask(bool newValue)
		{
				if (avatarMaskImage == null)
				{
						// Same lookup as Init, for calls made before Init has run.
						avatarMaskImage = transform.FindChild("PhotoMask").GetComponent<UnityEngine.UI.Image>();
				}
				avatarMaskImage.gameObject.SetActive(newValue);
		}

		/// <summary>
		/// Restores defaults: no glow, highlight or loading, mask shown with its original sprite,
		/// and flag hidden and cleared.
		/// </summary>
		protected override void Reset()
		{
				base.Reset();

				SetGlow(false);
				SetHightlight(false);
				SetLoadingVisible(false);
				SetMask(true);

				if (flagGO != null)
				{
						flagGO.SetActive(false);
				}

				if (avatarMaskImage != null)
				{
						avatarMaskImage.sprite = avatarMaskDefaultImage;
				}

				if (ui_flag != null)
				{
						ui_flag.texture = null;
				}
		}
	}
}
