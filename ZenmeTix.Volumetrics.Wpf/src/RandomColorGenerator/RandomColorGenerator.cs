/*
 * Enumerations for choosing a color scheme's hue family and a luminosity, each with a Random
 * option.
 */
using System;

namespace RandomColorGenerator
{
    public enum ColorScheme
    {
        Random,
        Monochrome,
        Red,
        Orange,
        Yellow,
        Green,
        Blue,
        Purple,
        Pink
    }

    public enum Luminosity
    {
        Random,
        Dark,
        Light,
        Bright
    }
}
