using UnityEngine;
#if ENABLE_INPUT_SYSTEM
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
#endif
using LanteMex.Tools;
using LanteMex.Anatomy;

public class ToolsTesterEntryPoint : MonoBehaviour
{
}
