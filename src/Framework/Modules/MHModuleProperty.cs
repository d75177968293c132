using System;
using Jalbelio.ResourceLoading;
using Jalbelio.SplitTests;
using UnityEngine;


namespace Jalbelio.Framework.Modules
{
	[Serializable]
	 public class MHModuleProperty : SplitTestResource
    {
        /// <summary>
        /// Developer data. not displayed anywhere, just to know what it is.
        /// In future can be used to log some warning if a property is not tagged?
        /// </summary>
        [SerializeField]
        protected string Description;

	    public MHModuleProperty(string key, string value) : base(key, value)
	    {
	    }

		/// <summary>
		/// Non-string values are stored as ToString text. A bool becomes "True" or "False", and a
		/// float follows the current culture.
		/// </summary>
		public MHModuleProperty(string key, int value) : base(key, value.ToString())
		{
		}

		public MHModuleProperty(string key, bool value) : base(key, value.ToString())
		{
		}

		public MHModuleProperty(string key, float value) : base(key, value.ToString())
		{
		}

	    /// <summary>
	    /// Clears IsDefaultValue so the value is marked as overwritten.
	    /// </summary>
	    public void OverwriteValue(string newValue)
        {
            Value = newValue;
            IsDefaultValue = false;
        }
	}
}
