/*
 * A component holding string labels that decide which Slots it fits.
 */
using Jalbelio.Base;
using UnityEngine;

public class Insertable : MHMonoBehaviour
{
    public string[] labels;

    /// <summary>
    /// Delegates to Slot.Fits, which checks for a shared label.
    /// </summary>
    public bool Fits(Slot slot)
    {
        return slot.Fits(this);
    }

    public string[] GetLabels()
    {
        return labels;
    }

    public override string ToString()
    {
        string str = name + " labels : ";
        if (labels != null && labels.Length > 0)
        {
            foreach (string l in labels)
            {
                str = str + l + " ";
            }
        }
        return str;
    }
}
