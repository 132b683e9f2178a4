/*
 * Shows or hides, as a group, the GameObjects carrying the listed dissolve mesh renderers by
 * toggling each one's active state.
 */
using LanteMex;
using LanteMex.Anatomy;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SliceDissolveVisuals: MonoBehaviour
{
   public List<MeshRenderer> _DissolveRenderers = new List<MeshRenderer>();

    public void SetVrGraphicActive( bool status)
    {
        foreach (var item in _DissolveRenderers)
        {
            item.gameObject.SetActive(status);
        }
    }
}
