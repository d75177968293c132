/*
 * Holds a modal's options and status, and turns each status change into an event published on the
 * modal's own bus.
 */
using UnityEngine;
using Jalbelio.Modals;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Base;

namespace Jalbelio.Modals
{
	/// <summary>
	/// The Modal data model, holds states and configurations.
	/// </summary>
	[System.Serializable]
	public class Modal : MHObject
	{
		public Modal(Options options)
		{
			// Listeners for this modal's events subscribe on this bus, which is obtained once at
			// construction.
			myBus = EventBus.BusFactory();
			this.options = options;
		}

		public IEventBus myBus
		{
			get;
			private set;
		}

		public Node myNavigationNode;

		public Options options
		{
			get;
			private set;
		}

		Status? _currentStatus;
		public Status? CurrentStatus {
			get
			{
				return _currentStatus;
			}
			set
			{
				// Only a real change publishes, so setting Visible twice sends one AtModalShow;
				// null, or any value not matched below, changes the state without publishing
				// anything.
				if (_currentStatus != value)
				{
					_currentStatus = value;

					switch (_currentStatus)
					{
					 	case Status.Visible:
							myBus.Publish<ModalChannel.AtModalShow>(new ModalChannel.AtModalShow());
							break;
						case Status.Hidden:
							myBus.Publish(new ModalChannel.AtModalHide());
							break;
						case Status.Enter:
							myBus.Publish(new ModalChannel.AtModalEnter());
							break;
						case Status.Exit:
							myBus.Publish(new ModalChannel.AtModalExit());
							break;
					}
				}
			}
		}

		public void Init (Status newStatus)
		{
			CurrentStatus = newStatus;
		}


		public virtual void Show ()
		{
			CurrentStatus = Status.Visible;
		}

		public virtual void Hide ()
		{
			CurrentStatus = Status.Hidden;
		}
	}
}
