// Stand-in for UnityEngine.UI.Extensions.UILineRenderer (Unity UI Extensions): a UI line kept as its points and thickness; nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField]
        private Vector2[] m_points = new Vector2[0];
        [SerializeField]
        private float lineThickness = 2f;

        public Vector2[] Points
        {
            get { return m_points; }
            set { m_points = value; }
        }

        public float LineThickness
        {
            get { return lineThickness; }
            set { lineThickness = value; }
        }
    }
}
