/*
 * Keeps the same tutorial progress logic but stores values in a dictionary owned by the instance,
 * so nothing persists beyond that object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Jalbelio.Framework.FTUE
{
    public class FtueStorageDefaultMobileMemory : FtueStorageDefaultMobile
    {
        /// <summary>
        /// Set by a field initializer, which runs before the base constructor, so the overridden
        /// loads called from it already work; a fresh instance reads every key as absent, giving
        /// step 1.
        /// </summary>
        protected Dictionary<string, int> memoryLane = new Dictionary<string, int>(4);

        public FtueStorageDefaultMobileMemory() : base() { }
        

        //The memory lane is separated so it can be easily overriden
        protected override void StorageSave(string key, int value)
        {
            this.memoryLane[key] = value;
        }
        
        protected override int StorageLoad(string key, int defaultValue)
        {
            if (memoryLane.ContainsKey(key))
            {
                return memoryLane[key];
            }
            return defaultValue;
        }
        
        protected override bool StorageHas(string key)
        {
            return this.memoryLane.ContainsKey(key);
        }
        
        protected override void StorageDelete(string key)
        {
            this.memoryLane.Remove(key);
        }
    }
}
