/*
 * Holds one named, weighted set of tower colors, which brushes read through GetByPalette using a
 * ColorPallete value. The slug setter and every color setter call the inherited RejectChange
 * before assigning. The weight setter does not, so TowerManagerOffice can write split-test weights
 * straight through SetWeight. The slug also forms the split-test key for that weight.
 */
using UnityEngine;
using System;

[Serializable]
public class TowerColorPalette: ConfigBase, IWeight {

	[SerializeField]
	protected string slug = "unnamed_palette";

	[SerializeField]
	protected int weight = 100;

	[SerializeField]
	protected Color stair = Color.white;

	[SerializeField]
	protected Color backLight = Color.white;

	[SerializeField]
	protected Color backDark = Color.white;
	
	[SerializeField]
	protected Color backBottom = Color.white;

	[SerializeField]
	protected Color c1 = Color.white;

	[SerializeField]
	protected Color c2 = Color.white;

	public string Slug { 
		get { 
			return slug; 
		} 
		set { 
			RejectChange();
			// The value is trimmed before storing, so assigning null throws here.
			slug = value.Trim(); 
		}
	}

	public int Weight { 
		get { 
			return weight; 
		} 
		set { 
			weight = value; 
		} 
	}

	public Color Stair { 
		get { 
			return stair; 
		} 
		set { 
			RejectChange();
			stair = value;
		} 
	}

	public Color BackLight { 
		get { 
			return backLight; 
		} 
		set { 
			RejectChange();
			backLight = value;
		} 
	}

	public Color BackDark { 
		get { 
			return backDark; 
		} 
		set { 
			RejectChange();
			backDark = value;
		} 
	}

	public Color BackBottom { 
		get { 
			return backBottom; 
		} 
		set { 
			RejectChange();
			backBottom = value;
		} 
	}

	public Color C1 { 
		get { 
			return c1; 
		} 
		set { 
			RejectChange();
			c1 = value;
		} 
	}

	public Color C2 { 
		get { 
			return c2; 
		} 
		set { 
			RejectChange();
			c2 = value;
		} 
	}

	public Color GetByPalette(Jalbelio.Tower.ColorPallete type) {
		Color ret = Color.white;
		switch(type) {
			case Jalbelio.Tower.ColorPallete.Stair:
				ret = Stair;
				break;
			case Jalbelio.Tower.ColorPallete.BackBottom:
				ret = BackBottom;
				break;
			case Jalbelio.Tower.ColorPallete.BackDark:
				ret = BackDark;
				break;
			case Jalbelio.Tower.ColorPallete.BackLight:
				ret = BackLight;
				break;
			case Jalbelio.Tower.ColorPallete.C1:
				ret = C1;
				break;
			case Jalbelio.Tower.ColorPallete.C2:
				ret = C2;
				break;
			// An unmapped ColorPallete value logs an error and falls back to white instead of
			// throwing.
			default:
				Debug.LogError("Color "+ type +" not implemented in TowerColorPallette");
				break;
		}
		return ret;
	}
	
	public int GetWeight() {
		return Weight;
	}

	public void SetWeight(int newValue) {
		Weight = newValue;
	}

	//Split Tests
	public string GetSplitTestResourceNameWeight() {
		// Example: slug "Night " gives "tower_night". TowerManagerOffice checks the split-test
		// data for this key to override the weight.
		return "tower_" + Slug.ToLower().Trim();
	}
}
