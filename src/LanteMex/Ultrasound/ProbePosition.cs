/*
 * Holds an ID, a name and a Vector3 position for one probe placement.
 */
namespace LanteMex.Ultrasound
{
    using UnityEngine;
    public class ProbePosition
	{
		[SerializeField]
		public string PosID;
		[SerializeField]
		public string Name;
		[SerializeField]
		public Vector3 Position;
	}
}
