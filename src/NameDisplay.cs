/*
 * Fits a qualified object name into a given pixel width by measuring candidate strings with
 * Graphics.MeasureString and replacing cut characters with "...". Both GetShortenedName overloads
 * pack graphics, font and width into a NameShortenizationParams value and pass it to
 * DoGetShortenedName, together with the qualification position and two shortening rules; the first
 * overload reads those per object type from NameDisplaySettings.Instance. DoGetShortenedName tries
 * the full name, then a shortened qualifier, then a shortened object name. Each time it tests the
 * narrowest variant built by ShortenName with NameFits and, if that fits, widens it again with
 * FindLongestFittingName. InterfaceName builds a bus/protocol label.
 */
using System;
using System.Drawing;
using Vector.CANalyzer.DatabaseUtils;
using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    public static class NameDisplay
    {
        #region Constants
        /// <summary>
        /// ShortenName puts this on the side where characters were removed; it is three characters
        /// long, which accounts for the extra 3 used in DoGetShortenedName where objectToEdit
        /// begins with it.
        /// </summary>
        private const string ELLIPSIS = "...";
        #endregion

        #region Internal Types
        /// <summary>
        /// Bundles what NameFits needs to measure a string, so the helpers can pass it as one
        /// value; the struct is copied on each call but only holds two references and an int.
        /// </summary>
        private struct NameShortenizationParams
        {
            public Graphics Graphics;

            public Font Font;

            public int MaxWidth;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The qualification position and both rules are read for objectType from the shared
        /// settings at call time, so later settings changes affect later calls; an objectType at or
        /// above NrOfObjectTypes makes the settings indexer throw.
        /// </summary>
        public static string GetShortenedName(string originalName,
                                              string objectName,
                                              Graphics graphics,
                                              Font font,
                                              int maxWidth,
                                              ObjectTypeForNameDisplay objectType, string additionalInfo)
        {
            var parameters = new NameShortenizationParams();
            parameters.Graphics = graphics;
            parameters.Font = font;
            parameters.MaxWidth = maxWidth;

            return DoGetShortenedName(originalName, objectName, parameters,
                        NameDisplaySettings.Instance.QualificationPosition[objectType],
                        NameDisplaySettings.Instance.ObjectNameShortenizationRule[objectType],
                        NameDisplaySettings.Instance.QualifiersShortenizationRule[objectType],
                        additionalInfo);
        }

        /// <summary>
        /// Same as the overload above, but the caller supplies the position and both rules directly
        /// instead of having them looked up per object type.
        /// </summary>
        public static string GetShortenedName(string originalName,
                                              string objectName,
                                              Graphics graphics,
                                              Font font,
                                              int maxWidth,
                                              NameQualificationPosition qualificationPosition,
                                              NameShortenizationRule objectNameShortenizationRule,
                                              NameShortenizationRule qualifiersShortenizationRule,
                                              string additionalInfo)
        {
            var parameters = new NameShortenizationParams();
            parameters.Graphics = graphics;
            parameters.Font = font;
            parameters.MaxWidth = maxWidth;

            return DoGetShortenedName(originalName, objectName, parameters, qualificationPosition, objectNameShortenizationRule, qualifiersShortenizationRule, additionalInfo);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Expects originalName to be objectName with qualifiers either in front (Before:
        /// originalName ends with objectName) or behind it (After: originalName starts with
        /// objectName followed by a three-character separator). Every result ends with
        /// additionalInfo, which is never shortened.
        /// </summary>
        private static string DoGetShortenedName(string originalName,
                                                 string objectName,
                                                 NameShortenizationParams parameters,
                                                 NameQualificationPosition qualificationPosition,
                                                 NameShortenizationRule objectNameShortenizationRule,
                                                 NameShortenizationRule qualifiersShortenizationRule, string additionalInfo)
        {
            // With rule None the name is returned whole even when it is wider than MaxWidth.
            if (objectNameShortenizationRule == NameShortenizationRule.None)
            {
                return originalName + additionalInfo;
            }

            var shortenedName = originalName;
            // check if the whole name fits
            if (NameFits(shortenedName, parameters, additionalInfo, string.Empty))
            {
                return shortenedName + additionalInfo;
            }

            // try shortening the qualifiers - if any exist
            bool originalNameEqualsObjectName = shortenedName == objectName;
            // Equal strings mean there is no qualifier, so the qualifier step is skipped and
            // shortenedName stays originalName.
            if (!originalNameEqualsObjectName)
            {
                bool shortenQualifierFromLeft = qualifiersShortenizationRule == NameShortenizationRule.FromLeft;

                // For Before, the object name and additionalInfo follow the qualifier and are
                // measured as a fixed suffix; for After, only additionalInfo is the suffix and the
                // object name plus separator form the fixed front.
                string qualifierDelimitor = (qualificationPosition == NameQualificationPosition.Before) ? objectName : string.Empty;
                qualifierDelimitor += additionalInfo;

                // In the After layout the first objectName.Length + 3 characters are the object
                // name and its separator, kept as they are; only the remainder is shortened.
                string notShortenedQualifier = (qualificationPosition == NameQualificationPosition.Before) ? string.Empty : originalName.Substring(0, objectName.Length + 3);
                string qualifierToEdit = (qualificationPosition == NameQualificationPosition.Before) ? originalName.Substring(0, Math.Max(originalName.Length - objectName.Length, 0)) : originalName.Substring(objectName.Length + 3);
                // maxCharsCut equals the whole qualifier length, so the first ShortenName call
                // below leaves only "..."; if that fits with the fixed parts,
                // FindLongestFittingName restores as many qualifier characters as fit, otherwise
                // shortenedName stays "..." for the object step.
                int maxCharsCut = qualifierToEdit.Length;

                // edit the qualifier
                shortenedName = ShortenName(qualifierToEdit, shortenQualifierFromLeft, maxCharsCut);

                // check if the shortened qualifier fits
                if (NameFits(shortenedName, parameters, qualifierDelimitor, notShortenedQualifier))
                {
                    // find the longest shortened qualifier that fits
                    return FindLongestFittingName(qualifierToEdit, shortenQualifierFromLeft, maxCharsCut, parameters, qualifierDelimitor, notShortenedQualifier);
                }
            }

            // edit the object
            string objectToEdit;
            // Starts as the plain extra info; the After branch widens it into a fixed suffix that
            // also carries the separator and the collapsed qualifier.
            string objectAdditionalInfo = additionalInfo;

            if (originalNameEqualsObjectName)
            {
                objectToEdit = objectName;
            }
            else if (qualificationPosition == NameQualificationPosition.Before)
            {
                // shortenedName is "..." from the qualifier step here, so qualifier "Bus::" with
                // object "Speed" gives objectToEdit "...Speed".
                objectToEdit = shortenedName;
                objectToEdit += objectName;
            }
            else
            {
                objectToEdit = objectName;
                // For After the object name is edited alone, and the suffix becomes the three
                // separator characters, then "...", then additionalInfo.
                objectAdditionalInfo = originalName.Substring(objectName.Length, 3) + shortenedName + additionalInfo;
            }

            // shorten the edited object and find the longest object name that will fit
            int charsToCutFromObject;
            // FromRight keeps the start of objectToEdit and puts "..." at its end.
            if (objectNameShortenizationRule == NameShortenizationRule.FromRight)
            {
                if (objectToEdit.Length <= 3)
                {
                    return objectToEdit + objectAdditionalInfo;
                }

                charsToCutFromObject = objectToEdit.Length - 3;
                if(objectToEdit != originalName && qualificationPosition == NameQualificationPosition.Before)
                {
                    // Three more characters are kept so the leading "..." is followed by three
                    // object characters: "...Speed" has length 8, charsToCutFromObject 8 − 3 − 3 =
                    // 2, narrowest form "...Spe...".
                    charsToCutFromObject -= 3;
                }
                shortenedName = ShortenName(objectToEdit, false, charsToCutFromObject);
                if (NameFits(shortenedName, parameters, objectAdditionalInfo, string.Empty))
                {
                    return FindLongestFittingName(objectToEdit, false, charsToCutFromObject, parameters, objectAdditionalInfo, string.Empty);
                }
                // Nothing narrower is tried, so this result may be wider than MaxWidth.
                return shortenedName + objectAdditionalInfo;
            }
            // Any other rule keeps a fixed prefix, the first character or, after a leading "...",
            // the ellipsis plus the first character, and cuts from the left of the remainder so
            // its end stays visible.
            int prefixLength = 1;
            if (objectToEdit != originalName && qualificationPosition == NameQualificationPosition.Before)
            {
                prefixLength += 3;
            }

            // Keeps both Substring calls in range for names shorter than the prefix.
            if (prefixLength > objectToEdit.Length)
            {
                prefixLength = objectToEdit.Length;
            }

            var prefix = objectToEdit.Substring(0, prefixLength);
            var objectWithoutPrefix = objectToEdit.Substring(prefixLength);
            // At most two characters after the prefix leave nothing worth cutting, so the name is
            // returned whole.
            if (objectWithoutPrefix.Length <= 2)
            {
                return objectToEdit + objectAdditionalInfo;
            }
            // At least two end characters remain. Example without qualifiers: "EngineSpeed" gives
            // prefix "E", remainder "ngineSpeed" (10 characters), charsToCutFromObject 8,
            // narrowest form "E...ed".
            charsToCutFromObject = objectWithoutPrefix.Length - 2;
            if (objectToEdit != originalName && qualificationPosition == NameQualificationPosition.After)
            {
                // In the After layout three fewer characters are cut, and the name is returned
                // whole when that would leave nothing to cut.
                if (charsToCutFromObject <= 3)
                {
                    return objectToEdit + objectAdditionalInfo;
                }
                charsToCutFromObject -= 3;
            }
            shortenedName = ShortenName(objectWithoutPrefix, true, charsToCutFromObject);
            if (NameFits(shortenedName, parameters,
                objectAdditionalInfo, prefix))
            {
                return FindLongestFittingName(
                     objectWithoutPrefix, true, charsToCutFromObject, parameters,
                     objectAdditionalInfo, prefix);
            }
            return prefix + shortenedName + objectAdditionalInfo;
            
        }

        /// <summary>
        /// Measures prefix + name + additionalInfo as one string with the stored Graphics and Font;
        /// a width equal to MaxWidth counts as fitting.
        /// </summary>
        private static bool NameFits(string name,
                                     NameShortenizationParams parameters,
                                     string additionalInfo, string prefix)
        {
           var fullName = prefix + name + additionalInfo;
            return
                parameters.Graphics.MeasureString(fullName, parameters.Font).Width <=
                parameters.MaxWidth;
        }

        /// <summary>
        /// Keeps name.Length − charsCut characters, from the end when shortenLeft is set, otherwise
        /// from the start, and puts "..." on the cut side; a cut of zero still adds the ellipsis.
        /// Example: ("Speed", true, 2) gives "...eed"; a negative charsCut or one of at least the
        /// length gives just "...".
        /// </summary>
        private static string ShortenName(string name, bool shortenLeft, int charsCut)
        {
            int charsLeft;
            if (charsCut < 0 || charsCut >= name.Length)
            {
                charsLeft = 0;
            }
            else
            {
                charsLeft = name.Length - charsCut;
            }
            var shortenedName = (shortenLeft) ? name.Substring(name.Length - charsLeft) : name.Substring(0, charsLeft);
            if (shortenLeft)
            {
                return ELLIPSIS + shortenedName;
            }
            else
            {
                return shortenedName + ELLIPSIS;
            }
        }

        /// <summary>
        /// Searches for the smallest cut that still fits, relying on the cut of maxCharsCut
        /// fitting, which every caller checks first. Steps roughly halve each round and lower the
        /// cut after a fit, raise it after a miss. With maxCharsCut 10: steps 5, 3, 1, 1 try cuts 5
        /// (fits), 2 (too wide), 3 (fits), 2 (too wide), then the step reaches 0 and the cut
        /// returns to 3.
        /// </summary>
        private static string FindLongestFittingName(string originalName,
                                                     bool shortenLeft,
                                                     int maxCharsCut,
                                                     NameShortenizationParams parameters, string additionalInfo, string prefix)
        {
            int charsToCut = maxCharsCut;
            bool lastCutLengthFits = true;
            string shortenedName = originalName;

            for (int i = 2; ; i *= 2)
            {
                // This is maxCharsCut / i rounded to nearest; it reaches 0 once i exceeds twice
                // maxCharsCut, which ends the loop.
                int cutLength = (maxCharsCut + i / 2) / i;

                // no more changes possible
                if (cutLength == 0)
                {
                    // back to last shortening that fits
                    if (!lastCutLengthFits)
                    {
                        // The last non-zero step is always 1, so adding one character back returns
                        // to the last cut that fitted.
                        charsToCut += 1;
                        shortenedName = ShortenName(originalName, shortenLeft, charsToCut);
                    }
                    return prefix + shortenedName + additionalInfo;
                }

                // the shortened name fits - decrease charsToCut preventing it from going below zero
                if (lastCutLengthFits)
                {
                    // A cut of zero still yields the whole name, with "..." appended by
                    // ShortenName.
                    charsToCut = (cutLength <= charsToCut) ? charsToCut - cutLength : 0;
                }
                    // the shortened name is too wide - increase charsToCut
                else
                {
                    charsToCut += cutLength;
                }
                shortenedName = ShortenName(originalName, shortenLeft, charsToCut);

                // check if the current shortened name fits
                lastCutLengthFits = NameFits(shortenedName, parameters, additionalInfo, prefix);
            }
        }
        #endregion
        
        public static string InterfaceName(BusType bt, ProtocolType pt)
        {
            // Invalid and NoVariant both mean there is no protocol, so only the bus name is shown,
            // such as "CAN" as opposed to "CAN/XYZ".
            return (pt != ProtocolType.Invalid && pt != ProtocolType.NoVariant)
                   ? bt.ToString() + "/" + pt.ToString()
                   : bt.ToString();
        }
    }
}
