/*
 * Shows the selected part's definition text in the part tools panel. DisplayDefinition opens or
 * closes the definition scroll view and notifies PartToolsUIManager. On open, it fills the text
 * from AnatomyDataManager.Instance._SelectedDataTextInfo. Both IFeature coroutines finish
 * immediately without doing anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class Definition: IFeature
    {
        public void DisplayDefinition(bool value)
        {
            if (value)
            {
                // The view is activated before the text is filled, so that DisplayDefinitionText
                // can switch it back off when there is no text. UpdatePartToolsUIOnOpen has still
                // been called in that case.
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._DefinitionScrollView.SetActive(true);
                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnOpen("Definition");
                DisplayDefinitionText();
            }
            else
            {
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._DefinitionScrollView.SetActive(false);
                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnClose();
            }

        }

        public void DisplayDefinitionText()
        {
            // Null or empty text clears the label and hides the view, rather than showing an empty
            // panel.
            if (string.IsNullOrEmpty(AnatomyDataManager.Instance._SelectedDataTextInfo))
            {
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._DefinitionText.text = null;
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._DefinitionScrollView.SetActive(false);
                return;
            }
            ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._DefinitionText.text =
                AnatomyDataManager.Instance._SelectedDataTextInfo;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield break;
        }

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield break;
        }
    }
}
