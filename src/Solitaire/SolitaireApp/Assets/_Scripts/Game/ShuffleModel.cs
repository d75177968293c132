/*
 * Holds an integer value and a shuffle type that never change after construction. The bool
 * constructor can only yield FourK or EasyNo4K, so HardNo4K comes only from the constructor that
 * takes a ShuffleType. Is4K is true only for FourK.
 */
using UnityEngine;

using AlraVex;

public class ShuffleModel : Jalbelio.Base.MHObject
{
	public enum ShuffleType
	{
		FourK,
		EasyNo4K,
		HardNo4K
	}

	private int value;
	private ShuffleType type;

	public ShuffleModel (int value = 1, bool is4K = true)
	{
		this.value = value;
		this.type = is4K ? ShuffleType.FourK : ShuffleType.EasyNo4K;
	}

	public ShuffleModel (int value, ShuffleType type)
	{
		this.value = value;
		this.type = type;
	}

	public int GetValue ()
	{
		return value;
	}
    public ShuffleType GetShuffleType()
    {
        return type;
    }
    public bool Is4K()
    {
		return type == ShuffleType.FourK;
    }
	public override string ToString ()
	{
		return string.Format ("[ShuffleModel] {0} {1} ", type.ToString (), value.ToString());
	}


}
