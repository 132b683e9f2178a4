/*
 * Lets the user pick an organ by pointing a controller at an ultrasound image. A trigger press on
 * either hand stores that controller and runs CheckForOrgan, which raycasts onto the image, turns
 * the hit texture coordinate into a ray from the probe's camera, and stops at the first layer-7
 * object along it. FindOrgan then searches onward from that point for the nearest layer-11 part,
 * selects it, shows its translated name, highlights it through HighlightPart and, when networking
 * is active, broadcasts the choice. Start lowers the angle stabilization of every
 * XRTransformStabilizer, and OnDestroy sets it to 20.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Inputs;
using LanteMex;
using LanteMex.Input;
using LanteMex.Ultrasound;
using Languages;

namespace LanteMex.Ultrasound
{
    public class UltrasoundSelection : MonoBehaviour
    {
        private UltrasoundManager _ultrasoundmanager;
        private const string CLIPPING_VIEW = "ClippingViewPlane";
        private const string CURVED_VIEW = "CurvedUltrasoundView";
        private const string LINEAR_VIEW = "LinearViewPlane";
        private const string CARDIAC_VIEW = "CardiacUltrasoundView";
        /// <summary>
        /// The part currently highlighted; it sits on layer 13 while selected and returns to layer
        /// 11 when cleared.
        /// </summary>
        public GameObject SelectedPart;
        /// <summary>
        /// Only overwritten when a new part is chosen while SelectedPart was non-null, so
        /// HighlightPart can reset that part.
        /// </summary>
        public GameObject PrevSelectedPart;
        /// <summary>
        /// Set by whichever trigger fired last; CheckForOrgan needs it non-null to build its ray.
        /// </summary>
        private Org_VRInteractorController SelectionController;
        /// <summary>
        /// FindOrgan searches from minRange up to rayRange in 0.01 steps, so the defaults give
        /// about 199 raycasts.
        /// </summary>
        public float rayRange = 2f;
        public float minRange = 0.01f;
        // Start is called before the first frame update
        void Start()
        {
            XRTransformStabilizer[] array = (XRTransformStabilizer[])FindObjectsOfType(typeof(XRTransformStabilizer));
            foreach (XRTransformStabilizer script in array)
            {
                // Lowered while this component exists; OnDestroy sets it to 20.
                script.angleStabilization = .1f;
            }
            _ultrasoundmanager = GetComponent<UltrasoundManager>();
            // The two handlers differ only in which hand's controller they store before the
            // search.
            InputManager.SetTriggerRightPressDownAction((InputAction.CallbackContext context) =>
            {
                Tester.Log("TRIG R", "white");
                SelectionController = Org_VRInteractorController.s_RightHandInstance;
                CheckForOrgan();
            });
            InputManager.SetTriggerLeftPressDownAction((InputAction.CallbackContext context) =>
            {
                Tester.Log("TRIG L", "white");
                SelectionController = Org_VRInteractorController.s_LeftHandInstance;
                CheckForOrgan();
            });

        }

        public void CheckForOrgan()
        {
            Tester.Log("ORGAN CHECK", "white");
            // Put the old selection back on layer 11 without highlight so the layer-11 search
            // below can find it again.
            if (SelectedPart != null)
            {
                SelectedPart.GetComponent<Renderer>().material.SetFloat("_USSelected", 0);
                SelectedPart.gameObject.layer = 11;
            }

            // Cast from the controller along its forward axis with no distance limit; the hit must
            // be one of the four image surfaces to be mapped into a probe ray.
            Ray ray = new Ray(SelectionController.transform.position, SelectionController.transform.forward);
            Debug.DrawRay(ray.origin, ray.direction, Color.red, 1f);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
            {
                Tester.Log(hit.collider.name, "white");

                Tester.Log(hit.textureCoord.x + " " + hit.textureCoord.y, "white");
                Ray rayus = new Ray();
                // The clipping plane maps texture (u, v) to viewport (v, 1 − u): texture (0.2,
                // 0.7) becomes viewport (0.7, 0.8).
                if (hit.collider.name == CLIPPING_VIEW)
                {
                    rayus = UltrasoundManager.Probe.ClipCamera.ViewportPointToRay(new Vector3(hit.textureCoord.y, 1f - hit.textureCoord.x, 1f));
                }
                // The other three views map texture coordinates straight onto the USCamera
                // viewport.
                if (hit.collider.name == CURVED_VIEW)
                {
                    rayus = UltrasoundManager.Probe.USCamera.ViewportPointToRay(new Vector3(hit.textureCoord.x, hit.textureCoord.y, 1f));
                }
                if (hit.collider.name == LINEAR_VIEW)
                {
                    rayus = UltrasoundManager.Probe.USCamera.ViewportPointToRay(new Vector3(hit.textureCoord.x, hit.textureCoord.y, 1f));
                }
                if (hit.collider.name == CARDIAC_VIEW)
                {
                    rayus = UltrasoundManager.Probe.USCamera.ViewportPointToRay(new Vector3(hit.textureCoord.x, hit.textureCoord.y, 1f));
                }
                Debug.DrawRay(rayus.origin, rayus.direction, Color.green, 1f);
                // Only the first layer-7 hit in the returned array is used, and RaycastAll does
                // not sort its results by distance.
                RaycastHit[] hits = Physics.RaycastAll(rayus, Mathf.Infinity);
                Tester.Log(hits.Length, "white");
                foreach (RaycastHit hi in hits)
                {
                    if (hi.collider.gameObject.layer != 12 && hi.collider.gameObject.layer == 7)
                    {
                        Tester.Log(hi.collider.name, "white");
                        Tester.Log(hi.collider.gameObject.layer, "white");
                        Tester.Log("CLOSE DISSOLVE COLL", "white");
                        // This collider is off for the duration of the search and switched back on
                        // before returning.
                        hi.collider.gameObject.GetComponent<Collider>().enabled = false;
                        Ray ray1 = new Ray();
                        // Restart from the layer-7 hit point, keeping the camera ray's direction.
                        ray1.origin = hi.point;
                        ray1.direction = rayus.direction;
                        FindOrgan(ray1);
                        Tester.Log("OPEN DISSOLVE COLL", "white");
                        hi.collider.gameObject.GetComponent<Collider>().enabled = true;
                        return;
                    }
                }
            }
        }

        private void FindOrgan(Ray ray)
        {
            Ray ray2 = new Ray();
            float num;
            // The loop stops at the first length that reaches a layer-11 collider, so num ends
            // just past that hit's distance: a hit at 0.235 is first found with num near 0.24.
            for (num = minRange; num < rayRange; num += .01f)
            {
                int layerMask = 1 << 11; //Only layer 11
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit, num, layerMask))
                {
                    Tester.Log(hit.collider.name, "white");

                    Debug.DrawLine(ray.origin, hit.point, Color.yellow, 2);

                    ray2.origin = hit.point;
                    // Casting back by the same length reaches at least to the start; since Unity
                    // raycasts skip colliders they begin inside, this can find a layer-11 collider
                    // that enclosed the forward ray's start.
                    ray2.direction = -ray.direction;


                    RaycastHit hit2;
                    if (Physics.Raycast(ray2, out hit2, num, layerMask))
                    {
                        // Keep the old part so HighlightPart can clear its highlight and layer.
                        if (SelectedPart != null)
                        {
                            PrevSelectedPart = SelectedPart;
                        }

                        Tester.Log(hit2.collider.name, "white");
                        Debug.DrawLine(ray2.origin, hit2.point, Color.red, 2);
                        Tester.Log(hit2.collider.name.Substring(1, 8), "white");
                        // The first nine characters of the collider name serve as both translation
                        // ID and network item, so names shorter than nine characters throw here.
                        string name = LanguagesController.Instance.ReturnTranslationofId(hit2.collider.name.Substring(0, 9));
                        Tester.Log(name, "white");
                        _ultrasoundmanager._ultrasounduimanager.OrganSelectionText.text = name;

                        SelectedPart = hit2.collider.gameObject;
                        HighlightPart();
                        // The selection is sent only when networking is active, tagged with the
                        // next state counter value.
                        if (NetworkManager.Instance.CheckNet(false))
                        {
                            var dict = new Dictionary<string, object>
                            {
                                { "SelectItem", hit2.collider.name.Substring(0, 9)},
                                { "Order",NetworkManager.IncStateCounter() }
                            };
                            NetworkManager.OnModeAction?.Invoke(900, dict, null);
                        }
                        return;
                    }
                    else
                    {
                        // Nothing found behind: select the part the forward cast hit, with the
                        // same naming, highlighting and network steps.
                        if (SelectedPart != null)
                        {
                            PrevSelectedPart = SelectedPart;
                        }
                        Tester.Log(hit.collider.name, "white");
                        Tester.Log(hit.collider.name.Substring(1, 8), "white");
                        string name = LanguagesController.Instance.ReturnTranslationofId(hit.collider.name.Substring(0, 9));
                        Tester.Log(name, "white");
                        _ultrasoundmanager._ultrasounduimanager.OrganSelectionText.text = name;
                        SelectedPart = hit.collider.gameObject;
                        HighlightPart();
                        if (NetworkManager.Instance.CheckNet(false))
                        {
                            var dict = new Dictionary<string, object>
                            {
                                { "SelectItem", hit.collider.name.Substring(0, 9)},
                                { "Order",NetworkManager.IncStateCounter() }
                            };
                            NetworkManager.OnModeAction?.Invoke(900, dict, null);
                        }
                        return;
                    }
                }
            }
        }

        public void HighlightPart()
        {
            // The old part is cleared before the new one is marked, so an object held in both
            // fields ends up highlighted.
            if (PrevSelectedPart != null)
            {
                PrevSelectedPart.GetComponent<Renderer>().material.SetFloat("_USSelected", 0);
                PrevSelectedPart.gameObject.layer = 11;
            }
            if (SelectedPart != null)
            {
                SelectedPart.GetComponent<Renderer>().material.SetFloat("_USSelected", 1);
                // Layer 13 keeps the selected part out of FindOrgan's layer-11 mask until
                // CheckForOrgan moves it back.
                SelectedPart.gameObject.layer = 13;
            }
           
        }
        private void OnDestroy()
        {
            XRTransformStabilizer[] array = (XRTransformStabilizer[])FindObjectsOfType(typeof(XRTransformStabilizer));
            foreach (XRTransformStabilizer script in array)
            {
                // Applies a fixed 20 rather than any value the stabilizers had before Start.
                script.angleStabilization = 20;
            }
        }

    }
}
