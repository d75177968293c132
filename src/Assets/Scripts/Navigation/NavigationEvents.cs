/*
 * Defines the navigation event types as NavigationChannel subclasses: open, continue, close,
 * reset-stack, save and get data, and a stack dump. Each carries a target screen or key, plus
 * optional args or a callback. Manager listens for Open, Continue, Close and ResetStack. Manager
 * itself publishes AutoOpen after attaching a node, AutoClose after detaching one, and
 * DebugFullNavStack after printing the stack.
 */
using UnityEngine;
using Jalbelio.Navigation;
using Jalbelio.Events;

namespace Jalbelio.Navigation
{
    public class NavigationChannel : GameEvent
    {
        public string channelName = "NavChannel";

        public class Continue: NavigationChannel {

            public MHScreen screen;

            public object args;

            public string functionName = "Continue";

            public Continue(MHScreen _screen) {
                screen = _screen;
            }

            public Continue(MHScreen _screen, object _args) {
                screen = _screen;
                args = _args;
            }

        }

        public class Open : NavigationChannel {

            public MHScreen screen;

            public object args;

            /// <summary>
            /// Manager calls this with true when the screen was pushed or its meta queue started.
            /// It calls it with false when the node's IsValid rejected the arguments.
            /// </summary>
            public OpenNodeCallback callback;

            public string functionName = "Open";

            public Open(MHScreen _screen) {
                screen = _screen;
            }

            public Open(MHScreen _screen, object _args) {
                screen = _screen;
                args = _args;
            }

            public Open(MHScreen _screen, object _args, OpenNodeCallback _callback) {
                screen = _screen;
                args = _args;
                callback = _callback;
            }

            public delegate void OpenNodeCallback(bool result);
        }

        public class AutoOpen : Open {

            /// <summary>
            /// This field hides Open.functionName rather than replacing it. Which value is read
            /// depends on whether the reference is typed as Open or AutoOpen.
            /// </summary>
            public string functionName = "AutoOpen";

            public AutoOpen(MHScreen _screen) : base(_screen) { 
            }

            public AutoOpen(MHScreen _screen, object _args) : base(_screen, _args) { 
            }
        }	

        public class Close : NavigationChannel {

            public MHScreen sender;

            public object args;

            public Close(MHScreen _sender) {
                sender = _sender;
            }

            public Close(MHScreen _sender, object _args) {
                sender = _sender;
                args = _args;
            }
        }


        /// <summary>
        /// Manager.DeattachNode publishes AutoClose as a notice after a node is detached, whereas
        /// Close is a request to close a screen.
        /// </summary>
        public class AutoClose : Close {
            public AutoClose(MHScreen _sender) : base(_sender) {

            }

            public AutoClose(MHScreen _sender, object _args) : base(_sender, _args) {

            }
        }

        public class SaveData: NavigationChannel {

            public object key;

            public object value;

            public string functionName = "SaveData";

            public SaveData(object _key, object _value) {
                key = _key;
                value = _value;
            }

        }

        public class GetData: NavigationChannel {

            public object key;

            public DataCallback callback;

            public string functionName = "GetData";

            public GetData(object _key, DataCallback _callback) {
                key = _key;
                callback = _callback;
            }

            /// <summary>
            /// Receives whatever value is stored for the requested key.
            /// </summary>
            public delegate void DataCallback(object value);

        }

        public class ResetStack : NavigationChannel
        {
            public ResetStack()
            {
                // args has a private setter, so only these constructors can set it.
                args = null;
            }

            public ResetStack(object args)
            {
                this.args = args;
            }

            public string functionName = "ResetStack";

            public object args { get; private set; }
        }

        /// <summary>
        /// The empty constructor chains to ResetStack's parameterless base, so args is always null
        /// for this event.
        /// </summary>
        public class CloseTransitionsAndResetStack : ResetStack {
            public CloseTransitionsAndResetStack() { }
        }

        public class DebugFullNavStack : NavigationChannel {
            public string fullNavStackAsString;

            /// <summary>
            /// Carries the text built by NavStack.DumpFullStack: one line per stack entry with the
            /// screen name, then " : ", then any queued screens separated by "|".
            /// </summary>
            public DebugFullNavStack(string fullNavStackAsString) {
                this.fullNavStackAsString = fullNavStackAsString;
            }

        }
    }
}
