/*
 * Serves as the base for the mouse and touch interactors. It shares a camera lookup, a static flag
 * that gates all interaction, and the last pointer raycast hit. SetItemsForController runs on left
 * press: a hit selectable is told to update the pivot, and otherwise the active module's manager
 * is told that nothing was selected.
 */
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using UnityEngine;
using UnityEngine.InputSystem;

public class Org_InteractorController : MonoBehaviour
{
    /// <summary>
    /// Uses the camera controller's camera when one exists, and otherwise a Camera on this object.
    /// </summary>
    protected Camera _mainCamera => CameraController.s_Instance ? CameraController.s_Instance._CameraRef : GetComponent<Camera>();
    public static bool _CanInteract = false;
    public static RaycastHit s_MouseRayHit;

    public void SetItemsForController(InputAction.CallbackContext context)
    {
        if (!_CanInteract)
        {
            return;
        }

        // Rays reach 100 units. A hit on an object tagged "ArPlane" counts as empty space.
        if (Physics.Raycast(_mainCamera.ScreenPointToRay(InputManager.s_PointerPos), out s_MouseRayHit, 100) && !s_MouseRayHit.transform.CompareTag("ArPlane"))
        {
            if (s_MouseRayHit.transform.GetComponent<ISelectable>() != null)
            {
                s_MouseRayHit.transform.GetComponent<ISelectable>().NotifyPivot(true);
            }
        }
        else
        {
            if (AppManager.Instance._AppModule == AppModule.Anatomy)
            {
                AnatomyModuleManager.Instance.NotifyPivotControllerOnEmptySelection();
                
            }
            else if (AppManager.Instance._AppModule == AppModule.Quiz)
            {
                QuizModuleManager.Instance.NotifyPivotControllerOnEmptySelection();
            }
            else if(AppManager.Instance._AppModule == AppModule.Examverse)
            {
                AppManager.Instance._ExamverseModuleManager.NotifyPivotControllerOnEmptySelection();
            }
        }
    }
}
