/*
 * Counts the exam timer up each frame in Exam mode and shows it as minutes and seconds on the
 * question panel. Once the elapsed whole minutes reach the selected time, it ends the exam.
 */
using UnityEngine;


public class QuizTimeController : MonoBehaviour
{
    private string timertextinminutes = "";

    private int selectedtimeinminutes;
    private int timerinminutes;
    // Update is called once per frame
    void Update()
    {
        if (QuizModuleManager.Instance.QuizModule==QuizModuleManager.QuizModules.Exam)
        {
            timertextinminutes = Mathf.Floor((QuizModuleManager.Instance._QuizController._SelectedTime)).ToString("00");
            // Both sides become whole minutes by formatting and parsing back, which drops any
            // fraction of the selected time: with a selected time of 10 the timer runs until 600
            // seconds, when 10 is no longer below 10.
            int.TryParse(Mathf.Floor((QuizModuleManager.Instance._QuizController.timer / 60)).ToString("00"), out timerinminutes);
            int.TryParse(timertextinminutes, out selectedtimeinminutes);
            if (timerinminutes < selectedtimeinminutes)
            {
                QuizModuleManager.Instance._QuizController.timer += Time.deltaTime;
                // At 125 seconds this reads "02 : 05".
                QuizModuleManager.Instance._QuizController.timerinminutesandseconds = Mathf.Floor((QuizModuleManager.Instance._QuizController.timer / 60)).ToString("00") + " : " + Mathf.Floor((QuizModuleManager.Instance._QuizController.timer % 60)).ToString("00");
                QuizModuleManager.Instance._QuizController.timerinminutestext = Mathf.Floor((QuizModuleManager.Instance._QuizController.timer / 60)).ToString("00");
                QuizModuleManager.Instance._quizUIController._questionreferencies._TimerHolder.text = QuizModuleManager.Instance._QuizController.timerinminutesandseconds;
            }
            else
            {
                Tester.PrintString("OpenResultsPanel","white");
                // Switches the module to Result before the results panel opens.
                QuizModuleManager.Instance.SetQuizModule(QuizModuleManager.QuizModules.Result);
               
                QuizModuleManager.Instance._quizUIController.OpenResultsPanel();
            }
        }    
    }
}
