/*
 * Navigation node for the leaderboard win modal. It is always valid, attaches the "LeaderboardWin"
 * resource with a callback and does nothing on detach.
 */
using UnityEngine;
using Jalbelio.Leaderboard;
using Jalbelio.Events;

namespace Jalbelio.Navigation 
{
	public class LeaderboardWinNode : Node
	{
		
		public override bool IsValid(object args) 
		{
			return true;
		}
		
		public override void Attach(MHScreen screen, object args) 
		{
			AttachModalWithCallback(GetResourceSlug("LeaderboardWin"), screen);
		}
		
		public override void Deattach(MHScreen screen, object args) 
		{
			
		}
		
		public override string GetFeatureSlug()
		{
			return "LeaderboardWinModal";
		}
		
	}
}
