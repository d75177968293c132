// The player's part of Unity: it builds what each flavour's Unity scene holds at its root, selects the
// flavour's module bundle, and drives the frame loop. Everything the game does happens in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalbelio.Framework.Modules;
using Jalbelio.Navigation;
using Jalbelio.SinglePlayer;
using Jalbelio.ResourceLoading;
using Jalbelio.Tower;
using Jalbelio.VersusSolitaire;
using Jalbelio.SplitTests;
using Jalbelio.InstantSolitaire;
using AlraVex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
	public static class Scene
	{
		public static readonly string[] Flavours = { "tournament", "singleplayer", "versus", "tower", "animationtest" };

		/// <summary>Builds the flavour's scene roots and runs its first frame.</summary>
		public static void Build(string flavour)
		{
			// The animation test returns before the game server starts and before the flavour
			// check. It loads its own Unity scene instead of building roots here.
			if (flavour == "animationtest") { AnimationTest(); return; }
			GameServer.Start();
			// Each entry replaces any answer already held under the same "class.method" key. With
			// no file, the existing answers stay as they are.
			var device = System.IO.Path.Combine(Application.persistentDataPath, "device.json"); // the device's answers to Java calls, by "class.method"
			if (System.IO.File.Exists(device))
				foreach (var answer in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(device))) AndroidJavaObject.Answers[answer.Key] = answer.Value;
			if (!Flavours.Contains(flavour)) throw new ArgumentException("unknown flavour " + flavour + "; one of " + string.Join(", ", Flavours));
			// Unity runs Awake as each GameObject below is created, so the bundle path and overlay
			// must be set before the first one.
			MHModuleBundle.currentBundleResourcesPath = "Bundles/" + flavour + "/MHModuleBundle";
			Resources.Overlay = "Bundles/" + flavour; // the flavour's own assets (Features/GameModal...) before the shared ones

			new GameObject("Main Camera", typeof(Camera));
			new GameObject("EventSystem", typeof(EventSystem));
			new GameObject("AnimationManager", typeof(ModelAnimator));
			new GameObject("MHDBManager", typeof(MHDBManager));
			// the trackers, crash reporters and navigation view of a debug build's scene; they start before the modules
			// (MHModuleManager), so they hear the app's first events
			new GameObject("GoogleAnalytics", typeof(GoogleAnalyticsFather));
			new GameObject("MHAnalyticsTracker", typeof(Jalbelio.Analytics.MHAnalyticsTracker));
			new GameObject("CrashReportManager", typeof(Jalbelio.Crash.CrashReportManager), typeof(Jalbelio.Crash.CrashReporterGA), typeof(Jalbelio.Crash.CrashReporterLoggly));
			new GameObject("BugsnagSessionInfo", typeof(BugsnagSessionInfo));
			new GameObject("RenlaLorAnalyticsTracker", typeof(CrossPromo.RenlaLorAnalyticsTracker));
			new GameObject("DebugNavigation", typeof(DebugNavigation));
			// the TV build's input, in the flavour whose board (Bundles/tournament/PlayerBoard) its dashboard drives: the
			// remote's controller and the dashboard's event system, which moves the board's cursor
			if (flavour == "tournament") new GameObject("EventSystemDashboard", typeof(Jalbelio.TVOS.DashboardControllerTvOs), typeof(Jalbelio.Dashboard.EventSystemDashboard));
			if (flavour == "tournament") new GameObject("SolitaireBoardCardShadows", typeof(SolitaireBoardCardShadows)); // the shadow under the card the dashboard picks
			new GameObject("MHModuleManager", typeof(MHModuleManager));
			new GameObject("ResourceLoader", typeof(ResourceLoader));

			// Creates one canvas per ScreenType value, named "Canvas" plus the value (for example
			// "CanvasModal"). Paths given to Find resolve through these names.
			var nav = new GameObject("MHNavManager", typeof(SlotManager), typeof(NodeTransitionsViewModel), typeof(BackButtonManager));
			foreach (Manager.ScreenType layer in Enum.GetValues(typeof(Manager.ScreenType)))
			{
				var canvas = new GameObject("Canvas" + layer, typeof(Canvas));
				// Passing false parents the canvas without keeping its world position.
				canvas.transform.SetParent(nav.transform, false);
			}

			new GameObject("SoundManager", typeof(SoundManager));
			new GameObject("SoundPlayer", flavour == "versus" ? typeof(VersusSoundPlayer) : typeof(SoundPlayer));
			new GameObject("ApplicationPause", typeof(ApplicationPause));
			new GameObject("UIConfig", typeof(UIConfig));
			new GameObject("SplitTestsManager", typeof(SplitTestsManager));
			// Only singleplayer and tournament have their own stats manager; every other flavour
			// gets the shared StatsManager.
			new GameObject("StatsManager", flavour == "singleplayer" ? typeof(SinglePlayerStatsManager) : flavour == "tournament" ? typeof(InstantSolitaireStatsManager) : typeof(StatsManager));
			new GameObject("FacebookManager", typeof(FacebookManager));
			new GameObject("NotificationsManager", typeof(Jalbelio.Notifications.NotificationsManager));
			new GameObject("LeaderboardNotificationsManager", typeof(Jalbelio.Notifications.LeaderboardNotificationsManager));
			new GameObject("TournamentWithoutCooldownManager", typeof(TournamentWithoutCooldownManager));
			new GameObject("EndGameTimerManager", typeof(EndGameTimerManager));
			new GameObject("OnlineUsersManager", typeof(OnlineUsersManager));

			// The starter is added only after every manager root above exists. The debug tools
			// below come after it.
			nav.AddComponent(Starter(flavour)); // the scene's root above the nav manager (QuestsV2ViewModal finds the main menu through it)

			// a debug build's scene: the debug menu (versus's is the console its DebugConsoleVersus instantiates) and the
			// debug tools of the flavour's managers, which start after the starter and publish their entries to the menu
			if (flavour != "versus") UnityEngine.Object.Instantiate(Resources.Load<GameObject>("DebugMenu/DebugMenu")).name = "DebugMenu";
			// The tools are created in the order DebugTools lists them.
			foreach (var tool in DebugTools(flavour)) new GameObject(tool.Name, tool);
			// This must run after the loop above, which is what creates the DebugConsoleVersus
			// that FindObjectOfType looks for.
			if (flavour == "versus") UnityEngine.Object.FindObjectOfType<DebugConsoleVersus>().debugConsolePrefab = Resources.Load<Transform>("DebugMenu/DebugMenu");
			// Runs the first frame, so Start runs on everything created above.
			Engine.Step();
		}

		/// <summary>The Unity project's animation test scene (Resources/Scenes/animationtest): AnimationTestSceneTesterScript deals
		/// the 52 cards on the foundation piles and makes a play-menu button per four-kings animation of its players.</summary>
		static void AnimationTest()
		{
			UnityEngine.SceneManagement.SceneManager.LoadScene("animationtest");
			Engine.Step();
		}

		/// <summary>
		/// Only tournament reaches the default case, because Build has already rejected unknown
		/// flavours and returned early for animationtest.
		/// </summary>
		static Type[] DebugTools(string flavour)
		{
			switch (flavour)
			{
				case "singleplayer": return new[] { typeof(DebugGameSP) };
				case "versus": return new[] { typeof(DebugConsoleVersus) };
				case "tower": return new[] { typeof(DebugGameTower), typeof(DebugShops_TOW1), typeof(Jalbelio.Leaderboard.DebugTowerLeaderboard) };
				default: return new[] { typeof(DebugGameInstantSolitaire), typeof(Jalbelio.Leaderboard.DebugLeaderboard), typeof(DebugQuests), typeof(DebugShops),
					typeof(DebugUserManager), typeof(Jalbelio.AdsFree.RewardedAdDebug), typeof(Jalbelio.Notifications.DebugLeaderboardNotifications),
					typeof(DebugNaggingManager), typeof(FTUEDebug), typeof(TournamentWithoutCooldownDebug) };
			}
		}

		/// <summary>
		/// The default case is the tournament flavour, for the same reason as in DebugTools.
		/// </summary>
		static Type Starter(string flavour)
		{
			switch (flavour)
			{
				case "singleplayer": return typeof(SinglePlayerManagerStarter);
				case "versus": return typeof(VersusManagerStarter);
				case "tower": return typeof(TowerManagerStarter);
				default: return typeof(ManagerStarter);
			}
		}

		/// <summary>The active object at a hierarchy path ("MHNavManager/CanvasModal/..."), else the first active one of that name.</summary>
		public static GameObject Find(string path)
		{
			// Slashes at either end are ignored, so "/MHNavManager/" becomes the single part
			// "MHNavManager".
			var parts = path.Trim('/').Split('/');
			// Several roots can share a name. The first active one whose rest of the path leads to
			// an active object wins.
			foreach (var root in Engine.Roots().Where(r => r.activeInHierarchy && r.name == parts[0]))
			{
				// Transform.Find also returns inactive children, so the check below filters them
				// out.
				var t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			// The fallback compares the whole path with object names, so it only matches a bare
			// name. Inactive objects are skipped.
			return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(false)).Select(t => t.gameObject).FirstOrDefault(g => g.name == path);
		}

		/// <summary>Taps the object as a finger does, then runs one frame.</summary>
		public static bool Tap(string path)
		{
			var go = Find(path);
			if (go == null) return false;
			UnityEngine.EventSystems.Tap.Send(go);
			Engine.Step();
			return true;
		}

		/// <summary>Adds the component (a type of the game's assembly, by name or full name) on a new root object of its name, as a
		/// developer drops a dev tool (GameTester...) into the scene; then one frame runs.</summary>
		public static bool Add(string typeName)
		{
			// Only the assembly that holds ManagerStarter is searched. When two types share a
			// short name, the first one GetTypes returns wins; pass the full name to choose
			// between them.
			var type = typeof(ManagerStarter).Assembly.GetTypes().FirstOrDefault(t => (t.Name == typeName || t.FullName == typeName) && typeof(Component).IsAssignableFrom(t));
			if (type == null) return false;
			new GameObject(type.Name, type);
			Engine.Step();
			return true;
		}

		/// <summary>Frames a swipe lasts (0.3 s): longer than the cards' tap-or-drag threshold, as a finger's drag is.</summary>
		const int SwipeFrames = 6;

		/// <summary>Drags the object by (dx, dy) as a finger does, in Unity's order: pointer down; begin drag on the nearest
		/// drag handler upwards; a drag each frame along the way; then pointer up, the drop on what lies under the finger,
		/// and end drag; then one frame runs.</summary>
		public static bool Swipe(string path, float dx, float dy)
		{
			var go = Find(path);
			if (go == null) return false;
			Vector2 start = go.transform.position;
			var data = new PointerEventData(EventSystem.current) { position = start, pressPosition = start, rawPointerPress = go, pointerEnter = go };
			// pointerPress is whichever object up the hierarchy handled pointer down, or null if
			// none did. Pointer up goes to that same object.
			data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
			data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
			data.dragging = true;
			// Marking the pointer ineligible for click keeps the release from counting as a click.
			data.eligibleForClick = false;
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
			for (int i = 1; i <= SwipeFrames; i++)
			{
				// The finger moves in equal steps that end exactly on the target. For example, dx
				// = 60 gives 10 per frame, reaching start + 60 at i = 6.
				var next = start + new Vector2(dx, dy) * i / SwipeFrames;
				// The delta is measured from the previous frame's position, so the first step is
				// measured from start.
				data.delta = next - data.position;
				data.position = next;
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
				Engine.Step();
			}
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			var under = new List<RaycastResult>();
			EventSystem.current.RaycastAll(data, under);
			// The drop goes to the topmost raycast hit. With no hit, ExecuteHierarchy gets null
			// and nothing receives the drop.
			ExecuteEvents.ExecuteHierarchy(under.Count > 0 ? under[0].gameObject : null, data, ExecuteEvents.dropHandler);
			// End drag comes after the drop, which is the order Unity uses.
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			Engine.Step();
			return true;
		}

		/// <summary>Presses the key (a KeyCode name) as Unity reports a key press to the frame that reads it (GetKeyDown,
		/// GetKeyUp), then runs that frame.</summary>
		public static bool Key(string name)
		{
			KeyCode key;
			// TryParse also accepts numbers and comma-joined names. IsDefined then rejects any
			// value that has no KeyCode name.
			if (!Enum.TryParse(name, out key) || !Enum.IsDefined(typeof(KeyCode), key)) return false;
			Input.Press(key);
			Engine.Step();
			return true;
		}

		/// <summary>Sends the app to the background as a device does: OnApplicationPause(true), the seconds pass on the
		/// clock with no frame run, then OnApplicationPause(false) and one frame.</summary>
		public static void Pause(float seconds)
		{
			Engine.SetPaused(true);
			// The pause lasts in real time: this thread blocks for the whole wait.
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
			Engine.SetPaused(false);
			Engine.Step();
		}

		/// <summary>The active hierarchy, one object a line, with each Text's string, toggles and sliders.</summary>
		public static string Show()
		{
			var sb = new StringBuilder();
			foreach (var root in Engine.Roots().Where(r => r.activeInHierarchy)) Show(root.transform, 0, sb);
			return sb.ToString();
		}

		static void Show(Transform t, int depth, StringBuilder sb)
		{
			var go = t.gameObject;
			// Each level of depth indents by two spaces.
			sb.Append(new string(' ', depth * 2)).Append(go.name);
			var text = go.GetComponent<Text>();
			if (text != null && text.enabled) sb.Append(" \"").Append(text.text).Append('"');
			var toggle = go.GetComponent<Toggle>();
			if (toggle != null) sb.Append(" [toggle ").Append(toggle.isOn ? "on" : "off").Append(']');
			var slider = go.GetComponent<Slider>();
			// The "0.##" format prints 0.5 as "0.5", 1 as "1" and 0.333 as "0.33".
			if (slider != null) sb.Append(" [slider ").Append(slider.value.ToString("0.##")).Append(']');
			var button = go.GetComponent<Button>();
			if (button != null) sb.Append(button.IsInteractable() ? " [button]" : " [button, disabled]");
			sb.Append('\n');
			// Roots are filtered by activeInHierarchy and children by activeSelf. Together this
			// prints only objects that are active in the hierarchy.
			foreach (Transform child in t)
				if (child.gameObject.activeSelf) Show(child, depth + 1, sb);
		}
	}
}
