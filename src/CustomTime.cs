/*
 * Formats a count of seconds as two-digit minutes and seconds, so 125 becomes "02:05".
 */
using UnityEngine;

public static class CustomTime
{
    public static string FormatTime(int totalSeconds)
    {
        int minutes = totalSeconds / 60;
        int seconds = totalSeconds % 60;
        return $"{minutes:D2}:{seconds:D2}";
    }
}
