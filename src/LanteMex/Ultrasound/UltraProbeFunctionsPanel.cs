/*
 * Panel holding references to the probe-function buttons container, the save and load button
 * rects, the probe object and a prefab for probe-position buttons. Its static Instance can be set
 * only inside this class.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace LanteMex.Ultrasound
{
    public class UltraProbeFunctionsPanel : PanelBase
    {
        public Transform ProbeFuncsBtnsHolder;

        //Funkcje buttonu SAVE
        public RectTransform SaveBtnRect;

        //Funkcje buttonu LOAD
        public RectTransform LoadBtnRect;

        public GameObject ProbeObj;
        
        public GameObject ProbePosBtnPrefab;

        public static UltraProbeFunctionsPanel Instance { get; private set; }

    }
}
