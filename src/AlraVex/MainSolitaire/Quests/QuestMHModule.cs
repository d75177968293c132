/*
 * Builds the quest system at app start, but only when the module is enabled. A flag picks either a
 * local quest provider or the API-backed one, and then a QuestManager is created with this module
 * as its argument. The getters hand those two objects to other code and return null if the module
 * is disabled or AtStartApp has not run yet.
 */
using Jalbelio.Framework.Modules;
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.QuestsV2;

public class QuestMHModule : MHModule
{
	private QuestManager    questManager;
	private IQuestProvider  questProvider;

	/// <summary>
	/// Named module settings, each with a default value, such as at most 3 active quests and a
	/// reset hour of 19.
	/// </summary>
	public MHModuleProperty quests_version                 = new MHModuleProperty("quests_version", (int)1);
	public MHModuleProperty max_active_quests              = new MHModuleProperty("max_active_quests", (int)3);
	public MHModuleProperty active_quests_at_fresh_install = new MHModuleProperty("active_quests_at_fresh_install", (int)2);
	public MHModuleProperty quests_reset_hour              = new MHModuleProperty("quests_reset_hour", (int)19);
	public MHModuleProperty number_of_quests_given_at_reset = new MHModuleProperty("number_of_quests_given_at_reset", (int)1);
	public MHModuleProperty seconds_in_background_to_update = new MHModuleProperty("seconds_in_background_to_update", 900); 
	public MHModuleProperty use_local_quest_provider        = new MHModuleProperty("use_local_quest_provider", false); 
    
	public override void AtStartApp()
	{
        if (!enabled.AsBool)
            return;

        //setup quest provider
        if (use_local_quest_provider.AsBool)
        {
            questProvider = new LocalQuestProvider();
        }
        else
        {
            questProvider = new QuestApi();
        }
        questProvider.ToString();

        //setup quest manager
        questManager = new QuestManager (this);
		questManager.ToString ();
	}

	public QuestManager GetQuestManager()
	{
		return questManager;
	}

	public IQuestProvider GetQuestProvider()
	{
		return questProvider;
	}
}
