/*
 * Holds one Action<string> callback, OnScreenshotComplete, set through the constructor.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace LanteMex.Tools
{
    public class ScreenshotDependencies
    {
        public Action<string> OnScreenshotComplete;
        public ScreenshotDependencies(Action<string> onScreenshotComplete)
        {
            OnScreenshotComplete = onScreenshotComplete;
        }
    }
}
