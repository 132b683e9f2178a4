/*
 * Groups regional parts under one subsystem id. The gender comes from the id's fourth character,
 * as in RegionalPart: 'M' for male, 'F' for female, anything else shared.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Anatomy
{
    //Use for storing SubSystems by Id for RegionalPart
    public class RegionalSubSystemPart
    {
        public string _Id; //Subsystem ID
        public Vector3 _Position;
        public List<string> _PartIds = new List<string>();
        public string _SystemID;
        public Gender _Gender;

        public RegionalSubSystemPart(string id, Vector3 position)
        {
            _Id = id;
            _Position = position;
            if(id[3].Equals('M')) { _Gender = Gender.MALE; }
            else if(id[3].Equals('F')) { _Gender = Gender.FEMALE; }
            else { _Gender = Gender.SHARED; }
        }

        /// <summary>
        /// Each call appends the part id without checking for duplicates and overwrites the system
        /// id, so the last part assigned decides it.
        /// </summary>
        public void AssignSystemAndPart(RegionalPart regionalPart)
        {
            _SystemID = regionalPart._SystemID;
            _PartIds.Add(regionalPart._Id);
        }

        /// <summary>
        /// Every id is followed by ", ", so parts a and b print as "Parts: [a, b, ]".
        /// </summary>
        public override string ToString()
        {
            string ids = "";
            foreach (string partId in _PartIds)
            {
                ids += partId;
                ids += ", ";
            }
            return $"ID: {_Id}, Gender: {_Gender}, System: {_SystemID}, Parts: [{ids}]";
        }
    }
}
