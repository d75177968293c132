/*
 * Adds versus-specific sounds to the base sound player: on top of the base listeners, the
 * start-game modal's in and out animations play the end-round in and out sounds.
 */
using UnityEngine;
using AlraVex;
using static Jalbelio.VersusSolitaire.VersusNavigationChannel;
using Jalbelio.VersusSolitaire;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.VersusSolitaire {
    public class VersusSoundPlayer : SoundPlayer {

        public VersusSoundPlayer() {
        }

        

        protected override void AddListeners() {
            // Calls the base first, so its listeners stay registered alongside these two.
            base.AddListeners();

            eventBus.AddListener<GameVersusChannel.StartGameModalAnimationIn>(this, AtStartGameModalAnimationIn);
            eventBus.AddListener<GameVersusChannel.StartGameModalAnimationOut>(this, AtStartGameModalAnimationOut);
        }

        private void AtStartGameModalAnimationIn(GameVersusChannel.StartGameModalAnimationIn e) {
            Play(SoundName.EndRoundAnimationIn);
        }

        private void AtStartGameModalAnimationOut(GameVersusChannel.StartGameModalAnimationOut e) {
            Play(SoundName.EndRoundAnimationOut);
        }
    }
}
