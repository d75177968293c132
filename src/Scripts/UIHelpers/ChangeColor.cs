/*
 * Sets a colour on an optional Text and an optional Image; a null target is skipped. Each of the
 * three preset colours has its own parameterless method.
 */
using UnityEngine;
using UnityEngine.UI;

using Jalbelio.Base;

public class ChangeColor : MHMonoBehaviour
{
    public Text toChangeText = null;
    public Image toChangeImage = null;

    public Color color1;
    public Color color2;
    public Color color3;

    public void ChangeToColor1()
    {
        ChangeToColor(color1);
    }

    public void ChangeToColor2()
    {
        ChangeToColor(color2);
    }

    public void ChangeToColor3()
    {
        ChangeToColor(color3);
    }

    public void ChangeToColor(Color newColor)
    {
        if(toChangeText != null)
        {
            toChangeText.color = newColor;
        }

        if(toChangeImage != null)
        {
            toChangeImage.color = newColor;
        }
    }
}
