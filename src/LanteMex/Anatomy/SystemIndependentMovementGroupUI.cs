/*
 * Grab handle panel for one movable system group. Grabbing puts the panel's parent under the
 * controller and the group under the panel, so the group follows the hand while WhileGrabbed pins
 * its height and keeps only its yaw. Releasing makes the group the parent again and, if another
 * group is close, moves all systems into that group. A reset button created in Awake moves the
 * systems back to the master group, which is index 0 of the manager's _SystemGroups. When the
 * panel is not grabbed, Update undoes any move of it that happens while the model transform is
 * changing.
 */
using UnityEngine;
using UnityEngine.UI;
using LanteMex.Tools;
using UnityEngine.Events;

namespace LanteMex.Anatomy
{
    public class SystemIndependentMovementGroupUI : PanelBase , IGrabbable
    {
        public SystemIndependentMovementGroupComponent _ResponsibleGroup;
        public GameObject _OutlineImg;

        public bool _IsGrabed { get; private set; }

        /// <summary>
        /// Cached in Awake. It is normally a child of _ResponsibleGroup, and it is the object that
        /// gets moved and, for an emptied group, destroyed.
        /// </summary>
        Transform _parent;

        /// <summary>
        /// The height and yaw of _parent, captured on grab and held while grabbed.
        /// </summary>
        float _yPos;
        float yRot;

        /// <summary>
        /// Poses recorded at the end of each non-grabbed Update and restored when the model
        /// transform moves the panel.
        /// </summary>
        private Vector3 _lastFrameParentPos;
        private Vector3 _lastFrameResponsibleGroupPos;

        private Quaternion _lastFrameParentRot;
        private Quaternion _lastFrameResponsibleGroupRot;

        [SerializeField] private RectTransform _resetButtonPosition;
        [SerializeField] private Image _dragImage;
        public bool _DisableIcons;

        private UIInfoBase _resetButtonUIInfoBase;

        public override void Awake()
        {
            _parent = transform.parent;
            _lastFrameParentPos = _parent.position;
            _lastFrameParentRot = _parent.rotation;
            
            _dragImage.sprite = AppUIManager.Instance.GetWhiteIcon("I0016");

            // The reset button is created under the panel's parent and calls
            // MoveSystemsToMasterGroup. Its callback keeps the button's UIInfoBase so that theme
            // changes can refresh it.
            var reset = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                        transform.parent, "I0005", "", ItemStatus.Active, MoveSystemsToMasterGroup, 
                                        _resetButtonPosition, button =>
                                        {
                                            button.GetComponent<Image>().pixelsPerUnitMultiplier = 800f;
                                            _resetButtonUIInfoBase = button;
                                        } );
                                        
            
            // The button is still created, but both it and the drag icon are hidden.
            if(_DisableIcons)
            {
                _dragImage.gameObject.SetActive(false);
                reset.SetActive(false);
            }
                                  
            ThemeManager.Instance.AddPanelToThemeCategory("Anatomy", this);
            IntializeUITheme(ThemeManager.Instance._CurrentTheme);
        }

        public void OnGrab(Transform controller)
        {
            _yPos = _parent.position.y;
            yRot = _parent.rotation.eulerAngles.y;

            _IsGrabed = true;

            SystemIndependentMovementManager.s_Instance.RessetSelectedGroups();
            // The grabbed group becomes the model's movable object and the only selected group.
            ModelTransformInteractionControllerVR.ReplaceMovableObject(_ResponsibleGroup.transform);
            _ResponsibleGroup.SetSelected(true);
            // Reverses the usual hierarchy: _parent goes under the controller and the group under
            // this panel, so the group moves with the hand.
            _parent.parent = controller;
            _ResponsibleGroup.transform.parent = transform;
        }

        public void OnGrabRelease()
        {
            _IsGrabed = false;
            // The group must be detached first. While grabbed it sits under this panel, which is
            // under _parent, so _parent cannot become its child until the group is unparented.
            _ResponsibleGroup.transform.parent = null;
            _parent.parent = _ResponsibleGroup.transform;

            SystemIndependentMovementGroupComponent groupInProximity = null;
            // When the released group lies near another group, that group is selected, made
            // movable and receives all the systems.
            if(SystemIndependentMovementManager.s_Instance.IsGroupInProximityToOtherGroup(
                                _ResponsibleGroup, ref groupInProximity))
            {
                SystemIndependentMovementManager.s_Instance.RessetSelectedGroups();
                groupInProximity.SetSelected(value: true);

                ModelTransformInteractionControllerVR.ReplaceMovableObject(groupInProximity.transform);

                MoveSystemsToGivenGroup(groupInProximity);
            }
        }

        public void WhileGrabbed()
        {
            // Keeps the height from grab time and forces −90° on x with the grab-time yaw, so the
            // panel only slides horizontally.
            _parent.position = new Vector3(_parent.position.x, _yPos, _parent.position.z);
            _parent.rotation = Quaternion.Euler(-90, yRot, 0);
            // A group emptied during a grab is dropped from the manager, and group 0 becomes the
            // movable, selected group. The group sits under this panel during the grab, so
            // destroying _parent removes the group as well.
            if (_ResponsibleGroup._SystemsInGroup.Count == 0)
            {
                SystemIndependentMovementManager.s_Instance._SystemGroups.Remove(_ResponsibleGroup);
                ModelTransformInteractionControllerVR.ReplaceMovableObject(SystemIndependentMovementManager.s_Instance._SystemGroups[0].transform);
                SystemIndependentMovementManager.s_Instance._SystemGroups[0].SetSelected(value: true);

                Destroy(_parent.gameObject);
            }
           
        }

        private void Update()
        {

            if (_IsGrabed)
            {
                WhileGrabbed();
                return;
            }
            else
            {
                // Outside a grab the panel keeps its yaw but is forced upright again every frame.
                _parent.rotation = Quaternion.Euler(-90, _parent.rotation.eulerAngles.y, 0);
            }

            // Set parent pos rot to last frame if grouptranformmodelcontrol was called
            if(_parent.position != _lastFrameParentPos && ModelTransformInteractionControllerVR.s_Instance._TransformIsChanging)
            {
                _parent.position = _lastFrameParentPos;
                _parent.rotation = _lastFrameParentRot;

                // The point holder is restored as well, so the group's icon circle stays where it
                // was.
                _ResponsibleGroup._systemUiHolder.transform.position = _lastFrameResponsibleGroupPos;
                _ResponsibleGroup._systemUiHolder.transform.rotation = _lastFrameResponsibleGroupRot;
            }

            // Recorded after any restore, so the next frame compares against the pose that was
            // kept.
            _lastFrameParentRot = _parent.rotation;
            _lastFrameParentPos = _parent.position;

            _lastFrameResponsibleGroupPos = _ResponsibleGroup._systemUiHolder.transform.position;
            _lastFrameResponsibleGroupRot = _ResponsibleGroup._systemUiHolder.transform.rotation;
        }

        public void MoveSystemsToGivenGroup(SystemIndependentMovementGroupComponent group)
        {
            MoveSystemsToGroup(group);
        }

        public void MoveSystemsToMasterGroup()
        {
            MoveSystemsToGroup(SystemIndependentMovementManager.s_Instance._SystemGroups[0]);
        }

        /// <summary>
        /// For each occupied slot, unregisters the system from this group and points the icon at
        /// the new group. It then reparents the system's transform, resets the icon, and stores the
        /// slot returned by AddSystemToGroup as the icon's new position.
        /// </summary>
        private void MoveSystemsToGroup(SystemIndependentMovementGroupComponent group)
        {
            foreach(var systemUiPosition in _ResponsibleGroup._SystemUiPositions)
            {
                if (systemUiPosition.IsOccupied == true)
                {
                    var systemUI = systemUiPosition.SystemUI.GetComponent<SystemIndependentMovementUIComponent>();
                    SystemIndependentMovementManager.s_Instance.RemoveSystemFromGroup(systemUI._systemTransform.gameObject, _ResponsibleGroup);

                    systemUI._assignedGroup = group;
                    systemUI._systemTransform.parent = group.transform;

                    systemUI.Resset();

                    systemUI._AssignedUIPositionInGroup = 
                        SystemIndependentMovementManager.s_Instance.AddSystemToGroup(systemUI.gameObject, group);
                }
            }
            return;

           
        }

        /// <summary>
        /// Colours are read from ThemeManager's current theme. The reset button's own theme handler
        /// runs only once the button exists.
        /// </summary>
        public override void IntializeUITheme(UITheme theme)
        {
            if (_resetButtonUIInfoBase != null) 
                _resetButtonUIInfoBase._OnChangeTheme?.Invoke();
            
            GetComponent<Image>().color = ThemeManager.Instance._CurrentTheme._ButtonColors.normalColor;
            _dragImage.color = ThemeManager.Instance._CurrentTheme._FontColor;
            _OutlineImg.GetComponent<Image>().color = ThemeManager.Instance._CurrentTheme._SelectionColor;
        }

        public override void SetUiTheme(UITheme theme)
        {
            IntializeUITheme(theme);
        }

        private void OnDestroy()
        {
            ThemeManager.Instance.RemovePanelFromThemeCategory("Anatomy", this);
        }
    }
}
