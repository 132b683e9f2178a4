/*
 * Half a second after start, moves this object under the player's camera, one unit ahead and
 * turned 180 degrees about Y, then removes this component so it runs only once.
 */
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using UnityEngine;

public class AttatchOverlayCanvasToVRCamera : MonoBehaviour
{
    //Parent to camera at start
    IEnumerator Start()
    {
        yield return new WaitForSeconds(.5f);
        transform.SetParent(AppManager.Instance._PlayerController.GetComponentInChildren<Camera>().transform, false);
        transform.localRotation = Quaternion.Euler(0, 180, 0);
        transform.localPosition = new Vector3(0, 0, 1);
        Destroy(this);
    }
}
