/*
 * In debug builds, shows or hides this object's third child when a drag ends. The drag's start
 * position is stored when it begins, but both branches of the end test toggle, so any finished
 * drag flips the menu.
 */
using UnityEngine;
using Jalbelio.Base;
using UnityEngine.EventSystems;

public class DebugMenuTouchInput : MHMonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    bool isShown = false;
    GameObject debugMenu;
    SwipeManager mgr = new SwipeManager();

    void Start()
    {
        // GetChild(2) is the third child, so the object needs at least three children.
        debugMenu = gameObject.transform.GetChild(2).gameObject;
        mgr.ToString();
    }

    void toggleMenu()
    {
        // isShown starts false, so the first toggle activates the menu.
        isShown = !isShown;
        debugMenu.SetActive(isShown);
    }


    Vector2 _startPosition;


    public void OnDrag(PointerEventData e)
    {
    }

    public void OnBeginDrag(PointerEventData e)
    {
        if (!Debug.isDebugBuild) return;
        _startPosition = e.position;

    }

    public void OnEndDrag(PointerEventData e)
    {
        if (!Debug.isDebugBuild) return;

        float dx = e.position.x - _startPosition.x;

        // dx is in screen pixels; a drag 80 pixels rightward gives dx = 80 and takes the first
        // branch.
        if (dx > 0 && System.Math.Abs(dx) > 50)
        {
            //left to right scroll
            toggleMenu();
        }
        else
        {
            toggleMenu();
        }
    }

}
