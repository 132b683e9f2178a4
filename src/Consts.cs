/*
 * Holds the shared constants for the program: remote endpoint prefixes, file-type tags,
 * question-type labels, a per-face rotation table for each of the two model kinds, and a lerp
 * speed. The strings are compile-time constants, so any code that uses them gets a copy of the
 * value when it is compiled. The two face dictionaries are mutable static fields, so a change made
 * to either at runtime is seen by every reader.
 */
using System.Collections.Generic;

using UnityEngine;

public static class Consts
{
	/// <summary>
	/// The Prefix of URL where the files are stored inside. Only for desktop application.
	/// </summary>
	public const string FILE_SERVER_URL_PREFIX = "http://files.example/files/medverse_files/";

	/// <summary>
	/// Base address for file API requests. The Examverse constants below hold separate bases for
	/// quizzes, uploaded questions, admin quizzes and stored files.
	/// </summary>
	public const string API_URL_PREFIX = "https://license.example/api/medverse/files/";

	public const string EXAMEVERSE_API_URL_PREFIX = "https://license.example/api/examverse/quizzes/";
	public const string EXAMEVERSE_FILE_SERVER_URL_PREFIX = "http://files.example/files/examverse_files/";

	//For Uploaded Questions Examverse - not generated
	public const string EXAMEVERSE_FILE_SERVER_UPLOADED_QUESTIONS = "https://license.example/api/examverse/questions/";

	public const string EXAMEVERSE_FILE_SERVER_ADMIN_QUIZZES = "https://license.example/api/examverse/admin/quizzes/";

	public const string FILE_SERVER_URL_PREFIX_EXAMVERSE = "http://files.example/files/examverse_files/";

	/// <summary>
	/// Type tags that label stored or downloaded items by kind. The scene tags come in desktop and
	/// VR pairs, which differ only by the "VR" suffix.
	/// </summary>
	public const string EXAMVERSE_FILE_TYPE = "examverse";
	public const string QUESTION_CACHE_FILE_TYPE = "question_cache";

	public const string DICOM_FILE_TYPE = "dicom_file";
	public const string DICOM_SCENE_FILE_TYPE = "dicom_scene";
	public const string DICOM_VR_SCENE_FILE_TYPE = "dicom_sceneVR";
	public const string DICOM_RESTORE_SCENE_FILE_TYPE = "dicom_restore_scene";
	public const string DICOM_VR_RESTORE_SCENE_FILE_TYPE = "dicom_restore_sceneVR";
	public const string DICOM_PRESET_FILE_TYPE = "dicom_preset";

	public const string ANATOMY_VR_SCENE_FILE_TYPE = "anatomy_sceneVR";
	public const string ANATOMY_SCENE_FILE_TYPE = "anatomy_scene";
	public const string ANATOMY_QUESTION_FILE_TYPE = "anatomy_question";

	/// <summary>
	/// Display labels for question types. Code that matches on them must use the exact text,
	/// including the parentheses and slashes.
	/// </summary>
	public const string MULTIPLECHOISE_QUESTION_TYPE = "Multiple choice (MCQ)";
	public const string MULTIPLECHOISE_EMQ_QUESTION_TYPE = "Matching (EMQ)";
	public const string APP_QUESTION_TYPE = "Anatomy 3D";
	public const string TRUEFALSE_QUESTION_TYPE = "True/False (T/F)";

	/// <summary>
	/// Euler angles in degrees for each face of a DICOM model. Front is -90 about X here, while the
	/// anatomy table uses identity for Front. So the same face needs a different rotation per model
	/// kind: Top is (0,0,0) here but (90,0,0) in the anatomy table.
	/// </summary>
	public static Dictionary<ViewObjectFace, Vector3> DICOM_OBJECT_FACES = new Dictionary<ViewObjectFace, Vector3>
	{
		{ ViewObjectFace.Front, new Vector3(-90, 0, 0) },
		{ ViewObjectFace.Back, new Vector3(-90, 180, 0) },
		{ ViewObjectFace.Top, new Vector3(0, 0, 0) },
		{ ViewObjectFace.Bottom, new Vector3(180, 0, 0) },
		{ ViewObjectFace.Left, new Vector3(-90, 0, 90) },
		{ ViewObjectFace.Right, new Vector3(-90, 0, -90) }
	};
	public static Dictionary<ViewObjectFace, Vector3> ANATOMY_OBJECT_FACES = new Dictionary<ViewObjectFace, Vector3>
	{
		{ ViewObjectFace.Front, new Vector3(0, 0, 0) },
		{ ViewObjectFace.Back, new Vector3(0, 180, 0) },
		{ ViewObjectFace.Top, new Vector3(90, 0, 0) },
		{ ViewObjectFace.Bottom, new Vector3(-90, 0, 0) },
		{ ViewObjectFace.Left, new Vector3(0, -90, 0) },
		{ ViewObjectFace.Right, new Vector3(0, 90, 0) }
	};

	/// <summary>
	/// Marked readonly, so it is fixed at type initialization, unlike the face tables above, which
	/// can be modified.
	/// </summary>
	public static readonly float LERPING_SPEED = 0.27f;
}
