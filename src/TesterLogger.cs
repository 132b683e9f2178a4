using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Development log, printed through Unity's Debug logger with rich-text colours. AppManager lets
/// only errors through the logger, so plain logs are dropped there unless the filter is lowered.
/// </summary>
public static class TesterLogger
{
    public static void Log(object value, string color = "white")
    {
        Debug.Log(Paint(value, color));
    }

    public static void Log(object value, Object context, string color = "white")
    {
        Debug.Log(Paint(value, color), context);
    }

    public static void LogError(string message, string color = "red")
    {
        Debug.LogError(Paint(message, color));
    }

    public static void LogInfo(string message)
    {
        Debug.Log(Paint(message, "cyan"));
    }

    public static void LogAttention(string message)
    {
        Debug.LogWarning(Paint(message, "yellow"));
    }

    public static void LogSuccess(string message, string color = "green")
    {
        Debug.Log(Paint(message, color));
    }

    /// <summary>
    /// Prints the items on one line, joined by separator, after an optional title, e.g.
    /// ["a", "b"] with "," gives "a,b".
    /// </summary>
    public static void PrintList(IEnumerable list, string title = null, Object context = null, string color = "white", string separator = ", ")
    {
        StringBuilder text = new StringBuilder(title ?? "");
        bool first = true;
        foreach (object item in list)
        {
            if (!first)
            {
                text.Append(separator);
            }
            text.Append(item);
            first = false;
        }
        Debug.Log(Paint(text.ToString(), color), context);
    }

    private static string Paint(object value, string color)
    {
        return string.IsNullOrEmpty(color) ? value?.ToString() : $"<color={color}>{value}</color>";
    }
}
