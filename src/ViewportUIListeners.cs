/*
 * Builds and wires the viewport view buttons for a single shared component. InitializeFeature must
 * run first: it reads the panel, the target transform and a canvas rect from its parameters in
 * that order, picks a face-to-vector table by app module, adds a window dragger outside VR and
 * creates seven buttons. Each button click logs an analytics entry, changes the local view of the
 * target, and then, only if the network check passes, broadcasts a VIEWPORT_BUTTONS action
 * carrying the face and an incremented order counter. DestroyFeature clears the shared reference
 * and removes the component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ViewportUIListeners : MonoBehaviour, IFeature<ViewportUIListeners>
{
    /// <summary>
    /// The first component to reach Awake claims this; a later duplicate destroys only itself as a
    /// component, not its GameObject.
    /// </summary>
    public static ViewportUIListeners instance;

    [Header("\nMiscellaneous\n")]
    public Transform _TargetObject;

    /// <summary>
    /// Looked up by face in every face button's click, so each face those buttons use must be a
    /// key; otherwise the Dictionary indexer throws KeyNotFoundException. InitializeFeature
    /// replaces this table per module.
    /// </summary>
    public Dictionary<ViewObjectFace, Vector3> _targetObjectFaces = new Dictionary<ViewObjectFace, Vector3>();

    /// <summary>
    /// Assigned from the first parameter of InitializeFeature; every Setup method reads it, so they
    /// must run after that assignment.
    /// </summary>
    private ViewportPanel _viewportPanel;

    #region Initializer

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    private void SetupFrontButton()
    {
        void OnClick()
        {
            // The local view changes before the network check, so it takes effect even when the
            // broadcast is skipped.
            AnalyticsManager.RegisterEntry("Viewport Interaction");
            ViewportManager.ChangeObjectView(_TargetObject, _targetObjectFaces[ViewObjectFace.Front]);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            // The order counter is incremented only when a message is actually sent.
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "ViewFace", (int)ViewObjectFace.Front },
                { "Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)ActionCode.VIEWPORT_BUTTONS, parameters);

        }

        // Adds the created button's info to the panel's list.
        void CallBack(MenuButtonInfo viewportInfo)
        {
            _viewportPanel._ViewPortButtonsList.Add(viewportInfo);
        }


        // Each button differs only in its string code, the panel button reference and its click
        // behaviour; the prefab and parent are shared.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _viewportPanel.ViewportButtons.transform, "I0085", "", ItemStatus.Active, OnClick, _viewportPanel.FrontButton, CallBack);
    }

    /// <summary>
    /// Same as the front button, using the Back face.
    /// </summary>
    private void SetupBackButton()
    {
        void OnClick()
        {
            AnalyticsManager.RegisterEntry("Viewport Interaction");
            ViewportManager.ChangeObjectView(_TargetObject, _targetObjectFaces[ViewObjectFace.Back]);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "ViewFace", (int)ViewObjectFace.Back },
                { "Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)ActionCode.VIEWPORT_BUTTONS, parameters);
        }

        void CallBack(MenuButtonInfo viewportInfo)
        {
            _viewportPanel._ViewPortButtonsList.Add(viewportInfo);
        }


        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _viewportPanel.ViewportButtons.transform, "I0088", "", ItemStatus.Active, OnClick, _viewportPanel.BackButton, CallBack);
    }

    /// <summary>
    /// Same as the front button, using the Left face.
    /// </summary>
    private void SetupLeftButton()
    {
        void OnClick()
        {
            AnalyticsManager.RegisterEntry("Viewport Interaction");
            ViewportManager.ChangeObjectView(_TargetObject, _targetObjectFaces[ViewObjectFace.Left]);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "ViewFace", (int)ViewObjectFace.Left },
                { "Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)ActionCode.VIEWPORT_BUTTONS, parameters);

        }

        void CallBack(MenuButtonInfo viewportInfo)
        {
            _viewportPanel._ViewPortButtonsList.Add(viewportInfo);
        }


        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _viewportPanel.ViewportButtons.transform, "I0089", "", ItemStatus.Active, OnClick, _viewportPanel.LeftButton, CallBack);
    }

    /// <summary>
    /// Same as the front button, using the Right face.
    /// </summary>
    private void SetupRightButton()
    {
        void OnClick()
        {
            AnalyticsManager.RegisterEntry("Viewport Interaction");
            ViewportManager.ChangeObjectView(_TargetObject, _targetObjectFaces[ViewObjectFace.Right]);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "ViewFace", (int)ViewObjectFace.Right },
                { "Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)ActionCode.VIEWPORT_BUTTONS, parameters);

        }

        void CallBack(MenuButtonInfo viewportInfo)
        {
            _viewportPanel._ViewPortButtonsList.Add(viewportInfo);
        }


        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _viewportPanel.ViewportButtons.transform, "I0087", "", ItemStatus.Active, OnClick, _viewportPanel.RightButton, CallBack);
    }

    /// <summary>
    /// Same as the front button, using the Top face.
    /// </summary>
    private void SetupTopButton()
    {
        void OnClick()
        {
            AnalyticsManager.RegisterEntry("Viewport Interaction");
            ViewportManager.ChangeObjectView(_TargetObject, _targetObjectFaces[ViewObjectFace.Top]);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "ViewFace", (int)ViewObjectFace.Top },
                { "Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)ActionCode.VIEWPORT_BUTTONS, parameters);

        }

        void CallBack(MenuButtonInfo viewportInfo)
        {
            _viewportPanel._ViewPortButtonsList.Add(viewportInfo);
        }


        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _viewportPanel.ViewportButtons.transform, "I0090", "", ItemStatus.Active, OnClick, _viewportPanel.TopButton, CallBack);
    }

    /// <summary>
    /// Same as the front button, using the Bottom face.
    /// </summary>
    private void SetupBottomButton()
    {
        void OnClick()
        {
            AnalyticsManager.RegisterEntry("Viewport Interaction");
            ViewportManager.ChangeObjectView(_TargetObject, _targetObjectFaces[ViewObjectFace.Bottom]);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "ViewFace", (int)ViewObjectFace.Bottom },
                { "Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)ActionCode.VIEWPORT_BUTTONS, parameters);


        }

        void CallBack(MenuButtonInfo viewportInfo)
        {
            _viewportPanel._ViewPortButtonsList.Add(viewportInfo);
        }


        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _viewportPanel.ViewportButtons.transform, "I0086", "", ItemStatus.Active, OnClick, _viewportPanel.BottomButton, CallBack);
    }

    private void SetupCenterButton()
    {
        void OnClick()
        {
            AnalyticsManager.RegisterEntry("Viewport Interaction");
            // Resets the target's position and zoom instead of turning it to a stored face, but it
            // still sends the Center face code with the action.
            ViewportManager.ResetObjectPositionAndZoom(_TargetObject);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "ViewFace", (int)ViewObjectFace.Center },
                { "Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke((int)ActionCode.VIEWPORT_BUTTONS, parameters);

        }

        void CallBack(MenuButtonInfo viewportInfo)
        {
            _viewportPanel._ViewPortButtonsList.Add(viewportInfo);
        }


        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _viewportPanel.ViewportButtons.transform, "I0008", "", ItemStatus.Active, OnClick, _viewportPanel.CenterButton, CallBack);
    }

    public void SetPanelState(bool state)
    {
        // Shows or hides only the button container, not the whole panel.
        _viewportPanel.ViewportButtons.SetActive(state);
    }

    /// <summary>
    /// Creates all seven buttons under the same parent, each with a callback that adds to
    /// _ViewPortButtonsList.
    /// </summary>
    private void SetupViewportButtons()
    {
        SetupFrontButton();
        SetupBackButton();
        SetupLeftButton();
        SetupRightButton();
        SetupTopButton();
        SetupBottomButton();
        SetupCenterButton();
    }

    private void SetupDraggableWindow(RectTransform canvasRect)
    {
        // The dragger is added only outside VR; its second argument is true unless running on a
        // phone.
        if (!AppManager.Instance._IsVR)
        {
            _viewportPanel.gameObject.AddComponent<WindowDragger>().InitializeOnSelf(canvasRect, !AppManager.Instance._IsPhone);
        }
    }

    #endregion

    public IEnumerator InitializeFeature(Action<ViewportUIListeners> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
    {
        // Expected parameters: [0] ViewportPanel, [1] target Transform, [2] canvas RectTransform.
        // The casts throw if a type differs.
        _viewportPanel = (ViewportPanel)parameters[0];

        // Set Up Target Object Faces and Object Rotations on each Module 
        switch (AppManager.Instance._AppModule)
        {
            case AppModule.Anatomy:
                _targetObjectFaces = Consts.ANATOMY_OBJECT_FACES;
                break;
            case AppModule.Dicom:
                _targetObjectFaces = Consts.DICOM_OBJECT_FACES;
                break;
            case AppModule.Ultrasound:
                // Ultrasound only logs and leaves the current table in place; an unknown module
                // invokes onError, but setup continues after the switch either way.
                Tester.Error("Please Set Up the Correct Object Faces in the Consts script for the Ultrasound Module");
                break;
            default:
                onError?.Invoke();
                break;
        }

        _TargetObject = (Transform)parameters[1];
        SetupDraggableWindow((RectTransform)parameters[2]);
        SetupViewportButtons();

        // All setup runs before this single yield.
        yield return null;
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // The shared reference is cleared before the component is destroyed, so a later instance
        // can claim it in Awake.
        instance = null;
        Destroy(this);
        yield return null;
    }
}
