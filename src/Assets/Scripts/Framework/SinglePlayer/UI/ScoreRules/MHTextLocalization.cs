using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts the translation of its key in the Text beside it when the object wakes. Screens that fill
/// placeholders in the text read the key from here and set the text themselves afterwards.
/// </summary>
public class MHTextLocalization : MonoBehaviour
{
	public string localizationKey;

	void Awake()
	{
		Text text = GetComponent<Text>();
		if (text != null && !string.IsNullOrEmpty(localizationKey))
		{
			text.text = Language.Get(localizationKey);
		}
	}
}
