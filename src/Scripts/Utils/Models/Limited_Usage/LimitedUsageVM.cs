/*
 * Binds a LimitedUsageModel to UI. Start can build one from defaultQuantity and ID. AttachModel
 * subscribes to the model's update and depletion events, so each quantity update rewrites every
 * listed Text with the remaining count. DetachModel runs before each attach and on destroy.
 */
using UnityEngine;
using Jalbelio.Base;
using UnityEngine.UI;
using DG.Tweening;

public class LimitedUsageVM : MHMonoBehaviour {

	public LimitedUsageModel model { get; private set; }
	public int defaultQuantity = 3;

	public bool autoCreateModel = true;

	public bool disableSelectablesAtDepletion = false;


	// Additional way of rendering the uses
	public string ID;
	public Text[] textsToUpdateQuantity;

	void Start () {
		base.Start ();
		if (autoCreateModel) {
			LimitedUsageModel m = new LimitedUsageModel (defaultQuantity, ID);
			AttachModel (m);
		}
	}			

	public void AttachModel(LimitedUsageModel newModel) {
		// Detaching first keeps a replaced model from still calling UpdateTexts and AtDepletion on
		// this component.
		DetachModel ();
		model = newModel;
		model.AtQuantityUpdate.AddListener (UpdateTexts);
		model.AtDepletion.AddListener (AtDepletion);
		UpdateTexts ();
	}

	protected void AtUse(){
		UpdateTexts ();
	}

	protected void AtDepletion(){
		if (disableSelectablesAtDepletion) {
			// Passing true also collects Selectables on inactive children, so hidden buttons stay
			// disabled once shown.
			Selectable[] sels = GetComponentsInChildren<Selectable> (true);
			foreach (Selectable each in sels) {
				Debug.Log ("select found");
				each.interactable = false;
			}
		}
	}

	protected void UpdateTexts() {
		if (textsToUpdateQuantity == null)
			return;

		foreach (Text each in textsToUpdateQuantity) {
			each.text = model.quantityLeft.ToString ();
		}
	}

	public void DetachModel() {
		if (model == null)
			return;
		model.AtQuantityUpdate.RemoveListener (UpdateTexts);	
		model.AtDepletion.RemoveListener (AtDepletion);
		model = null;
	}


	void OnDestroy() {
		DetachModel ();
	}
}
