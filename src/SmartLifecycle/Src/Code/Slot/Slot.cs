using Jalbelio.Base;

using UnityEngine;
using UnityEngine.Events;

using Jalbelio.Events;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;


/// <summary>
/// Only one Slot component is allowed per GameObject.
/// </summary>
[UnityEngine.DisallowMultipleComponent]
public class Slot : Insertable
{
	/// <summary>
	/// Unity events can bind functions to the inspPector
	/// </summary>
	public UnityEvent AtAttached;

	#region Public API
	/// <summary>
	/// Determines whether this instance fits the specified insertable.
	/// </summary>
	/// <returns><c>true</c> if this instance fits the specified insertable; otherwise, <c>false</c>.</returns>
	/// <param name="insertable">Insertable.</param>
	public bool Fits(Insertable insertable)
	{
		// A null label array on either side means no fit, whatever labels the other side has.
		if (this.labels == null || insertable.labels == null)
		{
			Logger.Info("labels are null");
			return false;
		}

		string[] otherLabels = insertable.GetLabels();

		// One shared label is enough to fit; an empty label array on either side never fits.
		foreach (string otherLabel in otherLabels)
		{
			foreach (string thisLabel in GetLabels())
			{
				if (thisLabel.Equals(otherLabel))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Sets the element on the bottom of the layer row of the given
	/// </summary>
	public void SendToBack()
	{
		// The first sibling is drawn first in Unity UI, so it appears behind its siblings.
		transform.SetAsFirstSibling();
	}

	/// <summary>
	/// Sets the element on the top of the layer row of the given
	/// </summary>
	public void BringToFront()
	{
		// The last sibling is drawn last, so it appears over its siblings.
		transform.SetAsLastSibling();
	}
	#endregion
}
