using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>
/// Sits on the topographic panel's Lines holder, above the guide lines drawn from the toggles to
/// the model.
/// </summary>
public class SetTargetObjects : MonoBehaviour
{
    /// <summary>
    /// Hides every guide line under this holder, the inactive ones included.
    /// </summary>
    public void SetLineRenderersInActive()
    {
        foreach (UILineRenderer line in GetComponentsInChildren<UILineRenderer>(true))
        {
            line.gameObject.SetActive(false);
        }
    }
}
