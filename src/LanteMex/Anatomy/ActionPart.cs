/*
 * Extends the id-and-address item with a root bone, a bone array, a position and Euler angles. The
 * shorter constructor leaves the bones null and both vectors at zero.
 */
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class ActionPart : AddressableItem
    {
        public Transform _rootBone;
        public Transform[] _bones;
        public Vector3 _Position;
        public Vector3 _EulerAngles;

        public ActionPart(string id, string address) : base(id, address) { }

        public ActionPart(string id, string address, Transform rootBone, Transform[] bones) : base(id, address)
        {
            _rootBone = rootBone;
            _bones = bones;
        }
    }
}
