/*
 * Runs a distance-measuring tool that places pairs of marker points under a holder transform and
 * keeps a record of each pair for saving and network sync. InitializeFeature must run first: it
 * caches the holder, prefab and colour, creates a fresh DistanceData and, in VR, hooks loading
 * events that toggle grabbing. PlaceTool creates a pair on its first call and moves the pair's end
 * point on later calls. ReleaseTool then finishes the pair, refreshes its record and, when online,
 * broadcasts it. SerializeToolData and LoadTool convert between the live pairs and a saved list,
 * and Reset destroys every pair and clears the shared collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LanteMex.Scheduling.Coroutines;

using Newtonsoft.Json.Linq;

using SimpleFileBrowser;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;


namespace LanteMex.Tools
{
	public class Distance : ModelTool, IActivateable, IVisible, ISpawnable, IFeatureWithDependencies<DistanceDependencies>
	{
        /// <summary>
        /// Set by InitializeFeature. Every later member reads the holder, scale modifier and unlock
        /// flag through it, so initialization has to come first.
        /// </summary>
        private DistanceDependencies _distanceDependencies;

        private bool _isActivated;
		public bool IsActivated => _isActivated;
		
		private bool _isVisible;
        public bool IsVisible => _isVisible;

        /// <summary>
        /// Live record of the tool. _DistanceAccessor maps each pair's start-point component to its
        /// info and drives Show, Hide, Reset and SerializeToolData. _DistancePairs is rebuilt from
        /// it only when serializing.
        /// </summary>
        private DistanceData _toolInstanceData;

        Vector3 _startingHolderPos;
        Quaternion _startingHolderRot;

        /// <summary>
        /// The pair being drawn. The start point is non-null from the first PlaceTool call until
        /// ReleaseDistEnum clears it, and PlaceTool uses this to tell a new pair from a drag
        /// update.
        /// </summary>
        public GameObject _currentDistancePair;
		public GameObject _currentDistancePointStart;
		public GameObject _currentDistancePointEnd;

        Transform _distanceHolder;
        Color _currentColor;
        /// <summary>
        /// Holds one empty "DistancePair" parent per measurement. InitializeToolInstance adds to it
        /// and Reset clears it.
        /// </summary>
        public List<GameObject> _ToolsInstances { get; set; } = new List<GameObject>();
        public GameObject _ToolPrefab { get; set; }

        public override ToolType ToolID => ToolType.Distance;

        public override ToolInstanceData ToolInstanceData
		{
			get => _toolInstanceData;
		}

        public IEnumerator InitializeFeature(DistanceDependencies dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _distanceDependencies = dependencies;

            _ToolsInstances = new List<GameObject>();

            // Picks the ToolData whose type is Distance. Its prefab is used for both points of
            // every pair.
            ToolData _distanceToolData = _distanceDependencies._DistanceData.ToolsData.Find(x => x.ToolType == ToolID);
            _currentColor = _distanceDependencies._DistanceSettings.ToolColor.ToolColorVal;
			_distanceHolder = _distanceDependencies._DistanceHolder;
			_startingHolderPos = _distanceDependencies._DistanceHolder.transform.position;
			_startingHolderRot = _distanceDependencies._DistanceHolder.transform.rotation;

			_ToolPrefab = _distanceToolData.ToolPrefab;

            // A fresh record is made on each initialization, so pairs from an earlier session are
            // not kept in memory.
            _toolInstanceData = new DistanceData();

			// In VR, grab components are switched off while a loading screen runs and back on
			// afterwards. DestroyFeature removes the same two handlers.
			if (AppManager.Instance._IsVR)
			{
				LoadingUIManager.Instance._OnLoadingStarted += DisableInteraction;
				LoadingUIManager.Instance._OnLoadingFinished += EnableInteraction;
            }

            // Completion is reported before the single yield. onSuccess and onError are not
            // invoked here.
            onComplete?.Invoke();
            yield return null;
        }
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
			if (AppManager.Instance._IsVR)
			{
                LoadingUIManager.Instance._OnLoadingStarted -= DisableInteraction;
                LoadingUIManager.Instance._OnLoadingFinished -= EnableInteraction;
            }

			// Reset destroys every pair, so tearing the feature down also clears the markers from
			// the scene.
			Reset();

			yield return null;
        }


        public void Activate()
		{
			_isActivated = true;
		}

		public void Deactivate()
		{
			_isActivated = false;
        }


        /// <summary>
        /// Show and Hide set both the flag and the saved _ToolIsVisible. They toggle the start
        /// point and its linked end point for every recorded pair.
        /// </summary>
        public void Show()
        {
            _isVisible = true;
            _toolInstanceData._ToolIsVisible = true;

            // Only pairs present in _DistanceAccessor are toggled. The pair parent objects stay
            // active.
            foreach (var distPoint in _toolInstanceData._DistanceAccessor.Keys)
            {
                distPoint.gameObject.SetActive(true);
                distPoint._EndPoint.SetActive(true);
            }
        }

        public void Hide()
        {
            _isVisible = false;
            _toolInstanceData._ToolIsVisible = false;

            foreach (var distPoint in _toolInstanceData._DistanceAccessor.Keys)
            {
                distPoint.gameObject.SetActive(false);
                distPoint._EndPoint.SetActive(false);
            }
        }


        public override void Reset()
		{
            // Destroys the recorded points first, then every direct child of the holder, which
            // takes the pair parents and anything still under them. GameObject.Destroy takes
            // effect at the end of the frame, so iterating the holder while destroying its
            // children does not disturb the loop.
            foreach (var DistanceStart in _toolInstanceData._DistanceAccessor.Keys)
            {
                GameObject.Destroy(DistanceStart.gameObject);
                GameObject.Destroy(DistanceStart._EndPoint);
            }

            foreach (Transform distPair in _distanceHolder)
			{
				GameObject.Destroy(distPair.gameObject);
            }

            // The collections are cleared only after the loops, so the dictionary stays intact
            // while its keys are being enumerated.
            _toolInstanceData._DistancePairs.Clear();
            _toolInstanceData._DistanceAccessor.Clear();
            _ToolsInstances.Clear();
        }

		/// <summary>
		/// Runs when loading finishes. Grabbing is restored only while
		/// NetworkManager.Instance.CheckNet() returns true, and only on XRGrabInteractable
		/// components two levels below the holder (pair, then point).
		/// </summary>
		private void EnableInteraction()
		{
			if (_distanceHolder != null)
			{
				if (NetworkManager.Instance.CheckNet())
				{
					foreach (Transform distPair in _distanceHolder)
					{
						foreach (Transform distHalf in distPair)
						{
							if (distHalf.TryGetComponent(out XRGrabInteractable interactable))
							{
								interactable.enabled = true;
							}
						}
					}
				}
			}
        }

        /// <summary>
        /// Runs when loading starts and disables every such component whatever the network state.
        /// </summary>
        private void DisableInteraction()
		{
            if (_distanceHolder != null)
            {
                foreach (Transform distPair in _distanceHolder)
                {
                    foreach (Transform distHalf in distPair)
                    {
                        if (distHalf.TryGetComponent(out XRGrabInteractable interactable))
                        {
                            interactable.enabled = false;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Multiplies each point's local position by the dependency's scale modifier, but only
        /// while CheckNet() holds. For example, a point at (0.1, 0, 0) with modifier 2 moves to
        /// (0.2, 0, 0). Afterwards the first point's local scale is stored as the distance scale.
        /// </summary>
        public void UpdateDistanceScale() 
		{
			TesterLogger.Log($"UPDATE DISTANCE SCALE", "white");

			foreach (Transform distPair in _distanceHolder)
			{
				foreach (Transform distHalf in distPair)
				{
                    if (NetworkManager.Instance.CheckNet())
					{
                        distHalf.localPosition *= _distanceDependencies._ScaleModifier();
                    }
					
				}
			}

			// The scale is read from the first child of the first pair, which is its start point
			// because that point is created first. With no pairs, the stored scale keeps its old
			// value.
			if (_distanceHolder.childCount > 0) 
				_toolInstanceData._DistanceScale = _distanceHolder.GetChild(0).GetChild(0).localScale;



			Tester.Log($"UPDATE DISTANCE SCALE: " + _distanceDependencies._ScaleModifier() + " " + _toolInstanceData._DistanceScale.x.ToString("F4"));
		}

		/// <summary>
		/// Only the x component is returned. SetDistanceScale writes a uniform vector, so all three
		/// components match.
		/// </summary>
		public float GetDistanceScale()
		{
			return _toolInstanceData._DistanceScale.x;
		}

		public void SetDistanceScale(float a)
		{ 
			_toolInstanceData._DistanceScale = new Vector3(a,a,a);
		}

		/// <summary>
		/// Returns world positions in holder order, one entry per point currently under a pair. A
		/// finished pair gives two consecutive entries, start then end.
		/// </summary>
		public List<Vector3> GetDistsPos()
		{
            List<Vector3> positions = new List<Vector3>();  
			foreach (Transform distPair in _distanceHolder)
			{
				foreach (Transform distHalf in distPair)
				{
					positions.Add(distHalf.position);
				}
			}
			return positions;
        }

        public void DetachDistancePoints()
        {
        }

        public void ReattachDistancePoints()
        {
        }

        public override void Initialize()
        {

        }

        /// <summary>
        /// Instantiates the prefab at the given world position with no rotation. It is then
        /// reparented with the world pose kept, so a null parent leaves it at the scene root.
        /// </summary>
        public GameObject CreateToolInstance(Vector3 position, Transform parent = null, bool WorldPositionStays = false)
        {
            GameObject newToolInstance = GameObject.Instantiate<GameObject>
                (_ToolPrefab, position, Quaternion.identity);

            newToolInstance.transform.position = position;
			newToolInstance.transform.SetParent(parent, true);

            return newToolInstance;
        }

        /// <summary>
        /// Does nothing unless the tool is both activated and visible.
        /// </summary>
        public void PlaceTool(Vector3 position, Transform parent = null, bool WorldPositionStays = false)
        {
			if (IsActivated && IsVisible)
			{
                // No pair is in progress, so this builds the pair parent, puts a start point under
                // it and an end point under the caller's parent, colours both and registers the
                // pair.
                if (_currentDistancePointStart == null)
                {
                    GameObject newDistancePair = new GameObject("DistancePair");
                    newDistancePair.transform.SetParent(_distanceHolder, false);
                    _currentDistancePair = newDistancePair;

                    _currentDistancePointStart 
						= CreateToolInstance(position, newDistancePair.transform, WorldPositionStays);
                    // While dragging, the end point stays under the caller's parent.
                    // ReleaseDistEnum moves it under the pair.
                    _currentDistancePointEnd = CreateToolInstance(position, parent, WorldPositionStays);

                    _currentDistancePointStart.GetComponent<LineRenderer>()
                        .material.SetColor("_Color", _currentColor);
                    _currentDistancePointStart.GetComponent<MeshRenderer>().material.color
                        = _currentDistancePointEnd.GetComponent<MeshRenderer>().material.color
                        = _currentColor;

                    InitializeToolInstance(newDistancePair, _currentDistancePointStart, _currentDistancePointEnd, _currentColor);
                }
                else if (!NetworkManager.Instance.CheckNet())
                {
                    _currentDistancePointEnd.transform.position = position;
                }
            }
        }

		/// <summary>
		/// Shared by live placement and LoadTool. It colours both points, links each point's
		/// _EndPoint to the other and marks the end as not the starting point. It then wires the
		/// grab listeners and adds the pair to _DistanceAccessor, keyed by the start point's
		/// DistanceMeasurement.
		/// </summary>
		private void InitializeToolInstance(GameObject newDistancePair, GameObject distanceStart, GameObject distanceEnd, Color color)
		{
            DistanceMeasurement distanceDataStart = distanceStart.GetComponent<DistanceMeasurement>();
            DistanceMeasurement distanceDataEnd = distanceEnd.GetComponent<DistanceMeasurement>();

            XRGrabInteractable startGrabInteractable = distanceStart.GetComponent<XRGrabInteractable>();
            XRGrabInteractable endGrabInteractable = distanceEnd.GetComponent<XRGrabInteractable>();

            distanceStart.GetComponent<LineRenderer>().material.SetColor("_Color", color);
            distanceStart.GetComponent<MeshRenderer>().material.color = distanceEnd.GetComponent<MeshRenderer>().material.color
				= color;
            distanceDataStart._DistanceText.color = distanceDataEnd._DistanceText.color = color;

			//distance data of each component are related
			distanceDataStart._EndPoint = distanceEnd;
			// The mutual links let either point find its partner. Show, Hide and Reset reach the
			// end point only through the start's _EndPoint.
			distanceDataEnd._EndPoint = distanceStart;
			distanceDataEnd._IsStartingPoint = false;

            // Selection visuals change only when the module unlocks the tool or the client has
            // privileges.
            startGrabInteractable.selectEntered.AddListener(status =>
			{
                if (_distanceDependencies._IsUnlockedInModule || NetworkManager.ClientWithPrivileges) { 
                    distanceDataStart.SelectPoint(true);
                }
            });

            startGrabInteractable.selectExited.AddListener(status =>
			{
                if (_distanceDependencies._IsUnlockedInModule || NetworkManager.ClientWithPrivileges)
                {
                    distanceDataStart.SelectPoint(false);
                } 
                // The pair info is refreshed after any release, whatever the privileges.
                _toolInstanceData._DistanceAccessor[distanceDataStart].UpdatePairInfo();
            });

            endGrabInteractable.selectEntered.AddListener(status => {
                if (_distanceDependencies._IsUnlockedInModule || NetworkManager.ClientWithPrivileges)
                {
                    distanceDataEnd.SelectPoint(true);
                }
            });

            endGrabInteractable.selectExited.AddListener(status => {
                if (_distanceDependencies._IsUnlockedInModule || NetworkManager.ClientWithPrivileges)
                {
                    distanceDataEnd.SelectPoint(false);
                }
                // The end point's release looks up the entry by the start component, because only
                // start points are keys. Registering the same start twice would make the Add below
                // throw.
                _toolInstanceData._DistanceAccessor[distanceDataStart].UpdatePairInfo();
            });


            //adding distance to the dictionary
            _toolInstanceData._DistanceAccessor.Add(distanceDataStart, new DistanceData.DistanceInfo(distanceDataStart, color));

            //handling interaction first time when placed
            startGrabInteractable.enabled = endGrabInteractable.enabled
				= (_distanceDependencies._IsUnlockedInModule && (!PhotonNetwork.inRoom || NetworkManager.isTrueMaster)) || NetworkManager.ClientWithPrivileges;

            // Grabbing was enabled above only for an unlocked tool outside a Photon room or on the
            // true master, or for a privileged client. The pair parent is recorded last.
            _ToolsInstances.Add(newDistancePair);
        }

		/// <summary>
		/// Runs ReleaseDistEnum on the shared CoroutineInvoker. It expects PlaceTool to have
		/// created a pair that is still in progress.
		/// </summary>
		public void ReleaseTool()
		{
			CoroutineInvoker.Instance.StartCoroutine(ReleaseDistEnum());
        }

        IEnumerator ReleaseDistEnum()
        {
            // Reparenting with the world position kept leaves the end point where it was dropped
            // while making it part of the pair.
            _currentDistancePointEnd.transform.SetParent(_currentDistancePair.transform, true);

            // The rest runs at the end of the current frame, after this frame's updates.
            yield return new WaitForEndOfFrame();

            _currentDistancePointEnd.GetComponent<DistanceMeasurement>().ToggleMeasuringMode(false);

            DistanceMeasurement distanceDataStart = _currentDistancePointStart.GetComponent<DistanceMeasurement>();
            // Replaces the entry added at placement with one built from the released state,
            // keeping the same colour.
            _toolInstanceData._DistanceAccessor[distanceDataStart] = new DistanceData.DistanceInfo(distanceDataStart, _currentColor);

            Vector3 end_pos = _currentDistancePointEnd.transform.position;
            Vector3 start_pos = _currentDistancePointStart.transform.position;

            // The displayed text is captured before the point references are cleared.
            string dist = _currentDistancePointEnd.GetComponent<DistanceMeasurement>()._DistanceText.text;

            _currentDistancePointStart = null;
            _currentDistancePointStart = null;
            // With the current references cleared, the next PlaceTool call starts a new pair.
            _currentDistancePointEnd = null;

            TesterLogger.Log("SEND LAST POS: " + end_pos.ToString("f5"));

            // When CheckNet(false) passes, the final end position, distance text, current
            // modifier, active tool and an incremented order counter are sent through OnModeAction
            // with action code 9700.
            if (NetworkManager.Instance.CheckNet(false))
            {
                Dictionary<string, object> data = new Dictionary<string, object>
                {
                    { "Continuous", true },
                    { "Release", true },
                    { "PlacePos", end_pos },
                    { "Distance", dist },
                    { "DistanceMod", DICOMModuleManager.Instance.DICOMInfoHolder._CurrentDistanceModifier },
                    { "Tool", DICOMModuleManager.Instance.DICOMToolsManager._ActiveTool},
                    { "Order", NetworkManager.IncStateCounter() }
                };
                //create the object on network but dont update position (no need as we are creating with last updated position)
                NetworkManager.OnModeAction?.Invoke(9700, data, null);
            }
        }
        /// <summary>
        /// Applies only to pairs created afterwards. Existing points keep their colour.
        /// </summary>
        public void ChangeColor(Color color)
        {
            _currentColor = color;
        }

        /// <summary>
        /// Rebuilds _DistancePairs from the accessor so the saved list matches the current pairs.
        /// It then stores the first start point's scale and the current global modifier.
        /// </summary>
        public override ToolInstanceData SerializeToolData()
        {
            _toolInstanceData._DistancePairs.Clear();

            foreach (KeyValuePair<DistanceMeasurement, DistanceData.DistanceInfo> distanceEntry in _toolInstanceData._DistanceAccessor)
            {
                _toolInstanceData._DistancePairs.Add
					(new DistanceData.DistanceInfo(distanceEntry.Value._DistanceStartPointData, distanceEntry.Value._ObjectColor));
            }


            if (_distanceHolder.childCount > 0)
				 _toolInstanceData._DistanceScale = _distanceHolder.GetChild(0).GetChild(0).localScale;

            _toolInstanceData._DistanceScaleModifier = DICOMModuleManager.Instance.DICOMInfoHolder
				._CurrentDistanceModifier;

			return ToolInstanceData;
        }

        /// <summary>
        /// Clears the scene and rebuilds each saved pair. Each gets a parent with the saved local
        /// pose and scale, plus two prefab instances at their saved local positions with the shared
        /// saved scale, all wired through InitializeToolInstance.
        /// </summary>
        public override void LoadTool(JObject toolSavedData)
        {
            Reset();

            List<DistanceData.DistanceInfo> distsDataList = (List<DistanceData.DistanceInfo>)
				toolSavedData["_DistancePairs"].ToObject(typeof(List<DistanceData.DistanceInfo>));

            Vector3 distScale = (Vector3)toolSavedData["_DistanceScale"].ToObject(typeof(Vector3));

            

            foreach (DistanceData.DistanceInfo distancePair in distsDataList) 
			{
                GameObject distancePairObject = new GameObject("DistancePair");
                // The local pose is assigned after parenting, so the world-position flag here has
                // no effect on the final placement.
                distancePairObject.transform.SetParent(_distanceHolder, true);

                distancePairObject.transform.localPosition = distancePair._PairPosition;
                distancePairObject.transform.localRotation = distancePair._PairRotation;

                distancePairObject.transform.localScale = distancePair._PairScale;

                GameObject distStart = GameObject.Instantiate<GameObject>(_ToolPrefab);
                distStart.transform.SetParent(distancePairObject.transform, true);
                distStart.transform.localPosition = distancePair._DistanceStartPoint;
                distStart.transform.localScale = distScale;

                GameObject distEnd = GameObject.Instantiate<GameObject>(_ToolPrefab);
                distEnd.transform.SetParent(distancePairObject.transform, true);
                distEnd.transform.localPosition = distancePair._DistanceEndPoint;
                distEnd.transform.localScale = distScale;

                this.InitializeToolInstance(distancePairObject, distStart, distEnd, distancePair._ObjectColor);
            }

            // Visibility is applied after all pairs exist, so Show or Hide reaches every point.
            if ((bool)toolSavedData["_ToolIsVisible"].ToObject(typeof(bool)))
            {
                Show();
            }
            else
            {
                Hide();
            }

            // The saved modifier is written back to the global DICOMInfoHolder, the same value
            // SerializeToolData reads.
            DICOMModuleManager.Instance.DICOMInfoHolder._CurrentDistanceModifier 
				= (float)toolSavedData["_DistanceScaleModifier"].ToObject(typeof(float));
        }

        /// <summary>
        /// Calls SyncDistPoints on each DistanceMeasurement under the DICOMInfoHolder's holder.
        /// Inactive ones are skipped, since GetComponentsInChildren is called without
        /// includeInactive.
        /// </summary>
        public void SyncNetAllDistancePoints()
        {
            foreach (DistanceMeasurement distance in DICOMModuleManager.Instance
                   .DICOMInfoHolder._DistanceHolder.GetComponentsInChildren<DistanceMeasurement>())
            {
                distance.SyncDistPoints();
            }
        }
    }
}
