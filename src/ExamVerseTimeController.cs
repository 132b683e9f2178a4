/*
 * Runs an exam countdown and converts quiz times to the device's local time. SetSelectedTime loads
 * a remaining duration and starts the countdown. Update then decrements it each frame and shows it
 * in two Text fields. When time runs out, Update stops, invokes the submit callback and clears
 * both fields. InitializeTime must run before ConvertToLocalTime, which finds a zone through the
 * offset map that InitializeTime fills; Destroy empties it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class ExamVerseTimeController : MonoBehaviour
{
    /// <summary>
    /// Keys are offset strings such as "05:30:00"; each maps to the first zone id found with that
    /// offset.
    /// </summary>
    private Dictionary<string,string> _timeZoneIds = new Dictionary<string, string>();
    float _selectedTimeInminutes;
    string timerinMinutesandSeconds;
    [HideInInspector]
    public bool _StartExam=false;
    [HideInInspector]
    public Text _TimeHolder;
    [HideInInspector]
    public Text _TimeHolderExamVersePanel;

    public Action _SubmitQuizUpdate;
    void Update()
    {
        if (_StartExam == true)
        {
            // Because of rounding, the countdown ends once fewer than 0.5 units remain, not at
            // exactly zero.
            if ((int)Math.Round(_selectedTimeInminutes) > 0)
            {
                _selectedTimeInminutes = _selectedTimeInminutes - Time.deltaTime;
                // The value is treated as seconds, so 3725 shows "01: 02 : 05".
                timerinMinutesandSeconds =  Mathf.FloorToInt(_selectedTimeInminutes / 3600).ToString("00") + ": " + Mathf.FloorToInt((_selectedTimeInminutes % 3600) / 60).ToString("00") + " : " + Mathf.FloorToInt(_selectedTimeInminutes % 60).ToString("00");
                _TimeHolder.text = timerinMinutesandSeconds;
                _TimeHolderExamVersePanel.text = timerinMinutesandSeconds;
            }
            else
            {
                
                timerinMinutesandSeconds =  Mathf.FloorToInt(0).ToString("00") + " : " + Mathf.FloorToInt(0).ToString("00");
                _StartExam = false;
                Tester.PrintString("Time has run out!!!!","red");
                _SubmitQuizUpdate?.Invoke();
                _TimeHolder.text = "";
                _TimeHolderExamVersePanel.text = "";
                return;
            }
        }
        else
        {
            if (_TimeHolder!=null)
                _TimeHolder.text = "";
            if (_TimeHolderExamVersePanel!=null)
                _TimeHolderExamVersePanel.text = "";
        }
    }
    public void InitializeTime()
    {

        foreach (TimeZoneInfo timeZoneInfo in TimeZoneInfo.GetSystemTimeZones())
        {
            if(!_timeZoneIds.ContainsKey(timeZoneInfo.BaseUtcOffset.ToString()))
                 _timeZoneIds.Add(timeZoneInfo.BaseUtcOffset.ToString(), timeZoneInfo.Id);
        }
    }
    public string ConvertToLocalTime(QuizData quizData)
    {

        DateTime utcTime;
       
        // A parse failure or an offset missing from the map both yield an empty string.
        if(DateTime.TryParse(quizData.local_time_formatted,out utcTime))
        {
            var time = "";

            if (_timeZoneIds.ContainsKey(quizData.app_timezone))
            {
                var timeZoneInfo= TimeZoneInfo.FindSystemTimeZoneById(_timeZoneIds[quizData.app_timezone]);
                // The parsed time is read as wall time in the quiz's zone, then moved to UTC and
                // then to the device's local zone.
                var sourceTime = TimeZoneInfo.ConvertTimeToUtc(utcTime, timeZoneInfo);
                time= sourceTime.ToLocalTime().ToString("MM-dd-yyyy HH:mm");
            }
            else
            {
                time = "";
            }
          
            return time;
        }
        else
        {
             return "";
        }
    }

    public void SetSelectedTime(string remainingtime)
    {
        float time = 0;
         // An unparsable string leaves 0, so the next Update ends the exam and fires the submit
         // callback at once.
         float.TryParse(remainingtime, out time);
        _selectedTimeInminutes = time;
        _StartExam = true;
    }

    public void Destroy()
    {
        _timeZoneIds.Clear();
    }
}
