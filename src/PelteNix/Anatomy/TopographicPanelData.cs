/*
 * Serializable bundle of scene references for one topographic panel: the panel object, its header,
 * title and toggle layout, a line renderer transform, and its toggles' ids and GameObjects. It
 * only holds data; nothing here fills or reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PelteNix.Anatomy
{

    [Serializable]
    public class TopographicPanelData
    {
        public List<string> _ToggleListIds = new List<string>();
        public Transform _TransformToggleHolder;
        public GameObject _panel;
        public Transform _LineRenderer;
        public RectTransform _headerTextRectTransform;
        public GameObject _topographicTitle;
        public Image _topographicHeader;
        public RectTransform _topographicToggleRect;

        public List<GameObject> Toggles = new List<GameObject>();
    }
}
