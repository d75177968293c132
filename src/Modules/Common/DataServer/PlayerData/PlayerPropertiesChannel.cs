/*
 * Defines event payloads announcing changes to player properties, each a nested type deriving from
 * PlayerPropertiesChannel, which is itself a GameEvent. Most carry values set only in their
 * constructor, while AiLevelPropertyUpdate exposes a public field instead. The two server-data
 * events carry a document key and its JSON, plus settable flags that code handling the event can
 * fill in after construction.
 */
using DRADAFEN;
using Jalbelio.Events;
using SimpleJSON;

public class PlayerPropertiesChannel : GameEvent
{
    #region Commands
    public class FacebookIdPropertyUpdate : PlayerPropertiesChannel
    {
        public FacebookIdPropertyUpdate(string fbId)
        {
            facebookId = fbId;
        }

        public string facebookId { get; private set; }
    }

    public class UserLifetimePropertyUpdate : PlayerPropertiesChannel
    {
        public UserLifetimePropertyUpdate(int days)
        {
            lifetimeDays = days;
        }

        public int lifetimeDays { get; private set; }
    }

    public class AiLevelPropertyUpdate : PlayerPropertiesChannel
    {
        /// <summary>
        /// A public field, so unlike the other updates its value can be changed after the event is
        /// created.
        /// </summary>
        public int aiLevel;

        public AiLevelPropertyUpdate(int level)
        {
            aiLevel = level;
        }
    }

    public class PayingStatusPropertyUpdate : PlayerPropertiesChannel
    {
        /// <summary>
        /// Carries both the previous and the new status, so listeners see the transition and not
        /// just the result.
        /// </summary>
        public PayingStatusPropertyUpdate(PayingStatus oldValue, PayingStatus newValue)
        {
            this.oldValue = oldValue;
            this.newValue = newValue;
        }

        public PayingStatus oldValue { get; private set; }
        public PayingStatus newValue { get; private set; }
    }

    public class TowerServerDataUpdated : PlayerPropertiesChannel
    {
        public TowerServerDataUpdated(string documentKey, JSONNode data)
        {
            this.documentKey = documentKey;
            this.data = data;
        }

        public string documentKey { get; private set; }
        public JSONNode data { get; private set; }

        /// <summary>
        /// Not set by the constructor; these flags stay false unless assigned after creation.
        /// </summary>
        public bool newBestRank { get; set; }
        public bool newBestFloor { get; set; }
        public bool newBestScore { get; set; }
    }

    public class PiggyBankServerDataUpdated : PlayerPropertiesChannel
    {
        public PiggyBankServerDataUpdated(string documentKey, JSONNode data)
        {
            this.documentKey = documentKey;
            this.data = data;
        }

        public string documentKey { get; private set; }
        public JSONNode data { get; private set; }

        /// <summary>
        /// Same pattern as the tower flags: false until something assigns them.
        /// </summary>
        public bool newPiggyBankBankQunatity { get; set; }
        public bool newPiggyBankPurchaseNumber { get; set; }
    }
    #endregion
}
