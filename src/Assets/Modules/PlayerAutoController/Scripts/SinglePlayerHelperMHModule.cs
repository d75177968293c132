using Jalbelio.Framework.Modules;

/// <summary>
/// The single player helper: when enabled, the local player's deal is played on its own at the start of a game
/// (up to max_operation_count operations, with magic when use_magic is set).
/// </summary>
[System.Serializable]
public class SinglePlayerHelperMHModule : MHModule
{
	public MHModuleProperty use_magic = new MHModuleProperty("use_magic", false);
	public MHModuleProperty max_operation_count = new MHModuleProperty("max_operation_count", 200);
	public MHModuleProperty magic_count = new MHModuleProperty("magic_count", 2);
	public MHModuleProperty magic_use_operations = new MHModuleProperty("magic_use_operations", 50);
	public MHModuleProperty fixed_ai_level = new MHModuleProperty("fixed_ai_level", -1);
	public MHModuleProperty extra_magic_operations = new MHModuleProperty("extra_magic_operations", 0);
	public MHModuleProperty reset_deck_at_end = new MHModuleProperty("reset_deck_at_end", true);
	public MHModuleProperty level_chance = new MHModuleProperty("level_chance", "default_mobile");
	public MHModuleProperty extra_magic_level_chance = new MHModuleProperty("extra_magic_level_chance", "");
}
