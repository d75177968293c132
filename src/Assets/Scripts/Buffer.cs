using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/*
 * This is a dynamic queue which accaptes any capacity
 * If capacity is not defined it will not remove any item but instead add any new ones at the end
 * If capacity is defined and reached, then before adding a new item it removes the first one which is the oldest one (so its fifo)
 * */

public class Buffer<T> : Queue<T>
{
    #region Constructors
    //no limit
    public Buffer () : base()
    {
        this.maxCapacity = null;
    }
    //with limit
    public Buffer(int capacity) : base()
    {
        this.maxCapacity = capacity;
    }
    #endregion

    #region Properties
    //if its null means there is no limit
    private int? maxCapacity { get; set; }
    #endregion

    #region Methods
    public void Add(T newElement)
    {
        // With no limit maxCapacity is null and this comparison is always false, so nothing is
        // dropped. At the limit the oldest item is removed before the new one goes in.
        if (Count == maxCapacity)
        {
            Dequeue();
        }
        Enqueue(newElement);
    }

    public string GetAllAsString()
    {
        StringBuilder sb = new StringBuilder();
        // Newest first, each item prefixed by a bar: items added as 1, 2, 3 give "|3|2|1".
        foreach (T o in this.Reverse<T>())
        {
            sb.Append("|");
            sb.Append(o.ToString());
        }
        return sb.ToString();
    }
    #endregion
}
