/*
 * Base class for per-module tools managers. The lifecycle coroutines only yield one frame. Tool
 * lookups search the tools that _ToolData reports as available.
 */
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;

namespace LanteMex.Tools
{
    public class ToolsManagerDependencies
    {

    }

    public abstract class ToolsManager<T> : IFeatureWithDependencies<T> where T : ToolsManagerDependencies
    {
        #region Fields

        /// <summary>
        /// Must be assigned before GetTool or GetToolByType is called, since both read it without a
        /// null check.
        /// </summary>
        public ModuleToolData _ToolData;
        public bool _ToolBlocker;

        #endregion

        #region Feature Methods

        public virtual IEnumerator InitializeFeature(T dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield return null;
        }

        public virtual IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield return null;
        }

        #endregion

        #region Init Tools

        public abstract void ResetTools();

        #endregion
        /// <summary>
        /// The method's T hides the class's T. Matching is by exact runtime type, so a subclass of
        /// T is not found. A miss returns null.
        /// </summary>
        public virtual T GetTool<T>()
       where T : Tool
        {
            var tool = this._ToolData.GetAvailableTools().Find(x => (x.GetType() == typeof(T)));
            if (tool == null)
            {
                return default(T);
            }
            return tool as T;
        }

        public virtual Tool GetToolByType(ToolType type)
        {
            // Returns the first available tool whose ToolID equals type, or null if none matches.
            var tool = this._ToolData.GetAvailableTools().Find(x => (x.ToolID == type));
            if (tool == null)
            {
                return null;
            }
            return tool;
        }
    }    
}
