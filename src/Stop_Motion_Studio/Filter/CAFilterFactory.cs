/*
 * Maps the display names of image filters to filter classes and creates a new filter object on
 * each request. Lookups ignore case. "None", empty and unknown names give null, while a failure to
 * create a registered filter is logged and rethrown. GetAvailableFilterNames exposes the same
 * keys, so any name it lists can be passed back to GetFilter.
 */
using System;
using System.Collections.Generic;
using calvirix.stopmotionstudio.log;
using StopMotionStudio.Filter;

namespace Stop_Motion_Studio.Filter
{
    public static class CAFilterFactory
    {
        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "sepia" finds the "Sepia" entry, and two keys
        /// differing only in case would make the initializer's Add throw on first use of the class.
        /// Several names differ from their class, e.g. "Blockbuster" creates CACamoFilter and
        /// "Matrix" creates CAModernFilter.
        /// </summary>
        private static readonly Dictionary<string, Type> _filterMap = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "Black & White", typeof(CAGrayscaleFilter) },
            { "Sepia", typeof(CASepiaFilter) },
            { "Posterize", typeof(CAPosterizeFilter) },
            { "Blast", typeof(CAColorChangeFilter) },
            { "Thermal", typeof(CAThermalFilter) },
            { "X-Ray", typeof(CAXRayFilter) },
            { "Newspaper", typeof(CADitherFilter) },
            { "Pop Art", typeof(CAPopArtFilter) },
            { "Pixelate", typeof(CAPixelateFilter) },
            { "Mirror Vertical", typeof(CAMirrorVerticalFilter) },
            { "Mirror Horizontal", typeof(CAMirrorHorizontalFilter) },
            { "Flipped Vertical", typeof(CAFlipVerticalFilter) },
            { "Flipped Horizontal", typeof(CAFlipHorizontalFilter) },
            { "Negative", typeof(CAInvertFilter) },
            { "Noir", typeof(CANoirFilter) },
            { "Sci-Fi", typeof(CASciFiFilter) },
            { "Film Grain", typeof(CAFilmGrain) },
            { "Blockbuster", typeof(CACamoFilter) },
            { "Glow", typeof(CAGlowFilter) },
            { "Matrix", typeof(CAModernFilter) },
            { "Vintage", typeof(CAOldWorldFilter) },
            { "Western", typeof(CAWesternFilter) },
            { "Vivid", typeof(CAVividFilter) },
            { "Vivid Warm", typeof(CAVividWarmFilter) },
            { "Vivid Cool", typeof(CAVividColdFilter) },
            { "Dramatic", typeof(CADramaticFilter) },
            { "Dramatic Warm", typeof(CADramaticWarmFilter) },
            { "Dramatic Cool", typeof(CADramaticColdFilter) },
            { "Blue", typeof(CABlueFilter) },
            { "Flashback", typeof(CAFlashbackFilter) },
            { "Duotone", typeof(CADueToneFilter) },
            { "Focus", typeof(CATiltShiftFilter) },
            { "NightVision", typeof(CANightVisionFilter) },
            { "Snow", typeof(CASnowFilter) },
            { "Rain", typeof(CARainFilter) },
            { "Water", typeof(CAWaterRippleFilter) },
            { "Graphic Novel", typeof(CASinCityFilter) },
            { "ASCIIArt", typeof(CAASCIIArtFilter) },
            { "8BitRetro", typeof(CA8BitRetroFilter) },
            { "Blueprint", typeof(CABlueprintFilter) },
            { "Silent Movie", typeof(CAOldSilentMovieFilter) },
            { "Cyberpunk", typeof(CACyberpunkFilter) },
            { "VHS", typeof(CAVHSFilter) },
            { "Warp", typeof(CARadialMotionBlurFilter) }
        };

        /// <summary>
        /// Returns null for a null or empty name, for "None" in any case and for names that are not
        /// registered, so callers show the frame without a filter.
        /// </summary>
        public static CABitmapFilter? GetFilter(string filterName)
        {
            // The "None" test stands apart because "None" has no entry in the map, and like the
            // map it ignores case.
            if (string.IsNullOrEmpty(filterName) || filterName.Equals("None", StringComparison.OrdinalIgnoreCase))
                return null;

            if (_filterMap.TryGetValue(filterName, out Type? filterType))
            {
                try
                {
                    // Each mapped type needs a public parameterless constructor and must derive
                    // from CABitmapFilter. A missing constructor and a failing cast both throw
                    // inside this try, since the cast sits in it too.
                    return (CABitmapFilter?)Activator.CreateInstance(filterType);
                }
                catch (Exception ex)
                {
                    DLog.Exception(ex);
                    DLog.Debug("Failed to create filter: " + filterName);
                    // A bare throw keeps the original stack trace, so callers see a creation
                    // failure as an exception rather than as the null given for unknown names.
                    throw;
                }
            }
            DLog.Debug("Filter is not registered: " + filterName);
            return null;
        }

        public static IEnumerable<string> GetAvailableFilterNames()
        {
            // Returns the dictionary's own key collection rather than a copy, and it never
            // includes "None".
            return _filterMap.Keys;
        }
    }
}
