using UnityEngine;

public static class OrderColorGenerator
{
    private static float currentHue = 0f;
    private const float hueStep = 0.137f; // ~50° gap between colors (chooses distinctive tones)

    /// <summary>
    /// The shared hue advances before use, so the first color has hue 0.137. A value such as 1.096
    /// wraps to 0.096.
    /// </summary>
    public static Color GetNextColor()
    {
        currentHue += hueStep;
        if (currentHue >= 1f) currentHue -= 1f;

        // Saturation = 0.85f, Value = 0.95f → vivid but not harsh
        return Color.HSVToRGB(currentHue, 0.85f, 0.95f);
    }
}
