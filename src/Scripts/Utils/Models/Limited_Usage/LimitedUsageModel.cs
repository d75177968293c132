using UnityEngine;
using UnityEngine.Events;
using Jalbelio.Base;

/// <summary>
/// Limited usage model.
/// Good for placing on boosters, undo, hints...
/// </summary>
[System.Serializable] //Otherwise Unity warns "Unable to show"
public class LimitedUsageModel : MHObject
{
	public int quantityOriginal { get; private set; }
	public int quantityLeft { get; private set; }

	public UnityEvent AtQuantityUpdate;
	public UnityEvent AtDepletion;
	protected string debugName;

	public LimitedUsageModel (int quantity, string debugName){
		quantityOriginal = quantityLeft = quantity;
		this.debugName = debugName;
		AtQuantityUpdate = new UnityEvent ();
		AtDepletion = new UnityEvent ();
	}

	/// <summary>
	/// Does nothing but warn once quantityLeft is zero or below, so this method never decrements
	/// past zero.
	/// </summary>
	public void Use(){
		//Void usage if depleted or empty
		if (IsDepleted ()) {
			Logger.Warn ("LimitedUsageModel " + debugName + " used but is depleted!!");
			return;
		}
		//Use

		quantityLeft--;

		// Listener exceptions are logged, not rethrown, so a failing update listener cannot stop
		// the depletion check below.
		try {
			AtQuantityUpdate.Invoke ();
		} catch (System.Exception e) {
			Debug.LogException (e);
		}

		try {
			if (IsDepleted ()) {
				Logger.Info ("LimitedUsageModel " + debugName + " depleted");
				AtDepletion.Invoke ();
			}
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
		Logger.Info ("LimitedUsageModel " + debugName + " used, remaining " + quantityLeft);
	}

	public bool IsDepleted() {
		return quantityLeft <= 0;
	}

	// For upgrading, Undo, and Sheep
	public void OverwriteOriginalQuantity(int newMaxQuantity) {
		// Changes only the ceiling; quantityLeft keeps its value until Reset is called.
		quantityOriginal = newMaxQuantity;
	}

	/// <summary>
	/// Refills to quantityOriginal and raises only AtQuantityUpdate; AtDepletion is not raised
	/// here, even when the original is zero.
	/// </summary>
	public void Reset() {
		quantityLeft = quantityOriginal;
		try {
			AtQuantityUpdate.Invoke ();
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
	}
}
