/*
 * Moves the ultrasound probe. In VR, a select press on either hand reparents the probe under that
 * hand, and a release returns it under UltrasoundManager. Trigger contacts nudge its rigidbody
 * away from the other collider. Moves received through ProbeMoveListener are eased by a coroutine.
 * Each frame in which the probe moved, Update refreshes the ultrasound noise and, every third such
 * frame, sends the pose over the network.
 */
using LanteMex.Input;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
namespace LanteMex.Ultrasound
{
    public class UltraProbeController : MonoBehaviour
    {
        public Camera USCamera;
        public Camera ClipCamera;
        public GameObject ActiveRectangle;
        public GameObject CurvedRectangle;
        public GameObject LinearDepthRectangle;
        public GameObject LinearRectangle;
        public GameObject CardiacRectangle;
        public GameObject CurvedBody;
        public GameObject LinearBody;
        public GameObject CardiacBody;
        public Camera SelectionCamera;
        public GameObject DissolvePos;
        public float LastValidY;
        public bool PassedBounds;
        public GameObject ProbeObj;
        public Vector3 mousePosition;
        /// <summary>
        /// Set true when a hand grabs the probe and false on release.
        /// </summary>
        bool ProbeAttached = false;
        /// <summary>
        /// Gates all four input handlers and the work in Update; Start sets it true only after
        /// every handler is registered.
        /// </summary>
        public bool CanMove = false;
        public GameObject ProbeModelHolder;
        Vector3 oldPos;
        public GameObject DummyProbe;
        private float zAxis = 5.07f;

        void Start()
        {
            // Grab with the right hand: SetParent keeps the world pose, so the probe does not jump
            // when it attaches.
            InputManager.SetSelectRightPressDownAction((InputAction.CallbackContext context)
                    =>
            {
                if (!CanMove)
                    return;
                transform.SetParent(Org_VRInteractorController.s_RightHandInstance.transform);
                // Zeroes DummyProbe's local pose so it sits exactly at its parent's origin.
                DummyProbe.transform.localPosition = Vector3.zero;
                DummyProbe.transform.localEulerAngles = Vector3.zero;

                ProbeAttached = true;

                Tester.Log("PRESS DOWN ACTION R", "white");
            });

            InputManager.SetSelectLeftPressDownAction((InputAction.CallbackContext context)
                    =>
            {
                if (!CanMove)
                    return;
                transform.SetParent(Org_VRInteractorController.s_LeftHandInstance.transform);

                DummyProbe.transform.localPosition = Vector3.zero;
                DummyProbe.transform.localEulerAngles = Vector3.zero;

                ProbeAttached = true;
                Tester.Log("PRESS DOWN ACTION L", "white");
            });


            InputManager.SetSelectRightPressUpAction((InputAction.CallbackContext context)
                    =>
            {
                if (!CanMove)
                    return;
                // Release returns the probe under UltrasoundManager, again keeping its world pose.
                transform.SetParent(UltrasoundManager.Instance.transform);
                ProbeAttached = false;
            });

            InputManager.SetSelectLeftPressUpAction((InputAction.CallbackContext context)
                 =>
            {
                if (!CanMove)
                    return;
                transform.SetParent(UltrasoundManager.Instance.transform);
                ProbeAttached = false;
            });
            CanMove = true;
        }

        /// <summary>
        /// Only colliders on layer 12 push the probe back on entry, but any trigger sets
        /// PassedBounds.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == 12)
            {
                Tester.Log(other.gameObject.layer, "white");
                CorrectPosition(other.transform.position);
            }
            PassedBounds = true;
        }

        /// <summary>
        /// While overlapping any trigger, whatever its layer, the probe keeps being pushed out each
        /// physics step.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            PassedBounds = true;
            CorrectPosition(other.transform.position);
        }
        /// <summary>
        /// Any exit clears the flag, even while another trigger still overlaps.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            PassedBounds = false;
        }

        /// <summary>
        /// Moves the rigidbody 0.002 units along the direction from the other position to the probe
        /// and stops its velocity. For example, a probe at (0,0,1) and other at (0,0,0) ends at
        /// (0,0,1.002). If the two positions coincide, normalized yields zero and the probe does
        /// not move.
        /// </summary>
        void CorrectPosition(Vector3 otherpos)
        {
            this.GetComponent<Rigidbody>().position += (this.GetComponent<Rigidbody>().position - otherpos).normalized * 0.002f;
            GetComponent<Rigidbody>().velocity = Vector3.zero;
        }

        /// <summary>
        /// Duration in seconds of an eased move; ProbeMoveListener overwrites it.
        /// </summary>
        float OverTime = 0.01f;

        /// <summary>
        /// Stores the target, then restarts the coroutine by name. The string-based StopCoroutine
        /// halts a running move, so only one interpolation runs, and the new run starts from the
        /// current pose.
        /// </summary>
        public void ProbeMoveListener(Vector3 targetPos, Quaternion targetRot, float overtime)
        {
            this.TargetPos = targetPos;
            this.TargetRot = targetRot;
            this.OverTime = overtime;
            this.StopCoroutine("ProbeMoveListenerEnum");
            this.StartCoroutine("ProbeMoveListenerEnum");
        }

        /// <summary>
        /// Przylagniecie sondy do miejsca i obrotu wyznaczonego przez innego uzytkownika
        /// </summary>

        IEnumerator ProbeMoveListenerEnum()
        {
            // The interpolation factor is elapsed time over OverTime. For example, OverTime 0.5
            // and 0.25 s elapsed give 0.5, halfway. The loop ends before the factor reaches 1, so
            // the final assignments snap to the exact target. An OverTime of zero or less skips
            // the loop and snaps at once.
            float startTime = Time.time;
            Quaternion RotSource = this.transform.rotation;
            Vector3 PosSource = this.transform.position;
            while (Time.time < startTime + OverTime)
            {
                transform.position = Vector3.Lerp(PosSource, TargetPos, (Time.time - startTime) / OverTime);
                transform.rotation = Quaternion.Lerp(RotSource, TargetRot, (Time.time - startTime) / OverTime);
                yield return null;
            }
            transform.position = TargetPos;
            transform.rotation = TargetRot;
        }
        /// <summary>
        /// Written by ProbeMoveListener before it starts the coroutine, which reads them every
        /// frame.
        /// </summary>
        private Vector3 TargetPos;
        private Quaternion TargetRot;
        
        /// <summary>
        /// Throttles network sends: on frames where the probe moved, it goes 0 to 1 to 2, and the
        /// third such frame sends and resets it to 0.
        /// </summary>
        int NetCounter = 0;
        void Update()
        {
            // Work runs only if the position changed since last frame and DynamicNoise is on for
            // the visualization on UltrasoundManager.Probe's USCamera.
            if (transform.position != oldPos && UltrasoundManager.Probe.USCamera.GetComponent<UltrasoundVisualization>().DynamicNoise)
            {
                if (CanMove)
                {
                    // A random offset from 0 to 50 is written to the noise material's "_offsetX"
                    // before CalcNoise, so the noise pattern changes whenever the probe moves.
                    float rndNoiseX = UnityEngine.Random.Range(0f, 50f);
                    if (UltrasoundManager.Probe.USCamera.GetComponent<UltrasoundVisualization>().NoiseMat)
                    {
                        UltrasoundManager.Probe.USCamera.GetComponent<UltrasoundVisualization>().NoiseMat.SetFloat("_offsetX", rndNoiseX);
                        UltrasoundManager.Probe.USCamera.GetComponent<UltrasoundVisualization>().CalcNoise();
                    }
                    if (NetCounter < 2)
                    {
                        NetCounter++;
                    }
                    else
                    {
                        // If the network check fails, Update returns before oldPos is updated and
                        // with NetCounter still at 2. The next frame therefore sees movement again
                        // and retries the send.
                        if (!NetworkManager.Instance.CheckNet(false))
                            return;
                        // The payload carries the world pose and an order value from
                        // NetworkManager.IncStateCounter, sent as the ProbeMove action.
                        Dictionary<string, object> parameters = new Dictionary<string, object>
                        {
                            {"ProbePos", transform.position },
                            {"ProbeRot", transform.rotation },
                            {"Order", NetworkManager.IncStateCounter()}
                        };
                        NetworkManager.OnModeAction?.Invoke((int)UltrasoundManager.ActionTypesEnum.ProbeMove, parameters, null);
                        NetCounter = 0;
                    }
                }
            }
            // Snapshot for next frame's movement test.
            oldPos = transform.position;
        }

        /// <summary>
        /// Destroys this component's GameObject, then yields once.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            Destroy(this.gameObject);
            yield return null;
        }
    }
}
