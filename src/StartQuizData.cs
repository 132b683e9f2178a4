/*
 * Serializable response for starting a quiz that adds a remaining_time string.
 */
using LanteMex.Utilities.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

[System.Serializable]
public class StartQuizData : GenericResponceData
{
    public string remaining_time = "";
}
