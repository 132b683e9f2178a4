/*
 * Tracks one question's row of action buttons and shows or hides them according to whether
 * AnatomyQuestionManager reports the question as both local and remote, local only, or remote
 * only. The constructor stores the references, clones the row button's foreground into a small
 * download icon, then applies the status. SetStatus is public so the row can be refreshed after
 * the question's state changes.
 */
using LanteMex;
using LanteMex.Anatomy;
using TreeDiagramAndTreeList;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is responsible for notifying if a button is in the current status that it is.
/// </summary>
public class QuestionButtonStatus
{
	string _questionName;
	GameObject _questionXmlButton;
	GameObject _deleteLocal;
	GameObject _deleteRemote;
	GameObject _modify;
	GameObject _upload;
	GameObject _downloadableIcon;

    /// <summary>
    /// The parameter order differs from the field order: upload comes before deleteRemote, so
    /// callers must pass them in that order.
    /// </summary>
    public QuestionButtonStatus(string questionName, GameObject questionXmlButton, GameObject deleteLocal, GameObject upload, GameObject deleteRemote, GameObject modify)
    {
        _questionName = questionName;
		_questionXmlButton = questionXmlButton;
		_deleteLocal = deleteLocal;
        _deleteRemote = deleteRemote;
		_modify = modify;
        _upload = upload;

        InitializeStatus();
    }

	void InitializeStatus()
	{
        ItemButtonInfo infoBtn = _questionXmlButton.GetComponent<ItemButtonInfo>();
        Image img = infoBtn._Foreground;
		// The clone shares the foreground's parent and is scaled to 40% of its local scale, so a
		// scale of 1 becomes 0.4. Each new instance adds another clone to that parent.
		var newImg = GameObject.Instantiate(img.gameObject, img.transform.parent);
		newImg.transform.localScale *= 0.4f;
		newImg.GetComponent<Image>().sprite = AppUIManager.Instance.GetWhiteIcon("I0096");
		_downloadableIcon = newImg;
        // A click downloads the question under the stored name. The download error callback prints
        // the error in white through Tester.
        _downloadableIcon.AddComponent<Button>().onClick.AddListener(() => 
		{
			AnatomyModuleManager.Instance.AnatomyQuestionManager.DownLoadQuestion(_questionName, null, (error) => { Tester.PrintString(error, "white"); });
		});

		SetStatus();
	}

	public void SetStatus()
	{
		// IsBoth is checked first so that a question that is both local and remote does not fall
		// into the local-only branch. If no check matches, the buttons keep their previous state.
		if (AnatomyModuleManager.Instance.AnatomyQuestionManager.IsBoth(_questionName))
		{
			_modify.SetActive(true);
			_deleteRemote.SetActive(true);
			_upload.SetActive(false);
			_deleteLocal.SetActive(true);

            // _downloadableIcon is assigned before the first SetStatus call. The check also treats
            // a destroyed clone as null, because Unity's equality reports it that way.
            if(_downloadableIcon != null)
            {
				_downloadableIcon.SetActive(false);
			}
		}
		else if (AnatomyModuleManager.Instance.AnatomyQuestionManager.IsLocal(_questionName))
		{
			_modify.SetActive(true);
			_deleteRemote.SetActive(false);
			_upload.SetActive(true);
			_deleteLocal.SetActive(true);
            
			if (_downloadableIcon != null)
			{
				_downloadableIcon.SetActive(false);
			}
		}
		else if (AnatomyModuleManager.Instance.AnatomyQuestionManager.IsRemote(_questionName))
		{
			// For a remote-only question, only the remote delete button and the download icon stay
			// visible.
			_deleteRemote.SetActive(true);
			_modify.SetActive(false);
			_deleteLocal.SetActive(false);
            _upload.SetActive(false);

            if (_downloadableIcon != null)
            {
				_downloadableIcon.SetActive(true);
			}
		}
	}
}
