/*
 * Serializable record holding a UI Toggle, a status flag, and string ids for toggle and panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PelteNix.Anatomy
{
    [Serializable]
    public class TopographicCacheToggle
    {
        public string _ToggleId;
        public string _PanelId;


        public Toggle _Toggle;
        public bool _Status;
    }
}
