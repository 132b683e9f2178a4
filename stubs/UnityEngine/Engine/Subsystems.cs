// Stand-in for Unity's subsystems (UnityEngine.SubsystemManager):
// no XR provider is loaded, so no subsystem is running and GetSubsystems finds none.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class SubsystemManager
    {
        public static void GetSubsystems<T>(List<T> subsystems)
        {
            subsystems.Clear();
        }
    }
}
