/*
 * In debug builds only, subscribes for the FTUE storage and publishes three debug menu entries.
 * The entries reset the "main" FTUE, open the FTUE screen and ask the tutorial bubble manager for
 * an undo hint. Other builds register nothing.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;
using Jalbelio.FTUE;
using Jalbelio.Framework.FTUE;
using UnityEngine;
using UnityEngine.Events;

public class FTUEDebug : MHMonoBehaviour
{
    private IFtueStorage sm;
    
    private void Start()
    {
        base.Start();
        if (!Debug.isDebugBuild)
        {
            return;
        }

        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, e =>
        {
            // The reset entry reads sm when it is invoked, so it uses whatever storage has arrived
            // by then.
            sm = e.instance;
        });
        
        AddDebug();
    }

    private void OnDestroy()
    {
        if(this != null)
            EventBus.Instance.RemoveAllListeners(this);
    }

    private void AddDebug()
    {
        eventBus.Publish<AddDebugFunction>(new AddDebugFunction()
        {
            name = "FTUE/reset FTUe",
            function = () => { sm.Reset("main"); }
        });
        
        eventBus.Publish<AddDebugFunction>(new AddDebugFunction()
        {
            name = "FTUE/Open FTUE",
            function = () =>
            {
                EventBus.Instance.Publish<Jalbelio.Navigation.NavigationChannel.Open>(
                    new Jalbelio.Navigation.NavigationChannel.Open(
                        new AlraVex.MHNavigationChannel.FTUEScreen(),true));
            }
        });
        
        eventBus.Publish<AddDebugFunction>(new AddDebugFunction()
        {
            name = "FTUE/Do undo hint",
            function = () =>
            {
                // The hint is skipped when no object with that name exists in the scene.
                var ftueBubbleManager = GameObject.Find("TutorialBubbleManager");
                if(ftueBubbleManager != null)
                    ftueBubbleManager.GetComponent<TutorialBubbleManager>().DoUndoHint(true);
            }
        });
    }
}
