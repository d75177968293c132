/*
 * Holds one shop's type, offer, paying status and a sorted list of currency packages. It loads
 * default packages for that type, offer and status when no list is given or when the list is
 * empty. Queries pick the cheapest paid package, the piggy bank package and the free packages. It
 * listens for PurchaseEnd and unsubscribes itself after a store purchase that succeeds or ends
 * notValid.
 */
using System.Linq;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;

public class ShopModel : MHObject
{
	private DRADAFEN.ShopType type; 
    private DRADAFEN.OfferType offer; 
    private DRADAFEN.PayingStatus status; 
    /// <summary>
    /// Set only by the second constructor and never read in this class.
    /// </summary>
    private CurrencyName overrideMainCurrency;
	private List<DRADAFEN.CurrencyPackage> packages; 
	
	public ShopModel(DRADAFEN.ShopType type, DRADAFEN.OfferType offerType, DRADAFEN.PayingStatus status, 
        ICollection<DRADAFEN.CurrencyPackage> packagesUnordered = null, bool orderDescForDolphin = true)
	{
        this.type = type;
        this.offer = offerType;
        this.status = status;
        // Must be assigned before FetchPackages, which reads it to choose the sort direction.
        this.orderDescForDolphin = orderDescForDolphin;
        FetchPackages(packagesUnordered);
        AddListeners();
	}

    public ShopModel(DRADAFEN.ShopType type, DRADAFEN.OfferType offerType, DRADAFEN.PayingStatus status, CurrencyName overrideCurrencyName,
        ICollection<DRADAFEN.CurrencyPackage> packagesUnordered = null, bool orderDescForDolphin = true)
    {
        this.type = type;
        this.offer = offerType;
        this.status = status;
        this.overrideMainCurrency = overrideCurrencyName;
        this.orderDescForDolphin = orderDescForDolphin;
        FetchPackages(packagesUnordered);
        AddListeners();
    }

    public bool orderDescForDolphin { get; private set; }

    /// <summary>
    /// A null argument loads the defaults for the current type, offer and status. Sorting uses
    /// PackageComparer, descending only when the flag is set and the status is dolphin, and
    /// ascending otherwise. An empty result is logged but still stored.
    /// </summary>
    protected void FetchPackages(ICollection<DRADAFEN.CurrencyPackage> packagesUnordered = null)
    {
        var comparer = new DRADAFEN.PackageComparer();
        if (packagesUnordered == null) packagesUnordered = DRADAFEN.DefaultMagicPackages.Instance.GetPackages(type, offer, status);

        if (orderDescForDolphin && status == DRADAFEN.PayingStatus.dolphin)
        {
            packages = new List<DRADAFEN.CurrencyPackage>(packagesUnordered.OrderByDescending(package => package, comparer)).ToList();
        }
        else
        {
            packages = new List<DRADAFEN.CurrencyPackage>(packagesUnordered.OrderBy(package => package, comparer)).ToList();
        }

        if (packages.Count==0)
        {
            Logger.Warn("ShopModel created but with an empty package list." + type.ToString());
        }
    }
	
	public DRADAFEN.ShopType GetShopType()
	{
		return type;
	}
	
	public List<DRADAFEN.CurrencyPackage> GetPackages()
	{
        // Calling FetchPackages without an argument loads the defaults, so an empty list given to
        // the constructor is replaced on first access.
        if(packages == null || packages.Count==0)
            FetchPackages();
		return packages;
	}

    public int GetNumberOfPackages()
    {
        if (packages == null || packages.Count == 0)
            FetchPackages();
        return packages.Count;
    }

    /// <summary>
    /// Free and PiggyBank packages are skipped. Because the null check takes the first eligible
    /// package regardless of the seed price, a list priced free 5, then 3, then 2 returns the
    /// package priced 2. Returns null if no package qualifies.
    /// </summary>
    public DRADAFEN.CurrencyPackage GetLowestPricePackage()
    {
        if(packages == null || packages.Count==0)
        {
            return null;
        }
        var lowestPrice = packages[0].GetPriceSku();
        DRADAFEN.CurrencyPackage package = null;

        foreach (var p in packages)
        {
            if (!p.IsFree() && p.currencyType != CurrencyName.PiggyBank)
            {
                if (package == null || lowestPrice > p.GetPriceSku())
                {
                    package = p;
                    lowestPrice = p.GetPriceSku();
                }
            }
        }
        return package;
    }

    /// <summary>
    /// When several valid, paid PiggyBank packages exist, the last one in sorted order is returned.
    /// </summary>
    public DRADAFEN.CurrencyPackage GetPiggyBankPackage()
    {
        if (packages == null || packages.Count == 0)
        {
            return null;
        }
        DRADAFEN.CurrencyPackage package = null;

        foreach (var p in packages)
        {
            if (!p.IsFree() && p.IsValid() && p.currencyType == CurrencyName.PiggyBank)
            {
                package = p;
            }
        }
        return package;
    }

    /// <summary>
    /// When includeInvalid is false, only valid free packages are kept. Both branches append at the
    /// end, so the sorted order is kept. Unlike GetPackages, this method reads the field directly
    /// and does not refetch.
    /// </summary>
    public List<DRADAFEN.CurrencyPackage> GetFreePackages(bool includeInvalid = true)
    {
        List<DRADAFEN.CurrencyPackage> freePackages = new List<DRADAFEN.CurrencyPackage>();

        foreach (var p in packages)
        {
            if (p.IsFree())
            {
                if (includeInvalid || (!includeInvalid && p.IsValid()))
                {
                    if (p is DRADAFEN.IRewardedAdPackage)
                    {
                        freePackages.Add(p);
                    }
                    else
                    {
                        freePackages.Insert(freePackages.Count, p);
                    }
                }
            }
        }

        return freePackages;
    }

    public DRADAFEN.PayingStatus GetUserPayingStatus()
    {
        return status;
    }

    public bool HasPackages()
    {
        // Goes through GetPackages, so an empty list triggers a fetch of the defaults first.
        return GetPackages() != null && GetPackages().Count > 0;
    }

    protected void AtPurchaseEnd(DRADAFEN.IAPChannel.PurchaseEnd e)
	{
		Logger.Info("ShopModel AtPurchaseEnd "+e.result+" user bought "+e.package.name+" isStore = "+e.package.IsStorePackage());

		// Non-store packages, and store packages with other results, leave the model listening.
		if (e.package.IsStorePackage ()) 
		{
			if (e.result == DRADAFEN.PurchaseResult.success || e.result == DRADAFEN.PurchaseResult.notValid) 
			{
				RemoveListeners();
			}
		}
	}

	public void AddListeners()
	{
		EventBus.Instance.AddListener<DRADAFEN.IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
	}

	public void RemoveListeners()
	{
		EventBus.Instance.RemoveAllListeners(this);
	}

    public override string ToString()
    {
        return string.Format("[ShopModel] {0} {1} {2}", this.type, this.offer, this.status);
    }
}
