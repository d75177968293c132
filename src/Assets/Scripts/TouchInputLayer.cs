using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// TouchInputLayer class used to enable and disable the whole touch input of the app in one spot
public class TouchInputLayer : MonoBehaviour, IPointerClickHandler {

    /// <summary>
    /// Clicks that land on this layer stop here and are only logged.
    /// </summary>
    public void OnPointerClick(PointerEventData e)
    {
        Logger.Info("TouchInputLayer: Click processed");
    }
}
