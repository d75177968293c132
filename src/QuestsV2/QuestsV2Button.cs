/*
 * Quest button badge that shows the quest manager's notification count. On Start it hides the
 * badge and subscribes to two events: the one that delivers the QuestManager and the
 * quests-updated event. Either event refreshes the badge.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine.UI;

namespace Jalbelio.QuestsV2
{
	public class QuestsV2Button : MHMonoBehaviour
	{
		protected Button button;
		protected QuestManager questManager;
		public GameObject notificationGO;
		public Text notificationQuantity;

		void Start()
		{
			base.Start();
			button = GetComponent<Button>();
			notificationGO.SetActive(false);
			AddListeners();
		}

		void AddListeners()
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this, (StickyChannel.ProviderRequestAsync<QuestManager> ev) =>
			{
				questManager = ev.instance;
				UpdateUI();
			});
			EventBus.Instance.AddListener<QuestChannel.QuestsUpdated>(this, QuestsUpdated);
		}

		void QuestsUpdated(QuestChannel.QuestsUpdated ev)
		{
			UpdateUI();
		}

		public void UpdateUI()
		{
			// The badge stays hidden until the manager has arrived and reports at least one
			// notification; a count of 2, for example, shows "2".
			if(questManager != null && questManager.GetNumberOfNotifications() > 0)
			{
				int notifications = questManager.GetNumberOfNotifications();
				//Set notification number
				notificationQuantity.text = notifications.ToString();
				notificationGO.SetActive(true);
				this.Log("QuestsV2Button", "notifications enabled= " + notifications);
			}
			else
			{
				notificationGO.SetActive(false);
				this.Log("QuestsV2Button", "notifications disabled!");
			}
		}

		/// <summary>
		/// Drops every event subscription tied to this object so that no callback reaches a
		/// destroyed button.
		/// </summary>
		void OnDestroy()
		{
			EventBus.Instance.RemoveAllListeners(this);
		}
	}
}
