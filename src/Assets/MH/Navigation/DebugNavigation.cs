/*
 * Draws the navigation stack as a grid of labelled UI boxes, in debug builds only. On each
 * DebugFullNavStack event the previous tree is destroyed and Create rebuilds it. Every text line
 * becomes a row box stacked downward under a fresh root, and the screens listed on that line are
 * placed rightward from it by AddChild.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text.RegularExpressions;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.Navigation
{
	/// <summary>
	/// creates a hierarchy of texts
	/// </summary>
	public class DebugNavigation : MHMonoBehaviour
	{
		/// <summary>
		/// Create reads one row per line, with a title before ':' and screen names separated by '|'
		/// after it, so 'Menu:Home|Shop' gives a Menu row with Home and Shop boxes to its right.
		/// </summary>
		private const string listSeparator = "|";
		private const string titleSeparator = ":";

		private Font font;
		private GameObject root;
		/// <summary>
		/// Every box is 100x50, so spacings of 105 and -60 leave a 5-unit gap between columns and a
		/// 10-unit gap between rows.
		/// </summary>
		private Vector2 cellSize = new Vector2(100, 50);
		private const int verticalSpacing = -60;
		private const int horizontalSpacing = 105;

		private void Start()
		{
			// Outside debug builds no listener is registered, so nothing is ever drawn.
			if (!Debug.isDebugBuild)
			{
				return;
			}
			font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
			EventBus.Instance.AddListener<NavigationChannel.DebugFullNavStack>(this, AtDebugFullNavStack);
		}

		private void AtDebugFullNavStack(NavigationChannel.DebugFullNavStack e)
		{
			StopAllCoroutines();
			StartCoroutine(Create(e.fullNavStackAsString));
		}

		private IEnumerator Create(string s)
		{
			Clear();
			string[] lines = s.Split(new string[] {System.Environment.NewLine}, System.StringSplitOptions.RemoveEmptyEntries);
			root = CreateEmpty(gameObject);

			foreach (string line in lines)
			{
				string[] titleAndList = line.Split(new string[] {titleSeparator}, System.StringSplitOptions.RemoveEmptyEntries);
                GameObject metaScreen = AddChild(titleAndList[0], root, true);

				if (titleAndList.Length > 1)
				{
					string[] screenList = titleAndList[1].Split(new string[] {listSeparator}, System.StringSplitOptions.RemoveEmptyEntries);
					foreach (string screen in screenList)
					{
						// Names are trimmed and any that end up empty are skipped, so 'A | | B'
						// yields two boxes.
						var name = screen.Trim();
                        if (name.Length > 0)
						{
							AddChild(name, metaScreen);
						}
					}
				}
			}
			yield break;
		}

		private void Clear()
		{
			if (root != null)
			{
				Destroy(root);
			}
		}

		private GameObject CreateEmpty(GameObject parentGO, bool hasText = false)
		{
			GameObject go = new GameObject();
			go.name = "Empty";
			go.transform.parent = parentGO.transform;
			go.transform.localPosition = Vector3.zero;
			go.AddComponent<RectTransform>().sizeDelta = cellSize;
			go.AddComponent<CanvasRenderer>();
			go.AddComponent<Image>();

			if (hasText)
			{
				GameObject go2 = new GameObject();
				go2.name = "Text";
				go2.transform.parent = go.transform;
				go2.transform.localPosition = Vector3.zero;
				go2.AddComponent<RectTransform>().sizeDelta = cellSize;
				go2.AddComponent<CanvasRenderer>();
				UnityEngine.UI.Text text = go2.AddComponent<Text>();
				text.font = font;
				text.color = Color.black;
				text.alignment = UnityEngine.TextAnchor.MiddleCenter;
			}

			return go;
		}

		/// <summary>
		/// The new box is placed relative to the parent's last child. Under root, which has no Text
		/// child, rows land at (0,-60), then (0,-120). Under a row, whose first child is its own
		/// Text at zero, screens land at (105,0), then (210,0).
		/// </summary>
		private GameObject AddChild(string name, GameObject parentGo, bool vertical = false)
		{
			Vector3 prevPos = Vector3.zero;
			if (parentGo.transform.childCount > 0)
			{
				Transform child = parentGo.transform.GetChild(parentGo.transform.childCount - 1);
				prevPos = child.localPosition;
			}
			GameObject go = CreateEmpty(parentGo, true);
            go.name = name;
			if (vertical)
			{
				go.transform.localPosition = prevPos + new Vector3(0, verticalSpacing, 0);
			}
			else
			{
				go.transform.localPosition = prevPos + new Vector3(horizontalSpacing, 0, 0);
			}
			go.GetComponentInChildren<UnityEngine.UI.Text>().text = SplitCamelCase(name);

			return go;
		}

		private string SplitCamelCase(string input)
		{
			// A space is inserted before each capital and the ends are trimmed, so 'MainMenu'
			// becomes 'Main Menu'.
			return Regex.Replace(input, "([A-Z])", " $1", RegexOptions.Singleline).Trim();
		}
	}
}
