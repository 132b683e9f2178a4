/*
 * Runs a singleton that tracks one current window. SwapWindows toggles a window and hides the
 * previous one. CloseUIWindow hides a given window and clears the current one. The OnWindowSwap
 * listeners run after every swap and every non-null close. OpenUIWindow only activates a window,
 * so it neither updates the current window nor notifies listeners.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// <br><b> Class Description: </b> Deals with showing and hiding UI windows of the desktop build </br>
/// </summary>
public class UIWindowManager : MonoBehaviour
{
	public static UIWindowManager instance;

	public GameObject _currentActiveWindow;
	public GameObject _previousActiveWindow;
	public GameObject _LoadingWindow;

	public List<Action> OnWindowSwap = new List<Action>();

	#region Unity Methods
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			return;
		}

		if (instance != this)
		{
			Destroy(this);
			return;
		}
	}

	#endregion

	/// <summary>
	/// Clears _currentActiveWindow even if windowToClose is a different window.
	/// </summary>
	public void CloseUIWindow(GameObject windowToClose)
	{
		if (windowToClose != null)
		{
			_currentActiveWindow = null;
			windowToClose.SetActive(false);

			if (OnWindowSwap != null)
			{
				foreach (var action in OnWindowSwap)
				{
					action?.Invoke();
				}
			}
		}

	}

	public void OpenUIWindow(GameObject windowToOpen)
	{
		if (windowToOpen != null)
		{
			windowToOpen.SetActive(true);
		}
	}

	/// <summary>
	/// For example, with A current, swapping to B hides A and makes B current. Swapping to B again
	/// hides it and leaves no window current. The listeners still run when activeWindow is null.
	/// </summary>
	public void SwapWindows(GameObject activeWindow)
	{
		if (activeWindow != null)
		{
			if (activeWindow == _currentActiveWindow)
			{
				_currentActiveWindow.SetActive(false);
				_currentActiveWindow = null;
			}
			else
			{
				if (_currentActiveWindow != null)
				{
					_currentActiveWindow.SetActive(false);
				}

				_currentActiveWindow = activeWindow;
				_currentActiveWindow.SetActive(true);
			}
		}

		if (OnWindowSwap != null)
		{
			foreach (var action in OnWindowSwap)
			{
				action?.Invoke();
			}
		}
	}
}
