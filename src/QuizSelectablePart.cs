/*
 * Makes a spawned quiz part selectable and, in VR, grabbable. One static reference holds the
 * selected instance, so selecting a part force-deselects the previous one. Selection toggles a
 * shader highlight through a per-renderer property block and raises OnSelectionChange. Grabbing
 * moves the part under the controller and, when the network check passes, sends its world pose
 * every 0.05 seconds. Releasing restores the original parent and either eases the part back to its
 * starting local pose or stores the new pose in its PartState. Initialize must run before any
 * highlight call, because it sets the renderer and property block.
 */
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuizSelectablePart : MonoBehaviour, ISelectable, IGrabbable
{
    #region Fields and Properties

    /// <summary>
    /// Shared by every instance, so at most one part counts as selected at a time; OnSelect and
    /// OnDeselect keep it in step with _IsSelected.
    /// </summary>
    private static QuizSelectablePart s_selectedPart;
    public static QuizSelectablePart S_SelectedPart { get { return s_selectedPart; } }
    public bool _IsSelected { get; private set; }

    public bool _IsSubPart = false;
    private PartState _partState;
    private string _id;
    public string _Id { get { return _id; } }

    private Renderer _renderer;
    private MaterialPropertyBlock _materialPropertyBlock;

    private Transform _grabbingController;
    private Transform _parentTransform;

    public GameObject Label { get; set; }

    #endregion Fields and Properties

    #region Actions

    public Action OnSelectionChange;

    /// <summary>
    /// When set and returning true, OnSelect, OnGrab and OnGrabRelease return early without
    /// changing anything.
    /// </summary>
    public Func<bool> ReturnSelection;

    public Action<Transform> OnSelectNotifyPivot { get; set; }

    public Action<Transform> OnDeSelectNotifyPivot { get; set; }

    #endregion Actions

    public bool _IsGrabed { get; private set; }

    #region VR

    private Vector3 _startingLocalPosition;
    private Quaternion _startingLocalRotation;

    /// <summary>
    /// Kept so OnGrab can stop an ease-back started by ResetPartTransfrom before the controller
    /// takes over the transform.
    /// </summary>
    private IEnumerator _lerpPositionHolder;
    private IEnumerator _lerpRotationHolder;

    #endregion VR

    #region Unity Methods

    private void Awake()
    {
        // Captured once here so OnGrabRelease can put the part back under the same parent after
        // the grab moved it under the controller.
        _parentTransform = transform.parent;
    }

    #endregion Unity Methods

    #region Methods

    public void Initialize(string id, PartState partState, bool isSubPart)
    {
        // The reset target comes from the part's stored info when a PartState is given; otherwise
        // it is wherever the transform sits at this moment.
        if (partState !=null)
        {
            _partState = partState;
            _startingLocalPosition = _partState._PartInfo._LocalPosition;
            _startingLocalRotation = Quaternion.Euler(_partState._PartInfo._LocalRotation);
       
        }
        else
        {
            Tester.Log("null", "white");
            _startingLocalPosition = transform.localPosition;
            _startingLocalRotation = transform.localRotation;
        }

        _id = id;
        _IsSubPart = isSubPart;

        _renderer = GetComponent<Renderer>();

        _materialPropertyBlock = new MaterialPropertyBlock();
    }

    public void OnDestroy()
    {
        ReturnSelection = null;
        OnSelectNotifyPivot = null;
        OnDeSelectNotifyPivot = null;
    }

    public void NotifyPivot(bool selected)
    {
        if (selected)
            OnSelectNotifyPivot?.Invoke(transform);
        else
            OnDeSelectNotifyPivot?.Invoke(transform);
    }

    #region VR Methods

    private IEnumerator LerpPosition(Vector3 targetPosition, float duration)
    {
        float time = 0;
        Vector3 startPosition = transform.localPosition;
        // Each frame moves the fraction time/duration of the way from the position at the start
        // toward the target; with duration 0.5 at 60 frames per second that is about 30 steps.
        while (time < duration)
        {
            try
            {
                transform.localPosition = Vector3.Lerp(startPosition, targetPosition, time / duration);
            }
            catch
            {
                // If setting the transform throws, the coroutine logs and ends without the final
                // snap.
                Tester.Log("Transform is null", "white");
                yield break;
            }
            
            time += Time.deltaTime;
            yield return null;
        }
     
        // The loop stops before time/duration reaches 1, so this snaps to the exact target.
        transform.localPosition = targetPosition;
    }

    #endregion

    #region Interface ISelectable

    public void OnDeselect(bool forceDeselect = false)
    {
        // Without the flag, the call only logs and changes nothing; every call in this file passes
        // true.
        if (!forceDeselect)
        {
            Tester.Log("Deselect returned without Deselecting because Multiselection is off, " +
                "If you want to force Deselection set forceDeselect to true. ie OnDeselect(true)", "white");
            return;
        }

        _IsSelected = false;
        s_selectedPart = null;

        RemoveHighlight();

        OnSelectionChange?.Invoke();
    }

    public void OnSelect()
    {
       
        
            // A true result from ReturnSelection vetoes the selection before any previous part is
            // touched.
            if (ReturnSelection != null)
            {
                bool? returnValue = ReturnSelection?.Invoke();
                if (returnValue.Value == true)
                {
               
                    return;
                }
            }
            // Force-deselecting the earlier part removes its highlight and clears the static
            // reference before this part claims it.
            if (s_selectedPart != null && s_selectedPart != this)
            {
                s_selectedPart.OnDeselect(true);

            }

        _IsSelected = true;
        s_selectedPart = this;

        Highlight();

        OnSelectionChange?.Invoke();
    }

    public void Highlight()
    {
        // Reading the current block first keeps any other per-renderer overrides; only
        // _EnableHighlight changes, 1 for on and 0 for off.
        _renderer.GetPropertyBlock(_materialPropertyBlock);
        _materialPropertyBlock.SetFloat("_EnableHighlight", 1);
        _renderer.SetPropertyBlock(_materialPropertyBlock);
    }

    public void RemoveHighlight()
    {
        _renderer.GetPropertyBlock(_materialPropertyBlock);
        _materialPropertyBlock.SetFloat("_EnableHighlight", 0);
        _renderer.SetPropertyBlock(_materialPropertyBlock);
    }

    public void WhileSelected()
    {
    }

    public static void DeselectSelectedPart()
    {
        if (s_selectedPart != null)
            s_selectedPart.OnDeselect(true);
    }

    #endregion Interface ISelectable

    #region Interface IIGrabbable

    public void OnGrab(Transform controller)
    {
        // Grab handling only happens in VR; outside VR the call does nothing.
        if (AppManager.Instance._IsVR)
        {
            if (ReturnSelection != null)
            {
                bool? returnValue = ReturnSelection?.Invoke();
                if (returnValue.Value == true)
                {
                    return;
                }
            }
            if (_IsSubPart) return;

            // Stops any running ease-back so it does not keep writing the local pose while the
            // controller moves the part.
            if (_lerpPositionHolder != null)
                CoroutineInvoker.Instance.StopCoroutine(_lerpPositionHolder);

            if (_lerpRotationHolder != null)
                CoroutineInvoker.Instance.StopCoroutine(_lerpRotationHolder);

            _IsGrabed = true;
            _grabbingController = controller;
            // Reparenting makes the part follow the controller without per-frame code.
            transform.parent = _grabbingController;
            if (_partState != null)
            {
                _partState._PartStateData._isAtStartingPosition = false;
            }

            if (!NetworkManager.Instance.CheckNet(false))
            {
                return;
            }

            // Sends the pose 20 times a second, starting after 0.05 seconds, until OnGrabRelease
            // cancels it.
            InvokeRepeating("PartNetMoveSync", 0.05f, 0.05f);
        }
    }

    public void WhileGrabbed()
    {
    }

    public void OnGrabRelease()
    {
        if (AppManager.Instance._IsVR)
        {
            if (ReturnSelection != null)
            {
                bool? returnValue = ReturnSelection?.Invoke();
                if (returnValue.Value == true)
                {
                    return;
                }
            }

            if (_IsSubPart) return;

            _IsGrabed = false;
            _grabbingController = null;
            transform.parent = _parentTransform;

            // The threshold grows with the part's scale. At local scale (1,1,1) the magnitude is
            // about 1.732, so a release within about 0.087 local units of the starting position
            // eases back to it, and farther releases keep the new pose.
            if (Vector3.Distance(_startingLocalPosition, transform.localPosition) < (0.05f * transform.localScale.magnitude))
            {
                ResetPartTransfrom();
            }
            else
            {
                if (_partState != null)
                {
                  
                    _partState.SetPartTransform(transform);
                }
            }

            // The repeating send is cancelled even when offline; afterwards one last message
            // reports the final pose with isGrabbed now false.
            CancelInvoke("PartNetMoveSync");
            if (!NetworkManager.Instance.CheckNet(false))
            {
                return;
            }


            PartNetMoveSync();
            return;
        }
    }

    public void ResetPartTransfrom()
    {
        if (AppManager.Instance._IsVR)
        {
          

            // Both eases take 0.5 seconds and run on the shared CoroutineInvoker, and the
            // enumerators are kept so a later grab can stop them.
            CoroutineInvoker.Instance.StartCoroutine(_lerpPositionHolder = LerpPosition(_startingLocalPosition, 0.5f));
            CoroutineInvoker.Instance.StartCoroutine(_lerpRotationHolder = LerpRotation(_startingLocalRotation, 0.5f));
            _partState?.ResetPartTransform();
            if (_partState != null)
                _partState._PartStateData._isAtStartingPosition = true;
        }


       
    }

    private IEnumerator LerpRotation(Quaternion endValue, float duration)
    {
        float time = 0;
        Quaternion startValue = transform.localRotation;
        while (time < duration)
        {
            try
            {
                transform.localRotation = Quaternion.Lerp(startValue, endValue, time / duration);
            }
            catch
            {
                Tester.Log("Transform is null", "white");
                yield break;
            }             
            time += Time.deltaTime;
            yield return null;
        }
        transform.localRotation = endValue;
    }

    #endregion Interface IIGrabbable

    #region Quiz Moving Sync

    private void PartNetMoveSync()
    {
        // The pose is sent in world space, and Order takes the next value from
        // NetworkManager.IncStateCounter on each send.
        Dictionary<string, object> value = new Dictionary<string, object>
        {
            { "PartID", _Id },
            { "PartPos", transform.position },
            { "PartRot", transform.rotation },
            { "isGrabbed", _IsGrabed },
            { "Order", NetworkManager.IncStateCounter() }
        };

        NetworkManager.OnModeAction?.Invoke(7400, value, null);
    }

    #endregion Quiz Moving Sync

    #endregion Methods
}
