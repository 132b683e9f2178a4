using System;
using UnityEngine;
using UnityEngine.UI;

namespace LanteMex.Tools
{
    /// <summary>
    /// One labelled slider row of the generic tools settings panel.
    /// </summary>
    [Serializable]
    public class SliderSettings
    {
        public GameObject _SliderSettingPanel;
        public Text _SliderSettingText;
        public Slider _SliderSettingSlider;
    }
}
