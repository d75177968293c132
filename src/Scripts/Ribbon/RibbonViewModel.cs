/*
 * Shows a ribbon by activating the child named "Background" plus the enum value, such as
 * BackgroundGameResultWin, and writing the text into its TitleText child.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

public class RibbonViewModel : MHMonoBehaviour
{
    public enum Backgrounds { TournamentRed, GameResultWin, GameResultLose, GameResultDraw, CrossPromo }

    public void Init(string text, Backgrounds backgroundName) {
        var background = gameObject.transform.Find("Background" + backgroundName);
        if (background == null)
            throw new UnityException("Ribbon view malformed, cannot find Background" + backgroundName);
        // Null or empty text leaves the existing title unchanged, and other backgrounds are not
        // hidden here.
        if(text?.Length > 0) {
            var textObject = background.Find("TitleText");
            if (textObject == null)
                throw new UnityException("Ribbon view malformed, cannot find text in " + backgroundName);
            textObject.gameObject.GetComponent<Text>().text = text;
        }
        background.gameObject.SetActive(true);
    }
}
