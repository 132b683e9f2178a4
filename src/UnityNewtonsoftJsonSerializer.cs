using Newtonsoft.Json;

/// <summary>
/// JSON through Newtonsoft.Json, for data JsonUtility can't hold (JArray, dictionaries).
/// </summary>
[System.Serializable]
public class UnityNewtonsoftJsonSerializer
{
    public string Serialize(object value)
    {
        return JsonConvert.SerializeObject(value);
    }

    public T Deserialize<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json);
    }
}
