/*
 * Fades anatomy parts in or out by id: either the current selection, or every spawned part outside
 * the selection. Both methods read the selection state at the moment they are called. When
 * multi-selection is enabled they use the selected id collection; otherwise they use the single
 * selected id. FadeOutPart and FadeInPart come from the FadeController base, and every fade-in
 * passes true as its second argument.
 */
using UnityEngine;
using LanteMex;
using LanteMex.Anatomy;
public class AnatomyFadeController : FadeController
{
    /// <summary>
    /// True fades the selected parts out and returns early. False fades the same parts back in.
    /// </summary>
    public void Fade(bool value)
    {
        if (value)
        {
            if (SelectionController.s_MultiSelectionEnabled)
            {
                foreach (string id in PartToolsManager.s_SelectionController._SelectedPartsIds)
                {
                    FadeOutPart(id);
                }
            }
            else
            {
                FadeOutPart(PartToolsManager.s_SelectionController._SelectedPartId);
            }
            return;
        }


        if (SelectionController.s_MultiSelectionEnabled)
        {
            foreach (string id in PartToolsManager.s_SelectionController._SelectedPartsIds)
            {
                FadeInPart(id, true);
            }
        }
        else
        {
            FadeInPart(PartToolsManager.s_SelectionController._SelectedPartId, true);
        }
    }

    /// <summary>
    /// Works on the complement of the selection, meaning every spawned-part key that is not
    /// selected. Example: with parts A, B and C spawned and only B selected, true fades A and C out
    /// and leaves B alone, and false fades A and C back in.
    /// </summary>
    public void FadeOther(bool value)
    {
        if (value)
        {
            if (SelectionController.s_MultiSelectionEnabled)
            {
                foreach (string id in AnatomyDataManager.Instance._SpawnedParts.Keys)
                {
                    if (!PartToolsManager.s_SelectionController._SelectedPartsIds.Contains(id))
                    {
                        FadeOutPart(id);
                    }
                }
            }
            else
            {
                foreach (string id in AnatomyDataManager.Instance._SpawnedParts.Keys)
                {
                    if (id != PartToolsManager.s_SelectionController._SelectedPartId)
                    {
                        FadeOutPart(id);
                    }
                }
            }
        }
        else
        {
            if (SelectionController.s_MultiSelectionEnabled)
            {
                foreach (string id in AnatomyDataManager.Instance._SpawnedParts.Keys)
                {
                    if (!PartToolsManager.s_SelectionController._SelectedPartsIds.Contains(id))
                    {
                        FadeInPart(id, true);
                    }
                }
            }
            else
            {
                foreach (string id in AnatomyDataManager.Instance._SpawnedParts.Keys)
                {
                    if (id != PartToolsManager.s_SelectionController._SelectedPartId)
                    {
                        FadeInPart(id, true);
                    }
                }
            }
        }
    }
}
