/*
 * Declares quest events as nested subclasses of QuestChannel, itself a GameEvent, so each can be
 * published and handled by its own type. Each one only stores the payload its constructor
 * receives.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Base;

namespace Jalbelio.QuestsV2 {
	public class QuestChannel : GameEvent {

		public QuestChannel() {
		}

		#region Channels

		public class QuestsUpdated : QuestChannel {
			List<QuestModel> questList;

			public QuestsUpdated(List<QuestModel> questList) {
				this.questList = questList;
			}
		}

		/// <summary>
		/// Carries the quest and a bool callback from the publisher. The event stores the callback
		/// but never calls it.
		/// </summary>
		public class PayOutRewardForQuest : QuestChannel{
			public Action<bool> uiResponse;
			public QuestModel quest;

			public PayOutRewardForQuest(QuestModel quest, Action<bool> uiResponse) {
				this.quest = quest;
				this.uiResponse = uiResponse;
			}
		}

		public class RemoveNotClaimedQuest : QuestChannel{
			public QuestModel quest;

			public RemoveNotClaimedQuest(QuestModel quest) {
				this.quest = quest;
			}
		}

		public class SendQuestProgressToServer : QuestChannel{
			public SendQuestProgressToServer() {
			}
		}

		public class FinishedUpdateProgressForQuests : QuestChannel{

			public FinishedUpdateProgressForQuests() {
			}
		}

		public class QuestModalOpened : QuestChannel {
			public MHMonoBehaviour modalOpenedFrom;

			public QuestModalOpened(MHMonoBehaviour modalOpenedFrom) {
				this.modalOpenedFrom = modalOpenedFrom;
			}
		}

		public class QuestModalClosed : QuestChannel {
			public MHMonoBehaviour modalClosedFrom;

			public QuestModalClosed(MHMonoBehaviour modalClosedFrom) {
				this.modalClosedFrom = modalClosedFrom;
			}
		}

		/// <summary>
		/// Carries the exact list of quests the UI should display.
		/// </summary>
		public class ForceUpdateQuestsUI : QuestChannel {
			public List<QuestModel> questsToShow;

			public ForceUpdateQuestsUI(List<QuestModel> questsToShow) {
				this.questsToShow = questsToShow;
			}
		}
		#endregion
	}
}
