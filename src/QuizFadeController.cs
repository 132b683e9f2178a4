/*
 * Fades quiz model parts so that only the current selection stays opaque. FadeOther reads the
 * single or multiple selection from QuizSelectionController and fades or unfades each spawned part
 * in turn. FadeInQuiz and UnFadeQuiz set the part's faded flag and pass the same alpha pair in
 * opposite orders to the inherited FadeGameObject for the part and its sub-parts.
 */
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using System.Collections;
using System.Collections.Generic;


public class QuizFadeController : FadeController
{
    public IEnumerator FadeOther()
    {
        // Iterates over a copy of the keys, not the live key collection.
        List<string> allKeys = new List<string>(QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.Keys);
        foreach (string id in allKeys)
        {
            // In single mode only selectionid stays unfaded; in multi mode every id in
            // _Multiselectionids does.
            if (!QuizSelectionController._isMultiSelectionEnabled)
            {
                if (id != QuizSelectionController.selectionid)
                {
                    Fade(id);
                }
                else if (id == QuizSelectionController.selectionid)
                {
                   UnFade(id);
                }            
            }
            else
            {
                if (!QuizModuleManager.Instance._QuizSelectionController._Multiselectionids.Contains(id))
                {
                    Fade(id);
                }
                else
                {
                    UnFade(id);
                }
            }                       
        }
        yield return null;
    }
   /// <summary>
   /// Ids without a spawned part are ignored apart from a log line.
   /// </summary>
   public void Fade(string id)
    {
        if (QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.ContainsKey(id))
        {
            FadeInQuiz(id);
            Tester.PrintString("included", "white");
        }
        else
        {
            Tester.PrintString("not included", "white");
        }
    }
    public void UnFade(string id)
    {
        if (QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.ContainsKey(id))
            UnFadeQuiz(id);
    }
    /// <summary>
    /// Resets every spawned part's state and passes its id with true to the inherited FadeInPart.
    /// </summary>
    public void ResetSpawnedParts()
    {
        foreach (var partstate in QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.Values)
        {
            partstate.ResetPartState();
            FadeInPart(partstate._PartStateData._Id, true);
        }
    }

    public void FadeInQuiz(string partId)
    {
        QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[partId]._PartStateData._IsFaded = true;

        // Passes the part's own _FadeAlphaValue and then _fadeAlpha, with the material named in
        // the part info.
        FadeGameObject(AnatomyDataManager.Instance._SpawnedParts[partId]._PartGameObject,
            AnatomyDataManager.Instance._PartInfos[partId]._FadeAlphaValue, _fadeAlpha,
            _sharedMaterials[AnatomyDataManager.Instance._PartInfos[partId]._MaterialName], null);

        // Sub-parts use the parent part's alpha but look up their own material by the first nine
        // characters of their object name; a shorter name throws.
        foreach (var subpart in AnatomyDataManager.Instance._SpawnedParts[partId]._SubPartsGameObjects)
        {
            FadeGameObject(subpart,
                AnatomyDataManager.Instance._PartInfos[partId]._FadeAlphaValue, _fadeAlpha,
                _sharedMaterials[AnatomyDataManager.Instance._SubPartInfos[subpart.name.Substring(0, 9)]._MaterialName], null);
        }
    }

    public void UnFadeQuiz(string partId)
    {
        QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[partId]._PartStateData._IsFaded = false;

        // Same call as FadeInQuiz with the two alpha values swapped.
        FadeGameObject(AnatomyDataManager.Instance._SpawnedParts[partId]._PartGameObject,
            _fadeAlpha, AnatomyDataManager.Instance._PartInfos[partId]._FadeAlphaValue,
            _sharedMaterials[AnatomyDataManager.Instance._PartInfos[partId]._MaterialName], null);

        foreach (var subpart in AnatomyDataManager.Instance._SpawnedParts[partId]._SubPartsGameObjects)
        {
            FadeGameObject(subpart,
                _fadeAlpha, AnatomyDataManager.Instance._PartInfos[partId]._FadeAlphaValue,
                _sharedMaterials[AnatomyDataManager.Instance._SubPartInfos[subpart.name.Substring(0, 9)]._MaterialName], null);
        }
    }
}
