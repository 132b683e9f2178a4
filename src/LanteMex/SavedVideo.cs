using System;
using UnityEngine;

namespace LanteMex
{
    //Class use to store local copy of pretrieved video
    [System.Serializable]
    public class SavedVideo
    {
        #region Dimension

        /// <summary>
        /// Entire video lives in memory as one Unity-serialized byte array.
        /// </summary>
        [SerializeField]
        public byte[] _Video;

        #endregion
    }
}
