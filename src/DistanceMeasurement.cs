/*
 * Measures the distance between two paired points that share one parent. The starting point draws
 * a line to its end point each frame, converts the world distance to millimetres and writes the
 * result into the end point, which shows it as a label turned toward the camera. Selecting a
 * starting point passes the measuring toggle on to its end point. Deselecting a point queues a
 * sync that runs once the frame ends and, if the network check passes, broadcasts the point's
 * position, pair index, label text and distance modifier.
 */
using LanteMex.Anatomy;
using LanteMex.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LanteMex.Scheduling.Coroutines;
public class DistanceMeasurement : MonoBehaviour
{
    public GameObject _EndPoint;
    public LineRenderer _LineRenderer;
    public float _DistanceMeasured;
    public bool _IsStartingPoint = true;
    public Text _DistanceText;
    private bool _currentlyMeasuring = true;
    public Vector3 prevplace;
    private Vector3 prevparentplace;
    public bool parentmove;
    public bool netmove;
    private int NetCounter;
    private bool isGrabbed;

    void Start()
    {
        prevplace = transform.position;
        prevparentplace = DICOMInfoHolder.instance._VolumeObject.transform.position;
        parentmove = false;
        netmove = false;
    }

    void Update()
    {
        if (_IsStartingPoint)
        {
            MeasureDistance();
        }
        else
        {
            if (_DistanceText.enabled == false)
                _DistanceText.enabled = true;

            // Only end points reach this branch, so the value shown is the one the starting point
            // wrote into _DistanceMeasured, formatted with two decimals; for example, 50 becomes
            // "50.00 mm".
            _DistanceText.text = _DistanceMeasured.ToString("F2") + " mm";
            // Points the label's forward axis from the main camera toward the label, so it stays
            // turned toward the viewer as either of them moves.
            _DistanceText.transform.rotation = Quaternion.LookRotation(_DistanceText.transform.position - Camera.main.transform.position);
        }
    }
    public void SyncDistPoints()
    {
        CoroutineInvoker.Instance.StopCoroutine(SyncDistPointsEnum());
        CoroutineInvoker.Instance.StartCoroutine(SyncDistPointsEnum());

    }
    IEnumerator SyncDistPointsEnum()
    {
        {
            yield return new WaitForEndOfFrame();
            TesterLogger.Log("SYNC DISTANCE POINT", "white");

            var parent = transform.parent.gameObject;
            // Index of this pair's parent in the Distance tool's instance list, or -1 if the
            // parent is not in that list.
            int pairingIndex = DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>()._ToolsInstances.FindIndex(x => x == parent);
            string distanceInMillimeters = "";

            // A starting point never updates its own label, so its text is read from its sibling
            // under the same parent: child 1 when this point is child 0, otherwise child 0.
            if (_IsStartingPoint)
            {
                if (transform.GetSiblingIndex() == 0)
                {
                    distanceInMillimeters = transform.parent.GetChild(1).GetComponent<DistanceMeasurement>()._DistanceText.text;
                }
                else
                {
                    distanceInMillimeters = transform.parent.GetChild(0).GetComponent<DistanceMeasurement>()._DistanceText.text;
                }
            }
            else
            {
                distanceInMillimeters = _DistanceText.text;
            }

            // The text and index are gathered before this check; without a network the coroutine
            // ends here and nothing is sent.
            if (NetworkManager.Instance.CheckNet() == false)
            {
                yield break;
            }

            var data = new Dictionary<string, object>
            {
            { "Change", (int)GeneralChange.DISTANCE_POINT_POSITION },
            { "DistancePointPos", transform.position },
            { "DistancePairIndex", pairingIndex },
            { "IsStartingPoint", _IsStartingPoint },
            { "Distance", distanceInMillimeters },
            { "DistanceMod", DICOMModuleManager.Instance.DICOMInfoHolder._CurrentDistanceModifier },
            { "Order", NetworkManager.IncStateCounter() }
            };
            NetworkManager.OnModeAction?.Invoke((int)GeneralProperty.DISTANCE_CHANGE, data, null);
        }
    }
    private void MeasureDistance()
    {
        if (_LineRenderer.enabled == false)
        {
            _LineRenderer.enabled = true;
        }

        if (_EndPoint != null)
        {
            _LineRenderer.SetPosition(0, transform.position);
            _LineRenderer.SetPosition(1, _EndPoint.transform.position);
        }

        // The world distance is multiplied by the start scale modifier and by 1000, then divided
        // by the current distance modifier; for example, 0.05 units with both modifiers at 1 gives
        // 50 mm.
        _DistanceMeasured = Vector3.Distance(transform.position, _EndPoint.transform.position) * DICOMModuleManager.Instance.DICOMInfoHolder._StartScaleModifier * 1000 / DICOMModuleManager.Instance.DICOMInfoHolder._CurrentDistanceModifier;
        _EndPoint.GetComponent<DistanceMeasurement>()._DistanceMeasured = _DistanceMeasured;
    }


    public void ToggleMeasuringMode(bool status)
    {
        _currentlyMeasuring = status;
    }
    public bool isselected = false;


    public void SelectPoint(bool status)
    {
        if (NetworkManager.Instance.CheckNet(true) == false)
        { return; }

        // A starting point passes the measuring toggle on to its end point, so the end point's
        // flag follows the selection of either point.
        if (_IsStartingPoint)
        {
            _EndPoint.GetComponent<DistanceMeasurement>().ToggleMeasuringMode(status);
        }
        else
        {
            ToggleMeasuringMode(status);
        }
        isselected = status;

        // Only deselection triggers a sync, so the position is broadcast once the point is
        // released.
        if (status == false)
            SyncDistPoints();

    }
    [ContextMenu("TOGGLE SELECT DIS POINT")]
    public void ToggleIsSelected()
    {
        SelectPoint(!isselected);
    }
    /// <summary>
    /// Writes this point's value into the end point's label, so it relies on _EndPoint being set.
    /// </summary>
    public void UpdateText()
    {
        _EndPoint.GetComponent<DistanceMeasurement>()._DistanceText.text = _DistanceMeasured.ToString("F2") + " mm";
    }
}
