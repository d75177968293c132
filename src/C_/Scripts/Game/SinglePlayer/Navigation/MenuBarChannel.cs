/*
 * Event types for the single-player menu bar, all deriving from one base event so listeners
 * subscribe by nested class. Only the open-context-menu event carries data: a flag that defaults
 * to true.
 */
using Jalbelio.Events;

namespace Jalbelio.SinglePlayer
{
    public class MenuBarChannel : GameEvent
    {
        public string channelName = "GameChannel";

        public class OpenNewGameContextMenu : MenuBarChannel
        {
            public OpenNewGameContextMenu(bool checkGameResult = true) : base()
            {
                this.checkGameResult = checkGameResult;
            }

            /// <summary>
            /// Only the constructor sets this, so the value is fixed for each published event.
            /// </summary>
            public bool checkGameResult { get; private set; }
        }

        public class CloseNewGameContextMenu : MenuBarChannel
        {
            public CloseNewGameContextMenu() : base() { }
        }

        public class EnableAllButtons : MenuBarChannel
        {
            public EnableAllButtons() : base() { }
        }

        public class DisableAllButtons : MenuBarChannel
        {
            public DisableAllButtons() : base() { }
        }
    }
}
