/*
 * Tracks which quiz parts are selected by id and drives their highlight through
 * QuizSelectablePart. In single mode one static id is used and earlier selections are cleared
 * first; in multi mode ids are appended to a list. After each selection every selected part is
 * highlighted again. Outside VR the camera then moves back along its current forward direction
 * until the selection fits the field of view. Ids are looked up in the spawned-parts table of the
 * quiz module manager.
 */
using LanteMex;
using System.Collections.Generic;
using UnityEngine;


public class QuizSelectionController     {
    public static bool _isMultiSelectionEnabled = false;

   public  List<string> _Multiselectionids = new List<string>();
    public static string selectionid = "";


    public void SelectPart(string id)
    {
        // Single mode clears every earlier highlight, list included, before storing the new id;
        // multi mode empties the single id and adds to the list without clearing it.
        if (!_isMultiSelectionEnabled)
        {

            DeselectSelectedParts();
            selectionid = id;

           
        }
        else
        {
            selectionid = "";
            _Multiselectionids.Add(id);
        }
        _SelectedPartGameObject();
    }
    public void _SelectedPartGameObject()
    {
        if (!(_isMultiSelectionEnabled))
        {
          
            if (!string.IsNullOrEmpty(selectionid))
            {
                if (QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.ContainsKey(selectionid))
                {
                    QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[selectionid]._PartGameObject.GetComponent<QuizSelectablePart>().Highlight();
                    if (!AppManager.Instance._IsVR)
                    {

                        CameraController.s_Instance.SetCameraPosition(CalculateCamerPosition(QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[selectionid]._PartGameObject));

                    }
                }
            }
        }
        else
        {
         
            // Highlights every listed id on each call, including ones highlighted before; empty or
            // unspawned ids are skipped.
            foreach(string ids in _Multiselectionids)
            {
              
                
                    
                        if (!string.IsNullOrEmpty(ids))
                        {
                            if (QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.ContainsKey(ids))
                            {
                                QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[ids]._PartGameObject.GetComponent<QuizSelectablePart>().Highlight();
                           
                            }
                        }
                    }
                
       
            if(!AppManager.Instance._IsVR)
            {

                List<GameObject> _selectedObjects=new List<GameObject>();
                foreach(string ids in _Multiselectionids)
                {
                    _selectedObjects.Add(QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[ids]._PartGameObject);
                    

                }
                
                CameraController.s_Instance.SetCameraPosition(CalculateMultiselectionObjects(_selectedObjects));

            }
        }
    }


    /// <summary>
    /// Uses the largest side of the collider bounds. With a 60 degree field of view the view size
    /// is 2·tan(30°) ≈ 1.155, so a part 1 unit across gives 2·1/1.155 ≈ 1.732 plus 0.5, and the
    /// camera sits about 2.23 units behind the bounds centre.
    /// </summary>
    private Vector3 CalculateCamerPosition(GameObject part)
    {
        Collider partcollider = part.GetComponent<Collider>();

       float _zPadding = 2;

       Vector3 objectSize = partcollider.bounds.max - partcollider.bounds.min;
       float objectMaxSize = Mathf.Max(objectSize.x, objectSize.y, objectSize.z);

       float _cameraViewSize = 2.0f * Mathf.Tan(0.5f * Mathf.Deg2Rad * CameraController.s_Instance._CameraRef.fieldOfView);
        float distance = _zPadding * objectMaxSize / _cameraViewSize;
        distance += 0.5f*objectMaxSize;
        return partcollider.bounds.center - (distance * CameraController.s_Instance._CameraRef.transform.forward);
    }
    private Vector3  CalculateMultiselectionObjects(List<GameObject> _selectedObjects)
    {
        float _zPadding = 2;
        Vector3 _totalObjectSize = new Vector3();
        Collider _collider=null;
        // The bounds start as a zero-size box at the model holder and are replaced by the first
        // selected part's bounds, so only the parts are framed.
        Bounds bounds = new Bounds(QuizModuleManager.Instance._ModelHolder.transform.position,Vector3.zero);
        foreach (GameObject part in _selectedObjects)
        {
            _collider = part.GetComponent<Collider>();
            if (part == _selectedObjects[0])
                bounds = _collider.bounds;
            else
                bounds.Encapsulate(_collider.bounds);
        }
        // Unlike the single-part case this takes half the box, max minus center: a combined box 2
        // units across gives 1, so at 60 degrees the distance is 2·1/1.155 + 0.99 ≈ 2.72.
        _totalObjectSize = bounds.max - bounds.center;
        float objectMaxSize = Mathf.Max(_totalObjectSize.x, _totalObjectSize.y, _totalObjectSize.z);

        float _cameraViewSize = 2.0f * Mathf.Tan(0.5f * Mathf.Deg2Rad * CameraController.s_Instance._CameraRef.fieldOfView);
        float _distance = _zPadding * objectMaxSize / _cameraViewSize;
        _distance += 0.99f * objectMaxSize;
        return bounds.center - (_distance * CameraController.s_Instance._CameraRef.transform.forward);
    }
    public void DeselectSelectedPart()
    {
        if (!string.IsNullOrEmpty(selectionid))
        {
            if (QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.ContainsKey(selectionid))
            {
                QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[selectionid]._PartGameObject.GetComponent<QuizSelectablePart>().RemoveHighlight();
            }
            // The id is cleared even when its part is no longer spawned.
            selectionid = "";
        }
    }

    public void DeselectSelectedParts()
    {
        
            DeselectSelectedPart();
        
        // Removes highlights from every listed part, then empties the list so the next multi
        // selection starts fresh.
        foreach (string ids in _Multiselectionids)
        {
           
            if (!string.IsNullOrEmpty(ids))
            {
                if (QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.ContainsKey(ids))
                {
                    QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[ids]._PartGameObject.GetComponent<QuizSelectablePart>().RemoveHighlight();
                }
            }
        }
        _Multiselectionids.Clear();
    }
}
