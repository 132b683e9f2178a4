/*
 * Groups serialized references to a lobby button's Button, its fill and outline images, its parent
 * object, animator and header text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LobbyButtonInfo : MonoBehaviour
{
    [SerializeField]
    public Button _Button;
    [SerializeField]
    public Image _ButtonImage;
    [SerializeField]
    public Image _OutlineImage;
    [SerializeField]
    public GameObject _Parent;
    [SerializeField]
    public Animator _AnimatorController;
    [SerializeField]
    public Text _Header;
}
