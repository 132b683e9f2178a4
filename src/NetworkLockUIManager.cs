/*
 * Holds three groups of panels, split by how network locking treats each one.
 */
using UnityEngine;

public class NetworkLockUIManager : MonoBehaviour
{
    public PanelBase[] PanelsLockActive;
    public PanelBase[] PanelsLockInteract;
    public PanelBase[] PanelsUnlockable;
}
