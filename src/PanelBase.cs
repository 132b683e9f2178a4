using LanteMex.Scheduling.Coroutines;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// class PanelBase - Base class for all UI panels in the project; responsible for brightness lerp when openning/closing panels.
/// 
/// 
/// INTERFACE IMPLEMENTATIONS: 
/// IPanel
/// 
/// 
/// METHODS:
/// 
/// - Awake()
/// - SetUiTheme(UITheme theme) - each panel that inherits this class needs to implement this method
/// - ToggleLockBlocker() - makes the UI block of the panel interactable or not
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class PanelBase : MonoBehaviour, IPanel
{
	//=================================================================================
	//
	// FIELDS
	//
	//=================================================================================

	//-SERIALIZED FIELDS
	[SerializeField] bool _IsOpenOnStart;

	//-FIELDS
	public bool BlockException;	//To prevent this panel from blocker functionality, ie: when other panel opens, blocker prevents panel interaction.
	public bool ActiveException;//To prevent any panel functionality, ie: panel will always be active and not open or close. If true, draggables, toggles and buttons will still function.
    public GameObject Block; //Use for event recieving blocker... Could be removed.
	public CanvasGroup _CanvasGroup;

    //-PROPERTIES
    private bool _isActive = false;
    public bool _IsActive { get { return _isActive; } }

    //=================================================================================
    //
    // METHODS
    //
    //=================================================================================
    //-INIT
    public virtual void Awake()	
	{
        // RequireComponent guarantees a CanvasGroup on this object, so the lookup only covers an
        // unassigned field.
        if (_CanvasGroup == null)
        {
			_CanvasGroup = GetComponent<CanvasGroup>(); //Assuming every panel is linked to a canvas
		}

		//When panels are initialized, some of them, are pre-configured to be visible at start or close at start
		if (_IsOpenOnStart == true) 
		{
			// ForceOpenPanel does nothing unless ActiveException is set, so only such panels are
			// shown here.
			ForceOpenPanel();
		}
		else
		{
			ForceClosePanel();
		}
	}

	//Panels should implement this function if the UI Manager requires them to.
	public virtual void SetUiTheme(UITheme theme)
	{
	}

	//Can be used when panels have circular deps on themes...or on start, when initializing, so UIManager can set default theme.
	public virtual void IntializeUITheme(UITheme theme)
	{
    }

    //Just in case, useful only for testing.
	[ContextMenu("BLOCKER")]
	public virtual void ToggleLockBlocker()
	{
		if (BlockException == false)
		{
			GetComponent<CanvasGroup>().interactable = !GetComponent<CanvasGroup>().interactable; ;
        }
	}

	//-FUNCTIONALITY
	public virtual bool IsPanelActive()
	{
		 return (this._isActive);
	}

	public virtual void SetPanelActive(bool value, bool ChangeGameObject = false)
	{
		if (value == true)
		{
			this.OpenPanel(ChangeGameObject);
		}
		else
		{
			this.ClosePanel(ChangeGameObject);
		}
	}

	[ContextMenu("OpenPanel")]
	public virtual void OpenPanel(bool OpenGameObject = false)
	{
        // Does nothing when the panel is already open, so repeated calls don't restart the fade.
        // Panels with ActiveException are never opened this way.
        if (this._CanvasGroup == null || _isActive == true || ActiveException == true)
        {
            return;
        }

        // Flagged active before the fade starts, so a close call during the fade is accepted.
        _isActive = true;

        if (BlockException == false)
        {//do not change for items with blocker exception
		    _CanvasGroup.interactable = true;
        }
        _CanvasGroup.blocksRaycasts = true;

		// The GameObject is activated before the fade starts so that the fade can be seen.
		if (OpenGameObject == true)
		{
            _CanvasGroup.gameObject.SetActive(true);
		}
            
		float bright = 0f;
		// Runs on CoroutineInvoker rather than on this component, because Unity cannot start a
		// coroutine on an inactive GameObject and stops its coroutines when it is deactivated.
		// Alpha goes from 0 to 1 over 0.1.
		CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(bright, 1, 0.1f, (float value) => { _CanvasGroup.alpha = value; } ));
	}

	[ContextMenu("ClosePanel")]
	public virtual void ClosePanel(bool CloseGameObject = false)
	{
		if (this._CanvasGroup == null || _isActive == false) { return; }
        
		_isActive = false;

		// Input is cut at once so the panel cannot be clicked while it fades out.
		_CanvasGroup.interactable = false;
        _CanvasGroup.blocksRaycasts = false;

        // Deactivation waits for the fade's end callback; otherwise the panel would disappear
        // without fading.
        Action OnEnd = () =>
		{
			if(CloseGameObject == true && _isActive == false)
			{
                _CanvasGroup.gameObject.SetActive(false);
			}
		};

        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(1f, 0f, 0.1f, (float value) => 
		{
            // The panel may be destroyed mid-fade, and Unity's null check then skips the write.
            if (_CanvasGroup)
            { _CanvasGroup.alpha = value; }
        }, OnEnd));
    }

	public virtual void ForceClosePanel(bool CloseGameObject = false)
	{
        // Instant, with no fade. The flag is cleared even when there is no CanvasGroup.
        _isActive = false;
        if (_CanvasGroup != null)
		{
			_CanvasGroup.interactable = false;
			_CanvasGroup.blocksRaycasts = false;
			_CanvasGroup.alpha = 0;

			if (CloseGameObject == true)
			{
				_CanvasGroup.gameObject.SetActive(false);
			}
		}
    }

	public virtual void ForceOpenPanel(bool OpenGameObject = false)
	{
		//we dont want that this panel ever appears when closed for force opens, if the exception is false
		if (ActiveException == false) { return; }

		_isActive = true;

		if (OpenGameObject == true)
		{
			_CanvasGroup.gameObject.SetActive(true);
		}

        if (_CanvasGroup != null)
		{
            if (BlockException == false)
            {//do not change for items with blocker exception
                _CanvasGroup.interactable = true;
            }

			_CanvasGroup.blocksRaycasts = true;
			_CanvasGroup.alpha = 1;
		}
    }
}
