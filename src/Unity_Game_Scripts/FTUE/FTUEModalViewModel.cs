/*
 * Pages are shown one at a time: AtModalAttach wires the buttons and shows page 0, Next walks
 * forward, and the last Next, Skip or close all end in Finish. ShowPage sends a tracking event for
 * every page shown, flagged with whether the FTUENode was opened on request.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;

/// <summary>
/// The FTUE modal's content: its pages, one shown at a time. Next goes to the following page and, after the
/// last one, closes the modal; Skip and the close button close it at once.
/// </summary>
public class FTUEModalViewModel : MHMonoBehaviour, IModalEventListener
{
	public GameObject[] pages;
	public Button nextButton;
	public Button skipButton;

	private ModalViewModel myModalView;
	private bool openedFromGame;
	private int currentPage;
	private bool finished;

	public void AtModalAttach(ModalChannel.AtModalAttach e)
	{
		myModalView = e.modalViewModel;
		FTUENode node = myModalView.node as FTUENode;
		// Any node that is not an FTUENode counts as not opened on request.
		openedFromGame = node != null && node.openedOnRequest;

		if (nextButton != null)
		{
			nextButton.onClick.AddListener(Next);
		}
		if (skipButton != null)
		{
			skipButton.onClick.AddListener(Finish);
		}
		ShowPage(0);
	}

	public void Next()
	{
		int pageCount = pages == null ? 0 : pages.Length;
		// With 3 pages on page 2, 3 >= 3 finishes; with no pages, the first Next finishes.
		if (currentPage + 1 >= pageCount)
		{
			Finish();
			return;
		}

		// Sent before the switch, with the old and new index.
		EventBus.Instance.Publish(new FTUENavigationChannel.FTUEPageChangeStarted(currentPage, currentPage + 1));
		ShowPage(currentPage + 1);
	}

	public void Finish()
	{
		// The flag lets Skip, close and the last Next finish the modal only once; before attach
		// there is no modal to finish.
		if (finished || myModalView == null)
		{
			return;
		}
		finished = true;
		myModalView.Finish();
	}

	private void ShowPage(int index)
	{
		currentPage = index;
		if (pages != null)
		{
			for (int i = 0; i < pages.Length; i++)
			{
				if (pages[i] != null)
				{
					pages[i].SetActive(i == index);
				}
			}
		}
		EventBus.Instance.Publish(new NavigationChannelTournament.FTUETracking(index, openedFromGame));
	}

	public void AtModalShow(ModalChannel.AtModalShow e)
	{
	}

	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
	{
	}

	public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
	{
		Finish();
	}

	public void AtModalHide(ModalChannel.AtModalHide e)
	{
	}

	public void AtModalDetach(ModalChannel.AtModalDetach e)
	{
		// Removes the same listeners attach added, so a later attach doesn't add them twice.
		if (nextButton != null)
		{
			nextButton.onClick.RemoveListener(Next);
		}
		if (skipButton != null)
		{
			skipButton.onClick.RemoveListener(Finish);
		}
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
