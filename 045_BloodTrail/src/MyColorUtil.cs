/*
 * Provides color helpers that return packed 32-bit ARGB ints. One helper cycles through a fixed
 * rainbow palette by step; the other produces random fully saturated, full-brightness colors
 * through an HSV conversion.
 */
using System;

public static class MyColorUtil
{
    private static readonly int[] RainbowColors = [
        unchecked((int)0xffff0000), // Red
        unchecked((int)0xffff7f00), // Orange
        unchecked((int)0xffffff00), // Yellow
        unchecked((int)0xff00ff00), // Green
        unchecked((int)0xff0000ff), // Blue
        unchecked((int)0xff4b0082), // Indigo/Purple
        unchecked((int)0xff8b00ff)  // Violet
    ];

    public static int GetRainbowColor(int step, bool shouldExtend)
    {
        // Division and modulo apply left to right, e.g. step 23 with shouldExtend gives 23 / 10 =
        // 2, then 2 % 7 = 2.
        int s = step / (shouldExtend ? 10 : 1) % RainbowColors.Length;
        return RainbowColors[s];
    }
    private static readonly Random RAND = new();
    public static int ConfettiColor()
    {
        // The hue is uniform in [0, 360), with saturation and value both 1.
        return HsvToArgb(RAND.NextDouble() * 360, 1, 1);
    }

    private static int HsvToArgb(double hue, double saturation, double value)
    {
        // Picks one of six 60-degree hue sectors; the % 6 maps a hue of exactly 360 back to sector
        // 0.
        int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
        double f = hue / 60 - Math.Floor(hue / 60);

        // Example: hue 90 gives sector 1, f 0.5, v 255, p 0, q 127 and t 127, so r 127, g 255, b
        // 0.
        value *= 255;
        int v = (int)value;
        int p = (int)(value * (1 - saturation));
        int q = (int)(value * (1 - f * saturation));
        int t = (int)(value * (1 - (1 - f) * saturation));

        int r, g, b;
        switch (hi)
        {
            case 0:
                r = v; g = t; b = p;
                break;
            case 1:
                r = q; g = v; b = p;
                break;
            case 2:
                r = p; g = v; b = t;
                break;
            case 3:
                r = p; g = q; b = v;
                break;
            case 4:
                r = t; g = p; b = v;
                break;
            default:
                r = v; g = p; b = q;
                break;
        }

        // Alpha 255 goes in the top byte, so the packed int is negative.
        return (255 << 24) | (r << 16) | (g << 8) | b;
    }
}
