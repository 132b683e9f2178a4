/*
 * Unity component whose only content is an inspector-assigned tools profile for subclasses.
 */
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;

public class ModuleManager : MonoBehaviour
{
    [SerializeField] protected ToolsProfile _toolsProfile;
}
