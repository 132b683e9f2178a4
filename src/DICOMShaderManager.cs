/*
 * Keeps the volume shader's settings (render mode, density and visible tissue range) in step
 * across three places: the current volume's material, the shared global preset in the info holder,
 * and any subscribers to the Action callbacks. InitializeFeature must run first. It fetches the
 * info holder and seeds the mode and range from the global preset, and every setter writes back
 * into that holder. UpdateValues applies a whole preset through the same setters and raises the
 * slider and filter callbacks. SetRenderingMode also broadcasts the change over the network when
 * the network check passes. DestroyFeature clears the singleton, so the next Instance access
 * builds a fresh object that needs initializing again.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityVolumeRendering;

public class DICOMShaderManager : IFeature
{
    /// <summary>
    /// Lazily created on first Instance access and set back to null by DestroyFeature.
    /// </summary>
    private static DICOMShaderManager instance;
    public static DICOMShaderManager Instance
    {
        get
        {
            if (instance == null)
                instance = new DICOMShaderManager();
            return instance;
        }
    }

    VolumeRenderedObject _volume;
    Material _volumeMaterial;
    /// <summary>
    /// Tracks the mode last applied so SetRenderingMode can skip switching keywords when the mode
    /// has not changed.
    /// </summary>
    private VolumeRenderMode _currentRenderingMode;
    public VolumeRenderMode _CurrentRenderMode;
    float _minTissue;
    float _maxTissue;
    float _density;

    public System.Action OnReset;
    public System.Action<float> SetDensitySlider;
    public System.Action<float, float> SetTissueFilter;
    public System.Action<float> MinFilterChanged;
    public System.Action<float> MaxFilterChanged;
    public System.Action<VolumeRenderMode> SetVolumeRenderMode;

    public float Density { get { return _density; } }
    public float MinTissue { get { return _minTissue; } }
    public float MaxTissue { get { return _maxTissue; } }

    DICOMInfoHolder DICOMInfoHolder;

    #region Functions
    /// <summary>
    /// A null volume keeps the previously stored volume and material. A null info falls back to the
    /// global info.
    /// </summary>
    public IEnumerator UpdateValues(VolumeRenderedObject volume, DICOMInformation info = null)
    {
        if (volume != null)
        {
            _volume = volume;
            _volumeMaterial = _volume._VolumeMaterial;
        }

        var _newInfo = info != null ? info : DICOMInfoHolder._GlobalInfo;
        _currentRenderingMode = _newInfo._VolumePreset._RenderMode;
        // Unity runs a started coroutine up to its first yield at once, so the keywords are
        // switched before the lines below run.
        CoroutineInvoker.Instance.StartCoroutine(SetActiveRenderingMode(_newInfo._VolumePreset._RenderMode));

        SetVolumeRenderMode?.Invoke(_newInfo._VolumePreset._RenderMode);

        Tester.Log("PRIOR SHADER: " + _density.ToString() + " " + _minTissue.ToString() + " " + _maxTissue.ToString(), "white");
        // The new min and max are stored before the setters run. This makes each clamp compare
        // against the new pair, not stale values: with an old max of 0.1 and a new preset of
        // 0.2–0.8, setting min first would clamp it to 0.09.
        _minTissue = _newInfo._VolumePreset._VisibleRangeMin;
        _maxTissue = _newInfo._VolumePreset._VisibleRangeMax;
        _density = _newInfo._VolumePreset._Density;
        Tester.Log("UPDATE SHADER: " + _density.ToString() + " " + _minTissue.ToString() + " " + _maxTissue.ToString(), "white");

        SetDensitySlider?.Invoke(_density);
        SetTissueFilter?.Invoke(_minTissue, _maxTissue);

        // The cast truncates, so a density of 2.7 reaches the shader and preset as 2, while
        // _density keeps 2.7.
        ChangeVolumeQuality((int)_density);
        SetMinimumLayer(_minTissue);
        SetMaximumLayer(_maxTissue);

        yield return new WaitForEndOfFrame();
    }

    public void ResetSettings()
    {
        OnReset?.Invoke();
    }

    public void SetRenderingMode(VolumeRenderMode currentRenderingMode)
    {
        if (_volumeMaterial != null)
        {
            if(_currentRenderingMode != currentRenderingMode)
            {
                _currentRenderingMode = currentRenderingMode;

                CoroutineInvoker.Instance.StartCoroutine(SetActiveRenderingMode(currentRenderingMode));
            }
        }

        // The local change above is already applied whether or not this check passes. The message
        // is sent even when the mode was unchanged.
        if (!NetworkManager.Instance.CheckNet(false))
            return;

        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { "ShadersFunction", (int)Interactable_Properties.ShadersMethod.SetRenderingMode },
            { "VolumeRenderMode", (int)currentRenderingMode },
            { "Order", NetworkManager.IncStateCounter() }
        };
        NetworkManager.OnModeAction?.Invoke((ushort)NetworkVariable.Shader, data, null);
    }

    /// <summary>
    /// Only these two modes switch keywords. Any other value leaves the keywords unchanged but is
    /// still stored in the global preset.
    /// </summary>
    private IEnumerator SetActiveRenderingMode(VolumeRenderMode currentRenderingMode)
    {
        if (_volumeMaterial != null)
        {
            switch (currentRenderingMode)
            {
                case VolumeRenderMode.DirectVolumeRendering:
                    _volumeMaterial.EnableKeyword("MODE_DVR");
                    _volumeMaterial.DisableKeyword("MODE_MIP");
                    _volumeMaterial.DisableKeyword("MODE_SURF");
                    break;
                case VolumeRenderMode.IsosurfaceRendering:
                    _volumeMaterial.DisableKeyword("MODE_DVR");
                    _volumeMaterial.DisableKeyword("MODE_MIP");
                    _volumeMaterial.EnableKeyword("MODE_SURF");
                    break;
            }     
        }
      
        // Written even when there is no material. Needs the holder set by InitializeFeature.
        this.DICOMInfoHolder._GlobalInfo._VolumePreset._RenderMode = currentRenderingMode;

        yield return new WaitForEndOfFrame();
    }

    public void ChangeVolumeQuality(int qualityValue)
    {
        if(_volumeMaterial != null)
        {            
            _volumeMaterial.SetInt("_Density", qualityValue);            
        }

        this.DICOMInfoHolder._GlobalInfo._VolumePreset._Density = qualityValue;
    }


    public void SetMinimumLayer(float minValue)
    {
        // The raw request is kept, but the shader and preset get the clamped value: with max 0.5,
        // a request of 0.7 stores 0.7 here but sends 0.49 as _MinVal.
        _minTissue = minValue;
        if (minValue >= _maxTissue)
            minValue = _maxTissue - 0.01f;

        if (_volumeMaterial != null)
        {
            _volumeMaterial.SetFloat("_MinVal", minValue);
            // Fires only when a material exists.
            MinFilterChanged?.Invoke(minValue);
        }

        this.DICOMInfoHolder._GlobalInfo._VolumePreset._VisibleRangeMin = minValue;
    }

    public void SetMaximumLayer(float maxValue)
    {
        // Mirrors SetMinimumLayer: with min 0.4, a request of 0.3 sends 0.41 as _MaxVal.
        _maxTissue = maxValue;
        if (maxValue <= _minTissue)
            maxValue = _minTissue + 0.01f;

        if (_volumeMaterial != null)
        {
            _volumeMaterial.SetFloat("_MaxVal", maxValue);
            MaxFilterChanged?.Invoke(maxValue);
        }

        this.DICOMInfoHolder._GlobalInfo._VolumePreset._VisibleRangeMax = maxValue;
    }
    #endregion

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        this.DICOMInfoHolder = DICOMModuleManager.Instance.DICOMInfoHolder;
        // Density is not seeded here, so Density reads 0 until UpdateValues runs.
        _currentRenderingMode = this.DICOMInfoHolder._GlobalInfo._VolumePreset._RenderMode;
        _minTissue = this.DICOMInfoHolder._GlobalInfo._VolumePreset._VisibleRangeMin;
        _maxTissue = this.DICOMInfoHolder._GlobalInfo._VolumePreset._VisibleRangeMax;

        yield return new WaitForEndOfFrame();
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        instance = null;
        yield return null;
    }
}
