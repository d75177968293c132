/*
 * Quest view model variant that shows a fallback message, set through Init, in a Text field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.QuestsV2
{
    public class QuestV2FallbackViewModel : QuestV2ViewModel
    {
        public Text fallbackText;

        new private void Start()
        {
            base.Start();
        }

		public void Init(string fallbackMessage)
		{
            fallbackText.text = fallbackMessage;
		}
    }
}
