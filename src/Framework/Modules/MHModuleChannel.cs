using Jalbelio.Events;
using UnityEngine;


namespace Jalbelio.Framework.Modules
{
	/// <summary>
	/// Module channel. The events handled from this class refer to the Module system, usually to help something
	/// handle Module data the right way. For receiving MHModuleProperties inside of a bundle use StickyChannel -> MHModuleProperties instead
	/// </summary>
	public class MHModuleChannel : GameEvent
	{
		public class GetModuleManager : MHModuleChannel {

			protected IMHModuleManager moduleManager;

			public IMHModuleManager ModuleManager
			{ 
				get
				{
					return moduleManager;
				}
				set
				{
					// Exactly one provider may answer. A second assignment on the same event
					// throws, so only one manager may listen at a time.
					if (moduleManager != null)
					{
						throw new UnityException("GetModuleManager two providers answered the same event");
					}

					moduleManager = value;
				}
			}
		}

	}
}
