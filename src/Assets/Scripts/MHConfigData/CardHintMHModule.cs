/*
 * Configuration module with three hint switches for foundation, empty-pile and regular hints, each
 * defaulting to true; IsModuleEnabled reads the inherited enabled property as a bool.
 */
using UnityEngine;
using Jalbelio.Framework.Modules;
using AlraVex;

public class CardHintMHModule : MHModule
{
    // Foundations
    public MHModuleProperty foundation_hint_active = new MHModuleProperty("foundation_hint_active", true);
    // EmptyPile
    public MHModuleProperty empty_plie_hint_active = new MHModuleProperty("empty_plie_hint_active", true);
    // Regular hints
    public MHModuleProperty regular_card_hint_active = new MHModuleProperty("regular_card_hint_active", true);

    public bool IsModuleEnabled()
    {
        return this.enabled.AsBool;
    }
}
