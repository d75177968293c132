/*
 * Events that hand scene objects and board data to the solitaire game, all nested inside
 * SolitaireChannel, which is itself a GameEvent. Most attach events carry a GameObject view and a
 * functionName string naming the event. The name and score events have two constructors, one
 * taking a text view by name and one by object, and only one of the two fields ends up set. Deal
 * and init events carry no data, so the type alone is the signal.
 */
using Jalbelio.Events;
using UnityEngine;
using AlraVex;

public class SolitaireChannel : GameEvent {
  public string channelName = "SolitaireChannel";
  
  #region Events
  public class AttachedFoundation : SolitaireChannel
  {
    public GameObject view;
    public string functionName = "AttachedFoundation";

    public AttachedFoundation(GameObject view, string slotName)
    {
      this.view = view;
    }
  }

  public class AttachedTableau : SolitaireChannel
  {
    public GameObject view;
    public string functionName = "AttachedTableau";

    public AttachedTableau(GameObject view, string slotName)
    {
      this.view = view;
    }
  }

  public class AttachedDrawAndDiscard : SolitaireChannel
  {
    public GameObject view;
    public string functionName = "AttachedDrawAndDiscard";

    public AttachedDrawAndDiscard(GameObject view, string slotName)
    {
      this.view = view;
    }
  }

  public class AttachedMovingLayer : SolitaireChannel
  {
    public GameObject view;
    public string functionName = "AttachedMovingLayer";

    public AttachedMovingLayer(GameObject view, string slotName)
    {
      this.view = view;
    }
  }

  public class AttachedAvatarToPlayer : SolitaireChannel
    {
        public GameObject view;
        public string functionName = "AttachedAvatarToPlayer";
        public string slotName;
        /// <summary>
        /// Defaults to true when the caller omits it.
        /// </summary>
        public bool withTransition;
        public AttachedAvatarToPlayer(GameObject view, string slotName, bool withTransition = true)
        {
            this.view = view;
            this.slotName = slotName;
            this.withTransition = withTransition;
        }
    }

  public class AttachedNameViewToPlayer : SolitaireChannel
  {
        public Player player;
        public string functionName = "AttachedNameViewToPlayer";
        public string textViewName;
        public GameObject textViewObject;

        /// <summary>
        /// Lookup by name: textViewObject is set to null, so handlers can tell which constructor
        /// was used.
        /// </summary>
        public AttachedNameViewToPlayer(Player player, string textViewName)
        {
            this.player = player;
            this.textViewName = textViewName;
            this.textViewObject = null;
        }

        /// <summary>
        /// Lookup by object: textViewName keeps its default of null.
        /// </summary>
        public AttachedNameViewToPlayer(Player player, GameObject textViewObject)
    {
      this.player = player;
            this.textViewObject = textViewObject;
    }
  }

  public class AttachedScoreViewToPlayer : SolitaireChannel
  {
        public SolitaireBoardModel board;
        /// <summary>
        /// Code matching on this string must use it exactly as written here, not the class name.
        /// </summary>
        public string functionName = "AttatchedScoreViewToPlayer";
        public string textViewName;
        public GameObject textViewObject;

        /// <summary>
        /// Same two-way pattern as the name event, but keyed to the board model rather than a
        /// player.
        /// </summary>
        public AttachedScoreViewToPlayer(SolitaireBoardModel board, string textViewName)
        {
            this.board = board;
            this.textViewName = textViewName;
            this.textViewObject = null;
        }

        public AttachedScoreViewToPlayer(SolitaireBoardModel board, GameObject textViewObject)
    {
      this.board = board;
            this.textViewObject = textViewObject;
    }
  }

  public class AttachedScoreProgressBarToPlayer : SolitaireChannel
  {
        /// <summary>
        /// The bus the progress bar is handed to.
        /// </summary>
        public IEventBus eventBus;
        public string functionName = "AttachedScoreProgressBarToPlayer";

        public AttachedScoreProgressBarToPlayer(IEventBus bus, string textViewName)
        {
            eventBus = bus;
        }
  }

  /// <summary>
  /// Each type argument gives a distinct closed event type; the payload is the instantiated
  /// power-up prefab.
  /// </summary>
  public class ConnectPowerUpToBoardBus<GameBoardInsertable> : SolitaireChannel
  {
        public GameObject prefabInstance;

        public ConnectPowerUpToBoardBus (GameObject prefabInstance)
        {
            this.prefabInstance = prefabInstance;
        }
  }

  public class AttachedScoreAnimations : SolitaireChannel
  {
        public GameObject prefabInstance;

        public AttachedScoreAnimations(GameObject prefabInstance)
        {
            this.prefabInstance = prefabInstance;
        }
    }

  /// <summary>
  /// No payload beyond functionName; the event type itself carries the meaning.
  /// </summary>
  public class StartDeal : SolitaireChannel
  {
        public string functionName = "StartDeal";
  }

  public class InitSingleGame : SolitaireChannel
  {
        public string functionName = "InitSingleGame";
  }
    #endregion
}
