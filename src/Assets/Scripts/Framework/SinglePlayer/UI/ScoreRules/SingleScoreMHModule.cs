using System;
using Jalbelio.Framework.Modules;

/// <summary>
/// The single player scoring rules, as the score rules screen shows them: points per card sent to a
/// foundation, the penalty for taking one back, the time bonus per second left under the bonus time,
/// and the bonuses for a game won without undo or without a wrong move.
/// </summary>
[Serializable]
public class SingleScoreMHModule : MHModule
{
	public MHModuleProperty fundation_multiplier = new MHModuleProperty("fundation_multiplier", 10);
	public MHModuleProperty from_foundation_penalty = new MHModuleProperty("from_foundation_penalty", -15);
	public MHModuleProperty second_bonus_timer = new MHModuleProperty("second_bonus_timer", 2);
	public MHModuleProperty no_undo_bonus = new MHModuleProperty("no_undo_bonus", 500);
	public MHModuleProperty no_wrong_bonus = new MHModuleProperty("no_wrong_bonus", 300);
	public MHModuleProperty max_seconds_timer_for_bonus = new MHModuleProperty("max_seconds_timer_for_bonus", 600);
}
