/*
 * Extensions for random float ranges and for rectangle ids, areas and visibility.
 */
using System;
using UnityEngine;

public static class Extensions
{
    public static float Range(this System.Random r, float min, float max)
    {
        // Scales NextDouble's [0, 1) onto [min, max); 0.25 between 2 and 6 gives 3.
        return min + (float) r.NextDouble() * (max - min);
    }

    public static string GetId(this Rect rect)
    {
        return string.Format("{0}{1}{2}{3}", rect.x, rect.y, rect.width, rect.height).Replace(".", string.Empty).Replace(",", string.Empty);
    }

    public static float GetSquare(this Rect rect)
    {
        return rect.width * rect.height;
    }

    public static bool IsVisible(this Rect rect)
    {
        float padding =  Street.GetBuildingsPadding();
        // A rectangle is visible only if each side exceeds the building padding by more than 3.
        return rect.width - padding > 3 && rect.height - padding > 3;
    }
}
