/// <summary>
/// class InactivableGOPanel - Derived class of PanelBase use for panels that should 
///  not be set inactive on their gameobject when closing the panel.
/// Can be used for elements that interact with the environment, or other panels/functionality outside of itself.
/// 
/// Overriden:
/// - Awake()
/// - SetPanelActive(bool, bool)
/// - OpenPanel(bool)
/// - ClosePanel(bool)
/// </summary>
public class InactivableGOPanel : PanelBase
{
	/// <summary>
	/// Runs after base.Awake, so the panel always starts closed with its GameObject inactive, even
	/// when _IsOpenOnStart is set.
	/// </summary>
	public override void Awake() 
	{ 
		base.Awake();
        ForceClosePanel(true);//always set panel to disappear visually and not interactable...
	}
	/// <summary>
	/// The caller's flag is ignored: opening and closing always toggle the GameObject as well.
	/// </summary>
	public override void SetPanelActive(bool value, bool ChangeGameObject = false)
	{
		base.SetPanelActive(value, true);
	}
	public override void OpenPanel(bool OpenGameObject = false)
	{
		base.OpenPanel(true);
	}
	public override void ClosePanel(bool CloseGameObject = false)
	{
		base.ClosePanel(true);
	}

}
