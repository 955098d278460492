/*
 * Static wrappers that forward errors, formatted errors and exceptions to Unity's Debug logger,
 * optionally with a context object.
 */
using System;
using UnityEngine;

// Журнал ошибок игры: пишет в лог Unity
public static class Trace
{
    public static void LogError(string message)
    {
        Debug.LogError(message);
    }

    public static void LogError(string message, UnityEngine.Object context)
    {
        Debug.LogError(message, context);
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
        Debug.LogErrorFormat(format, args);
    }

    public static void LogException(Exception exception)
    {
        Debug.LogException(exception);
    }
}
