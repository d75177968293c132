using Jalbelio.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The main menu "extras" button (MainMenuExtras/ExtrasBtn): a tap opens or closes its panel of extra buttons.
/// The panel is the serialized one, else the child named "Extras".
/// </summary>
public class ExtrasButton : MHMonoBehaviour, IPointerClickHandler
{
	public GameObject extrasPanel;

	protected GameObject GetPanel()
	{
		// The panel is looked up on the first tap and cached, so one not set in the inspector is
		// still found.
		if (extrasPanel == null)
		{
			var child = transform.Find("Extras");
			if (child != null)
			{
				extrasPanel = child.gameObject;
			}
		}
		return extrasPanel;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		var button = GetComponent<Button>();
		// Pointer clicks reach this handler even when the Button is not interactable, so that
		// state is checked here.
		if (button != null && !button.interactable)
		{
			return;
		}

		var panel = GetPanel();
		if (panel == null)
		{
			Logger.Warn("ExtrasButton has no extras panel to open");
			return;
		}
		panel.SetActive(!panel.activeSelf);
	}
}
