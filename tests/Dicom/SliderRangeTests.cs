/*
 * Builds a SliderRange in code, with a 200-wide Handles rect holding 10-wide Min and Max handles
 * at 0.25 and 0.75. It feeds the slider left-button events at chosen x positions to check that a
 * dragged handle stops at the other one and that a press past a handle moves that handle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Program.Tests.Dicom
{
    // The two-handle slider of the tissue window (0..1 = HU -1024..3071), dragged as the pointer does it.
    public class SliderRangeTests : PlayerTest
    {
        private static RectTransform Rect(string name, Transform parent, float width)
        {
            RectTransform rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.sizeDelta = new Vector2(width, 20);
            return rect;
        }

        /// <summary>
        /// At reads EventSystem.current, so the test creates the EventSystem object before its
        /// first event.
        /// </summary>
        private static PointerEventData At(float x) =>
            new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = new Vector2(x, 0) };

        [Fact]
        public void AHandleDraggedPastTheOtherStopsAtItAndAPressBeyondAHandleMovesThatHandle()
        {
            new GameObject("EventSystem", typeof(EventSystem));
            SliderRange window = new GameObject("TissueFilter", typeof(RectTransform)).AddComponent<SliderRange>();
            RectTransform handles = Rect("Handles", window.transform, 200);
            window.handleMaxRect = Rect("Max", handles, 10);
            window.handleRect = Rect("Min", handles, 10);
            window.value = 0.25f;
            window.valueMax = 0.75f;
            float lastMax = -1;
            // The value stays -1 if onValueMaxChanged never fires.
            window.onValueMaxChanged.AddListener(v => lastMax = v);

            // A press at -50 takes the min handle; dragging it to 60, past the max, leaves it at
            // 0.75.
            window.OnPointerDown(At(-50));
            window.OnDrag(At(60));
            Assert.Equal(0.75f, window.value, 4);

            window.OnPointerDown(At(90));
            Assert.Equal(0.95f, window.valueMax, 4);
            Assert.Equal(0.95f, lastMax, 4);
            window.OnDrag(At(-80));
            Assert.Equal(0.75f, window.valueMax, 4);
        }
    }
}
