using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Currencies;
using CrossPromo;
using AlraVex;

namespace Jalbelio.VersusSolitaire
{
	public class VersusMainMenuViewModel : MHMonoBehaviour
	{
		public Button                       playLocalMultiplayerButton;
		protected ModalViewModel            myModalView;
		protected int                       playCost;
		public Text                         playCostText;
		protected GameObject                balanceGO;

        void Start()
		{
			base.Start();

			AddButtonEvents();

			eventBus.AddListener<SlotChannel.CurrentModalChanged>(this, AtTopModalChanged);

			AttachXpromoButton();

			//add gold/coins
			eventBus.Publish(new SlotChannel.AttachPrefab("MagicBalance", "MagicBalancePrefab", "slot_magic_balance", new SlotChannel.CustomModalSetup(go => {
				balanceGO = go;
			}), gameObject));

			playCost = GetMHModule<CoinsMHModule>().play_quantity.AsInt;
			playCostText.text = playCost.ToString();

			//add extras
			eventBus.Publish(new SlotChannel.AttachPrefab("MainMenuExtras", "ExtrasBtn", "extras_button", null, gameObject) );
            
		}

		void AttachXpromoButton()
		{
            StartCoroutine(AttachXpromoButtonCoroutine());
		}

        IEnumerator AttachXpromoButtonCoroutine()
        {
            //find slot
            Slot[] slots = GetComponentsInChildren<Slot>();
            GameObject slotGO = null;
            foreach (Slot slot in slots)
            {
                foreach (string slotName in slot.GetLabels())
                {
                    if (slotName == "main_menu_play_online")
                    {
                        slotGO = slot.gameObject;
                        break;
                    }
                }
            }

            if (slotGO != null)
            {
                //remove previous content
                slotGO.transform.ClearChildren(false);
                yield return true;
            }

            if (RenlaLor.GetInstance().HasValidBanners(MHxPromo.Type.DIRECT_BUTTON, MHxPromo.PlacementZone.DIRECT_BUTTON_MAIN_MENU))
            {
                eventBus.Publish(new SlotChannel.AttachPrefab("XpromoModalsAndBanners", "PlayOnlineButton", "main_menu_play_online", null, gameObject));
            }
            else
            {
                this.Log("Versus MainMenuViewModel", "No valid banners found!");
            }
        }

		public void AttachModal(ModalViewModel modalViewModal)
		{
			myModalView = modalViewModal;
		}

		void AddButtonEvents()
		{
#if UNITY_EDITOR
            if (VersusControl.DebugVersusControl.instance.AutoStart)
            {
                playLocalMultiplayerButton.onClick.AddListener(()=>
                { 
                    eventBus.Publish( new Jalbelio.Currencies.CurrenciesChannel.CheckAvailableCurrency<Currency.Coins>( playCost, delegate (bool hasCurrency) {

                        if( hasCurrency )
                        {
                            eventBus.Publish( new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.MainMenu) );
                            CloseMaineMenu();

                        } else {

                            eventBus.Publish( new Jalbelio.Navigation.NavigationChannel.Open(new MHNavigationChannel.MagicShopMetaScreen() ) );
                        }

                    }) );
                });
            }
            else
            {
                playLocalMultiplayerButton.onClick.AddListener(CloseMaineMenu);
            }
#else
            playLocalMultiplayerButton.onClick.AddListener(()=>
            { 
                eventBus.Publish( new Jalbelio.Currencies.CurrenciesChannel.CheckAvailableCurrency<Currency.Coins>( playCost, delegate (bool hasCurrency) {

                    if( hasCurrency )
                    {
                        eventBus.Publish( new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.MainMenu) );
                        CloseMaineMenu();

                    } else {

                        eventBus.Publish( new Jalbelio.Navigation.NavigationChannel.Open(new MHNavigationChannel.MagicShopMetaScreen() ) );
                    }

                }) );
            });
#endif
		}

        void CloseMaineMenu()
		{
			myModalView.Finish();
		}

		void OnDestroy()
		{
			eventBus.RemoveAllListeners(this);
		}

		void AtTopModalChanged(SlotChannel.CurrentModalChanged e)
		{
			if( balanceGO == null )
			{
				return;
			}

			if( e.modalVM == myModalView )
			{
				balanceGO.SetActive( true );

			} else {

				balanceGO.SetActive( false );
			}
		}
	}
}
