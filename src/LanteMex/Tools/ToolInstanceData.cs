using System;
using LanteMex.Anatomy;

namespace LanteMex.Tools
{
    /// <summary>
    /// This class is used for unique data for each Tool Instance we have in each Module
    /// </summary>
    [Serializable]
    public class ToolInstanceData
    {
        public string _ID;
        /// <summary>
        /// New instances start visible. _ID stays null until a tool assigns it.
        /// </summary>
        public bool _ToolIsVisible = true;
    }
}
