/*
 * Module holding the inactivity delay setting; when enabled at app start it creates the banner
 * object, whose constructor subscribes it to game events.
 */
using System;
using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.VersusSolitaire;
using DG.Tweening;

[Serializable]
public class PlayAloneBannerMHModule : MHModule {

    public MHModuleProperty inactivity_duration = new MHModuleProperty("inactivity_duration", 15);

    private PlayAloneBanner playAloneBanner;

    public PlayAloneBannerMHModule() {
    }

    public override void AtStartApp() {

        if (!enabled.AsBool) {
            return;
        }

        playAloneBanner = new PlayAloneBanner();

        if (playAloneBanner == null) {
            throw new UnityException("Could not create PlayAloneBanner!");
        }
    }
}
