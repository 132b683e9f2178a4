/*
 * Describes one visual theme as data only: panel, font and header colors, Selectable ColorBlock
 * and Navigation settings for each control kind, the logo, the camera background, the skin outline
 * colors and the VR keyboard colors. Themes are assets made through the create menu and gathered
 * in the settings list of themes.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "UI Theme File", menuName = "UI/UI Theme")]
public class UITheme : ScriptableObject {

	/// <summary>
	/// Plain label with no uniqueness check, so two themes in the list can share a name.
	/// </summary>
	public string _Name;

	public Color _PanelDefaultColor;
	public Color _FontColor;
	public Color _SelectionColor;
	public Color _HeaderColor;
	public Color _SecondaryLanguageColor;

	[Header("\nDefault Button/Toggle Colors\n")] 
	public ColorBlock _ButtonColors;
	public Color _ButtonNullColor;

	public Navigation _DefaultNavigation;

	[Header("\n'Label' Button Colors\n")]
	public ColorBlock _LabelButtonColors;
	public Navigation _LabelButtonNavigation;

	[Header("\nThumbnail Button Colors\n")]
	public Color _ThumbnailButtonForegroundColor;
	public Color _ThumbnailButtonBackgroundColor;
	public Color _ThumbnailButtonLabelFontColor;
	public Color _ThumbnailButtonLabelPanelColor;

	[Space(5)]
	public ColorBlock _ThumbnailButtonColorBlock;

	[Header("\nDropdown Color Settings\n")]
	public ColorBlock _DropdownColors;
	public Color _DropdownTextColor;
	public Navigation _DropdownNavigation;

	[Header("\nInputfield Color Settings\n")]
	public ColorBlock _InputfieldColors;
	public Color _PlaceholderColor;
	public Navigation _InputfieldNavigation;

	[Header("\nLogo\n")] 
	public Sprite _LogoSprite;

	[Header("\nBackground Color\n")] 
	public Color _CameraBackground;

	[Header("\nSkin OutLine Color\n")]
	public Color _SkinOutLineColor;
	public Color _SkinOutLineColorEdge;
	
	[Header("\nVR Keyboard Backspace Button\n")]
	public ColorBlock _BackspaceColors;

	[Header("\nVR Keyboard ClearAll Button\n")]
	public ColorBlock _ClearAllColors;

	[Header("\nVR Keyboard Background\n")]
	public Color _VRKeyboardBackground;

	[Header("HighlightButtonColor")]
	public ColorBlock _HighlightedButtonColorblock;
}
