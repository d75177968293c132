/*
 * Declares the quit-related events for the event bus. The QuitScreenEvent subclasses carry the
 * tournament type, the round number and whether the quit screen runs inside the navigation tree;
 * QuitScreenViewModel publishes Opened, Closed and Quit. QuitMenuVM publishes the app-quit menu
 * events, and exitingApp is true only when the menu closes through ExitApp.
 */
using Jalbelio.Events;
using AlraVex;

public class QuitScreenChannel : GameEvent {

    #region Events
    public class QuitScreenEvent : QuitScreenChannel {
        public TournamentType tournamentType;
        public int roundNumber;
        public bool isInTree;

        /// <summary>
        /// isInTree defaults to false, so callers outside the navigation tree can leave it out.
        /// </summary>
        public QuitScreenEvent(TournamentType tournamentType, int roundNumber, bool isInTree = false) {
            this.tournamentType = tournamentType;
            this.roundNumber = roundNumber;
            this.isInTree = isInTree;
        }
    }

    public class QuitScreenOpened : QuitScreenEvent {
        public QuitScreenOpened(TournamentType tournamentType, int roundNumber, bool isInTree = false) : base(tournamentType, roundNumber, isInTree) {
        }
    }

    public class QuitScreenClosed : QuitScreenEvent {
        public QuitScreenClosed(TournamentType tournamentType, int roundNumber, bool isInTree = false) : base(tournamentType,roundNumber, isInTree) {
        }
    }

    public class Quit : QuitScreenEvent {
        public Quit(TournamentType tournamentType, int roundNumber, bool isInTree = false) : base(tournamentType, roundNumber, isInTree) {
        }
    }

    public class EnableBackButton : QuitScreenChannel {
    }

    public class DisableBackButton : QuitScreenChannel {
    }

    #region quit app
    public class QuitAppMenuOpened : QuitScreenChannel {
    }
    public class QuitAppMenuClosed : QuitScreenChannel {
        public bool exitingApp { get; protected set; }

        public QuitAppMenuClosed(bool exitingApp) {
            this.exitingApp = exitingApp;
        }
    }
    #endregion

    #endregion
}
