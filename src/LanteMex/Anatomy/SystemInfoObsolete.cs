/*
 * An addressable item with subsystem and part id lists and a render queue number for each
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class SystemInfoObsolete : AddressableItem
    {
        public List<string> _SubsystemIds;
        public List<string> _PartsIds;
        public int _RenderQueue;

        public SystemInfoObsolete(string id, string address) : base(id, address) 
        {
            // Uses a shared static counter: the first instance gets 3001, the next 3002, and so
            // on.
            _RenderQueue = s_renderQueueMax++;
        }

        public bool InfoIsEmpty()
        {
            // Returns true only when the list is null; an empty list counts as not empty.
            return _PartsIds == null;
        }

        static int s_renderQueueMax = 3001;
    }
}
