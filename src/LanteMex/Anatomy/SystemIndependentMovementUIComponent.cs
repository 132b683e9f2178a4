/*
 * A grabbable panel standing for one anatomy system: its parent is a UI holder, and the holder's
 * parent is the system's transform. On start it joins the default group (index 0), registers with
 * the theme manager and listens for part-bundle despawns. While grabbed it carries the system,
 * pins height and yaw, and leaves its group once pulled more than 0.25 from its slot. On release
 * it joins the nearest group within reach, returns to a group it never left, or founds a new
 * group. Otherwise Update eases it toward its slot.
 */
using UnityEngine;
using UnityEngine.UI;
using LanteMex.Scheduling.Coroutines;

namespace LanteMex.Anatomy
{
    public class SystemIndependentMovementUIComponent : PanelBase, IGrabbable
    {
        [Space(10)]
        [SerializeField]
        Image _backgroundImage;

        [SerializeField]
        private Image _systemIcon;
        [SerializeField]
        private CanvasScaler _canvasScaler;

        private Transform _grabbingController;
        private Transform _parentTransform;

        public bool _IsGrabed { get; private set; } = false;
        [Space(10)]
        public Transform _systemTransform;
        [HideInInspector]
        public Transform _AssignedUIPositionInGroup;
        /// <summary>
        /// Set to null while the panel is detached after being pulled away in WhileGrabbed.
        /// </summary>
        public SystemIndependentMovementGroupComponent _assignedGroup;
        [SerializeField]
        private GameObject ressetButton;
        /// <summary>
        /// Height and yaw captured in OnGrab and held constant by WhileGrabbed.
        /// </summary>
        private float _yPos;
        private float _yRot;

        private Vector3 _lastFramePos;
        private Quaternion _lastFrameRot;

        private void Start()
        {
            AnatomyModuleManager.Instance.AnatomyDataManager.OnPartBundleDespawn += CheckForEmptySystemAndDisableUI;

            // Relies on the hierarchy system transform → holder → this panel.
            _parentTransform = transform.parent;
            _systemTransform = _parentTransform.parent;

            // The assignment inside the argument sets _assignedGroup to group 0 before the call;
            // the manager's Awake and group 0 must already exist.
            _AssignedUIPositionInGroup = SystemIndependentMovementManager.s_Instance.AddSystemToGroup(this.gameObject, _assignedGroup = SystemIndependentMovementManager.s_Instance._SystemGroups[0]);

            _lastFramePos = _parentTransform.position;
            _lastFrameRot = _parentTransform.rotation;

            ThemeManager.Instance.AddPanelToThemeCategory("Anatomy", this);
            IntializeUITheme(ThemeManager.Instance._CurrentTheme);


            _canvasScaler.referencePixelsPerUnit = 1f;
        }

        /// <summary>
        /// Flips the hierarchy so the holder follows the controller and the system follows the
        /// panel.
        /// </summary>
        public void OnGrab(Transform controller)
        {
            _yPos = _parentTransform.position.y;
            _yRot = _systemTransform.eulerAngles.y;
            _IsGrabed = true;
            _grabbingController = controller;
            _parentTransform.parent = _grabbingController;
            _systemTransform.parent = transform;
        }

        /// <summary>
        /// Runs on every bundle despawn, but acts only when no spawned system is listed under this
        /// object's name. It then ends any grab, sends the system back to the default group at the
        /// model offset, and hides the holder.
        /// </summary>
        void CheckForEmptySystemAndDisableUI()
        {
            if(!AnatomyDataManager.Instance._SpawnedSystems.ContainsKey(this.gameObject.name))
            {
                if(_IsGrabed)
                {
                    // Undoes the grab the same way OnGrabRelease does, and also clears the
                    // controller's _IsGrabbing flag.
                    _grabbingController.GetComponent<Org_VRInteractorController>()._IsGrabbing = false;
                    _IsGrabed = false;
                    _grabbingController = null;
                    _systemTransform.parent = null;
                    _parentTransform.parent = _systemTransform;
                }

                if(_assignedGroup != SystemIndependentMovementManager.s_Instance._SystemGroups[0])
                {
                    // _assignedGroup is null when the despawn happens while the panel is detached.
                    if(_assignedGroup != null)
                    {
                        SystemIndependentMovementManager.s_Instance.RemoveSystemFromGroup(this.gameObject, _assignedGroup);

                    }
                    _assignedGroup = SystemIndependentMovementManager.s_Instance._SystemGroups[0];
                    _AssignedUIPositionInGroup = SystemIndependentMovementManager.s_Instance.AddSystemToGroup(this.gameObject, _assignedGroup);
                    _systemTransform.parent = _assignedGroup.transform;
                    _systemTransform.localPosition = AnatomyModuleManager._ModelOffset;
                    _systemTransform.localRotation = Quaternion.identity;
                    _systemTransform.localScale = Vector3.one;
                    ModelTransformInteractionControllerVR.ReplaceMovableObject(_assignedGroup.transform);
                    SystemIndependentMovementManager.s_Instance._SystemGroups[0].SetSelected(true);
                }
                transform.parent.gameObject.SetActive(false);
            }
        }


        public void OnGrabRelease()
        {
            _IsGrabed = false;
            _grabbingController = null;
            _systemTransform.parent = null;
            _parentTransform.parent = _systemTransform;

            SystemIndependentMovementGroupComponent closestGroup = null; 
            if (SystemIndependentMovementManager.s_Instance.IsSystemInProximityToGroup(_systemTransform))
            {
                closestGroup = SystemIndependentMovementManager.s_Instance.GetClosestGroupToSystem(_systemTransform);
                _assignedGroup = closestGroup;
                _systemTransform.parent = _assignedGroup.transform;
                Resset();
                ModelTransformInteractionControllerVR.ReplaceMovableObject(_assignedGroup.transform);
                SystemIndependentMovementManager.s_Instance.RessetSelectedGroups();
                _assignedGroup.SetSelected(true);
                _assignedGroup.SetDissolveMaterials();


                // A system still listed in this group keeps its existing slot instead of claiming
                // a second one.
                if(closestGroup.ContainsSystem(this.gameObject))
                {
                    return;
                }
                _AssignedUIPositionInGroup = SystemIndependentMovementManager.s_Instance.AddSystemToGroup(this.gameObject, _assignedGroup);

            }
            else
            {
                // A still-assigned group means the panel never went more than 0.25 from its slot,
                // so the system goes back under it without easing.
                if (_assignedGroup != null)
                {
                    _systemTransform.parent = _assignedGroup.transform;
                    return;
                }


                GameObject newSystemGroupGameObject = new GameObject("SystemGroup " + SystemIndependentMovementManager.s_Instance._SystemGroups.Count.ToString());

                // Rotation and height are overwritten just below: the group keeps only the
                // grab-time yaw and sits at panel height minus the offset's y.
                newSystemGroupGameObject.transform.SetPositionAndRotation(_systemTransform.position - AnatomyModuleManager._ModelOffset, _systemTransform.rotation);

                _assignedGroup = newSystemGroupGameObject.AddComponent<SystemIndependentMovementGroupComponent>();

                SystemIndependentMovementManager.s_Instance._SystemGroups.Add(_assignedGroup);
                newSystemGroupGameObject.transform.rotation = Quaternion.Euler(0, _yRot, 0);

                newSystemGroupGameObject.transform.position = new Vector3(newSystemGroupGameObject.transform.position.x, this.transform.position.y - AnatomyModuleManager._ModelOffset.y, newSystemGroupGameObject.transform.position.z);

                _systemTransform.parent = newSystemGroupGameObject.transform;
                _parentTransform.localPosition = Vector3.zero;
                // Same tilted pose that Resset gives an ungrouped holder.
                _parentTransform.localRotation = Quaternion.Euler(-90, 0, 0);

                _assignedGroup.Initialize();

                _AssignedUIPositionInGroup = SystemIndependentMovementManager.s_Instance.AddSystemToGroup(this.gameObject, _assignedGroup);

                SystemIndependentMovementManager.s_Instance.RessetSelectedGroups();

                _assignedGroup.SetSelected(true);
                _assignedGroup.SetDissolveMaterials();

                Resset();
                ModelTransformInteractionControllerVR.ReplaceMovableObject(_assignedGroup.transform);

            }
        }

        /// <summary>
        /// Queues ReturnSystemToDefaultPosition on CoroutineInvoker. When it finishes, the holder
        /// gets zero position and -90 x tilt when ungrouped; otherwise it copies the local pose of
        /// the first member's holder, so holders in a group share one pose.
        /// </summary>
        public void Resset()
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(SystemIndependentMovementManager.s_Instance.ReturnSystemToDefaultPosition(_systemTransform), () => 
            {
                if(_assignedGroup == null)
                {
                    transform.parent.localPosition = Vector3.zero;
                    transform.parent.localEulerAngles = new Vector3(-90, 0, 0);
                }
                else
                {
                    transform.parent.localPosition = _assignedGroup._SystemsInGroup[0].transform.parent.localPosition;
                    transform.parent.localEulerAngles = _assignedGroup._SystemsInGroup[0].transform.parent.localEulerAngles;
                }
            }));
        }

        public void WhileGrabbed()
        {
            // Each frame the holder keeps only the controller's x/z, with the saved height and a
            // fixed tilt plus saved yaw.
            _parentTransform.SetPositionAndRotation(new Vector3(_parentTransform.position.x, _yPos, _parentTransform.position.z), Quaternion.Euler(-90, _yRot, 0));
            if(_assignedGroup == null)
            {
                return;
            }
            // Detaches once the panel is more than 0.25 from its slot; for example, 0.3 away frees
            // the slot and deselects the group.
            if(Vector3.Distance(transform.position, _AssignedUIPositionInGroup.position) > 0.25f)
            {
                SystemIndependentMovementManager.s_Instance.RemoveSystemFromGroup(this.gameObject, _assignedGroup);
                _assignedGroup.SetSelected(false);
                _assignedGroup = null;
                _AssignedUIPositionInGroup = null;
            }
        }

        /// <summary>
        /// SmoothDamp velocity carried across frames, as SmoothDamp needs.
        /// </summary>
        Vector3 vel = Vector3.zero;

        private void Update()
        {
            if(_IsGrabed)
            {
                WhileGrabbed();
                return;
            }
            else
            {
                // While the model is rotating, any movement of the holder is undone. Last-frame
                // values are then taken from the restored pose, so the holder stays frozen until
                // rotation stops.
                if (_parentTransform.position != _lastFramePos &&
                    ModelTransformInteractionControllerVR.s_Instance._isRotating)
                {
                    _parentTransform.SetPositionAndRotation(_lastFramePos, _lastFrameRot);

                }

                _lastFrameRot = _parentTransform.rotation;
                _lastFramePos = _parentTransform.position;
            }
            
            if(_AssignedUIPositionInGroup == null)
            {
                return;
            }
            // Eases toward the slot with 0.5 s smoothing and stops adjusting within 0.01.
            if (Vector3.Distance(transform.position, _AssignedUIPositionInGroup.position) > 0.01f)
            {
                transform.position = Vector3.SmoothDamp(transform.position, _AssignedUIPositionInGroup.position, ref vel, 0.5f);
            }
        }

        private void OnDestroy()
        {
            ThemeManager.Instance.RemovePanelFromThemeCategory("Anatomy", this);
            if (_assignedGroup != null)
            {
                // A failure while leaving the group is logged rather than thrown, so teardown
                // continues to the unsubscribe below.
                try
                {
                    SystemIndependentMovementManager.s_Instance.RemoveSystemFromGroup(this.gameObject, _assignedGroup);
                }
                catch
                {
                    Tester.Error("Sim failed to destroy", "red");
                }
                
            }
            AnatomyModuleManager.Instance.AnatomyDataManager.OnPartBundleDespawn -= CheckForEmptySystemAndDisableUI;

        }


        public void SetSystemIcon(Sprite sprite)
        {
            _systemIcon.sprite = sprite;

        }

        /// <summary>
        /// Background takes the theme's normal button color and the icon takes its font color.
        /// </summary>
        public override void IntializeUITheme(UITheme theme)
        {
            _backgroundImage.color = theme._ButtonColors.normalColor;
            _systemIcon.color = theme._FontColor;
        }

        public override void SetUiTheme(UITheme theme)
        {
            IntializeUITheme(theme);
        }
    }
}
