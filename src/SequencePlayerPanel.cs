/*
 * Exposes previous and next buttons and an index label, with no logic.
 */
using UnityEngine;
using UnityEngine.UI;

public class SequencePlayerPanel : MonoBehaviour
{
    public Button _PrevButton;
    public Button _NextButton;
    public Text _IndexText;
}
