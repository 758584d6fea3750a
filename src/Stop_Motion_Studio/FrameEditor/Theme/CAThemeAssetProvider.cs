/*
 * Builds the selectable asset lists for the theme sidebar: foregrounds, backgrounds, background
 * clips, titles, credits, speech bubbles and colors. Each list method walks fixed ranges of asset
 * numbers and formats a file name and a thumb_ file name from each number. It labels every item
 * through CALocalize, using a name looked up by that number or by position, so labels are
 * localized when the list is built. Titles and credits share the theme_ files and the namesTitles
 * table, split by creditsIndex, and speech bubbles mix theme_ files with a few background_ files.
 * The identifiers produced here are the paths CAThemeSelectionControl later checks by prefix to
 * load dp3 data, bitmaps or colors.
 */
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Util;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Stop_Motion_Studio.FrameEditor.Theme
{
    /// <summary>
    /// Provides selection iamges for the sendbarmenu 
    /// </summary>
    class CAThemeAssetProvider
    {

        // Foregrounds     
        public static List<CASelectionItem> GetForegrounds()
        {
            // Names are looked up by position. Index 0 belongs to foreground_21 and index 25 to
            // foreground_46, and the 39 entries exactly cover the first loop below.
            string[] names =
            {
                "Binoculars",  // 21
                "Sky",
                "Frame",
                "Halloween",
                "Beach",
                "Moon",
                "Paper",
                "Balloons",
                "Submarine",
                "Spooky",
                "Curtain",
                "Underwater",
                "Skyline",
                "TV Set",
                "Spaceship",
                "Vintage",
                "Camera",
                "Made with",
                "News",
                "Raster",
                "Vignette",
                "Texture",
                "Dots",
                "Table",
                "Grass",
                "Clouds",       // 46
                "Flowers",
                "Paint",
                "Accent",
                "Splatter",
                "Raindrops",
                "Broken",
                "Dreamy",
                "Love",
                "Christmas",
                "Window",
                "Foliage",
                "Fence",
                "TV Set"


            };
            List<CASelectionItem> items = new List<CASelectionItem>();
            // Covers 21 to 59, so i - 21 runs from 0 to 38 over the 39 names. D2 pads to at least
            // two digits, giving foreground_21.png and thumb_foreground_21.png.
            for (int i = 21; i < 21 + (60 - 21); i++)
            {
                string path = string.Format("foreground_{0:D2}.png", i);
                string image = string.Format("thumb_foreground_{0:D2}.png", i);
                CASelectionItem item = new CASelectionItem(path)
                {
                    Image = image,
                    Label = CALocalize.Localize(names[(i - 21)])
                };
                items.Add(item);
            }

            // Covers 100 to 137, which is 38 items, and three-digit numbers are written in full
            // (foreground_100.png). Labels restart at names[0], so foreground_100 gets the first
            // name, Binoculars, and only the first 38 names are reached. The list ends with 77
            // items.
            for (int i = 100; i < 100 + (138 - 100); i++)
            {
                string path = string.Format("foreground_{0:D2}.png", i);
                string image = string.Format("thumb_foreground_{0:D2}.png", i);
                CASelectionItem item = new CASelectionItem(path)
                {
                    Image = image,
                    Label = CALocalize.Localize(names[(i - 100)])
                };
                items.Add(item);
            }

            return items;
        }
        // Backgrounds

        public static Dictionary<int, string> namesBackgroundClips = new Dictionary<int, string>
        {
            {500, "Clouds"},
            {501, "Mushroom"},
            {502, "Labaratory"},
            {503, "Seafloor"},
            {504, "Space"},
            {505, "Waves"},
            {506, "Landscape"},
            {507, "Dungeon"},
            {508, "News"},
            {509, "Spooky" }
        };

        /// <summary>
        /// Label table for background_ files, with keys 1-7, 44-48, 54-93, 100-120, 140-150 and
        /// 200-237. Every number a list method looks up must be a key here, or the dictionary
        /// indexer throws KeyNotFoundException. Several labels repeat because different files share
        /// a name.
        /// </summary>
        public static Dictionary<int, string> namesBackgrounds = new Dictionary<int, string>
        {
            {1,  "Circles"},
            {2,  "Sky"},
            {3,  "Flare"},
            {4,  "Space"},
            {5,  "Vintage"},
            {6,  "Cinematic"},
            {7,  "Approved"},
            {44, "Clouds"},
            {45, "Underwater"},
            {46, "Beach"},
            {47, "Saturn"},
            {48, "Moon"},
            {54, "Bang"},
            {55, "Bam"},
            {56, "Splonk"},
            {57, "Smash"},
            {58, "Boom"},
            {59, "Pow"},
            {60, "Zoom"},
            {61, "Crash"},
            {62, "Wroom"},
            {63, "Yeahhhhhh"},
            {64, "Hmm"},
            {65, "Yellow Dots"},
            {66, "Indigo Dots"},
            {67, "Purple Dots"},
            {68, "Orange Dots"},
            {69, "Green Dots"},
            {70, "Cyan Dots"},
            {71, "Flare"},
            {72, "Sunrise"},
            {73, "Satin"},
            {74, "Sparkles"},
            {75, "Snowflake"},
            {76, "Sparkles"},
            {77, "Romantic"},
            {78, "Romantic"},
            {79, "Sunset"},
            {80, "Industrial"},
            {81, "Snowflake"},
            {82, "Night"},
            {83, "Sunrise"},
            {84, "Gradient"},
            {85, "Bokeh"},
            {86, "Cityscape"},
            {87, "Romantic"},
            {88, "Gradient Purple"},
            {89, "Color Stripes"},
            {90, "Sky"},
            {91, "Paper"},
            {92, "Chalkboard"},
            {93, "Pencils"},
            {100, "Gradient Purple"},
            {101, "Gradient Light"},
            {102, "Gradient Blue"},
            {103, "Gradient Teal"},
            {104, "Gradient Dark"},
            {105, "Gradient Purple"},
            {106, "Gradient Red"},
            {107, "Gradient Pink"},
            {108, "Gradient Light"},
            {109, "Gradient Purple"},
            {110, "Gradient Red"},
            {111, "Gradient Orange"},
            {112, "Gradient Yellow"},
            {113, "Gradient Green"},
            {114, "Gradient Gray"},
            {115, "Gradient Dark"},
            {116, "Afternoon"},
            {117, "Winter"},
            {118, "Summer"},
            {119, "Fall"},
            {120, "Spring"},
            {140, "Cubes"},
            {141, "Circles"},
            {142, "Abstract"},
            {143, "Colors"},
            {144, "Mosaic"},
            {145, "Waves"},
            {146, "Romantic"},
            {147, "Brick"},
            {148, "Stucco"},
            {149, "Wall"},
            {150, "Leather"},
            {200, "Baseplate"},
            {201, "Clouds"},
            {202, "Sky"},
            {203, "Fire"},
            {204, "Rainbow"},
            {205, "Rocket"},
            {206, "Landscape"},
            {207, "Jungle"},
            {208, "Mystery"},
            {209, "Labaratory"},
            {210, "Secret Garden"},
            {211, "Abstract"},
            {212, "Valley"},
            {213, "Grass"},
            {214, "Dungeon"},
            {215, "Pirates"},
            {216, "Park"},
            {217, "Vine"},
            {218, "Castle"},
            {219, "Alien Planet"},
            {220, "Alien Ship"},
            {221, "Space Station"},
            {222, "Desert"},
            {223, "Seafloor"},
            {224, "Swamp"},
            {225, "Mushroom"},
            {226, "Underwater"},
            {227, "Landscape"},
            {228, "Townhomes"},
            {229, "Desert"},
            {230, "Arctic"},
            {231, "Spooky"},
            {232, "Ocean"},
            {233, "Candyland"},
            {234, "Dreamland"},
            {235, "Mountain"},
            {236, "Stars"},
            {237, "Cityscape" }
            };

        /// <summary>
        /// Lists the animated backgrounds 500 to 509, ten items in all. Each has an .mp4 path and a
        /// .jpg thumbnail.
        /// </summary>
        public static List<CASelectionItem> GetBackgroundClips()
        {
            var items = new List<CASelectionItem>();
            var indices = new List<int>(); // index jpg files
            for (int i = 500; i < 500 + (510 - 500); i++)
            {
                indices.Add(i);
            }

            foreach (var i in indices)
            {
                var path = string.Format("background_{0:00}.mp4", i);
                var image = string.Format("thumb_background_{0:00}.jpg", i);
                var item = new CASelectionItem(path);
                item.SetImage(image);
                // Every number from 500 to 509 must be a key in namesBackgroundClips for this
                // lookup to succeed.
                item.SetName(CALocalize.Localize(namesBackgroundClips[i]));
                items.Add(item);
            }
            return items;
        }
        public static List<CASelectionItem> GetBackgrounds()
        {
            var items = new List<CASelectionItem>();
            var indices = new List<int>(); // index jpg files
            // Numbers are collected first and then turned into items in the order collected: 1-7,
            // 44-48, 71-93, 200-237, 100-120, 140-150. As a result the 200 range appears before
            // the 100 range. Each bound is written as start + (end - start), so 71 + (94 - 71)
            // stops at 93.
            for (int i = 1; i < 1 + (8 - 1); i++)
            {
                indices.Add(i);
            }
            for (int i = 44; i < 44 + (49 - 44); i++)
            {
                indices.Add(i);
            }

            for (int i = 71; i < 71 + (94 - 71); i++)
            {
                indices.Add(i);
            }

            for (int i = 200; i < 200 + (238 - 200); i++)
            {
                indices.Add(i);
            }

            for (int i = 100; i < 100 + (121 - 100); i++)
            {
                indices.Add(i);
            }

            for (int i = 140; i < 140 + (151 - 140); i++)
            {
                indices.Add(i);
            }

            // Yields 105 items. {0:00} pads 1 to background_01.jpg, while 200 stays
            // background_200.jpg.
            foreach (var i in indices)
            {
                var path = string.Format("background_{0:00}.jpg", i);
                var image = string.Format("thumb_background_{0:00}.jpg", i);
                var item = new CASelectionItem(path);
                item.SetImage(image);
                item.SetName(CALocalize.Localize(namesBackgrounds[i]));
                items.Add(item);
            }
            return items;
        }

        // Titles and Credits

        public static Dictionary<int, string> namesTitles = new Dictionary<int, string>
        {
            {1,  "School"},
            {2,  "Dreamy"},
            {3,  "Sky"},
            {4,  "Sky"},
            {5,  "Grass"},
            {6,  "Grass"},
            {7,  "Space"},
            {8,  "Space"},
            {9,  "Vintage"},
            {10, "Vintage"},
            {11, "Cinematic"},
            {12, "Cinematic"},
            {13, "Elegant"},
            {14, "Defocus"},
            {15, "Romantic"},
            {16, "Comic"},
            {17, "Blockbuster"},
            {18, "Blockbuster"},
            {19, "Clean"},
            {20, "Clean"},
            {21, "Retro"},
            {22, "Brick"},
            {23, "Pencils"},
            {24, "Sunset"},
            {25, "Teal"},
            {26, "Pink"},
            {27, "Indigo"},
            {30, "Approved"},
            {31, "Cyan"},
            {32, "Sunset"},
            {33, "Teal"},
            {34, "Pink"},
            {35, "Indigo"},
            {36, "Formal"},
            {50, "Yellow"},
            {51, "Purple"},
            {52, "Cyan"},
            {53, "Orange"},
            {54, "Green"},
            {55, "Indigo"},
            {100,"Black Bar"},
            {101,"White Bar"},
            {102,"Line"},
            {103,"Lower Right"},
            {104,"Focus"},
            {105,"Formal"},
            {106,"Lower Left"},
            {150, "Bang"},
            {151, "Bam"},
            {152, "Splonk"},
            {153, "Smash"},
            {154, "Boom"},
            {155, "Pow"},
            {156, "Zoom"},
            {157, "Crash"},
            {158, "Wroom"},
            {159, "Yeahhhhhh"},
            {160, "Hmm"},
            {161, "Kaboom"},
            {162, "Swooosh"},
            {163, "Wroom"},
            {164, "Argh"},
            {165, "Zonk"},
            {166, "Bang"},
            {167, "?!!"},
            {168, "Smash"},
            {169, "Hmm"}
        };

        /// <summary>
        /// Theme numbers used as credit variants, which GetTitles leaves out and GetCredits keeps.
        /// Every number from 1 to 22 therefore lands in exactly one of the two lists. For example,
        /// 4 is the second Sky and 6 the second Grass.
        /// </summary>
        private static int[] creditsIndex = new int[]
        {
            4, 6, 8, 10, 12, 18, 20,
        };
        /// <summary>
        /// 1 to 27 plus 100 to 106 gives 34 numbers. Dropping the seven credit numbers leaves 27
        /// title items, such as theme_01.jpg and theme_100.jpg.
        /// </summary>
        public static List<CASelectionItem> GetTitles()
        {
            var items = new List<CASelectionItem>();
            var indices = new List<int>();

            for (int i = 1; i < 27 + 1; i++)
            {
                indices.Add(i);
            }

            for (int i = 100; i < 107; i++)
            {
                indices.Add(i);
            }

            var removing = new List<int>(creditsIndex);

            foreach (var i in indices)
            {
                if (!removing.Contains(i))
                {
                    var path = string.Format("theme_{0:00}.jpg", i);
                    var image = string.Format("thumb_theme_{0:00}.jpg", i);
                    var item = new CASelectionItem(path);
                    item.SetImage(image);
                    item.SetName(CALocalize.Localize(namesTitles[i]));
                    items.Add(item);
                }
            }
            return items;
        }

        public static List<CASelectionItem> GetCredits()
        {
            var items = new List<CASelectionItem>();
            var indices = new List<int>(); ;

            var keeping = new List<int>(creditsIndex);
            // Only the credit numbers pass this filter, in ascending order: 4, 6, 8, 10, 12, 18,
            // 20. Each entry of creditsIndex is at most 22, so all seven are found.
            for (int i = 1; i < 1 + 22; i++)
            {
                if (keeping.Contains(i))
                {
                    indices.Add(i);
                }
            }

            // Then the credit-only themes 30 to 36 follow, for 14 items in total.
            for (int i = 30; i < 30 + (37 - 30); i++)
            {
                indices.Add(i);
            }

            foreach (var i in indices)
            {
                    var path = string.Format("theme_{0:00}.jpg", i);
                    var image = string.Format("thumb_theme_{0:00}.jpg", i);
                    var item = new CASelectionItem(path);
                    item.SetImage(image);
                    item.SetName(CALocalize.Localize(namesTitles[i]));
                    items.Add(item);
            }
            return items;
        }

        // Speech Bubbles
        public static List<CASelectionItem> GetSpeechBubbles()
        {
            // Speech bubbles combine three ranges in this order: themes 50-55, themes 150-168 and
            // backgrounds 65-70, 31 items in all.
            var items = new List<CASelectionItem>();
            for (int i = 50; i < 50 + (56 - 50); i++)
            {
                var path = string.Format("theme_{0:00}.jpg", i);
                var image = string.Format("thumb_theme_{0:00}.jpg", i);
                var item = new CASelectionItem(path);
                item.SetImage(image);
                item.SetName(CALocalize.Localize(namesTitles[i]));
                items.Add(item);
            }

            // 150 + (169 - 150) stops at 168, so namesTitles key 169 is not listed here.
            for (int i = 150; i < 150 + (169 - 150); i++)
            {
                var path = string.Format("theme_{0:00}.jpg", i);
                var image = string.Format("thumb_theme_{0:00}.jpg", i);
                var item = new CASelectionItem(path);
                item.SetImage(image);
                item.SetName(CALocalize.Localize(namesTitles[i]));
                items.Add(item);
            }

            for (int i = 65; i < 65 + (71 - 65); i++)
            {
                // These dotted backgrounds take their labels from namesBackgrounds, not
                // namesTitles. Their background_ prefix makes the selection control decode them as
                // bitmaps instead of loading dp3 data.
                var path = string.Format("background_{0:00}.jpg", i);
                var image = string.Format("thumb_background_{0:00}.jpg", i);
                var item = new CASelectionItem(path);
                item.SetImage(image);
                item.SetName(CALocalize.Localize(namesBackgrounds[i]));
                items.Add(item);
            }
            return items;
        }


        // Color

        /// <summary>
        /// list of color names
        /// </summary>
        public static List<string> namesColors = new List<String>
        {
            "Red", "Orange", 
            "Teal", "Navy",
            "Pink", "Black",
            "White", "Cyan",
            "Purple", "Blue",
            "Yellow", "Red",
            "Turquoise", "Teal",
            "Lime", "Mint",
            "Aqua", "Royal",
            "Lavender", "Orchid",
            "Amber", "Tangerine",
            "Orange", "Rust",
            "Apple", "Cherry",
            "Bright Gray", "Light Gray",
            "Medium Gray", "Dark Gray",
            "Slate", "Charcoal"
        };

        /// <summary>
        /// Pairs the predefined colors with namesColors by index, so the name list must be at least
        /// as long as the color list; it has 32 entries. The color string serves as both identifier
        /// and Color. The selection control renders a solid bitmap for identifiers that start with
        /// #.
        /// </summary>
        public static List<CASelectionItem> GetColors()
        {
            var items = new List<CASelectionItem>();
            var colors = CAColor.GetPredefinedColors();
            for (int i=0; i < colors.Count(); i++)
            {
                string color = colors[i];
                CASelectionItem item = new CASelectionItem(color)
                {
                    Color = color,
                };
                item.SetName(CALocalize.Localize(namesColors[i]));
                items.Add(item);
            }
            return items;
        }


        public static List<CASelectionItem> GetShared(string[] fileTypes)
        {
            return null;
        }

        public static List<CASelectionItem> GetProjectMedia(CAProject project, string[] fileTypes)
        {
            return null;
        }
    }
}
