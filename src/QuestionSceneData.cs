/*
 * Plain serializable record for the scene item attached to a question.
 */
using UnityEngine;


[System.Serializable]
public class QuestionSceneData {
    public int id;
    public string name;
    public string file_data;
    public string file_metadata;
    public string answerid;
}
