/*
 * Plain serializable record for one answer option of a question, identified by id.
 */
using UnityEngine;

[System.Serializable]
public class QuestionOptionData {
    public int id;
    public int assessment_item_id;
    public string answer;
    public string question_type;
}
