// Stand-in for Unity's UnityEngine.UI layout components (UI package): LayoutElement, the layout groups, ContentSizeFitter, AspectRatioFitter,
// CanvasScaler and LayoutRebuilder. Their values are kept; no automatic layout pass runs, a ContentSizeFitter sizes its rect when asked.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField]
        private bool m_IgnoreLayout;
        [SerializeField]
        private float m_MinWidth = -1f;
        [SerializeField]
        private float m_MinHeight = -1f;
        [SerializeField]
        private float m_PreferredWidth = -1f;
        [SerializeField]
        private float m_PreferredHeight = -1f;

        public virtual bool ignoreLayout
        {
            get { return m_IgnoreLayout; }
            set { m_IgnoreLayout = value; }
        }

        public virtual float minWidth
        {
            get { return m_MinWidth; }
            set { m_MinWidth = value; }
        }

        public virtual float minHeight
        {
            get { return m_MinHeight; }
            set { m_MinHeight = value; }
        }

        public virtual float preferredWidth
        {
            get { return m_PreferredWidth; }
            set { m_PreferredWidth = value; }
        }

        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { m_PreferredHeight = value; }
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField]
        protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        protected float m_Spacing;
        [SerializeField]
        protected bool m_ChildControlWidth = true;
        [SerializeField]
        protected bool m_ChildControlHeight = true;
        [SerializeField]
        protected bool m_ReverseArrangement;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        public bool childControlWidth
        {
            get { return m_ChildControlWidth; }
            set { m_ChildControlWidth = value; }
        }

        public bool childControlHeight
        {
            get { return m_ChildControlHeight; }
            set { m_ChildControlHeight = value; }
        }

        public bool reverseArrangement
        {
            get { return m_ReverseArrangement; }
            set { m_ReverseArrangement = value; }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField]
        protected Vector2 m_CellSize = new Vector2(100f, 100f);

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField]
        protected FitMode m_HorizontalFit;
        [SerializeField]
        protected FitMode m_VerticalFit;

        public FitMode verticalFit
        {
            get { return m_VerticalFit; }
            set { m_VerticalFit = value; }
        }

        public virtual void SetLayoutHorizontal()
        {
            Fit(RectTransform.Axis.Horizontal, m_HorizontalFit);
        }

        public virtual void SetLayoutVertical()
        {
            Fit(RectTransform.Axis.Vertical, m_VerticalFit);
        }

        // The size comes from a LayoutElement's value when set, else from the text the object shows
        // (its Text, or its InputField's text plus the field's margins around it).
        private void Fit(RectTransform.Axis axis, FitMode mode)
        {
            RectTransform rt = transform as RectTransform;
            if (mode == FitMode.Unconstrained || rt == null)
            {
                return;
            }
            bool horizontal = axis == RectTransform.Axis.Horizontal;
            LayoutElement element = GetComponent<LayoutElement>();
            float size = -1f;
            if (element != null && !element.ignoreLayout)
            {
                size = mode == FitMode.MinSize
                    ? (horizontal ? element.minWidth : element.minHeight)
                    : (horizontal ? element.preferredWidth : element.preferredHeight);
            }
            if (size < 0f && mode == FitMode.PreferredSize)
            {
                Text text = GetComponent<Text>();
                float margin = 0f;
                InputField input = text == null ? GetComponent<InputField>() : null;
                if (input != null && input.textComponent != null)
                {
                    text = input.textComponent;
                    Rect outer = rt.rect;
                    Rect inner = text.rectTransform.rect;
                    margin = horizontal ? outer.width - inner.width : outer.height - inner.height;
                }
                if (text != null)
                {
                    size = (horizontal ? text.preferredWidth : text.preferredHeight) + margin;
                }
            }
            // Without a value the rect is left as it is here; Unity's fitter asks every layout
            // element on the object and sizes the rect to 0 when none gives a size.
            if (size >= 0f)
            {
                rt.SetSizeWithCurrentAnchors(axis, size);
            }
        }
    }

    /// <summary>
    /// Setting the mode or ratio only stores it here; Unity's fitter resizes its rect to match
    /// them.
    /// </summary>
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        [SerializeField]
        private AspectMode m_AspectMode;
        [SerializeField]
        private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set { m_AspectMode = value; }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; }
        }
    }

    /// <summary>
    /// Unity applies this factor to the Canvas on the same object; this stub only stores it, with
    /// the same 0.01 floor.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField]
        protected float m_ScaleFactor = 1f;
        [SerializeField]
        protected float m_ReferencePixelsPerUnit = 100f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Mathf.Max(0.01f, value); }
        }

        public float referencePixelsPerUnit
        {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }
    }

    public static class LayoutRebuilder
    {
        // No automatic layout pass runs in the stand-in.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
