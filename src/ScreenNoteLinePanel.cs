/*
 * Moves the end of a screen note's line by mouse drag on flat screens and by controller grab in
 * VR, then pins the note to whatever object it is dropped or released on. The drag handlers act
 * mainly when AppManager reports non-VR, and they hold GenericToolsManager.ToolBlocker on from the
 * start of a drag to its end. The grab handlers rely on the note's own collision check instead of
 * a raycast. Initialize must run before any handler, since every handler uses the stored note, and
 * the drag handlers also use the rect and camera.
 */
using LanteMex;
using LanteMex.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScreenNoteLinePanel : MonoBehaviour, IDragHandler, IEventSystemHandler, IEndDragHandler, IBeginDragHandler, IGrabbable
{
	private ScreenNote _screenNote;
	private RectTransform _rectArea;
	private Camera _camera;
	public Transform _grabbingController;
	public bool _IsGrabed { get; private set; }

	public void Initialize(ScreenNote screenNote,RectTransform rectArea, Camera camera)
	{
		_screenNote = screenNote;
		_rectArea = rectArea;
		_camera = camera;
	}



	/// <summary>
	/// The note is detached before the VR check, so this happens on every begin-drag, in VR too.
	/// </summary>
	public void OnBeginDrag(PointerEventData eventData)
	{
        _screenNote.DetachTransform(false);
		if (!AppManager.Instance._IsVR )
		{
            GenericToolsManager.ToolBlocker = true;

        }
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (!AppManager.Instance._IsVR )
		{
            // The pointer is projected onto the plane of _rectArea, so the line end follows the
            // pointer across that rectangle rather than across scene geometry.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(_rectArea, eventData.position, eventData.pressEventCamera, out Vector3 worldPoint);
            _screenNote.SetLinePosition(worldPoint);
            _screenNote.SetLinerendererInitialPosition();
		}

	}

	public void OnEndDrag(PointerEventData eventData)
	{
		// ----- Raycast System to find if the user dropped the annotation on a Object ----- //

		if (!AppManager.Instance._IsVR )
		{
			// The ray starts at _camera and reaches up to 100 units; a hit on an object without an
			// ISelectable component still clears the note's hit point before the note is detached
			// below.
			if (Physics.Raycast(_camera.ScreenPointToRay((Vector3)eventData.position), out RaycastHit hit, 100))
			{
                if (hit.transform && hit.transform.GetComponent<ISelectable>() != null)
                {
                    var hitpoint = GetHitPointPos(hit);
                    _screenNote.SetHitPointNote(hitpoint, true);
                    _screenNote.AttachTransform(hit.transform);
                    GenericToolsManager.ToolBlocker = false;
                    return;
                }

                _screenNote.SetHitPointNote(Vector3.zero, false);
            }


            // Reached when nothing is hit within range or the hit object is not selectable.
            _screenNote.DetachTransform(true);
            GenericToolsManager.ToolBlocker = false;


        }

	}

	/// <summary>
	/// Both branches return a point in the hit transform's local space, which is what
	/// SetHitPointNote receives from OnEndDrag. Example: a MeshCollider hit with triangleIndex 5
	/// reads triangles[15] and returns that vertex.
	/// </summary>
	public Vector3 GetHitPointPos(RaycastHit hit)
	{
		var meshFilter = hit.transform.GetComponent<MeshFilter>();
		// Without a MeshFilter or a MeshCollider hit, the hit point in local space is used.
		if (meshFilter == null || hit.triangleIndex < 0)
		{
			return hit.transform.InverseTransformPoint(hit.point);
		}
		var mesh = meshFilter.sharedMesh;
		var vertices = mesh.vertices;		
		var triangle = mesh.triangles;

		// Returns the first vertex of the hit triangle in mesh local space, not the exact hit
		// point. hit.triangleIndex is only set for MeshCollider hits, so this path needs a
		// MeshCollider and a MeshFilter.
		return vertices[triangle[hit.triangleIndex * 3]];

    }


	public void OnGrab(Transform controller)
	{
        Debug.LogError("GRABBED NOTE");

        // The line is bound to the controller transform before the note is detached, and _IsGrabed
        // then marks the grab as in progress.
        _screenNote.SetLinePosition(controller);
        _screenNote.DetachTransform(false);
        _IsGrabed = true;
		_grabbingController = controller;
	}

	public void WhileGrabbed()
	{
	}

	/// <summary>
	/// When CheckCollisions returns an object, the note is attached and the method returns early,
	/// so _grabbingController keeps the controller; only the reset path clears it.
	/// </summary>
	public void OnGrabRelease()
	{
        _IsGrabed = false;

        var _collidedObject = _screenNote.CheckCollisions();

        if (_collidedObject)
        {
			Tester.Log(_collidedObject.name, "white");
            _screenNote.AttachTransform(_collidedObject);
            return;
        }
        else
        {
            _screenNote.ResetLinePosition();

        }

        _grabbingController = null;
	}

	
}
