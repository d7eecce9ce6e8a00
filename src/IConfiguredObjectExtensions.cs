/*
 * Lets callers get an object's display name, or one shortened to a width, without choosing a
 * display type. Each method reads the global NameDisplaySettings entry for the object's
 * NameDisplayObjectType and forwards it to the matching instance overload.
 */
using System;
using System.Drawing;
using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    public static class IConfiguredObjectExtensions
    {
        public static string GetNameForDisplay(this IConfiguredObject co)
        {
            return co.GetNameForDisplay(NameDisplaySettings.Instance.DisplayType[co.NameDisplayObjectType]);
        }
        public static string GetShortenedNameForDisplay(this IConfiguredObject co,
                                                        Graphics graphics, Font font,
                                                        Int32 maxWidth, String additionalText)
        {
            return co.GetShortenedNameForDisplay(NameDisplaySettings.Instance.DisplayType[co.NameDisplayObjectType],
                                                 graphics, font, maxWidth, additionalText);
        }
        public static string GetShortenedNameForDisplay(this IConfiguredObject co,
                                                        Graphics graphics, Font font,
                                                        Int32 maxWidth)
        {
            // Passes String.Empty, so this is the overload above with no additional text.
            return co.GetShortenedNameForDisplay(NameDisplaySettings.Instance.DisplayType[co.NameDisplayObjectType],
                                                 graphics, font, maxWidth, String.Empty);
        }
    }
}
