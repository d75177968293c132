/*
 * Builds the debug modal's buttons from the DebugModalNode the modal was attached with. On attach
 * and on each show it clears the old buttons and adds, in order, Back (only below the root), one
 * button per entry at the current menu level, and Close. Each Back or entry button rebuilds the
 * list after acting, so opening a group or going back shows the new level at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;

namespace Jalbelio.DebugMenu
{
	/// <summary>
	/// The debug modal's content: a button per entry at the current level of the menu, named and labelled after
	/// it; "Back" goes up a level, "Close" (and the modal's close button) closes the menu.
	/// </summary>
	public class DebugModalViewModel : MHMonoBehaviour, IModalEventListener
	{
		public Transform entriesContainer;

		private ModalViewModel myModalView;
		private DebugModalNode node;
		private System.Collections.Generic.List<GameObject> entryButtons = new System.Collections.Generic.List<GameObject>();

		public void AtModalAttach(ModalChannel.AtModalAttach e)
		{
			myModalView = e.modalViewModel;
			node = myModalView.node as DebugModalNode;
			// Without a container set in the inspector, the buttons go straight under this object.
			if (entriesContainer == null)
			{
				entriesContainer = transform;
			}
			Build();
		}

		public void AtModalShow(ModalChannel.AtModalShow e)
		{
			Build();
		}

		private void Build()
		{
			foreach (GameObject old in entryButtons)
			{
				// Destroy takes effect only at the end of the frame, so the old button is hidden
				// now to keep it from showing beside the new ones.
				old.SetActive(false);
				Destroy(old);
			}
			entryButtons.Clear();

			// A modal whose node is not a DebugModalNode gets no buttons, not even Close.
			if (node == null)
			{
				return;
			}

			if (!node.menu.IsAtRoot())
			{
				AddButton("Back", () =>
				{
					node.menu.GoBack();
					Build();
				});
			}

			foreach (DebugMenuTreeNode entry in node.GetEntries())
			{
				DebugMenuTreeNode chosen = entry;
				AddButton(chosen.name, () =>
				{
					node.Choose(chosen);
					Build();
				});
			}

			AddButton("Close", Close);
		}

		private void AddButton(string label, UnityEngine.Events.UnityAction action)
		{
			GameObject buttonGO = new GameObject(label);
			buttonGO.transform.SetParent(entriesContainer, false);
			entryButtons.Add(buttonGO);
			Button button = buttonGO.AddComponent<Button>();

			GameObject textGO = new GameObject("Text");
			textGO.transform.SetParent(buttonGO.transform, false);
			textGO.AddComponent<Text>().text = label;

			button.onClick.AddListener(action);
		}

		private void Close()
		{
			// A close before attach has no modal to finish and does nothing.
			if (myModalView != null)
			{
				myModalView.Finish();
			}
		}

		public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
		{
		}

		public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
		{
			Close();
		}

		public void AtModalHide(ModalChannel.AtModalHide e)
		{
		}

		public void AtModalDetach(ModalChannel.AtModalDetach e)
		{
		}

		public void AtModalEnter(ModalChannel.AtModalEnter e)
		{
		}

		public void AtModalExit(ModalChannel.AtModalExit e)
		{
		}

		public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
		{
		}

		public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
		{
		}
	}
}
