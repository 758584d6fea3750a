/*
 * Lets the user choose a fade-in and a fade-out style for a project from ten previewed options,
 * with Fade In and Fade Out buttons switching which choice the list edits. Both choices stay in
 * fields until CommitConfiguration writes them to the project, so cancelling leaves the project as
 * it was. The Project setter must run before selections are tracked or committed.
 */
using calvirix.stopmotion.frameeditor;
using StopMotionStudio.Util;

using System;
using System.Collections.Generic;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.UI;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;
using calvirix.stopmotionstudio.project;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation.Collections;
using Windows.Storage.Provider;

namespace StopMotionStudio.FrameEditor.ProjectSettings
{
    public class CAFadeSelectionViewControl : CASelectionViewControl, ICAConfigurationCancelable
    {
        private CAProject mProject = null;

        /// <summary>
        /// Item identifiers 0 to 9, the positions in the names array; 0 is None.
        /// </summary>
        private int lastSelectedFadeIn  = 0;
        private int lastSelectedFadeOut = 0;

        public CAFadeSelectionViewControl()
        {
            this.InitializeComponent();
            this.Icon  = CAIconProvider.CAIcon.Fade;
            this.Title = CALocalize.LocalizedString("Fade");

            string[] names = { "None", "Black", "White", "Circle", "Reveal", "Doorway", "Wipe Left", "Wipe Right", "Wipe Up", "Wipe Down" };

            var items = new List<CASelectionItem>();

            // The count matches the names array, and each item's identifier is its position there.
            for (int i = 0; i < 10; i++)
            {
                var item = new CASelectionItem(i);
                string name = CALocalize.LocalizedString(names[i]);
                item.SetName(name);
                items.Add(item);
            }

            this.SetItems(items);

            // Button identifier 0 edits the fade in and 1 the fade out; MiddleButtonSelected and
            // DidChangeBlock rely on these values.
            this.ConfigurationPanel.AddButton(CALocalize.LocalizedString("Fade In"),  0);
            this.ConfigurationPanel.AddButton(CALocalize.LocalizedString("Fade Out"), 1);

            this.ConfigurationPanel.MiddleButtonAction = (identifier) =>
            {
                this.MiddleButtonSelected(identifier);
            };
        }

        public void MiddleButtonSelected(object identifier)
        {
            int index = (int)identifier;

            // Switching buttons re-selects the stored choice for that side, so the list shows what
            // will be committed.
            this.SetSelectedIndex(index == 0 ? lastSelectedFadeIn : lastSelectedFadeOut);

        }

        protected override async void RenderImageBlock(Image imageView, CASelectionItem item)
        {
            int index = (int)item.GetIdentifier();

            // Each preview is rendered at 160x90 for the item's fade index, at opacity 0.3 unless
            // raised below.
            var pixelSize   = new CASize(160,90);
            float opacity   = 0.3f;

            if (index ==3) // Circle needs more opacity to be recognized.
            {
                opacity = 0.7f;
            }

            var softwareBitmap  = await CAPreviewFadeView.GetAsSoftwareBitmap(pixelSize, opacity, index);
            var bitmapSource    = new SoftwareBitmapSource();
            await bitmapSource.SetBitmapAsync(softwareBitmap);

            imageView.Source = bitmapSource;

        }

        public CAProject Project
        {
            set
            {
                this.mProject = value;
                this.lastSelectedFadeIn  = this.mProject.FadeIn;
                this.lastSelectedFadeOut = this.mProject.FadeOut;
                // Starts on the Fade In side, matching the button selected next.
                this.SetSelectedIndex(this.lastSelectedFadeIn);
                this.ConfigurationPanel.SelectButtonWithIdentifier(0);

                // Each selection is stored for whichever button is active; the project is not
                // changed yet.
                this.DidChangeBlock = (item) =>
                {
                    if ((int)this.ConfigurationPanel.GetSelectedButtonIdentifier() == 0)
                    {
                        this.lastSelectedFadeIn = (int)item.GetIdentifier();
                    }
                    else
                    {
                        this.lastSelectedFadeOut = (int)item.GetIdentifier();
                    }
                };
            }
        }

        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
            // The project is changed only here.
            this.mProject.FadeIn  = this.lastSelectedFadeIn;
            this.mProject.FadeOut = this.lastSelectedFadeOut;
        }


    }
}
