using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Navigation
{
	internal class NavObject
	{
		public MHScreen navScreen; //the current screen being run by the nav panel

		public MHScreen[] queue;
		/// <summary>
		/// -1 means no position in the queue has been reached yet.
		/// </summary>
		public int queueIndex = -1; //navigation position in the queue

		public Dictionary<object, object> queueData = new Dictionary<object, object>();
	}
}
