using System;
using System.Collections.Generic;

/// <summary>
/// An enum-like class: each constant is a static readonly instance of TSelf with a value and a name.
/// All lists the constants in declaration order; Parse finds one by name (ignoring case), or null.
/// Two constants are equal when their type, value and name are the same (so two constants that share a
/// value stay apart, and a deserialized copy equals its constant).
/// </summary>
[Serializable]
public abstract class EnumBase<TSelf, TValue> where TSelf : EnumBase<TSelf, TValue>
{
	private static readonly List<TSelf> all = new List<TSelf>();

	public TValue Value;
	public string Name;

	protected EnumBase()
	{
	}

	protected EnumBase(TValue value, string name)
	{
		Value = value;
		Name = name;
		all.Add((TSelf)this);
	}

	public static IEnumerable<TSelf> All
	{
		get
		{
			// The constants are registered by TSelf's static initializer; make sure it has run.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TSelf).TypeHandle);
			return all.AsReadOnly();
		}
	}

	public static TSelf Parse(string name)
	{
		if (name == null)
		{
			return null;
		}
		foreach (TSelf item in All)
		{
			if (string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
			{
				return item;
			}
		}
		return null;
	}

	public override string ToString()
	{
		return Name;
	}

	public override bool Equals(object obj)
	{
		EnumBase<TSelf, TValue> other = obj as EnumBase<TSelf, TValue>;
		return !ReferenceEquals(other, null)
			&& other.GetType() == GetType()
			&& EqualityComparer<TValue>.Default.Equals(Value, other.Value)
			&& Name == other.Name;
	}

	public override int GetHashCode()
	{
		return EqualityComparer<TValue>.Default.GetHashCode(Value) ^ (Name == null ? 0 : Name.GetHashCode());
	}

	public static bool operator ==(EnumBase<TSelf, TValue> a, EnumBase<TSelf, TValue> b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
		{
			return false;
		}
		return a.Equals(b);
	}

	public static bool operator !=(EnumBase<TSelf, TValue> a, EnumBase<TSelf, TValue> b)
	{
		return !(a == b);
	}
}
