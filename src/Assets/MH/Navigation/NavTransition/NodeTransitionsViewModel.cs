/*
 * Coordinates when node modals are shown and hidden, pairing a closing node with an opening one so
 * a registered NodeTransition can animate between them. Open and close events mark registered
 * nodes Attached or Detached. A node that may take part in a transition is parked in
 * fromWaitingList or toWaitingList instead of being entered or exited at once. Each Update counts
 * those lists down, queues matched database transitions, releases leftover nodes and runs queued
 * transitions one at a time. NodeEnter and NodeExit keep the per-ScreenType order of shown nodes,
 * from which FindTopModal picks the top modal.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Modals;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Events;
using Jalbelio.Navigation;

/// <summary>
/// handles node modals changes, entering and exiting. Runs node transitions.
/// </summary>

[DisallowMultipleComponent]
public class NodeTransitionsViewModel : MHMonoBehaviour
{
	/// <summary>
	/// Holds, per ScreenType, the shown nodes in the order they last entered, with the most recent
	/// at the end. Start creates a list for every ScreenType, so NodeEnter, NodeExit and
	/// FindTopModal can index it directly.
	/// </summary>
	private Dictionary<ScreenType, List<Node>> modalsOrderOnScene = new Dictionary<ScreenType, List<Node>>();

	/// <summary>
	/// Keyed by the screen's class name, as compared in AtNodeAttach. Filled only by RegisterNode,
	/// which also seeds nodeStatus.
	/// </summary>
	private Dictionary<string, Node> nodeList = new Dictionary<string, Node>();
	private Dictionary<Node, NodeStatus> nodeStatus = new Dictionary<Node, NodeStatus>();

	private NodeTransitionList database = new NodeTransitionList(); //contains from, to node transitions
	/// <summary>
	/// Values are frames left to find a partner. With framesToWait at 1, the next Update decrements
	/// an entry to 0 and, if it is still unmatched, releases it in that same Update.
	/// </summary>
	private Dictionary<Node, int> fromWaitingList = new Dictionary<Node, int>(); //from node transitions
	private Dictionary<Node, int> toWaitingList = new Dictionary<Node, int>(); //to node transitions
	private int framesToWait = 1;

	/// <summary>
	/// Matched transitions waiting to run; NodeTransitionList rejects a second entry for the same
	/// type pair.
	/// </summary>
	private NodeTransitionList transitionQueue = new NodeTransitionList();
	/// <summary>
	/// Set by RunOneTransition until its to node finishes entering; while it is set, no queued
	/// transition starts.
	/// </summary>
	private NodeTransition currentRunningTransition;

	private Buffer<string> lastAttachedModals = new Buffer<string>(20);
	private Buffer<string> lastDettachedModals = new Buffer<string>(20);

	private Node topModal;

	enum NodeStatus
	{
		Attached,
		Detached,
	}

	public NodeTransitionsViewModel()
	{
	}

	void Start()
	{
		base.Start();


		foreach (ScreenType screenType in Enum.GetValues(typeof(ScreenType)))
		{
			modalsOrderOnScene[screenType] = new List<Node>();
		}

		EventBus.Instance.AddListener<StickyChannel.RegisterNode>(this, (StickyChannel.RegisterNode ev) => { RegisterNode(ev.screenName, ev.node); });

		EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, AtNodeAttach);
		EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, AtNodeDetach);
		EventBus.Instance.AddListener<NavigationChannel.CloseTransitionsAndResetStack>(this, AtResetStack);

		database.Add(new NodeTransitionTreeToStart());

		// Both entries have GameStartNode as the from type. Contains tells them apart by the to
		// type, while ContainsFrom returns whichever was added first.
		database.Add(new NodeTransitionStartToGame("GameStartNode", "GameNode"));
		database.Add(new NodeTransitionStartToGame("GameStartNode", "PracticeGameNode"));

		database.Add(new NodeTransitionTreeToTWin());

		database.Add(new NodeTransitionTWinToLWin());


		eventBus.Publish(new StickyChannel.ProviderRequestAsync<NodeTransitionsViewModel>(this));
	}

	/// <summary>
	/// Drops waiting and queued transitions without touching currentRunningTransition, node
	/// statuses or what is shown.
	/// </summary>
	public void ForceClear()
	{
		fromWaitingList.Clear();
		toWaitingList.Clear();
		transitionQueue.Clear();
	}
	void Update()
	{
		// The keys are copied first because the loop writes to the dictionary it would otherwise
		// be enumerating.
		foreach (var node in new List<Node>(fromWaitingList.Keys))
		{
			fromWaitingList[node]--;
		}
		foreach (var node in new List<Node>(toWaitingList.Keys))
		{
			toWaitingList[node]--;
		}

		SearchForTransitionsInWaitingLists();
	}

	#region add remove nodes navigation

	/// <summary>
	/// Marks a registered node Attached, then either shows it at once or parks it so a transition
	/// can claim it.
	/// </summary>
	private void AtNodeAttach(NavigationChannel.Open ev)
	{
		if (ev.screen == null)
		{
			Debug.LogError("NTVM Node attached but ev.screen is null");
			return;
		}

		string screenName = ev.screen.GetType().Name;
		if (nodeList.ContainsKey(screenName))
		{
			Node node = nodeList[screenName];
			if (node == null)
			{
				Debug.LogError("NTVM Node is null for " + screenName);
				return;
			}

			// RegisterNode sets a status for every node in nodeList, so this lookup always has a
			// key. Opening a node that is already attached is refused.
			if (nodeStatus[node] != NodeStatus.Detached)
			{
				Debug.LogError("TransitionManager - cannot open modal because was not closed previously " + node);
				return;
			}
			nodeStatus[node] = NodeStatus.Attached;

			if (node.ignoreEnterTransition)
			{
				/*
				* This is will bypass any transition regardless scenario.
				* To leverage premature opening in case of game exit... see below: "ClearWaitingLists()"
				*/
				Log("NTVM", "Quick fix show faster then usual ", node.ToString());
				NodeEnter(node, null);
				return;
			}
			else if (node.hasModal && fromWaitingList.Count > 0)
			{
				// A from candidate is already waiting, so this node waits as a to candidate and
				// stays hidden until a transition or a release shows it.
				if (!toWaitingList.ContainsKey(node))
				{
					Log("NTVM", "Put open node to waiting list (1)", node.ToString());
					toWaitingList.Add(node, framesToWait);
					node.HideModal();
				}
			}
			else if (node.hasModal && database.ContainsFrom(node) != null)
			{
				// This node's type can start a transition, so it waits as a from candidate.
				Log("NTVM", "Put open node to waiting list (2) ", node.ToString());
				fromWaitingList.Add(node, framesToWait);
			}
			else
			{
				// Nothing can pair with this node, so it is entered now with the enter animation
				// skipped.
				NodeEnter(node, null, true);
			}
		}
		else if (!ev.screen.IsMetaScreen)
		{
			Debug.LogError("NTVM attached a screen but cannot find the node " + screenName);
		}
		PrintStack();
	}

	private void AtNodeDetach(NavigationChannel.AutoClose ev)
	{
		// Closing mirrors opening, except that closing a node that is already Detached throws
		// instead of logging.
		string screenName = ev.sender.GetType().Name;
		if (nodeList.ContainsKey(screenName))
		{
			Node node = nodeList[(string) ev.sender];

			if (nodeStatus[node] == NodeStatus.Detached)
			{
				throw new UnityException("TransitionManager - cannot close modal because was not opened previously " + node);
			}

			nodeStatus[node] = NodeStatus.Detached;

			if (node.ignoreExitTransition)
			{
				Log("NTVM", "Quick fix close game faster then usual ", node.ToString());
				NodeExit(node, null);
				return;
			}
			else if(database.ContainsFrom(node) != null)
				{
					// A closing node that can start a transition waits as a from candidate, so a
					// node opened by the next frame can pair with it.
					if (!fromWaitingList.ContainsKey(node))
					{
						Log("NTVM", "Put close node to waiting list ", node.ToString());
						fromWaitingList.Add(node, framesToWait);
					}
				}
			else if (currentRunningTransition != null && ( currentRunningTransition.toNode == node || currentRunningTransition.fromNode == node))
			{
				Log("NTVM", "Ignoring close node because current transition is handling it ", node.ToString());
			}
			else if (fromWaitingList.ContainsKey(node) || toWaitingList.ContainsKey(node)){
				Log("NTVM", "Ignoring close node because is in waiting list ", node.ToString());
			}
			else
			{
				NodeExit(node, null, true);
			}
		}
		PrintStack();
	}

	#endregion

	#region managing transitions

	/// <summary>
	/// Runs every Update. It matches waiting nodes into queued transitions, releases the rest, and
	/// starts the head of the queue if nothing is running.
	/// </summary>
	private void SearchForTransitionsInWaitingLists()
	{
		NodeTransition transition = null;

		// searching in waiting lists...  
		foreach (Node node in new List<Node>(fromWaitingList.Keys))
		{
			transition = SearchTransitionInToWaiting(node);
			if( transition != null )
			{
				transitionQueue.Add(transition);
			}
		}

		// To candidates are also tried as the from side against the other to candidates.
		foreach (Node node in toWaitingList.Keys)
		{
			transition = SearchTransitionInToWaiting(node);
			if( transition != null )
			{
				transitionQueue.Add(transition);
			}
		}

		//remove from the waitinglist items in transition
		foreach (NodeTransition n in transitionQueue.GetDatabase())
		{
			// Paired nodes leave both lists so that ClearWaitingLists does not enter or exit them
			// on its own.
			fromWaitingList.Remove(n.fromNode);
			fromWaitingList.Remove(n.toNode);
			toWaitingList.Remove(n.fromNode);
			toWaitingList.Remove(n.toNode);
		}

		// decrease the frame count, and launch the transitions in the queue
		if (transitionQueue.Count == 0)
		{
			// With nothing matched, only expired entries are released. Once something has matched,
			// every leftover waiting node is released at once.
			ClearWaitingLists();
		}
		else
		{
			ClearWaitingLists(true);

			if(currentRunningTransition == null)
			{
				//if there is no current transition we can run next transition in the queue
				var first = transitionQueue.GetDatabase()[0];

				// A Detached from node is closing, so the transition runs now.
				if(nodeStatus[first.fromNode] == NodeStatus.Detached)
				{
					currentRunningTransition = first;
					RunOneTransition(first);
				}
				else if(nodeStatus[first.fromNode] == NodeStatus.Attached)
				{
					// An Attached from node whose modal view model has no CurrentStatus is entered
					// normally. In every Attached case the entry stays queued for a later Update.
					var viewModel = first.fromNode.modalView.GetModel();

					if(viewModel.CurrentStatus == null)
					{
						/*
						* The "from node" is in the transition list but has not moved at all,
						* so it is opened as usual.
						*/
						Log("NTVM", "Special case - hope is draw ", first.fromNode.ToString());
						NodeEnter(first.fromNode, null);
					}
				}
			}
		}

	}

	/// <summary>
	/// Without force, only entries whose count has reached zero are released. A from candidate is
	/// entered when its modal view model has no CurrentStatus and exited otherwise; a to candidate
	/// is always entered.
	/// </summary>
	private void ClearWaitingLists(bool force = false)
	{
		foreach (Node node in new List<Node>(fromWaitingList.Keys))
		{
			if( fromWaitingList[node] <= 0 || force)
			{
				fromWaitingList.Remove(node);

				if(node.modalView.GetModel().CurrentStatus == null)
				{
					NodeEnter(node,null );
				}
				else
				{
					NodeExit(node, null, true);
				}
			}
		}

		foreach (Node node in new List<Node>(toWaitingList.Keys))
		{
			if (toWaitingList[node] <= 0 || force)
			{
				toWaitingList.Remove(node);
				NodeEnter(node,null); //!important to skip
			}
		}

	}

	/// <summary>
	/// Pairs nodeFrom with the first waiting to node that has a database transition, skipping the
	/// running one. The match writes fromNode and toNode onto the shared database instance, so each
	/// type pair is bound to one pair of nodes at a time.
	/// </summary>
	private NodeTransition SearchTransitionInToWaiting(Node nodeFrom)
	{
		foreach (Node nodeTo in toWaitingList.Keys)
		{
			var transition = database.Contains(nodeFrom, nodeTo);
			if (transition != null && currentRunningTransition != transition)
			{
				Log("NTVM", "Found transition ", transition.ToString());

				transition.fromNode = nodeFrom;
				transition.toNode = nodeTo;

				if(transition.showBothModalsAtFoundTransitions)
				{
					nodeFrom.ShowModal();
					nodeTo.ShowModal();
				}

				return transition;
			}
		}
		return null;
	}

	/// <summary>
	/// The order matters. Other modals are hidden, the to modal is hidden or shown, exit animations
	/// start, and the from node exits with animation. Only its exit callback lets the to node
	/// enter, and only the enter callback finishes the transition.
	/// </summary>
	private void RunOneTransition(NodeTransition transition)
	{
		Log("NTVM", "Start transition ", transition.ToString());
		transition.status = NodeTransition.Status.NodeFromStarted;

		currentRunningTransition = transition;
		transitionQueue.Remove(transition);

		HideAllModalsBeforeTransition(currentRunningTransition);
		if (transition.hideToModalWhileFromExits)
		{
			transition.toNode.HideModal();

			Log("NTVM", "Hide modal (1)", transition.toNode.ToString());
		}
		else
		{
			Log("NTVM", "Show modal (1)", transition.toNode.ToString());
			transition.toNode.ShowModal();
		}

		transition.StartExitAnimation();

		NodeExit(transition.fromNode, () =>
		{
			transition.status = NodeTransition.Status.NodeFromFinished;

			Log("NTVM", "Transition - node left the scene", transition.fromNode.ToString());
			if(transition.hideToModalWhileFromExits)
			{
				Log("NTVM", "Show modal (2)", transition.toNode.ToString());
				transition.toNode.ShowModal();
			}

			transition.StartEnterAnimation();
			transition.status = NodeTransition.Status.NodeToStarted;

			NodeEnter(transition.toNode, () =>
			{
				transition.status = NodeTransition.Status.NodeToFinished;
				Log("NTVM", "Transition - node entered the scene", transition.toNode.ToString());
				// This must run before fromNode and toNode are cleared, because it skips exactly
				// those two nodes.
				ShowAllModalsAfterTransition(currentRunningTransition);
				if(currentRunningTransition != null && currentRunningTransition.callback != null)
				{
					currentRunningTransition.callback();
					currentRunningTransition.callback = null;
				}
				// Clearing these lets the shared instance be matched again and lets the next
				// queued transition start on a later Update.
				transition.fromNode = null;
				transition.toNode = null;
				currentRunningTransition = null;
			}, false);
		}, false);
	}

	#endregion

	#region attach detach nodes

	/// <summary>
	/// The callback is used only when the animation is not skipped. With the default of skipping,
	/// the node finishes entering immediately.
	/// </summary>
	private void NodeEnter(Node node, UnityEngine.Events.UnityAction callback, bool skipEnterAnimation = true)
	{
		Log("NTVM", "NodeEnter ", node.ToString());
		node.ShowModal();
		if (skipEnterAnimation)
		{
			node.AfterEnterAnimationFinished();
		}
		else
		{
			node.SetStartEnterAnimationAllowed(callback);
		}

		//orders the screens on scene
		try
		{
			lastAttachedModals.Add(node.ToString());
			Bugsnag.AddToTab("transitions", "lastAttachedModals", lastAttachedModals.GetAllAsString());
			this.Log("NTVM", "lastAttachedModals: " + lastAttachedModals.GetAllAsString());

			//a node without a screen (MetaScreen) is not ordered
			if (node.screen != null)
			{
				if (node.hasModal)
				{
					if (node.modal != null)
					{
						// Removing and then adding moves the node to the end of its ScreenType
						// list, making it the newest candidate for top modal.
						modalsOrderOnScene[node.screen.screenType].Remove(node);
						modalsOrderOnScene[node.screen.screenType].Add(node);
					}
				}
				else
				{
					modalsOrderOnScene[node.screen.screenType].Remove(node);
					modalsOrderOnScene[node.screen.screenType].Add(node);
				}
			}

			FindTopModal();
		}
		catch (Exception e)
		{
			Logger.Exception(e);
		}
	}

	private void NodeExit(Node node, UnityEngine.Events.UnityAction callback, bool skipExitAnimation = true)
	{
		Log("NTVM", "NodeExit ", node.ToString());

		if (skipExitAnimation)
		{
			node.AfterExitAnimationFinished();
		}
		else
		{
			node.SetStartExitAnimationAllowed(callback);
		}


		//orders the screens on scene

		try
		{
			lastDettachedModals.Add(node.ToString());
			Bugsnag.AddToTab("transitions", "lastDettachedModals", lastDettachedModals.GetAllAsString());

			if (node.screen != null) //may be a illegal MetaScreen
			{
				modalsOrderOnScene[node.screen.screenType].Remove(node);
			}

			FindTopModal();
		}
		catch (Exception e)
		{
			Logger.Exception(e);
		}

	}

	/// <summary>
	/// ScreenType values come back sorted by value and are then reversed, so the highest type is
	/// searched first, and within it the most recently entered node. The first visible node with a
	/// modalView wins.
	/// </summary>
	protected void FindTopModal()
	{
		try
		{
			Node possibleTopModal = null;

			System.Array possibleScreenTypes = Enum.GetValues(typeof (ScreenType));
			Array.Reverse(possibleScreenTypes);
			foreach (ScreenType screenType in possibleScreenTypes)
			{
				for (int i = modalsOrderOnScene[screenType].Count - 1; i >= 0; i--)
				{
					Node node = modalsOrderOnScene[screenType][i];
					if(node.isVisible() && node.modalView != null)
					{
						possibleTopModal = node;
						break;
					}
				}
				if (possibleTopModal != null)
				{
					break;
				}
			}

			if (possibleTopModal == topModal)
			{
				// nothing has changed: exit early
			}
			else
			{
				if (topModal != null)
				{
					topModal = null;
				}
				if (possibleTopModal != null)
				{
					topModal = possibleTopModal;

					Log("NTVM ", "the front/top modal is " + topModal.GetType().Name);
					EventBus.Instance.Publish(new DebugChannel.CurrentModal
					{
						modalName = topModal.GetType().Name + "  " + topModal.screen.GetType().Name + " " + topModal.modalView.modalContent.GetType().Name
					});
				}
				EventBus.Instance.Publish(new SlotChannel.CurrentModalChanged(GetTopModalView()));
			}
		}
		catch (Exception e)
		{
			if (enabledLogging)
			{
				Logger.Warn("NodeTransitionsViewModel.FindTopModal caught exception " + e.Message);
			}
		}
	}

	/// <summary>
	/// The first registration for a screen name wins, and null nodes or nodes without a modal are
	/// ignored. New nodes start Detached, which the first open requires.
	/// </summary>
	public void RegisterNode(string screenName, Node node)
	{
		if (!nodeList.ContainsKey(screenName) && node != null && node.hasModal)
		{ 
			nodeList.Add(screenName, node);
			nodeStatus[node] = NodeStatus.Detached;
		}
	}

	#endregion

	#region utils
	void PrintStack()
	{
		Log("NTVM", "Modal Stack: ", DumpStack());
	}

	/// <summary>
	/// Returns '/' followed by each attached node's class name and a '/', for example '/GameNode/',
	/// or just '/' when no node is attached.
	/// </summary>
	public string DumpStack()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.Append("/");
		foreach (Node node in nodeStatus.Keys)
		{
			if (nodeStatus[node] == NodeStatus.Attached)
			{
				sb.Append(node.GetType().Name);
				sb.Append("/");
			}
		}
		return sb.ToString();

	}

	#endregion

	#region work with modals during transitions

	/// <summary>
	/// Hides the all modals before transition- except the from-to node definitions
	/// </summary>
	public void HideAllModalsBeforeTransition(NodeTransition transition)
	{
		foreach (Node node in nodeStatus.Keys)
		{
			if (nodeStatus[node] == NodeStatus.Detached)
			{
				continue;
			}
			if (transition.fromNode == node)
			{
				continue;
			}
			if (transition.toNode == node)
			{
				continue;
			}
			node.HideModal();
		}
	}

	/// <summary>
	/// Shows the all modals after transition - except the from-to node definitions
	/// </summary>
	public void ShowAllModalsAfterTransition(NodeTransition transition)
	{
		foreach (Node node in nodeStatus.Keys)
		{
			if (nodeStatus[node] == NodeStatus.Detached)
			{
				continue;
			}
			if (transition.fromNode == node)
			{
				continue;
			}
			if (transition.toNode == node)
			{
				continue;
			}
			node.ShowModal();
		}
	}


	#endregion

	/// <summary>
	/// Gets the node in front of the stack
	/// </summary>
	public Node GetTopNode()
	{
		return topModal;
	}

	public Modal GetTopModal()
	{
		if (topModal != null)
		{
			return topModal.modal;
		}
		return null;
	}

	public ModalViewModel GetTopModalView()
	{
		if (topModal != null)
		{
			return topModal.modalView;
		}
		return null;
	}
	/// <summary>
	/// the callback runs after the current transition, or right away if no transition is running
	/// </summary>
	public void AddCallbackToCurrentTransition(UnityEngine.Events.UnityAction callback)
	{
		// There is a single callback slot, so a later call during the same transition replaces an
		// earlier pending callback. Once the status is NodeToFinished the transition is ending, so
		// the callback runs immediately instead of being stored.
		if (currentRunningTransition != null)
		{
			Log(new string[] {"currentRunningTransition not null , status = " + currentRunningTransition.status });
			if (currentRunningTransition.status == NodeTransition.Status.NodeToFinished)
			{
				if (callback != null) callback();
			}
			else
			{
				Log( new string[] {"Adding callback to current transition!"} );
				currentRunningTransition.callback = callback;
			}
		}
		else
		{
			Log( new string[] { "no transition running, immediate callback" });
			if (callback != null) callback();
		}
	}

	private void AtResetStack(NavigationChannel.CloseTransitionsAndResetStack ev)
	{
		StartCoroutine(ResetStackWithDelay(ev));
	}

	/// <summary>
	/// yield return true waits one frame. Then the stack reset is published after any running
	/// transition ends, or at once if none is running, with waiting and queued transitions dropped
	/// first.
	/// </summary>
	protected IEnumerator ResetStackWithDelay(NavigationChannel.CloseTransitionsAndResetStack ev)
	{
		yield return true;
		AddCallbackToCurrentTransition(() =>
		{
			ForceClear();
			EventBus.Instance.Publish(new NavigationChannel.ResetStack(ev.args));
		});
	}
}
