/*
 * Navigation node that accepts any args; on attach it stores the screen and opens the
 * tests/EndGamePopup resource as a modal tied to it, and detach does nothing.
 */
using UnityEngine;
using Jalbelio.Base;

namespace Jalbelio.Navigation
{
    public class MenuNavNode : Node
    {
        public MenuNavNode() {}

        public override bool IsValid(object args) {
            return true;
        }

        public override void Attach(MHScreen screen, object args) {
            this.screen = screen;
            AttachModalWithCallback(GetResourceSlug("tests/EndGamePopup", null), screen);
        }

        public override void Deattach(MHScreen screen, object args) {
        }

        public override string GetFeatureSlug() {
            return "menu_nav";
        }
    }
}
