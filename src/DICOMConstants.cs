
/*
 * Sets the default values and ranges used by the DICOM viewer: density and Hounsfield-unit limits,
 * the physics layers for the slice and cutoff tools, slider ranges and default local positions for
 * those tools, the built-in color scheme names, and relative library folder paths. The numeric
 * fields are public static and not readonly, so any code can change them at runtime. The vectors
 * built from them are computed once, at type initialization.
 */
using System.IO;


using UnityEngine;

public static class DICOMConstants
{
	/// <summary>
	/// The default density of 512 lies inside the 0 to 3000 range.
	/// </summary>
	public static int _DENSITYMIN = 0;
	public static int _DENSITYMAX = 3000;
	public static int _DENSITYDEFAULT = 512;

	/// <summary>
	/// This range spans 4095 units. When passed to HUScaleTransform.NormalizedValue, 0 HU maps to
	/// (0 + 1024) / 4095, about 0.25.
	/// </summary>
	public static float _HUSCALEMIN = -1024;
	public static float _HUSCALEMAX = 3071;

	/// <summary>
	/// These are layer indices, not masks. As a mask, layer 7 is 1 &lt;&lt; 7 = 128, and the cutoff
	/// layer 8 is 256.
	/// </summary>
	public static int _SLICE_TOOL_LAYER = 7;

	public static int _CUTOFF_TOOL_LAYER = 8;

	public static float _SLICE_X_AXIS_MIN = -0.5f;
	public static float _SLICE_X_AXIS_MAX = 0.5f;
	/// <summary>
	/// The default sits at the top of the -0.5 to 0.5 range, so the X slice starts at one end.
	/// </summary>
	public static float _SLICE_X_AXIS_DEFAULT = 0.5f;

	public static Vector3 _VR_DEFAULT_LOCAL_POSITION = new Vector3(0, 0.5f, 0);
	public static Vector3 _DESKTOP_DEFAULT_LOCAL_POSITION = new Vector3(0, 0, 4.5f);
	/// <summary>
	/// Built from _SLICE_X_AXIS_DEFAULT when the type initializes. Changing that float later does
	/// not move this vector.
	/// </summary>
	public static Vector3 _SLICE_X_DEFAULT_LOCAL_POSITION = new Vector3(_SLICE_X_AXIS_DEFAULT, 0, 0);

	public static float _SLICE_Y_AXIS_MIN = -0.5f;
	public static float _SLICE_Y_AXIS_MAX = 0.5f;
	public static float _SLICE_Y_AXIS_DEFAULT = -0.5f;

	/// <summary>
	/// The Y slider default is placed on the vector's z component. At 103 the Z default goes on y,
	/// and _CUTOFF_LOCAL_POSITION swaps them the same way.
	/// </summary>
	public static Vector3 _SLICE_Y_DEFAULT_LOCAL_POSITION = new Vector3(0, 0, -0.5f);

	public static float _SLICE_Z_AXIS_MIN = -0.5f;
	public static float _SLICE_Z_AXIS_MAX = 0.5f;
	public static float _SLICE_Z_AXIS_DEFAULT = -0.5f;

	public static Vector3 _SLICE_Z_DEFAULT_LOCAL_POSITION = new Vector3(0, _SLICE_Z_AXIS_DEFAULT, 0);

	public static Vector3 _SLICE_VR_DEFAULT_LOCAL_POSITION = new Vector3(0, 0, 0.5f);
	public static Vector3 _SLICE_VR_DEFAULT_LOCAL_ROTATION = new Vector3(90, 0, 180);

	public static float _CUTOFF_X_AXIS_DEFAULT = 0;
	public static float _CUTOFF_Y_AXIS_MIN = -0.8f;
	public static float _CUTOFF_Y_AXIS_MAX = 0.8f;
	public static float _CUTOFF_Y_AXIS_DEFAULT = 0.8f;

	public static float _CUTOFF_Z_AXIS_MIN = -0.8f;
	public static float _CUTOFF_Z_AXIS_MAX = 0.8f;
	public static float _CUTOFF_Z_AXIS_DEFAULT = 0;

	/// <summary>
	/// With the current defaults this evaluates to (0, 0, 0.8): the Z default lands in y and the Y
	/// default lands in z.
	/// </summary>
	public static Vector3 _CUTOFF_LOCAL_POSITION = new Vector3(_CUTOFF_X_AXIS_DEFAULT, _CUTOFF_Z_AXIS_DEFAULT, _CUTOFF_Y_AXIS_DEFAULT);

	public static Vector3 _CUTOFF_VR_DEFAULT_LOCAL_ROTATION = new Vector3(0, 0, 0);

	public static float _CUTOFF_SCALE_MIN = 0.1f;
	public static float _CUTOFF_SCALE_MAX = 1f;
	/// <summary>
	/// The default equals the maximum, so _CUTOFF_LOCALSCALE starts as (1, 1, 1), the full size.
	/// </summary>
	public static float _CUTOFF_SCALE_DEFAULT = _CUTOFF_SCALE_MAX;

	public static Vector3 _CUTOFF_LOCALSCALE = new Vector3(_CUTOFF_SCALE_DEFAULT, _CUTOFF_SCALE_DEFAULT, _CUTOFF_SCALE_DEFAULT);

	/// <summary>
	/// The array reference is readonly, but its eight elements can still be reassigned.
	/// </summary>
	public static readonly string[] _DEFAULT_COLOR_SCHEMES = new string[] {
																		"Profile_1",
																		"Profile_2",
																		"Profile_3",
																		"Angio",
																		"Bronchial_tree__Lungs",
																		"Profile_4",
																		"Profile_5",
																		"Profile_6" };

	/// <summary>
	/// Path.Combine with one argument returns it unchanged. The library paths below join "DICOM"
	/// with a subfolder using the platform's separator, giving for example DICOM/Preset Files.
	/// </summary>
	public static readonly string LOCAL_DICOM_FOLDER = Path.Combine("DICOM");
	public static readonly string LOCAL_DICOM_LIBRARY = Path.Combine(LOCAL_DICOM_FOLDER, "DICOM Files");
	public static readonly string LOCAL_PRESETS_LIBRARY = Path.Combine(LOCAL_DICOM_FOLDER, "Preset Files");
	public static readonly string LOCAL_SCENES_LIBRARY = Path.Combine(LOCAL_DICOM_FOLDER, "Scene Files");

	public static readonly string COLOR_SCHEMES_FOLDER = Path.Combine(LOCAL_DICOM_FOLDER, "Color Scheme Files");
}
