/*
 * A located part whose system id, subsystem id and gender all come from its address during
 * construction.
 */
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class RegionalPart : AddressableItem
    {
        public Vector3 _Position;
        public Vector3 _EulerAngles;
        public Vector3 _Scale;
        public string _SubSystemID;
        public string _SystemID;
        public Gender _Gender;

        /// <summary>
        /// For example, "A/B/CDEMxy/p" gives system "B" and subsystem "CDEMx", the first five
        /// characters of the second-to-last segment. Its fourth character 'M' gives MALE, 'F' would
        /// give FEMALE, and anything else gives SHARED. The address needs at least three segments,
        /// and the second-to-last segment needs at least five characters.
        /// </summary>
        public RegionalPart(string id, string address, Vector3 positon, Vector3 eulerAngles) : base(id, address)
        {
            _Position = positon;
            _EulerAngles = eulerAngles;
            string[] array = address.Split(new char[]{'/'});
            _SubSystemID = array[array.Length-2].Substring(0,5);
            _SystemID = array[array.Length-3];
            if(_SubSystemID[3].Equals('M')) { _Gender = Gender.MALE; }
            else if(_SubSystemID[3].Equals('F')) { _Gender = Gender.FEMALE; }
            else { _Gender = Gender.SHARED; }
        }
    }
}
