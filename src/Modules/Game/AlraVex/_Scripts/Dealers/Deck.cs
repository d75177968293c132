/*
 * Generic card deck: Init fills a list with one T per suit and value, and ExtractItem deals from
 * the front.
 */
using Jalbelio.Base;
using AlraVex;
using System;
using System.Collections.Generic;

public class Deck<T> : MHObject where T : new()
{
  List<T> deckItems;

  public Deck()
  {
  }

      public void Init()
  {
    deckItems = new List<T>();

    if (deckItems != null)
    {
      foreach (CardValue value in Enum.GetValues(typeof(CardValue)))
      {
        foreach (CardSuit suit in Enum.GetValues(typeof(CardSuit)))
        {
          if (value == CardValue.NONE) continue;
          // T needs a constructor taking (CardSuit, CardValue); the new() constraint does not
          // ensure that, and Activator throws if it is missing.
          deckItems.Add((T)Activator.CreateInstance(typeof(T), new object[] { suit, value }));
        }
      }
    }
  }

  public List<T> GetItems()
  {
    return deckItems;
  }

      public void SetItems(List<T> newItems)
  {
    deckItems = newItems;
  }


  public int GetItemsCount()
  {
    return deckItems.Count;
  }

  public T ExtractItem()
  {
    // An empty deck returns default(T), which is null for reference types, instead of throwing.
    if (deckItems.Count > 0)
    {
      T item = deckItems[0];
      deckItems.RemoveAt(0);
      return item;
    }
    else
    {
      return default(T);
    }
  }
}
