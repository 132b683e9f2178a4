using LanteMex;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a licence opens: its modules and anatomy systems, and the functions and tools it lacks
/// (ids as in the function data).
/// </summary>
[CreateAssetMenu(fileName = "LicenseSettings", menuName = "App/LicenseSettings")]
public class LicenseSettings : ScriptableObject
{
    public List<AppModule> _AvailableModules = new List<AppModule>();
    public List<string> _AvailableSystems = new List<string>();
    public List<string> _AvailableActionSystems = new List<string>();
    public List<string> _MissingAnatomyMenuFunctions = new List<string>();
    public List<string> _MissingGenericFunctions = new List<string>();
    public List<string> _MissingTools = new List<string>();
}
