/*
 * Returns a new window id on each call, counting up from 0.
 */
using UnityEngine;

namespace UnityVolumeRendering
{
    public class WindowGUID
    {
        static int windowID = 0;
        public static int GetUniqueWindowID()
        {
            return windowID++;
        }
    }
}
