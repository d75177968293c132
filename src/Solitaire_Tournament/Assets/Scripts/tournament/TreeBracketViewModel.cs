/*
 * Swaps a bracket line's UI Image sprite between its default and highlighted look, picking the
 * vertical highlight sprite for brackets flagged as vertical.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    public class TreeBracketViewModel : MHMonoBehaviour
    {
        public Sprite defaultImage;
        public Sprite highlightImage;

        public Sprite highlightVerticalImage;

        public bool isVertical;

        public virtual void SetHighlight(bool newValue)
        {
            // Needs an Image on the same GameObject; the vertical flag matters only when
            // highlighting, and un-highlighting always restores the default sprite.
            if (newValue)
            {
                if (isVertical)
                {
                    GetComponent<Image>().sprite = highlightVerticalImage;
                }
                else
                {
                    GetComponent<Image>().sprite = highlightImage;
                }
            }
            else
            {
                GetComponent<Image>().sprite = defaultImage;
            }
        }
    }
}
