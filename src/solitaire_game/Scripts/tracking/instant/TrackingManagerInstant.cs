/*
 * Logs tournament starts with their origin and network type, and resets quest tracking to a fresh
 * tournament tracking object each time. When the leaderboard screen opens, it logs whether the
 * last game was a win or a loss.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.InstantSolitaire
{
    public class TrackingManagerInstant : TrackingManager
    {
        protected override void AtTournamentStarted(TournamentChannel.TournamentStarted startedEvent)
        {
            tournamentTracking = new AlraVex.TournamentTracking();
            questEventTracking.SetTournamentTracking(tournamentTracking);

            // The new tracking object is installed before this check, so an unknown origin still
            // resets it but logs an error instead of the start event.
            if (tournamentStartOrigin == StartOrigin.UNKNOWN)
            {
                Debug.LogError("Tracking - tournament started from unknown origin!");
                return;
            }

            LogEvent("Tournament start", GetTournamentOriginAction(tournamentStartOrigin), GetNetworkConnectionTypeLabel(DeviceUtils.GetNetworkConnectionType()), null);
        }

        protected override void AtAutoOpenNode(NavigationChannel.AutoOpen ev)
        {
            base.AtAutoOpenNode(ev);
            // Matching is by simple type name only, so the namespace of the screen's type is not
            // compared.
            if (ev.screen.GetType().Name == typeof(InstantSolitaireNavigationChannel.LeaderboardScreen).Name)
            {
                if (tournamentManager.GetGameResult().IsAnyWin())
                {
                    LogEvent("Game", "Leaderboard", "Win", null);
                }
                else
                {
                    LogEvent("Game", "Leaderboard", "Lose", null);
                }
            }
        }
    } // class
} // namespace
