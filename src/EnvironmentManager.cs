/*
 * Switches the backdrop behind the scene among five indexed options. Index 0 uses the theme's
 * camera background color, index 1 a transparent background with passthrough, and higher indices
 * instantiate an Addressables prefab. The chosen index is read from and written to PlayerRegistry,
 * so InitializeFeature restores the last choice and CycleEnvironmets advances it. The spawned
 * prefab is held in _currentEnviromentGameObject and released through Addressables when it is
 * replaced, when index 0 is chosen, or in DestroyFeature.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

public class EnvironmentManager : IFeature
{
    #region ATTRIBUTES
    private int _currentEnviromentIndex;
    private GameObject _currentEnviromentGameObject;
    /// <summary>
    /// Order matters. Entries 0 and 1 are handled in code and never loaded; entries from 2 onwards
    /// are Addressables keys passed to SpawnCurrentEnviromentEnumerator.
    /// </summary>
    private List<string> _environmentAddresses = new List<string>() { "none", "passthrought", "Assets/Environments/Outerspace_Env_05.prefab", "Assets/Environments/Scifi_Blue.prefab", "Assets/Environments/BigHall.prefab" };

    #endregion

    #region INITIALIZATION
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _currentEnviromentIndex = 0;
        Addressables.ReleaseInstance(_currentEnviromentGameObject);
        yield return null;
    }

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _currentEnviromentIndex = PlayerRegistry.GetEnvironmentIndex();

        yield return InitializeEnviroment();
    }

    /// <summary>
    /// Does work only when the saved index is 1. Any other saved index leaves the scene untouched.
    /// </summary>
    public IEnumerator InitializeFeatureUS(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _currentEnviromentIndex = PlayerRegistry.GetEnvironmentIndex();
        if (_currentEnviromentIndex == 1)
        {
            yield return InitializeEnviroment();
        }
        else
        {
            yield return null;
        }
    }
    #endregion
    #region ENVIRONMENTS
    public void CycleEnvironmets()
    {
        // Wraps around the list count: with five entries, index 4 advances to 0. The index is
        // saved before the module check below can change it.
        _currentEnviromentIndex = ((_currentEnviromentIndex + 1) % _environmentAddresses.Count);
        PlayerRegistry.SetEvironmentIndex(_currentEnviromentIndex);

        // In the Ultrasound module only index 1 is used. Any other result resets the in-memory
        // index to 0, shows the module's own environment and returns early, while the registry
        // keeps the advanced value.
        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            if (_currentEnviromentIndex == 1)
            {
                LanteMex.Ultrasound.UltrasoundManager.Instance.UltraEnvironment.SetActive(false);
            }
            else
            {
                _currentEnviromentIndex = 0;
                LanteMex.Ultrasound.UltrasoundManager.Instance.UltraEnvironment.SetActive(true);
                return;
            }
        }

        if (_currentEnviromentIndex == 0)
        {
            if (_currentEnviromentGameObject != null)
            {
                Addressables.ReleaseInstance(_currentEnviromentGameObject);
            }
            Camera.main.backgroundColor = ThemeManager.Instance._CurrentTheme._CameraBackground;
        }
        else if (_currentEnviromentIndex == 1)
        {
            Camera.main.backgroundColor = new Color(0, 0, 0, 0.0f);
            Camera.main.GetComponent<PassthroughReferences>().SetPassthrough(true);
        }
        else
        {
            // The loading screen stays up until the spawn succeeds or fails; both outcomes invoke
            // the callback that hides it.
            LoadingUIManager.Instance.EnableLoadingScreen();
            CoroutineInvoker.Instance.StartCoroutine(SpawnCurrentEnviromentEnumerator(() =>
            {
                LoadingUIManager.Instance.EnableLoadingScreen(false);
            }));

            Camera.main.backgroundColor = new Color(0, 0, 0, 1.0f);
            Camera.main.GetComponent<PassthroughReferences>().SetPassthrough(false);
        }
    }

    private IEnumerator SpawnCurrentEnviromentEnumerator(Action onComplete = null)
    {
        // On success the previous instance is released before the new one is stored and shown.
        yield return LoadAddressablesRemote.InstatiateGameObject(_environmentAddresses[_currentEnviromentIndex],
        (GameObject envGO) =>
        {
            Addressables.ReleaseInstance(_currentEnviromentGameObject);
            _currentEnviromentGameObject = envGO;
            _currentEnviromentGameObject.SetActive(true);
            onComplete?.Invoke();
        },
        (string error) =>
        {
            onComplete?.Invoke();
            Tester.Log(error);
        });
    }

    private IEnumerator InitializeEnviroment()
    {
        // At startup only the camera color is set for indices 0 and 1; passthrough is not toggled
        // here.
        if (_currentEnviromentIndex == 0)
        {
            Camera.main.backgroundColor = ThemeManager.Instance._CurrentTheme._CameraBackground;
        }
        else if (_currentEnviromentIndex == 1)
        {
            Camera.main.backgroundColor = new Color(0, 0, 0, 0.0f);
        }
        else if (_currentEnviromentIndex > 1)
        {
            yield return SpawnCurrentEnviromentEnumerator();
        }
    }

    /// <summary>
    /// Hides or shows the spawned prefab. Does nothing at index 0 or when no prefab exists.
    /// </summary>
    public void DisableEnvironmentOnVideoLoading(bool status)
    {
        if (_currentEnviromentIndex != 0 && _currentEnviromentGameObject != null)
        {
            _currentEnviromentGameObject.SetActive(status);
        }
    }
    #endregion
}
