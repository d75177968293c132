/// <summary>
/// A module whose settings are MHModuleProperty fields, each made of a name and a default value.
/// When the module is enabled, AtStartApp turns the player_realtime_modifiers setting into a
/// realtime modifiers instance.
/// </summary>
[System.Serializable]
public class AutoOpponentMHModule : MHModule
{
	/// <summary>
	/// Its default, "default", selects AlraVex.PlayerRealtimeModifiers in AtStartApp.
	/// </summary>
	public Jalbelio.Framework.Modules.MHModuleProperty player_realtime_modifiers = new Jalbelio.Framework.Modules.MHModuleProperty( "player_realtime_modifiers", "default" );

	/// <summary>
	/// Null until AtStartApp runs with the module enabled.
	/// </summary>
	private AlraVex.PlayerRealtimeModifiersBase playerRealTimeModifiers;
	public Jalbelio.Framework.Modules.MHModuleProperty default_level = new Jalbelio.Framework.Modules.MHModuleProperty( "default_level", 17 );
	public Jalbelio.Framework.Modules.MHModuleProperty min_level = new Jalbelio.Framework.Modules.MHModuleProperty( "min_level", 1 );
	public Jalbelio.Framework.Modules.MHModuleProperty max_level = new Jalbelio.Framework.Modules.MHModuleProperty( "max_level", 50 );
	public Jalbelio.Framework.Modules.MHModuleProperty win_modifier = new Jalbelio.Framework.Modules.MHModuleProperty( "win_modifier", 1 );
	public Jalbelio.Framework.Modules.MHModuleProperty win_4k_modifier = new Jalbelio.Framework.Modules.MHModuleProperty( "win_4k_modifier", 1 );
	public Jalbelio.Framework.Modules.MHModuleProperty lose_modifier = new Jalbelio.Framework.Modules.MHModuleProperty( "lose_modifier", -2 );
	public Jalbelio.Framework.Modules.MHModuleProperty use_magic_modifier = new Jalbelio.Framework.Modules.MHModuleProperty( "use_magic_modifier", 0 );
	public Jalbelio.Framework.Modules.MHModuleProperty lose_modifier_divide_by = new Jalbelio.Framework.Modules.MHModuleProperty( "lose_modifier_divide_by", 1 );
	public Jalbelio.Framework.Modules.MHModuleProperty hint_strategy_default_params = new Jalbelio.Framework.Modules.MHModuleProperty( "hint_strategy_default_params", "default_mobile" );
	public Jalbelio.Framework.Modules.MHModuleProperty hint_strategy_level_timings = new Jalbelio.Framework.Modules.MHModuleProperty( "hint_strategy_level_timings", "default_mobile" );
	public Jalbelio.Framework.Modules.MHModuleProperty hint_strategy_magic_quantity = new Jalbelio.Framework.Modules.MHModuleProperty( "hint_strategy_magic_quantity", 2 );
	public Jalbelio.Framework.Modules.MHModuleProperty hint_strategy_magic_operations = new Jalbelio.Framework.Modules.MHModuleProperty( "hint_strategy_magic_operations", 50 );
	public Jalbelio.Framework.Modules.MHModuleProperty hint_strategy_chance_score = new Jalbelio.Framework.Modules.MHModuleProperty( "hint_strategy_chance_score", "default_mobile" );
	public Jalbelio.Framework.Modules.MHModuleProperty round_level_modifier = new Jalbelio.Framework.Modules.MHModuleProperty( "round_level_modifier", "default_mobile" );
	public Jalbelio.Framework.Modules.MHModuleProperty database = new Jalbelio.Framework.Modules.MHModuleProperty( "database", "sqllite" );
	public Jalbelio.Framework.Modules.MHModuleProperty use_real_avatars = new Jalbelio.Framework.Modules.MHModuleProperty( "use_real_avatars", true );

	public override void AtStartApp()
	{
		// When the module is disabled, nothing is created and the field stays null.
		if ( enabled.AsBool )
		{
			// The match is an exact, case-sensitive string comparison against "default", "tower"
			// and "instant".
			switch (player_realtime_modifiers.AsString)
			{
			case "default":
				playerRealTimeModifiers = new AlraVex.PlayerRealtimeModifiers();
				break;
			case "tower":
				playerRealTimeModifiers = new Jalbelio.Tower.TowerPlayerRealtimeModifiers();
				break;
			case "instant":
				playerRealTimeModifiers = new Jalbelio.InstantSolitaire.InstantSolitaireRealtimeModifiers();
				break;
			default:
				// Any other name throws, so a bad setting stops startup instead of leaving the
				// field null.
				throw new UnityEngine.UnityException("Unknown PlayerRealtimeModifiers type");
			}

			if (playerRealTimeModifiers == null)
			{
				throw new UnityEngine.UnityException("Cound not create PlayerRealtimeModifiers!");
			}
		}
	}
}
