/*
 * Runs the 3D scene for one exam question. LoadSceneData loads the question's saved scene, spawns
 * its parts and feature maps, and places the model holder and camera. AssignPartSelectionScript
 * hooks the selection events on each part it is given. Hide and Back hide and restore the selected
 * part, and ApplyAnswer records the selection as the answer. Initialize must run first, because
 * every other method uses the managers it stores. The currently selected part is read from the
 * static QuizSelectablePart.S_SelectedPart, and hidden ids pile up in _cachedParts, which each
 * scene load and Destroy empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LanteMex;
using LanteMex.Anatomy;

public class ExamVerseAppQuestionController
{
    /// <summary>
    /// Ids hidden through Hide, in the order they were hidden. Back restores the last one, and
    /// hiding the same part twice adds its id twice.
    /// </summary>
    private List<string> _cachedParts = new List<string>();

    private PivotController _pivotController;
    private AnatomyDataManager _anatomyDataManager;
    private RegionalManager _regionalManager;
    private FeatureMappingManager _featureMappingManager;
    private ExamVerseUIController _examUIController;
    private AppQuestionData _currentQuestionData;
    private Transform _modelHolder;
    private bool _isVR;

    /// <summary>
    /// Only stores the references and flag, then yields for one frame.
    /// </summary>
    public IEnumerator Initialize(AnatomyDataManager anatomyDataManager, RegionalManager regionalManager, FeatureMappingManager featureMappingManager, PivotController pivotController, ExamVerseUIController examUIController, Transform modelHolder, bool isVR)
    {
        _anatomyDataManager = anatomyDataManager;
        _regionalManager = regionalManager;
        _pivotController = pivotController;        
        _examUIController = examUIController;
        _modelHolder = modelHolder;
        _featureMappingManager = featureMappingManager;
        _isVR = isVR;
        yield return null;
    }
    
    public IEnumerator Destroy()
    {
        _cachedParts.Clear();
        _anatomyDataManager = null;
        _regionalManager = null;
        _featureMappingManager = null;
        _examUIController = null;
        _pivotController = null;
        yield return null;
    }

    public void LoadSceneData(AppQuestionData questionData, Action onComplete)
    {
        // The hidden list belongs to the previous scene, so it is emptied before the new
        // question's parts are cached.
        _cachedParts.Clear();
        SceneXML sceneData = null;
        // Deselects the previous answer while the old spawned parts are still registered under
        // their ids.
        ResetSelection();
        _currentQuestionData = questionData;

        sceneData = questionData.GetScene()._SceneXml;
        ModelHolderNonVRTransformValues modelHolderVals = sceneData._ModelHolderValues;
        Vector3 cameraPositionNonVR = sceneData._ModelCameraPosition;

        // On desktop or tablet, each saved part state whose id is known to the data manager is
        // reset against its PartInfo. Null entries and unknown ids keep their saved state.
        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            foreach (var item in sceneData._PartStateData)
            {
                if (item != null)
                {
                    if (_anatomyDataManager._PartInfos.ContainsKey(item._Id))
                    {
                        PartInfo part = _anatomyDataManager._PartInfos[item._Id];
                        item.ResetPartStateData(part);
                    }
                }
            }
        }

        _anatomyDataManager.CachePartsFromScene(sceneData);
        // The callback runs onComplete before the feature maps are spawned, and only when
        // SpawnCachedParts invokes it. The model holder lines below do not wait for it.
        _regionalManager.SpawnCachedParts(delegate 
        { onComplete?.Invoke();
            _featureMappingManager.SpawnFeatureMapsFromScene(sceneData._FeatureMapInfos); });
        _modelHolder.position = modelHolderVals._Position;
        _modelHolder.transform.rotation = Quaternion.identity;
        _modelHolder.rotation = modelHolderVals._Rotation;

        // The camera is moved only outside VR. A scene saved in VR ignores its stored camera
        // position and uses the fixed point (0, 0, 6).
        if (!_isVR)
        {
            if (!sceneData._IsVR)
            {
                CameraController.s_Instance.SetCameraPosition(cameraPositionNonVR);
            }
            else
            {
                CameraController.s_Instance.SetCameraPosition(new Vector3(0f, 0f, 6f));
            }
        }
    }

    /// <summary>
    /// Adds a QuizSelectablePart to the object. Each selection change refreshes the exam UI and
    /// deselects any selected feature map. The handlers are subscribed before Initialize, so events
    /// raised during it already reach them. Pivot rotation is wired only outside VR.
    /// </summary>
    public void AssignPartSelectionScript(GameObject gameObject, string id, PartState partState, bool isSubPart)
    {
        //Assign the part selection "Monobehaviour Script"        
        QuizSelectablePart quizPart = gameObject.AddComponent<QuizSelectablePart>();
        quizPart.OnSelectionChange += _examUIController.UpdateUIOnSelection;
        quizPart.OnSelectionChange += _featureMappingManager.DeselectSelectedFeaturemap;

        quizPart.Initialize(id, partState, isSubPart);

        if (!_isVR)
        {
            quizPart.OnSelectNotifyPivot += _pivotController.SelectTransformToRotateAround;
            quizPart.OnDeSelectNotifyPivot += _pivotController.DeselectTransformToRotateAround;
        }
    }

    /// <summary>
    /// true hides the selected part: its GameObject and any matching feature map object are
    /// deactivated, it is marked hidden, and its id is pushed. false restores it. For a feature-map
    /// part only the feature map object is reactivated, and Remove drops the first entry with that
    /// id.
    /// </summary>
    public void Hide(bool status)
    {
        if (QuizSelectablePart.S_SelectedPart != null && !string.IsNullOrEmpty(QuizSelectablePart.S_SelectedPart._Id))
        {
            string l_Id = QuizSelectablePart.S_SelectedPart._Id;

            if (status == true)
            {
                if (_anatomyDataManager._SpawnedParts.ContainsKey(l_Id))
                {
                    _anatomyDataManager._SpawnedParts[l_Id]._PartGameObject.SetActive(false);

                    if (_anatomyDataManager._SpawnedParts[l_Id]._PartStateData._IsFeatureMap)
                    {
                        if (_featureMappingManager.featureMapObjects.ContainsKey(l_Id))
                        {
                            _featureMappingManager.featureMapObjects[l_Id].featuremapGameobject.SetActive(false);
                        }
                    }

                    _anatomyDataManager._SpawnedParts[l_Id]._PartStateData._IsHidden = true;
                    _cachedParts.Add(l_Id);
                }
                else
                {
                    Tester.PrintString("The " + l_Id + " does not exist in SpawnedParts", "white");
                }
            }
            else
            {
                if (_anatomyDataManager._SpawnedParts.ContainsKey(l_Id))
                {
                    if (_anatomyDataManager._SpawnedParts[l_Id]._PartStateData._IsFeatureMap)
                    {
                        if (_featureMappingManager.featureMapObjects.ContainsKey(l_Id))
                        {
                            _featureMappingManager.featureMapObjects[l_Id].featuremapGameobject.SetActive(true);
                        }

                        _anatomyDataManager._SpawnedParts[l_Id]._PartStateData._IsHidden = false;
                    }
                    else
                    {
                        _anatomyDataManager._SpawnedParts[l_Id]._PartGameObject.SetActive(true);
                        _anatomyDataManager._SpawnedParts[l_Id]._PartStateData._IsHidden = false;
                    }

                    _cachedParts.Remove(l_Id);
                }
                else
                {
                    Tester.PrintString("The " + l_Id + " does not exist in SpawnedParts", "white");
                }
            }
        }
    }

    /// <summary>
    /// Pops the most recent hidden id and restores it the same way Hide(false) does. The indexer is
    /// used without ContainsKey, so the id must still be in _SpawnedParts. Remove takes the first
    /// matching entry, so with a duplicated id the earliest copy goes.
    /// </summary>
    public void Back()
    {
        if (_cachedParts.Count != 0)
        {
            int l_Index = _cachedParts.Count - 1;

            if (!string.IsNullOrEmpty(_cachedParts[l_Index]))
            {
                if (_anatomyDataManager._SpawnedParts[_cachedParts[l_Index]]._PartStateData._IsFeatureMap)
                {
                    if (_featureMappingManager.featureMapObjects.ContainsKey(_cachedParts[l_Index]))
                    {
                        _featureMappingManager.featureMapObjects[_cachedParts[l_Index]].featuremapGameobject.SetActive(true);
                    }

                    _anatomyDataManager._SpawnedParts[_cachedParts[l_Index]]._PartStateData._IsHidden = false;
                }
                else
                {
                    _anatomyDataManager._SpawnedParts[_cachedParts[l_Index]]._PartGameObject.SetActive(true);
                    _anatomyDataManager._SpawnedParts[_cachedParts[l_Index]]._PartStateData._IsHidden = false;
                }

                _cachedParts.Remove(_cachedParts[l_Index]);
            }
        }
    }

    /// <summary>
    /// A selected part with a non-empty id becomes the answer and shows toast MM0174. No selection,
    /// or an empty id, stores "" and shows MM0518.
    /// </summary>
    public void ApplyAnswer()
    {
        if (QuizSelectablePart.S_SelectedPart != null)
        {
            if(!String.IsNullOrEmpty(QuizSelectablePart.S_SelectedPart._Id))
            {
                _currentQuestionData.GetPossibleAnswer().selectedId = QuizSelectablePart.S_SelectedPart._Id;

                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0174", 1);               
            }
            else
            {
                _currentQuestionData.GetPossibleAnswer().selectedId = "";

                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0518", 1);
            }
        }
        else
        {
            _currentQuestionData.GetPossibleAnswer().selectedId = "";

            ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0518", 1);
        }
    }

    /// <summary>
    /// Deselects only when the selected part's id is still spawned, by calling OnDeselect(true) on
    /// its ISelectable component.
    /// </summary>
    public void ResetSelection()
    {
        if (QuizSelectablePart.S_SelectedPart != null)
        {
            if (_anatomyDataManager._SpawnedParts.ContainsKey(QuizSelectablePart.S_SelectedPart._Id))
            {
                _anatomyDataManager._SpawnedParts[QuizSelectablePart.S_SelectedPart._Id]._PartGameObject.GetComponent<ISelectable>().OnDeselect(true);
            }
        }
    }
}
