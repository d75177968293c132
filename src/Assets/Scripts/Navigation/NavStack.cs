using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

namespace Jalbelio.Navigation
{

    /// <summary>
    /// A list-backed navigation stack whose last element is the top. Entries with a queue are meta
    /// screens that step through the screens in that queue.
    /// </summary>
    class NavStack{

        private Manager myParentManager;

        //Make it a list, for easier node management and indexing, with a custom nav stack
        private List<NavObject> navStack = new List<NavObject> ();

        public NavStack(Manager myBoss)
        {
            myParentManager = myBoss;
        }

        public void Add(NavObject obj)
        {
            navStack.Add (obj);
        }

        public void RemoveLast()
        {
            // Removing from an empty stack does nothing.
            if (navStack.Count != 0) {
                navStack.RemoveAt (navStack.Count - 1);
            }
        }

        public NavObject Last()
        {
            // Returns null on an empty stack instead of throwing. Callers that null-check Last()
            // rely on this.
            if (navStack.Count == 0) {
                return null;
            }
            return navStack[navStack.Count  - 1];
        }

        public bool IsLast(MHScreen screen)
        {
            return Last().navScreen == screen;
        }

        public NavObject Get(int index)
        {
            return navStack [index];
        }

        public int Count()
        {
            return navStack.Count;
        }

        /// <summary>
        /// Last metascreen may or may not be the lats element in the stack
        /// </summary>
        /// <returns> NavObject of last meta screen, null if there are no metascreens </returns>
        public NavObject GetLastMetaScreen()
        {
            // Scans from the top down. A non-null queue marks a meta screen entry, so the nearest
            // one under any plain screens is returned.
            for (int i = navStack.Count - 1; i >= 0; i--) {
                if(navStack[i].queue != null)
                    return navStack[i];
            }

            return null;
        }

        /// <summary>
        /// There is a logic issue on the navigation stack that makes this function necessary. 
        /// When you replace a screen with a new, unrelated one (example: Stickie's Result screen to Shop)
        /// You run the risk of leaving an extra screen in the navstack. This function addresses this issue
        /// Since one of those two coupled screens should be removed from the stack
        /// </summary>
        public void CleanupClosedScreens(Dictionary<string, Node> nodeList, System.Object args)
        {
            // Pops only from the top and only while entries are marked. It stops at the first
            // unmarked entry, so marked entries under it stay until that entry closes.
            while(navStack.Count > 0) {

                MHScreen screen = navStack[navStack.Count - 1].navScreen;

                if (screen.markedForClosing) {
                    // Deattach and the log line both read the entry before RemoveAt. nodeList is
                    // keyed by screen name through the implicit string conversion, so every
                    // stacked screen must be registered or the listener lookup throws.
                    myParentManager.DeattachNode(screen, args);
                    Log("Deattached Marked: " + navStack[navStack.Count - 1].navScreen);
                    navStack.RemoveAt (navStack.Count - 1);
                    Jalbelio.Events.EventBus.Instance.RemoveAllListeners(nodeList[screen]);
                } else {
                    break;
                }
            }
        }

        static void Log(string value)
        {
            Logger.Info ("[NavMgr] " + value);
        }

        public string DumpStack() {

            // A stack of A then B gives "/A/B/". An empty stack gives "/".
            System.Text.StringBuilder dump = new System.Text.StringBuilder ();
            dump.Append ("/");
            foreach (NavObject navObj in navStack) {
                dump.Append (navObj.navScreen.ToString ());
                dump.Append ("/");
            }

            return dump.ToString ();

        }

        public string DumpFullStack() {
            System.Text.StringBuilder dump = new System.Text.StringBuilder ();
            // Writes one line per entry as "Screen : Q1|Q2|". Entries without a queue end after "
            // : ".
            foreach (NavObject obj in navStack) {
                dump.Append (obj.navScreen.ToString ());
                dump.Append (" : ");
                if (obj.queue != null && obj.queue.Length > 0) {
                    foreach (MHScreen queueObj in obj.queue) {
                        dump.Append (queueObj.ToString ());
                        dump.Append ("|");
                    }
                }
                dump.AppendLine ();
            }

            return dump.ToString ();
        }


    }
}
