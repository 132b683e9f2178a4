using UnityEngine;

/// <summary>
/// Declares an empty MonoBehaviour with no fields or methods of its own.
/// </summary>
public class SequenceViewerPanel : MonoBehaviour
{
}
