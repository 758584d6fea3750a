/*
 * Shows a grid of theme assets for one sidebar section and turns the user's pick into a
 * CAThemeItem. The constructor sets the cell size and stores the section number and the target
 * image size. Setup then fills the grid from CAThemeAssetProvider and registers the change
 * callback. Each pick is stored in mSelectedItem, GetSelectedItemAsync builds the theme item from
 * it, and the result goes to DidSelectThemeHandler. Unloading the control clears the stored pick.
 */
using Microsoft.UI.Xaml;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.FrameEditor.Theme;
using Stop_Motion_Studio.Util;
using calvirix.stopmotionstudio.util;
using System;
using System.Collections.Generic;

namespace Stop_Motion_Studio.FrameEditor
{
    public sealed partial class CAThemeSelectionControl : CASelectionViewControl
    {
        /// <summary>
        /// Last item picked in the grid. It is null until a pick is made and again after the
        /// control unloads, and in both cases GetSelectedItemAsync returns null.
        /// </summary>
        private CASelectionItem mSelectedItem = null;
        private int mSection = 0;
        private string mTitle;
        /// <summary>
        /// Pixel size for bitmaps built from a selection, supplied by the caller. It is separate
        /// from the 190 x 140 grid cell size set in the constructor.
        /// </summary>
        private calvirix.stopmotionstudio.util.CASize mImageSize;

        /// <summary>
        /// Receives each built theme item. It is called directly on every selection change, so it
        /// has to be assigned before the user can pick.
        /// </summary>
        public Action<CAThemeItem> DidSelectThemeHandler;

        public CAThemeSelectionControl(string title, int section, calvirix.stopmotionstudio.util.CASize size)
        {
            this.InitializeComponent();

            this.Unloaded += CAThemeSelectionControl_Unloaded;
            this.SetItemSize(new calvirix.stopmotionstudio.util.CASize(190, 140));
            this.mImageSize = size;
            
            mTitle = title;
            mSection = section;
            this.Setup();
        }

        /// <summary>
        /// Once unloaded, a later GetSelectedItemAsync call on this control yields null.
        /// </summary>
        private void CAThemeSelectionControl_Unloaded(object sender, RoutedEventArgs e)
        {
            mSelectedItem = null;
        }

        private void Setup()
        {
            var items = new List<CASelectionItem>();
            // Section numbers match the integer identifiers of the sidebar menu items. Any value
            // outside 0 to 5 matches no case and leaves the grid empty.
            switch (mSection)
            {
                case 0: //Titles
                    {
                        items.AddRange(CAThemeAssetProvider.GetTitles());
                        break;
                    }
                case 1: //Credits
                    {
                        items.AddRange(CAThemeAssetProvider.GetCredits());
                        break;
                    }
                case 2: //Speech bubbles
                    {
                        items.AddRange(CAThemeAssetProvider.GetSpeechBubbles());
                        break;
                    }
                case 3: //Backgrounds
                    {
                        items.AddRange(CAThemeAssetProvider.GetBackgrounds());
                        break;
                    }
                case 4: //Colors
                    {
                        items.AddRange(CAThemeAssetProvider.GetColors());
                        break;
                    }
                case 5: //Foregrounds
                    {
                        items.AddRange(CAThemeAssetProvider.GetForegrounds());
                        break;
                    }
            }

            SetItems(items);

            //register did change block
            this.DidChangeBlock = async_DidChangeBlock;
            
            // Declared async void so it fits the callback slot. The selection view does not wait
            // for it, and the handler runs only after the dp3 data or bitmap has been loaded.
            async void async_DidChangeBlock(CASelectionItem item)
            {
                this.mSelectedItem = item;

                this.DidSelectThemeHandler(await GetSelectedItemAsync());
            }
        }

        public async System.Threading.Tasks.Task<CAThemeItem> GetSelectedItemAsync()
        {
            // Copied to a local so that an unload clearing the field during the awaits below
            // cannot change which item is built.
            var selectedItem = this.mSelectedItem;
            if (selectedItem == null)
            {
                return null;
            }

            var size = this.mImageSize;

            Dictionary<string, object> dp3 = null;
            Windows.Graphics.Imaging.SoftwareBitmap bitmap = null;

            // The identifier is the asset path from CAThemeAssetProvider, or the color string for
            // color items, and its prefix picks the branch. A prefix that matches none of the
            // branches still returns an item, holding only the name.
            var identifier = (string)selectedItem.Identifier;
            if (identifier.StartsWith("theme"))
            {
                // Theme assets have a sidecar file, so theme_05.jpg loads its dictionary from
                // theme_05.dp3. No bitmap is made on this path.
                var filenameTheme = CAFileManager.GetAssetFile(identifier.Replace(".jpg", ".dp3"));
                dp3 = CAFileManager.GetDictonaryFromFile(filenameTheme);
            }

            if (identifier.StartsWith("background") || identifier.StartsWith("foreground"))
            {
                var path = CAFileManager.GetAssetFile((string)selectedItem.Identifier);
                // Decoded at mImageSize. The speech bubble entries background_65.jpg to
                // background_70.jpg also come through here.
                bitmap = await CAFileManager.GetSoftwareBitmapFromFileAsync(path, size);
            }

            if (identifier.StartsWith("#"))
            {
                var color = CAColor.FromString(selectedItem.Color);
                // Color items have no file, so a solid bitmap of mImageSize is rendered from the
                // item's Color string.
                bitmap = await CAImageUtil.CreateSoftwareBitmapWithColor(size, color);
            }

            return new CAThemeItem
            {
                dp3 = dp3,
                bitmap = bitmap,
                name = selectedItem.Label
            };
        }
    }
}
