/*
 * Plain data that pairs an action identifier string with a float time.
 */
using UnityEngine;

namespace LanteMex.DevelopmentTools {
    public class ActionThumbnailTime
    {
        public string _ActionID;
        public float _Time;
    }
}
