/*
 * Holds inspector-assigned references for the lobby canvas and has no behaviour of its own. These
 * include button info for each lobby entry, the quiz parent, background and transition visuals,
 * the button animator controller, and the network and user-asset panels.
 */
using UnityEngine;
using UnityEngine.UI;
using LanteMex;
using TMPro;
using static LanteMex.AppUIManager;
using UnityEngine.Events;


public class LobbyCanvasRefereces : MonoBehaviour
{
  [SerializeField] public LobbyButtonInfo _anatomyButtoninfo;
  [SerializeField] public LobbyButtonInfo _dicomButtoninfo;
  [SerializeField] public LobbyButtonInfo _ultrasoundButtoninfo;
  [SerializeField] public LobbyButtonInfo _quizButtoninfo;
  /// <summary>
  /// The two fields ending in Half are separate from the full-size quiz button.
  /// </summary>
  [SerializeField] public LobbyButtonInfo _quizButtoninfoHalf;
  [SerializeField] public LobbyButtonInfo _examVerseButtoninfoHalf;
  [SerializeField] public LobbyButtonInfo _medverseButtoninfo;
  [SerializeField] public LobbyButtonInfo _assetManagementButtoninfo;

  [SerializeField] public GameObject _QuizParent;
  [SerializeField] public RawImage _backgroundImage;
  [SerializeField] public Texture _transitionImagetexture;
  [SerializeField] public RuntimeAnimatorController _buttonAnimatorController;
  [SerializeField] public GameObject _transitionImage;

  [SerializeField] public NetworkPanel _networkUIPanel;
  [SerializeField] public NetworkInfoPanel _networkInfoPanel;
  [SerializeField] public UserAssetsUIManager userAssetsUIManager;
  
}
