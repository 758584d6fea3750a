/*
 * Lets the user choose how much detail the project stores per image, from low quality up to 4K
 * plus a RAW file. The Project setter preselects the project's current quality and records later
 * choices in _lastSelectedQuality, which CommitConfiguration writes back unconditionally.
 * CancelConfiguration has nothing to undo because the project is not touched before commit.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Collections.Generic;

namespace StopMotionStudio.FrameEditor.ProjectSettings
{
    public sealed partial class CAQualitySelectionViewControl : CASelectionViewControl, Stop_Motion_Studio.Configuration.ICAConfigurationCancelable
    {
        public CAProject Project
        {
            set
            {
                _project = value;
                _lastSelectedQuality = _project.StoreImageQuality;
                // The enum value is used as a list index, so the item order in the constructor
                // must follow the numeric order of CAProjectStoreImageQuality.
                SetSelectedIndex((int)_lastSelectedQuality);
                DidChangeBlock = (CASelectionItem name) =>
                {
                    object identifier = (name.Identifier);
                    // Each identifier is a CAProjectStoreImageQuality, as set in the constructor,
                    // so this unboxing cast holds.
                    _lastSelectedQuality = (CAProject.CAProjectStoreImageQuality)identifier;
                };
            }
        }

        private CAProject.CAProjectStoreImageQuality _lastSelectedQuality;
        private CAProject _project;

        public CAQualitySelectionViewControl()
        {
            this.InitializeComponent();
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Quality4K;
            Title = CALocalize.LocalizedString("Quality");
            Label = CALocalize.Localize("Higher quality means more details but also consumes more storage space.");
            List<CASelectionItem> imageQuality = new List<CASelectionItem>
            {
                new CASelectionItem(CAProject.CAProjectStoreImageQuality.SD,null,CALocalize.LocalizedString("Low Quality"),"SD"),
                new CASelectionItem(CAProject.CAProjectStoreImageQuality.HD,null,CALocalize.LocalizedString("Full HD Quality"),"HD"),
                new CASelectionItem(CAProject.CAProjectStoreImageQuality.HQ,null,CALocalize.LocalizedString("Best HD Quality"),"HQ"),
                new CASelectionItem(CAProject.CAProjectStoreImageQuality.UHDTV4K,null,CALocalize.LocalizedString("UHDTV 4k Quality"),"4K"),
                new CASelectionItem(CAProject.CAProjectStoreImageQuality.UHDTV4KPlus,null,CALocalize.LocalizedString("4K + RAW file"),"4K+")
            };

            SetItems(imageQuality);
        }
        protected override void RenderTextBlock(TextBlock textBlock, CASelectionItem item)
        {
            base.RenderTextBlock(textBlock, item);
            // Applied after the base rendering, so this style is the one each text block ends up
            // with.
            textBlock.Style = (Style)(Microsoft.UI.Xaml.Application.Current.Resources["CASelectionViewItemFontStyle"]);
        }
        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
            // Writes even when the choice did not change.
            _project.StoreImageQuality = _lastSelectedQuality;
        }
    }
}
