/*
 * Logs a debug toggle when the "ToggleDebug" button is released or "PlayPause" is long-clicked,
 * using button events from the input bus of the dashboard tagged "mainDashboard". The bus is
 * looked up one frame after Start, and OnDestroy removes every listener this object registered on
 * it.
 */
using UnityEngine;
using System.Collections;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.MHInput;
using Jalbelio.Dashboard;


public class DebugMenuKeyInput : MHMonoBehaviour {

    private const string dashboardId = "mainDashboard";

    private IEventBus inputBus;

    void Start()
    {
        base.Start();

        StartCoroutine(AfterOneFrame());
    }

    IEnumerator AfterOneFrame()
    {
        // Resuming on the next frame puts the dashboard lookup after the Start calls of the first
        // frame.
        yield return true;

        if (EventSystemDashboard.instancesByTag != null)
        {
            inputBus = EventSystemDashboard.instancesByTag[dashboardId].GetInputBus();
        }

        if (inputBus != null)
        {
            inputBus.AddListener<MainPlayerInputChannel.Button>(this, AtButton);
            inputBus.AddListener<MainPlayerInputChannel.Cancel>(this, AtCancel);
        }
    }

    protected void AtButton(MainPlayerInputChannel.Button e)
    {
        if (e.actionName == "ToggleDebug" && e.buttonState == ButtonState.OnRelease)
        {
            ToggleDebug();
        }
		
        if (e.actionName == "PlayPause" && e.buttonState == ButtonState.OnLongClick)
        {
            ToggleDebug();
        }
    }

    protected void AtCancel(MainPlayerInputChannel.Cancel e)
    {
    }

    private void ToggleDebug()
    {
        this.Log("DebugMenuKeyInput", "Toggle debug");
    }

    //Events
    void OnDestroy()
    {
        // inputBus stays null if no dashboard registry existed or the object is destroyed before
        // the coroutine resumes.
        if (inputBus != null)
        {
            inputBus.RemoveAllListeners(this);
        }
    }
}
