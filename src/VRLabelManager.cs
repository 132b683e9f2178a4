/*
 * Scene singleton that shows anatomy labels in VR from one prefab: a single reusable hover label
 * plus persistent labels keyed by id. InitializeFeature must finish before the label methods are
 * used, because it creates the dictionary they rely on. A shared visibility flag decides whether
 * newly opened labels start visible, and SetLabelsActive applies it to every existing label at
 * once.
 */
using System;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using System.Collections;
using UnityEngine;
using LanteMex.Anatomy;

public class VRLabelManager : MonoBehaviour, IFeature<VRLabelManager>
{
    #region ATTRIB
    //Singleton
    private static VRLabelManager s_instance;

    //Others
    [SerializeField] private GameObject _labelVrPrefab;
    private VrLabelController _hoverLabel;
    private Dictionary<string, VrLabelController> _spawnedLabels;
    private bool _labelsAreActive;
    public static VRLabelManager Instance
    {
        get
        {
            return s_instance;
        }
    }

    #endregion
    #region BASIC

    /// <summary>
    /// A second instance destroys only this component, not its GameObject.
    /// </summary>
    private void Awake()
    {
        if (s_instance == null)
        {
            s_instance = this;
        }
        else
        {
            Destroy(this);
        }
    }
    /// <summary>
    /// Destroys every label object and clears the singleton. InitializeFeature is needed again
    /// before further use.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        if (_hoverLabel != null)
        {
            Destroy(_hoverLabel.gameObject);
        }

        foreach (VrLabelController vrLabelController in _spawnedLabels.Values)
        {
            if (vrLabelController != null)
            {
                Destroy(vrLabelController.gameObject);
            }
        }
        _spawnedLabels.Clear();
        s_instance = null;
        yield return null;
    }

    public IEnumerator InitializeFeature(Action<VRLabelManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        // Setup happens only after a one-frame wait, so callers should wait for the coroutine to
        // finish before using labels.
        yield return null;
        _spawnedLabels = new Dictionary<string, VrLabelController>();
        _labelsAreActive = true;
    }

    #endregion

    #region Labels

    public void SetLabelsActive(bool status)
    {
        _labelsAreActive = status;
        foreach (VrLabelController vrLabelController in _spawnedLabels.Values)
        {
            if (vrLabelController != null)
            {
                vrLabelController.gameObject.SetActive(status);
            }
        }

        // The hover label is created on demand here, in OpenHoverLabel and in CloseHoverLabel. The
        // gameObject == null test uses Unity's overloaded comparison, which is true for a
        // destroyed object.
        if (_hoverLabel == null || _hoverLabel.gameObject == null)
        {
            _hoverLabel = Instantiate(_labelVrPrefab).GetComponent<VrLabelController>();
        }
        _hoverLabel.gameObject.SetActive(status);
    }
    public void CreatePersistentLabel(string id, Transform transform)
    {
        // A repeated id is ignored and the first label kept. Opening a persistent label also hides
        // the hover label.
        if (_spawnedLabels.ContainsKey(id) == false)
        {
            if (_hoverLabel != null && _hoverLabel.gameObject.activeInHierarchy == true)
            {
                _hoverLabel.gameObject.SetActive(false);
            }

            //create labelObject
            VrLabelController vrLabel = Instantiate(_labelVrPrefab).GetComponent<VrLabelController>();
            _spawnedLabels.Add(id, vrLabel);
            vrLabel.OpenLabel(id, transform);
            // New labels follow the current visibility flag, so labels made while labels are
            // hidden stay hidden until SetLabelsActive(true).
            vrLabel.gameObject.SetActive(_labelsAreActive);
        }
    }

    public void DeletePersistentLabel(string id)
    {
        if (_spawnedLabels.ContainsKey(id) == true)
        {
            if (_spawnedLabels[id].gameObject != null)
            {
                Destroy(_spawnedLabels[id].gameObject);
            }
            _spawnedLabels.Remove(id);
        }
    }

    public void OpenHoverLabel(string id, Transform transform)
    {
        if (_hoverLabel == null || _hoverLabel.gameObject == null)
        {
            _hoverLabel = Instantiate(_labelVrPrefab).GetComponent<VrLabelController>();
        }
        _hoverLabel.OpenLabel(id, transform);
        _hoverLabel.gameObject.SetActive(_labelsAreActive);
    }

    public void CloseHoverLabel()
    {
        if (_hoverLabel == null || _hoverLabel.gameObject == null)
        {
            _hoverLabel = Instantiate(_labelVrPrefab).GetComponent<VrLabelController>();
        }   
        if (_hoverLabel != null)
        {
            _hoverLabel.CloseLabel();
        }
    }
    #endregion
}
