// Stand-in for the TreeDiagramAndTreeList asset: nothing drawn; the diagram's layers and items are kept as data.
// DeleteAndCacheDiagramItem/SelectDiagramMode (project additions for its model modes) hide and show the items.
// An item's pick (a click on it, or OnSelect) hands its id to the project's diagram UI manager, which shows the item's
// title and description in the primary and secondary languages; the manager is the project's own code, reached by name.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TreeDiagramAndTreeList
{
    public class DiagramManager : MonoBehaviour
    {
        public static DiagramManager s_Instance;
        public static List<TreeDiagramLayer> s_Series = new List<TreeDiagramLayer>();

        static DiagramManager() => UnityPlayer.Resetting += s_Series.Clear;

        public TreeDiagram treeDiagram = new TreeDiagram();

        void Awake()
        {
            s_Instance = this;
        }

        public void InitializeDiagram()
        {
            s_Series.Clear();
            s_Series.AddRange(treeDiagram.layerList);
        }

        public void SelectDiagramMode(Action onComplete)
        {
            SetItemsActive(true);
            onComplete?.Invoke();
        }

        public void DeleteAndCacheDiagramItem() => SetItemsActive(false);

        void SetItemsActive(bool active)
        {
            foreach (var layer in treeDiagram.layerList)
            {
                foreach (var item in layer.itemList)
                {
                    if (item) item.gameObject.SetActive(active);
                }
            }
        }
    }

    [Serializable]
    public class TreeDiagram
    {
        public List<TreeDiagramLayer> layerList = new List<TreeDiagramLayer>();

        public void OnExpendItem(TreeDiagramItem item) => item.isExpanded = !item.isExpanded;
    }

    [Serializable]
    public class TreeDiagramLayer
    {
        public List<TreeDiagramItem> itemList = new List<TreeDiagramItem>();
    }

    public class TreeDiagramItem : MonoBehaviour, IPointerClickHandler
    {
        public string id;
        public Text nameText;
        public GameObject front;
        public GameObject rear;
        public Image _BorderImage;
        public Color backgroundPressed;
        public bool isExpanded;

        public void OnPointerClick(PointerEventData eventData) => OnSelect();

        public void OnSelect()
        {
            Type manager = StandInAssets.FindType("LanteMex.Anatomy.TreeDiagramUIManager");
            object instance = manager.GetProperty("Instance").GetValue(null);
            manager.GetField("id").SetValue(instance, id);
            manager.GetMethod("SetPrimaryLanguage").Invoke(instance, null);
            manager.GetMethod("SetSecondaryLanguage").Invoke(instance, null);
        }
    }
}
