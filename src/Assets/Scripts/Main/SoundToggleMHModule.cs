/*
 * Module hook that builds the sound toggle manager once when the app starts.
 */
using System;

[Serializable]
public class SoundToggleMHModule : MHModule
{
    public AlraVex.SoundToggleManager soundToggleManager;

    public SoundToggleMHModule()
    {
    }

    public override void AtStartApp()
    {
        soundToggleManager = new AlraVex.SoundToggleManager();
    }
}
