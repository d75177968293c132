using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.SplitTests;
using static Jalbelio.SplitTests.SplitTestChannel;
using DRADAFEN;
using AlraVex;
using Jalbelio.Base;
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;

/// <summary>
/// Shop modal for the default shop type. Its model is built only once a UserManager is provided.
/// </summary>
public class DefaultShop : ShopModal
{
    private void InitShop()
    {
        // ShopPageVM may initialized before UserManager, because it's listening for UserManagerSticktyEvent, thus we need to re-init them.
        // we can't listen in Awake, because we maybe don't exist yet.
        UserManager userManager = null;
        // The model is rebuilt each time a UserManager is offered. A null instance leaves the
        // model as it was.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, (ev) => {
            userManager = ev.instance;
            if (userManager != null)
                model = new ShopModel(ShopType.defaultShop, OfferType.none, userManager.UserPayingStatus, null, orderDescForDolphin);
        });
    }

    public override void AtModalAttach(AtModalAttach e)
    {
        base.AtModalAttach(e);

    }

    protected override void InitShopModel()
    {
        base.InitShopModel();
        InitShop();
    }

    protected override void AfterModalShowIsDone()
    {
        base.AfterModalShowIsDone();
        // FillProductList is called by name right away and then every 3 seconds, so renaming it
        // breaks the refresh.
        InvokeRepeating("FillProductList", 0, 3f);
    }

}
