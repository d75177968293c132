/*
 * Publishes EnabledMenu on the global event bus each time this object is enabled, and DisabledMenu
 * each time it is disabled.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;

public class DebugMenuRefresher : MHMonoBehaviour
{

    void OnEnable()
    {
        EventBus.Instance.Publish(new EnabledMenu());
    }

    void OnDisable()
    {
        EventBus.Instance.Publish(new DisabledMenu());
    }
}
