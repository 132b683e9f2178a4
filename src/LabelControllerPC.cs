/*
 * Shows a hover label that follows the pointer and names the object under the mouse ray.
 * CreateLabelAndAssignOnCanvas must run first, because Update returns early while no label exists.
 * After that, each frame Update calls CheckRaycast to show or hide the panel and set its
 * translated text. It then moves the label to the pointer position minus MouseOffset.
 */
using System;
using Languages;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Camera))]
public class LabelControllerPC : MonoBehaviour
{
    [SerializeField] private GameObject _LabelPrefab;

    private GameObject _labelInScene; //Put anchor and text in here
    private LabelPanel _labelPanel;
    
    /// <summary>
    /// Offset of the label
    /// </summary>
    public Vector2 MouseOffset = new Vector2(0, 60);

    /// <summary>
    /// Store canvas of label
    /// </summary>
    [HideInInspector] public GameObject _CanvasGO; 

    private Camera _mainCamera;

    private void Awake()
    {
        _mainCamera = GetComponent<Camera>();
    }

    /// <summary>
    /// Raycast constantly
    /// Do mouse follow here
    /// </summary>
    private void Update()
    {
        if(_labelInScene == null) return;
        
        CheckRaycast();

        // With the default offset (0, 60), a pointer at (500, 300) puts the label at (500, 240),
        // which is 60 units lower on y.
        _labelInScene.transform.position = LanteMex.Input.InputManager.s_PointerPos - MouseOffset;
    }

    /// <summary>
    /// Spawn to label gameobject when clicked
    /// </summary>
    /// <param name="parent">Canvas to put label into</param>
    public void CreateLabelAndAssignOnCanvas(Transform parent)
    {
        _labelInScene = Instantiate(_LabelPrefab, parent);
        // As the first sibling, the label is drawn before, and so behind, the parent's other
        // children.
        _labelInScene.transform.SetAsFirstSibling();
        _labelPanel = _labelInScene.GetComponent<LabelPanel>();
        // Adds the panel to the collection ThemeManager keeps under "Anatomy", then applies the
        // current theme to the new label directly.
        ThemeManager.Instance._ModulePanelsReferencies["Anatomy"].Add(_labelPanel);
        _labelPanel.IntializeUITheme(ThemeManager.Instance._CurrentTheme);
    }

    /// <summary>
    /// Reads the shared static hit from Org_InteractorController. No hit, or a hit without
    /// IHoverable, hides the panel, and a hoverable hit shows it. SetPanelActive is called only
    /// when _IsActive differs from the wanted state, so steady frames make no calls.
    /// </summary>
    private void CheckRaycast()
    {
        //get the label panel to display
        if (Org_InteractorController.s_MouseRayHit.transform != null)
        {
            if (Org_InteractorController.s_MouseRayHit.transform.GetComponent<IHoverable>() != null)
            {
                //Fully clear LN when collider is actually a LN denoted by the transform's name
                if (Org_InteractorController.s_MouseRayHit.transform.name.StartsWith("LN"))
                {
                    if (_labelPanel._IsActive)
                        _labelPanel.SetPanelActive(false, false);
                    return;
                }

                if (!_labelPanel._IsActive)
                    _labelPanel.SetPanelActive(true, false);

                // The text comes from whichever selectable component the hit carries. If it has
                // both, the BonemapSelect text below overwrites this one. If it has neither, the
                // panel stays visible with its previous text.
                if (Org_InteractorController.s_MouseRayHit.transform.gameObject
                        .GetComponent<LanteMex.Anatomy.BonePartSelectableOnlyDemo>() != null)
                {
                    _labelInScene.GetComponentInChildren<Text>().text =
                        LanguagesController.Instance.ReturnTranslationofId(Org_InteractorController.s_MouseRayHit
                            .transform.gameObject
                            .GetComponent<LanteMex.Anatomy.BonePartSelectableOnlyDemo>()._Id);
                }

                if (Org_InteractorController.s_MouseRayHit.transform.gameObject
                        .GetComponent<LanteMex.Anatomy.BonemapSelect>() != null)
                {
                    // A BonemapSelect whose _SubfeatureId starts with "LN" keeps the panel visible
                    // with its old text. The transform-name check above hides the panel instead.
                    if (Org_InteractorController.s_MouseRayHit.transform.gameObject
                            .GetComponent<LanteMex.Anatomy.BonemapSelect>()._SubfeatureId.StartsWith("LN")) return;

                    _labelInScene.GetComponentInChildren<Text>().text =
                        LanguagesController.Instance.ReturnTranslationofId(Org_InteractorController.s_MouseRayHit
                            .transform.gameObject.GetComponent<LanteMex.Anatomy.BonemapSelect>()._Id);
                }
            }
            else
            {
                if (_labelPanel._IsActive)
                    _labelPanel.SetPanelActive(false, false);
            }
        }
        else
        {
            if (_labelPanel._IsActive)
                _labelPanel.SetPanelActive(false, false);
        }
    }
}
