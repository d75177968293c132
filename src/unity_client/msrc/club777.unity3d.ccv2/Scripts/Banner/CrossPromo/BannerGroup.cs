/*
 * Groups the banners that share one placement zone.
 */
namespace CrossPromo
{
    using System.Collections.Generic;
    using Jalbelio.Base;

    public class BannerGroup : MHObject
    {
        public MHxPromo.PlacementZone placementZone;
        /// <summary>
        /// Kept in insertion order; Add does not check for duplicates or for a matching zone.
        /// </summary>
        public List<Banner> banners = new List<Banner>();

        public BannerGroup(MHxPromo.PlacementZone value)
        {
            placementZone = value;
        }

        public void Add(Banner banner)
        {
            banners.Add(banner);
        }
    }
}
