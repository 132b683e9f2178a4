/*
 * Marked obsolete in favour of TesterLogger; each logging method has an empty body, so calls to it
 * have no effect.
 */
using System;
using UnityEngine;
[Obsolete("Use TesterLogger class")]
public static class Tester
{

    public static void PrintString(string message, string color = "white")
    {

    }

    public static void Log(object message, UnityEngine.Object context, string color = "white")
    {
    }

    public static void Log(object message, string color = "white")
    {
    }
    public static void Error(string message, string color = "red")
    {
    }
}
