/*
 * Example listener that logs the modal lifecycle events it cares about and closes the modal when
 * its overlay is clicked, using the view model handed over on attach.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;



public class TestModalExample : MHMonoBehaviour, IModalEventListener
{
	ModalViewModel myModalView;

	public void AtModalAttach(ModalChannel.AtModalAttach e)
	{
		Log("TestModalExample", gameObject.name, "I know I entered the scene");
		// Kept for AtModalClickOverlay, which calls Finish on it; an overlay click before attach
		// would hit a null reference.
		myModalView = e.modalViewModel;
	}

	public void AtModalShow(ModalChannel.AtModalShow e)
	{
		Log("TestModalExample", gameObject.name, "I know the modal is visible now");
	}

	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
	{
		Log("TestModalExample", gameObject.name, "I know click on my overlay");

		myModalView.Finish();
	}

	/// <summary>
	/// Left empty, like the other empty handlers here, because this example ignores these events.
	/// </summary>
	public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
	{

	}

	public void AtModalHide(ModalChannel.AtModalHide e)
	{
		Log("TestModalExample", gameObject.name, "I know the modal is hidden now");
	}

	public void AtModalDetach(ModalChannel.AtModalDetach e)
	{
		Log("TestModalExample", gameObject.name, "I know I exit the scene");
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
