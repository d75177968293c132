/*
 * Keeps the app's navigation state: a registry of Node objects keyed by screen name, and a
 * NavStack of open screens. Requests arrive as NavigationChannel events on the bus. OpenNode
 * pauses the current top node and attaches the new one, and CloseNode detaches the top and resumes
 * whatever lies below. Meta screens carry a queue of screens from IScreenFlow, which
 * ForwardOnNavStack walks one step at a time, popping the meta screen when the queue ends.
 * Continue splices extra screens into the nearest meta screen's queue, just after its current
 * position.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Jalbelio.Events;

namespace Jalbelio.Navigation {

    // Global navigation manager
    public class Manager
    {
        public enum ScreenType {

            //contein the behavior added only for by screens in the past
            Screen,
            //Modal behaves like a screen, but has the "post" characteristics, like, able to close other modals while opened
            Modal,
            //Popup behaves like a screen, but are in tht top when opened, and belows when closed (ontop of a Modal / screen)
            Popup

        }

        private IEventBus bus;

        /// Navigation Manager: controls navigation between app screens

        //singleton
        private static Manager _instance;

        /// <summary>
        /// Lookups pass MHScreen values, which convert implicitly to their type name, so one key
        /// covers every instance of a screen class. A null value stands for a screen with no node
        /// to attach.
        /// </summary>
        private Dictionary<string, Node> nodeList = new Dictionary<string, Node> ();

        private NavStack navStack;

        private IScreenFlow screenFlow;

        /// <summary>
        /// These hold up to 20 recent screen type names each and are used only for logging and
        /// Bugsnag diagnostics.
        /// </summary>
        private Buffer<string> lastAttachedNodes = new Buffer<string> (20);
        private Buffer<string> lastDettachedNodes = new Buffer<string> (20);

        public Manager(IScreenFlow screenFlow)
        {
            // Only the first instance becomes the singleton, but every instance still subscribes
            // its own bus listeners below.
            if (_instance == null) {
                _instance = this;
            } else {
                Logger.Warn ("Creating a new Navigation Manager! One already exists!");
            }

            navStack = new NavStack (this);

            //Get the generic eventBus
            bus = EventBus.Instance;

            // RegisterNode ignores names that are already present, so the first node registered
            // for a screen is kept.
            bus.AddListener<Jalbelio.Events.StickyChannel.RegisterNode>(this, (ev) => {
                RegisterNode(ev.screenName, ev.node);
            });

            //Scene scoped navigation
            bus.AddListener<NavigationChannel.Open>(this,(ev) => {
                OpenNode(ev.screen, ev.args, ev.callback);
            });

            bus.AddListener<NavigationChannel.Continue>(this, (ev) => {
                ContinueNode(ev.screen, ev.args);
            });

            bus.AddListener<NavigationChannel.Close>(this, (ev) => {
                CloseNode(ev.sender, ev.args);    
            });

            // Stops queue progress on the top entry and on every meta screen above the first
            // RootScreen, marks those entries for closing, then closes the top. Example with stack
            // Root/Meta/A: A and Meta are marked, and CloseNode(A) detaches A.
            // CleanupClosedScreens then detaches Meta. Root is resumed, or forwarded if it is a
            // meta screen.
            bus.AddListener<NavigationChannel.ResetStack>(this, (ev) => {
                StopPropagation(navStack.Last());
                for(int i = navStack.Count() - 1; i >= 0; i--){
                    if(navStack.Get(i).navScreen is RootScreen) {break;}
                    if(navStack.Get(i).navScreen.IsMetaScreen){
                        StopPropagation(navStack.Get(i));
                    }
                    navStack.Get(i).navScreen.markedForClosing = true;
                }
                CloseNode(navStack.Last().navScreen, ev.args);
            });

            this.screenFlow = screenFlow;
        }

        #region Singleton

        public static Manager Instance {
            get {
                if (_instance == null) {
                    // Reading Instance before any manager exists builds one with the default
                    // MHScreenFlow.
                    _instance = new Manager(new AlraVex.MHScreenFlow());
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Passes this manager and the event bus to the screen flow's own setup.
        /// </summary>
        public void Setup() {
            screenFlow.Setup(this, bus);
        }

        public bool IsOnTop(MHScreen screen)
        {
            return navStack.IsLast (screen);
        }

        private void StopPropagation(NavObject navObject)
        {
            // Moves queueIndex to UInt16.MaxValue, past the end of the queue, so ForwardOnNavStack
            // does not open that queue's remaining screens.
            navObject.queueIndex = UInt16.MaxValue;
        }

        private void ContinueNode(MHScreen screen, System.Object args)
        {
            // Continue targets the nearest meta screen from the top down, which may sit below
            // ordinary screens.
            NavObject metaNavObject = navStack.GetLastMetaScreen();
            if (metaNavObject == null) {
                throw new Exception ("No metascreen detected for continue");
            }
            // The queue is copied into a list, spliced, and stored back as a new array. Example:
            // queue [A,B,C] at index 0 with A open, then Continue(X), gives [A,X,B,C]. When A
            // closes, the next forward step opens X.
            List<MHScreen> newQueueValues = new List<MHScreen> (metaNavObject.queue);

            if (!screen.IsMetaScreen) {
                newQueueValues.Insert (metaNavObject.queueIndex + 1, screen);
            } else {
                // A meta screen passed to Continue is flattened: its whole queue from the screen
                // flow is inserted, not the meta screen itself.
                newQueueValues.InsertRange (metaNavObject.queueIndex + 1, screenFlow.GetScreens() [screen]);
            }
            metaNavObject.queue = newQueueValues.ToArray ();
        }

        private void OpenNode(MHScreen screen, System.Object args, NavigationChannel.Open.OpenNodeCallback callback = null)
        {
            // A non-null screen.args replaces the caller's args only for the IsValid checks.
            // AttachNode and ForwardOnNavStack still receive the caller's args.
            object nodeOpenArgs = args;
            if (screen.args != null) {
                nodeOpenArgs = screen.args;
            }
            if(!screen.IsMetaScreen) {

                if (!nodeList.ContainsKey (screen)) {
                    throw new UnityException ("screen " + screen + " is missingfrom nodeList");
                }

                // Only nodes that accept the arguments are pushed, and the previous top node is
                // paused before the push.
                if (nodeList [screen].IsValid (nodeOpenArgs)) {
                    if (navStack.Count() > 0) {
                        Node lastNode = nodeList [navStack.Last().navScreen];
                        if (lastNode != null) {
                            lastNode.Pause ();
                        }
                    }

                    navStack.Add(new NavObject() {navScreen = screen});
                    AttachNode(screen, args);

                    printStack();

                    if (callback != null) {
                        callback (true);
                    }
                }
                //This is where you can put your "false" callbacks
                else
                {
                    //Similar to Goto for opening nodes that are valid meta screens
                    if (navStack.Count () > 0 && navStack.Last().queue != null) {
                        // When a queued screen is rejected, its meta screen (still on top)
                        // advances to the next queued screen, so the queue keeps moving.
                        ForwardOnNavStack (navStack.Last().navScreen, args);
                    }

                    if (callback != null) {
                        callback (false);
                    }
                }


            } else {

                if (!nodeList.ContainsKey (screen)) {
                    throw new UnityException ("Screen " + screen + " missing from nav maanger (not registered)");
                }

                // A meta screen registered with a null node always starts its queue. One with a
                // node must first pass IsValid.
                bool hasNode = nodeList [screen] != null;
                if (hasNode) {
                    if (nodeList [screen].IsValid (nodeOpenArgs)) {
                        //Meta screens don't do things like open on top of the current stack
                        //They just start the stack!
                        navStack.Add(new NavObject() {navScreen = screen, queue = screenFlow.GetScreens()[screen]});
                        // ForwardOnNavStack attaches the meta screen's own node only when the
                        // incremented queueIndex equals 0, then opens the queue entry at that
                        // index.
                        ForwardOnNavStack(screen, args);
                    } else {
                        if (callback != null) {
                            callback (false);
                        }
                        return;
                    }
                }
                else
                {
                    navStack.Add(new NavObject() {navScreen = screen, queue = screenFlow.GetScreens()[screen]});
                    ForwardOnNavStack(screen, args);
                }

                if (callback != null) {
                    callback (true);
                }
            }
        }

        private void CloseNode(MHScreen closingScreen, System.Object args)
        {
            try {
                // Only the top entry is actually closed. Closing a lower screen just marks it, and
                // it is detached once CleanupClosedScreens finds it on top. Example: on Root/A/B,
                // Close(A) marks A. A later Close(B) detaches B, cleanup detaches A, and Root
                // resumes.
                MHScreen screen = navStack.Last ().navScreen;
                if (screen != closingScreen) {
                    for (var i = navStack.Count () - 1; i >= 0; i--) {
                        if (navStack.Get (i).navScreen == closingScreen) {
                            navStack.Get (i).navScreen.markedForClosing = true;
                            break;
                        }
                    }
                    return;
                }
                DeattachNode (screen, args);
                navStack.RemoveLast ();
                // Removes any marked screens that the pop has exposed, so the next step resumes
                // the first unmarked screen.
                navStack.CleanupClosedScreens (nodeList, args);

                // Resume previous state
                screen = navStack.Last ().navScreen;
                // When the exposed top is a meta screen, closing its current screen advances the
                // queue instead of resuming.
                if (screen.IsMetaScreen) {
                    ForwardOnNavStack (screen, args);
                }
                else {
                    ResumeNode (screen, args);
                    printStack ();
                }
            }
            catch (Exception e) {
                Logger.Exception(e);
                LogErr ("Cannot close the last stack element (is the stack empty?)");
                LogException (e);
            }
        }

        //Meat of the Navigation System for meta screens
        private void ForwardOnNavStack(MHScreen screen, System.Object args)
        {
            try {
                // Bugsnag breadcrumbs are wrapped in try/catch so that a reporting failure cannot
                // interrupt navigation.
                Bugsnag.AddToTab("navigation", "forward_step1", navStack.DumpStack());
            } catch (Exception e){
                Logger.Exception(e);
            }
            //Goto next state
            navStack.Last().queueIndex++;

            //Open the node just as normal the first time the meta node opens it,
            //Use the special method for any node that is not first
            if(navStack.Last().queueIndex == 0) {
                // The meta screen's own node is attached only on the first step. Later steps only
                // open queue entries.
                AttachNode(screen, args);
                printStack();
            }
            try {
                Bugsnag.AddToTab("navigation", "forward_step2", navStack.DumpStack());
            } catch (Exception e){
                Logger.Exception(e);
            }
            // While entries remain, the next queued screen is unmarked, since an earlier close may
            // have marked it, and opened on top of the meta screen. Example: with queue [A,B],
            // index 1 opens B, and the following step reaches 2, ending the queue.
            if (navStack.Last().queueIndex < navStack.Last().queue.Length) {
                navStack.Last().queue[navStack.Last().queueIndex].markedForClosing = false;
                OpenNode (navStack.Last ().queue [navStack.Last().queueIndex], args);
            }
            else {
                // Once the queue is exhausted, the meta screen detaches and pops, and control
                // passes to the screen below. This recurses when that screen is also a meta
                // screen, so nested flows advance in turn.
                DeattachNode(screen, args);
                navStack.RemoveLast ();
                printStack();
                navStack.CleanupClosedScreens(nodeList, args);
                if (navStack.Last()==null) {
                    Debug.LogError("Navigation - no navStack.Last");
                }
                else {
                    screen = navStack.Last().navScreen;
                    if (screen.IsMetaScreen) {
                        ForwardOnNavStack (screen, args);
                    }
                    else {
                        ResumeNode (screen, args);
                    }
                }

            }
            try {
                Bugsnag.AddToTab("navigation", "forward_step3", navStack.DumpStack());
            } catch (Exception e){
                Logger.Exception(e);
            }
        }

        private void AttachNode(MHScreen screen, System.Object args)
        {
            Log("Attached: " + screen);
            // Unregistered screens and null nodes are skipped silently, and a node that is already
            // attached is refused so Attach does not run twice.
            if (nodeList.ContainsKey(screen)) {
                Node me = nodeList[screen];
                if (me != null) {
                    if (me.isAttached) {
                        Debug.LogError("Ignored attaching the node " + me.GetType().Name + " because is already attached");
                        return;
                    }
                    // isAttached is set before Attach runs, so an attach of the same node
                    // triggered during Attach is ignored.
                    me.isAttached = true;
                    me.Attach(screen, args);
                    bus.Publish(new NavigationChannel.AutoOpen(screen, args));

                    try {
                        lastAttachedNodes.Add(screen.GetType().Name);

                        Bugsnag.AddToTab("navigation", "last_AttachNode", screen.GetType().Name);
                        Bugsnag.AddToTab("navigation", "lastAttachedNodes", lastAttachedNodes.GetAllAsString());

                        Log("lastAttachedNodes: " + lastAttachedNodes.GetAllAsString());
                    }
                    catch(Exception e) {
                        Logger.Exception(e);
                    }
                }
            }
        }

        private void ResumeNode(MHScreen screen, System.Object args)
        {
            Log("Resumed: " + screen);
            if (nodeList.ContainsKey(screen)) {
                Node me = nodeList[screen];
                if (me != null) {
                    me.Resume(args);
                }

                try {
                    Bugsnag.AddToTab("navigation", "last_ResumeNode", screen.GetType().ToString());
                }
                catch(Exception e) {
                    Logger.Exception(e);
                }
            }
        }

        private void PauseNode(MHScreen screen, System.Object args)
        {
            Log("Paused: " + screen);
            if (nodeList.ContainsKey(screen)) {
                Node me = nodeList [screen];
                if (me != null) {
                    me.Pause ();
                }

                try {
                    Bugsnag.AddToTab("navigation", "last_PauseNode", screen.GetType().ToString());
                }
                catch(Exception e) {
                    Logger.Exception(e);
                }
            }
        }

        /// <summary>
        /// Public because NavStack.CleanupClosedScreens calls it. It clears isAttached first, so
        /// the node can be attached again later.
        /// </summary>
        public void DeattachNode (MHScreen screen, object args)
        {
            Log ("Deattached: " + screen);
            if (nodeList.ContainsKey (screen)) {
                Node me = nodeList [screen];
                if (me != null) {
                    me.isAttached = false;
                    me.Deattach (screen, args);
                    bus.Publish(new NavigationChannel.AutoClose (screen, args));

                    try {
                        lastDettachedNodes.Add(screen.GetType().Name);
                        Bugsnag.AddToTab("navigation", "last_DeattachNode", screen.GetType().Name);
                        Bugsnag.AddToTab("navigation", "lastDettachedNodes", lastDettachedNodes.GetAllAsString());
                        Log("lastDettachedNodes: " + lastDettachedNodes.GetAllAsString());
                    }
                    catch(Exception e) {
                        Logger.Exception(e);
                    }
                }
            }
        }

        /// <summary>
        /// A duplicate screen name is ignored, and the first node registered under it stays.
        /// </summary>
        public void RegisterNode(string screenName, Node node) {
            if(!nodeList.ContainsKey(screenName)) {
                nodeList.Add(screenName, node);
            }
        }


        /// <summary>
        /// Publishes the full stack dump as a DebugFullNavStack event, and is called after pushes
        /// and pops.
        /// </summary>
        public void printStack() {
            string fullStack =  navStack.DumpFullStack ();

            EventBus.Instance.Publish (new NavigationChannel.DebugFullNavStack (fullStack));
        }



        #region Logging

        /// <summary>
        /// Log has an empty body, so every Log call in this class produces no output. LogErr and
        /// LogException do write.
        /// </summary>
        static void Log(string value)
        {
        }

        static void LogErr(string value)
        {
            Logger.Error ("[NavMgr] " + value);
        }

        static void LogException(Exception e){
            Logger.Exception (e);
        }

        #endregion

    }


}
