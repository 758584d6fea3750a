/*
 * Lists the font files in the "fonts" asset folder as selectable items, gives each item a rendered
 * preview of its font, and reports the chosen font through a callback. The constructor fills the
 * list once. SetAction installs the callback that the change handler calls with the selected
 * item's identifier. SetTextFont marks a font as selected from outside.
 */
using System;
using System.Collections.Generic;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;

namespace StopMotionStudio.Painter
{
    internal class CAFontSelectionView: CASelectionViewControl, ICAConfigurationCancelable
    {
        private Action<String> mAction;
        
        public CAFontSelectionView()
        {
            Icon = CAIconProvider.CAIcon.Font;
            Title = CALocalize.Localize("Font");
            
            LoadFonts();
            
        }
        
        /// <summary>
        /// Keeps only names ending in lowercase ".ttf" or ".otf", then skips seven specific files
        /// matched by name regardless of case. Each remaining name loses its extension, and its
        /// hyphens and underscores become spaces, so "My-Font_Bold.ttf" is listed as "My Font
        /// Bold".
        /// </summary>
        private void LoadFonts()
        {
            List<String> singleNames = CAFileManager.GetAllFilesInAssetFolder("fonts");

            List<CASelectionItem> names = new List<CASelectionItem>();
            foreach (String name in singleNames)
            {
                DLog.Debug("names: " + name);
                if (name.EndsWith(".ttf") || name.EndsWith(".otf"))
                {
                    if(name.Equals("symbols rock.ttf", StringComparison.OrdinalIgnoreCase)) continue;
                    if(name.Equals("PWFreeArrows.ttf", StringComparison.OrdinalIgnoreCase)) continue;
                    if(name.Equals("Elbow-c64.otf", StringComparison.OrdinalIgnoreCase)) continue;
                    if(name.Equals("CarrBalloons.ttf", StringComparison.OrdinalIgnoreCase)) continue;
                    if(name.Equals("Comicfx.ttf", StringComparison.OrdinalIgnoreCase)) continue;
                    if(name.Equals("Tombats.ttf", StringComparison.OrdinalIgnoreCase)) continue;
                    if(name.Equals("CAFont.otf", StringComparison.OrdinalIgnoreCase)) continue;
                    
                    String fontName = System.IO.Path.GetFileNameWithoutExtension(name);
                    
                    fontName = fontName.Replace("-", " ").Replace("_", " ");
                    
                    
                    CASelectionItem item = new CASelectionItem(fontName);
                    names.Add(item);
                }
            }

            SetItems(names);

            // changed block
            DidChangeBlock = (item) =>
            {
                // mAction is read when a selection happens, not when the handler is built, so a
                // callback set through SetAction after construction is the one that gets called.
                var n = (string)item.Identifier;
                mAction(n);
            };

        }

        
        /// <summary>
        /// Selects the list entry whose identifier equals font.
        /// </summary>
        internal void SetTextFont(string font)
        {
            SetSelectedIdentifier(font);
        }

        public void SetAction(Action<string> action)
        {
            this.mAction = action;
        }
        
        public void CancelConfiguration()
        {
           
        }
        
        public void CommitConfiguration()
        {
          
        }
        
        /// <summary>
        /// Called for each item to fill its image. It looks up the file path for the item's
        /// identifier in the "fonts" asset folder and renders a 110 by 93 white preview. Because
        /// the method is async void, the image is assigned only when rendering completes, and the
        /// caller cannot await it or observe its errors.
        /// </summary>
        protected override async void RenderImageBlock(Image imageView, CASelectionItem item)
        {
            string fontName = (string)item.Identifier;
            string fontPath = CAFileManager.GetFontAssetPath(fontName, "fonts");
            
            CATextThumbnailRenderer rasterizer = new CATextThumbnailRenderer();
            ImageSource imageSource = await rasterizer.RenderFontPreview(fontName, fontPath, "Open Sans", 110, 93, Colors.White);
            
            imageView.Source = imageSource;
         
        }
    }
}
