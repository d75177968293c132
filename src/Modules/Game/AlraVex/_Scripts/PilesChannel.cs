/*
 * Events about card piles: a plain view-refresh signal, and a failed-addition event whose list and
 * return-pile types are chosen by the publisher.
 */
namespace Jalbelio.Events
{
    using AlraVex;
    using UnityEngine;
    
    public class PilesChannel : GameEvent
    {
        public string channelName = "PilesChannel";

        #region Commands
        public class UpdatePileView : PilesChannel
        {
        }

        public class CardsAdditionFailed<T1, T2> : PilesChannel
        {
            public T1 cardsList;
            public T2 toReturnPile;
        }
        #endregion
    }
}
