/*
 * Builds the menu for choosing which guide layer to insert. The first class fills a selection grid
 * with ten guide kinds, and disables each kind the painter already has a layer of. The second
 * class hosts that grid: its constructor passes in the current layers and subscribes to the grid's
 * selection. Picking an item stores it, shows its description and enables Insert, and Insert hands
 * the stored item to the host's DidSelectHandler. SetNavigationView has to run before the first
 * pick, because the selection callback enables the button that SetNavigationView assigns.
 */
using System;
using System.Collections.Generic;

using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.UI.Popups;
using Windows.UI;
using Windows.ApplicationModel;
using Windows.System;
using Windows.UI.Core;
using Windows.ApplicationModel.Resources;
using Windows.Graphics.Imaging;
using Windows.Storage.Pickers;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Composition;
using System.Numerics;

using StopMotionStudio;
using StopMotionStudio.Util;
using StopMotionStudio.UI;
using StopMotionStudio.Painter;
using StopMotionStudio.Capture;
using StopMotionStudio.Configuration;

using calvirix;
using calvirix.stopmotionstudio.util;

using Stop_Motion_Studio.Util;
using Stop_Motion_Studio.UI;

namespace Stop_Motion_Studio.Painter.Animation_Guides {
    /// <summary>
    /// Grid of insertable guide kinds; each item's Identifier is a CAPainterLayerType value, so a
    /// selection tells the caller which layer type to create.
    /// </summary>
    public class CAPainterAnimationGuideMenuViewCollectionView : CASelectionViewControl  {

        /// <summary>
        /// Assigned by the host view and called directly from DidChangeBlock, so it must be set
        /// before the user taps an item.
        /// </summary>
        public Action<CASelectionItem> DidSelectHandler;

        /// <summary>
        /// Cell size handed to SetItemSize in the constructor, 140 wide by 110 tall.
        /// </summary>
        private CASize mItemSize = new CASize(140, 110);

        public CAPainterAnimationGuideMenuViewCollectionView() : base() {

            InitializeComponent();
            // Runs after InitializeComponent so the control's parts exist when the size is
            // applied.
            SetItemSize(mItemSize);
        }

        /// <summary>
        /// Linear scan that stops at the first layer of the requested type; an empty list yields
        /// false.
        /// </summary>
        bool  ContainsLayerOfType(List<CAPainterLayer> layers, CAPainterLayer.CAPainterLayerType type) {
            foreach (CAPainterLayer layer in layers) {
                if (layer.GetPainterLayerType() == type) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the whole item list on each call, so items always reflect the layers passed in
        /// now; labels and descriptions start as English text that the loop below translates.
        /// </summary>
        public async void Prepare(List<CAPainterLayer> layers) {

            List<CASelectionItem> items = new List<CASelectionItem>();

            // get the icon provider
            CAIconProvider provider = new CAIconProvider();
    
            // drawing
            CASelectionItem drawing = new CASelectionItem(CAPainterLayer.CAPainterLayerType.Drawing, null, "Add Drawing");
            // The description appears in the host view's info label once this item is picked.
            drawing.Description = "Draw markers to mark object position on the screen to assist in the animation.";
            drawing.Icon = CAIconProvider.CAIcon.Drawing;
            items.Add(drawing);

            // TVSafe
            CASelectionItem tvsafe = new CASelectionItem(CAPainterLayer.CAPainterLayerType.GuideTVSafe, null, "TV-Safe");
            tvsafe.Description = "Use a broadcast-safe overlay to visualize tv-safe zones. The safe area ensures that the most important parts of the scene are in view.";
            tvsafe.Icon = CAIconProvider.CAIcon.TVSafe;
            items.Add(tvsafe);

            // Social Media
            CASelectionItem socialmedia = new CASelectionItem(CAPainterLayer.CAPainterLayerType.GuideSocialMedia, null, "Social Media");
            socialmedia.Description = "Overlay for TikTok, Instagram Reels and YouTube Shorts. Highlights areas obscured so your animation stays visible.";
            socialmedia.Icon = CAIconProvider.CAIcon.SocialMedia;
            items.Add(socialmedia);

            // Grid
            CASelectionItem grid = new CASelectionItem(CAPainterLayer.CAPainterLayerType.GuideGrid, null, "Grid");
            grid.Description = "Use gridlines to help align or as a composition guide.";
            grid.Icon = CAIconProvider.CAIcon.Grid;
            items.Add(grid);

            // Curve
            CASelectionItem curve = new CASelectionItem(CAPainterLayer.CAPainterLayerType.GuideCurve, null, "Path");
            curve.Description = "Use the path editor to plan out motion paths. The path shows the movement of your object over time.";
            curve.Icon = CAIconProvider.CAIcon.Path;
            items.Add(curve);

            // Image Media
            CASelectionItem image = new CASelectionItem(CAPainterLayer.CAPainterLayerType.GuideMediaImage, null, "Image");
            image.Description = "Use an image as a reference for your animation.";
            image.Icon = CAIconProvider.CAIcon.Image;
            items.Add(image);

            // Video Media
            CASelectionItem video = new CASelectionItem(CAPainterLayer.CAPainterLayerType.GuideMediaVideo, null, "Video");
            video.Description = "Use a video clip as a reference for your animation. The video will move along with your animation.";
            video.Icon = CAIconProvider.CAIcon.Video;
            items.Add(video);

            // Information
            CASelectionItem information = new CASelectionItem(CAPainterLayer.CAPainterLayerType.GuideCameraInfo, null, "Information");
            information.Description = "Use the information guide to display live camera information.";
            information.Icon = CAIconProvider.CAIcon.Info;
            items.Add(information);

            // Aspect
            CASelectionItem aspect = new CASelectionItem(CAPainterLayer.CAPainterLayerType.GuideAspect, null, "Aspect Ratio");
            aspect.Description = "Use as refernce to see the visible area within the selected aspect ratio.";
            aspect.Icon = CAIconProvider.CAIcon.AspectRatio;
            items.Add(aspect);

            // Aspect Ratio Mask
            CASelectionItem aspectmask = new CASelectionItem(CAPainterLayer.CAPainterLayerType.GuideAspectMask, null, "Aspect Mask");
            aspectmask.Description = "Conceals everything that lies outside the chosen aspect - ratio frame.";
            aspectmask.Icon = CAIconProvider.CAIcon.AspectMask;
            items.Add(aspectmask);

            // An item is disabled when any existing layer has its type; with one Grid layer
            // present, only the Grid entry is greyed and the other nine stay selectable. Label and
            // description are replaced in place by their localized forms, the English text acting
            // as the lookup key.
            foreach (CASelectionItem item in items) {
                item.Enabled = !ContainsLayerOfType(layers, (CAPainterLayer.CAPainterLayerType)item.Identifier);
                item.Label = CALocalize.Localize(item.Label);
                item.Description = CALocalize.Localize(item.Description);
            }
            // Called after the loop so the grid receives the final enabled state and translated
            // text.
            SetItems(items);
 
            // Every selection change in the grid is forwarded unchanged to DidSelectHandler.
            DidChangeBlock = async (item) => {
                DidSelectHandler(item);
            };
        }
    }

    /**
     * CAPainterAnimationGuideMenuView
     * Menu to select an animation guide to insert.
     */

    public sealed partial class CAPainterAnimationGuideMenuView : Microsoft.UI.Xaml.Controls.UserControl {

        /**
         * callback if an item as selected
         */
        public Action<CASelectionItem> DidSelectHandler;

        /// <summary>
        /// Right-hand button of the navigation view; stays null until SetNavigationView assigns it.
        /// </summary>
        Button mInsertBtn;
        /// <summary>
        /// Last item chosen in the grid; null until the first selection.
        /// </summary>
        private CASelectionItem mSelectedItem;

        /**
         * constructor
         */
        public CAPainterAnimationGuideMenuView(List<CAPainterLayer> layers) {
            this.InitializeComponent();
            // GuideMenuViewCollectionView is the grid created by InitializeComponent, so it only
            // exists after the previous line.
            GuideMenuViewCollectionView.Prepare(layers);
            // Dereferences mInsertBtn, which is why SetNavigationView must already have been
            // called when the user picks.
            GuideMenuViewCollectionView.DidSelectHandler = (item) => {
                mSelectedItem = item;
                mInsertBtn.IsEnabled = true;
                LabelInfo.Text = item.Description;
            };
        }

        /**
         * Set the project source view
         */
        public void SetNavigationView(CANavigationView navigationView) {

            navigationView.Title = "Guides";
            // Asks the host for a 750 by 600 content area.
            navigationView.PreferedContentSize = new CASize(750, 600);
;
            navigationView.ButtonRightItem.Visibility = Visibility.Visible;
            navigationView.ButtonRightItem.Content = CALocalize.Localize("Insert");
            // Insert passes the stored selection on; because the button stays disabled until a
            // pick, it normally carries a chosen item.
            navigationView.ButtonRightItem.Click += (s, ee) => {
                DidSelectHandler?.Invoke(mSelectedItem);
            };

            navigationView.ButtonLeftItem.Visibility = Visibility.Visible;
            navigationView.ButtonLeftItem.Content = CALocalize.Localize("Cancel");

            mInsertBtn = navigationView.ButtonRightItem;
            // Starts disabled so Insert cannot be pressed before the grid reports a selection.
            mInsertBtn.IsEnabled = false;
        }
    }
}
