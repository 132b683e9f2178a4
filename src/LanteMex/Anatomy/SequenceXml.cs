/*
 * Serialized form of a named sequence: its name and scene paths.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace LanteMex.Anatomy
{
    [SerializeField]
    public class SequenceXml
    {
        public string _Name;
        public List<string> _Scenes;
    }
}
