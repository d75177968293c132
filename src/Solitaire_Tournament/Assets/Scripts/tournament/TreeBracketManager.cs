using System;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace AlraVex
{
	/**
	 * Highlights a bracket set up (3 brackets - for you vs opponent) - all containing the set player
	 */
	public class TreeBracketManager : MHMonoBehaviour
	{
        /// <summary>
        /// Expects the avatar view to sit two levels below its player slot. Any failure, such as a
        /// missing parent, is logged instead of thrown.
        /// </summary>
        public void Hightlight(AvatarView avatarView, bool outBrackets = true)
		{
			try
			{
				var playerSlot = avatarView.gameObject.transform.parent.parent.gameObject;

				HightlightOne(playerSlot, outBrackets);
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}
		
		
		/// <summary>
		/// Bracket roles come from name substrings. Outgoing highlighting skips "_in" brackets,
		/// while incoming skips "_out" and "_vertical". This only turns highlights on, never off.
		/// </summary>
		private void HightlightOne(GameObject go, bool outBrackets = true)
		{
            TreeBracketViewModel[] brackets = go.GetComponentsInChildren<TreeBracketViewModel>();

			foreach (var bracket in brackets)
			{
				if (outBrackets)  // from game slot to the tournament slot
				{
					//do not highlight the in brackets
					if (bracket.gameObject.name.Contains("_in"))
					{
						continue;
					}
				}
				else // from tounrament to game
				{
					//dont highlight the ouput brackets
					if (bracket.gameObject.name.Contains("_out"))
					{
						continue; //skip out brackets
					}

                    if (bracket.gameObject.name.Contains("_vertical"))
                    {
                        continue;
                    }
				}
				
				bracket.SetHighlight(true);
			}
		}
	}
}
