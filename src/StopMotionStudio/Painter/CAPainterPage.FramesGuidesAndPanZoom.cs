/*
 * Handles three jobs for the painter page: moving between frames, adding layers of various kinds,
 * and panning and zooming the canvas. To move frames, a button or shortcut passes the
 * CanPerformAction check, and ActionNextFrame picks an auto-copy code. AdvanceToNextFrame copies
 * the chosen layers into the pasteboard, then GotoFrameAsync saves and closes the current frame,
 * loads the target and pastes. Layer pickers open in a CANavigationView anchored at
 * ConfigurationAnchor, and RasterizeLayersAsync flattens layers into a SoftwareBitmap. The pan
 * handlers share _isPanning, _hasDragged, _panStartPointer and _panStartScroll across one
 * press–move–release gesture, and zooming goes through ApplyZoomAtPoint using mCurrentZoom and the
 * ZoomStep, MinZoom and MaxZoom limits.
 */
using calvirix.stopmotion.frameeditor;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.Painter.Animation_Guides;
using Stop_Motion_Studio.Settings;
using Stop_Motion_Studio.UI;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;

namespace StopMotionStudio.Painter
{
    public partial class CAPainterPage : Page
    {
        /// <summary>
        /// Switches the painter to another frame. The old frame is saved and the painter closed
        /// before mFrame is reassigned, because SaveFrameFromPainterAsync receives mFrame and must
        /// see the frame being left. When isAutoCopyLayersInPasteboard is true, the caller has just
        /// filled the pasteboard, and the layers are pasted into the new frame after it loads.
        /// </summary>
        private async Task GotoFrameAsync(CAFrame frame, bool isAutoCopyLayersInPasteboard = false)
        {
            // The modal block view covers the page while the switch runs; it is collapsed again
            // both on the early return and after loading.
            ModalBlockView.Visibility = Visibility.Visible;
            if (mFrame == frame)
            {
                DLog.Debug("We are already on this frame. Do nothing.");
                ModalBlockView.Visibility = Visibility.Collapsed;
                return;
            }
            await SaveFrameFromPainterAsync(mFrame);
            await CloseAsync();

            mFrame = frame;
            await LoadFrameIntoPainterAsync(mFrame);
            RegisterObservers();
            // Loading registered an undo step per layer; as on the first load, the history starts empty.
            Stop_Motion_Studio.Util.CAUndoManager.Instance.RemoveAllActions();

            ModalBlockView.Visibility = Visibility.Collapsed;
            UpdateFrameNumber();
            UpdateUndoRedo();
            UpdateGUI();

            // In Mask mode the pasteboard layers are always pasted before the active layer. In
            // other modes a frame with more than one layer asks the user first, and a frame with
            // one or zero layers gets the paste directly.
            if (isAutoCopyLayersInPasteboard)
            {
                if (mMode == CAPainterViewControllerMode.Mask)
                {
                    await AddLayerFromPasteboardBeforeLayerAsync(GetActiveLayer());
                }
                else
                {
                    if (GetLayers().Count > 1)
                    {
                        // Do you want to replace the existing layers?
                        await AskUserToMergeOrCancelAsync();
                    }
                    else
                    {
                        await AddLayerFromPasteboardBeforeLayerAsync(GetActiveLayer());
                    }
                }
            }
        }

        /// <summary>
        /// Primary pastes alongside the existing layers. Secondary first deletes every layer whose
        /// CanDelete returns true, then pastes. Closing the dialog changes nothing, and the
        /// pasteboard content is left unused.
        /// </summary>
        private async Task AskUserToMergeOrCancelAsync()
        {
            var confirmDeleteDialog = new ContentDialog
            {
                Title = CALocalize.LocalizedString("Frame already has layers"),
                SecondaryButtonText = CALocalize.LocalizedString("Replace existing layers"),
                PrimaryButtonText = CALocalize.LocalizedString("Merge with current layers"),
                CloseButtonText = CALocalize.LocalizedString("Cancel"),
                DefaultButton = ContentDialogButton.Primary
            };

            // Show the dialog and wait for user response
            var result = await ShowDialogAsync(this, confirmDeleteDialog);

            switch (result)
            {
                case ContentDialogResult.Primary:
                    await AddLayerFromPasteboardBeforeLayerAsync(GetActiveLayer());
                    break;
                case ContentDialogResult.Secondary:
                    // Clean up current layers in Frame Adapter and add the current on ones
                    List<CAPainterLayer> layerListToDelete = new List<CAPainterLayer>();
                    // The deletable layers are collected into a separate list first, so deleting
                    // them does not alter the collection this foreach is enumerating.
                    foreach (CAPainterLayer layer in GetLayers())
                    {
                        if (layer.CanDelete())
                        {
                            layerListToDelete.Add(layer);
                        }
                    }

                    DeleteLayers(layerListToDelete);
                    await AddLayerFromPasteboardBeforeLayerAsync(GetActiveLayer());

                    break;
                default:
                    break; // The user clicked the CLOSE button
            }
        }

        #region Next Frame
        private void NextFrameButton_Click(object sender, RoutedEventArgs e)
        {
            HandleShortCutNextFrame();
        }

        /// <summary>
        /// This is an async void handler, so the try/catch below is the only place its exceptions
        /// can be caught; they are routed to ShowErrorMessage instead of escaping the event.
        /// </summary>
        private async void HandleShortCutNextFrame()
        {
            if (!CanPerformAction("next_frame"))
            {
                return;
            }

            try
            {
                await ActionNextFrame();
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, nameof(CAPainterPage), 2108);
            }
        }

        /// <summary>
        /// Chooses an auto-copy code from the stored "isAutoCopyBehavior" setting, which defaults
        /// to 0. Outside Draw mode the code is forced to 0. In Mask mode a checked
        /// KeepGarbageMatteButton overrides that to 4, the active layer. For example, Mask mode
        /// with setting 2 becomes 0, then 4 if the button is checked, or stays 0 if it is not.
        /// </summary>
        private async Task ActionNextFrame()
        {
            int autoCopyBehavior = CADataManager.IntValueForKey("isAutoCopyBehavior", 0);
            if (mMode != CAPainterViewControllerMode.Draw)
            {
                autoCopyBehavior = 0;
            }

            if (mMode == CAPainterViewControllerMode.Mask)
            {
                if (KeepGarbageMatteButton.IsChecked == true)
                {
                    autoCopyBehavior = 4;
                }
            }

            // Code 1 means ask each time; it can only get here in Draw mode. The prompt is skipped
            // when there is at most one layer.
            if (autoCopyBehavior == 1)
            {
                if (GetLayers().Count > 1)
                {
                    // Ask how the layers should be copied
                    autoCopyBehavior = await AskUserToCopyLayersToNextFrame();
                    await AdvanceToNextFrame(autoCopyBehavior);
                }
                else
                {
                    // We don't have anything to copy... Move on
                    await AdvanceToNextFrame(0);
                }
            }
            else
            {
                await AdvanceToNextFrame(autoCopyBehavior);
            }
        }

        /// <summary>
        /// Builds a dialog with one button per auto-copy option. Clicking a button stores that
        /// option's identifier and hides the dialog. If the dialog is dismissed any other way,
        /// result stays 0 and nothing is copied.
        /// </summary>
        private async Task<int> AskUserToCopyLayersToNextFrame()
        {
            int result = 0;
            ContentDialog confirmDeleteDialog = new ContentDialog
            {
                Title = CALocalize.LocalizedString("Auto-copy layers"),
                Content = CALocalize.LocalizedString("Select how layers are copied when moving to the next frame.")
            };

            StackPanel buttonsContainer = new StackPanel();
            buttonsContainer.Spacing = 10;

            var options = Stop_Motion_Studio.Settings.CASettingsAutoCopyLayersViewController.GetAutoCopyLayerOptions();
            // Index 1 is the "don't prompt" entry, which would be meaningless inside the prompt
            // itself. The list must hold at least two options, or RemoveAt throws.
            options.RemoveAt(1); // Don't prompt

            foreach (CASelectionItem item in options)
            {
                Button button = new Button();
                // The localized label is written back onto the item before being used as the
                // button text.
                item.Label = CALocalize.Localize(item.Label);
                button.Content = item.Label;
                button.HorizontalAlignment = HorizontalAlignment.Stretch;
                // Each foreach iteration has its own item variable, so each button's lambda
                // reports its own option's identifier.
                button.Click += (_, __) =>
                {
                    result = (int)item.Identifier;
                    confirmDeleteDialog.Hide();
                };
                buttonsContainer.Children.Add(button);
            }

            confirmDeleteDialog.Content = buttonsContainer;

            // Show the dialog and wait for user response
            await ShowDialogAsync(this, confirmDeleteDialog);
            return result;
        }

        /// <summary>
        /// Maps the code to the layers copied into the pasteboard: 2 copies all layers, 3 copies
        /// the visible ones, and 4 copies the active one. Any other code, including 0 and 1, copies
        /// nothing and leaves the paste flag false.
        /// </summary>
        private async Task AdvanceToNextFrame(int autoCopyBehavior)
        {
            bool isAutoCopyLayersInPasteboard = false;
            switch (autoCopyBehavior)
            {
                case 2:
                    // All layers
                    await CopyLayersIntoPasteboardAsync(GetLayers());
                    isAutoCopyLayersInPasteboard = true;
                    break;
                case 3:
                    // Visible layers
                    List<CAPainterLayer> visibleLayers = new List<CAPainterLayer>();
                    foreach (CAPainterLayer layer in GetLayers())
                    {
                        if (layer.Visibility == Visibility.Visible)
                        {
                            visibleLayers.Add(layer);
                        }
                    }

                    await CopyLayersIntoPasteboardAsync(visibleLayers);
                    isAutoCopyLayersInPasteboard = true;
                    break;
                case 4:
                    // Active layer
                    CAPainterLayer selectedLayer = GetActiveLayer();
                    // With no active layer nothing is copied, yet the flag is still set, so
                    // GotoFrameAsync still runs its paste step with whatever the pasteboard
                    // already holds.
                    if (selectedLayer != null)
                    {
                        await CopyLayersIntoPasteboardAsync(new List<CAPainterLayer> { selectedLayer });
                    }
                    isAutoCopyLayersInPasteboard = true;
                    break;
            }

            // If GetNextFrame returns the current frame, GotoFrameAsync returns at its same-frame
            // check and the paste never happens.
            await GotoFrameAsync(mProject.GetFrameList().GetNextFrame(mFrame), isAutoCopyLayersInPasteboard);
        }
        #endregion

        #region Previous Frame
        private void PreviousFrameButton_Click(object sender, RoutedEventArgs e)
        {
            HandleShortCutPreviousFrame();
        }

        /// <summary>
        /// Going back never carries layers over, because GotoFrameAsync is called without the paste
        /// flag.
        /// </summary>
        private async void HandleShortCutPreviousFrame()
        {
            if (!CanPerformAction("previous_frame"))
            {
                return;
            }

            try
            {
                await GotoFrameAsync(mProject.GetFrameList().GetPreviousFrame(mFrame));
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, nameof(CAPainterPage), 2108);
            }
        }
        #endregion

        #region Clean Frame
        private void HandleShortCutCleanFrame()
        {
            if (!CanPerformAction("clean_frame"))
            {
                return;
            }

            try
            {
                OpenCleanFrameSelection();
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, nameof(CAPainterPage), 2378);
            }
        }

        private void CleanFrameButton_Click(object sender, RoutedEventArgs e)
        {
            HandleShortCutCleanFrame();
        }

        /// <summary>
        /// Opens the masking-frame picker. The preview is attached to ViewDraw before
        /// PrepareForProject, for the loading reason given below. When the configuration view
        /// closes, the preview, the settings view and the control are all handed to
        /// OnFrameSettingsClosed.
        /// </summary>
        private void OpenCleanFrameSelection()
        {
            CAPreviewView framePreviewView = new CAPreviewView();
            // Yes, we have to do that ugly, otherwise the Image will not lode.
            // The preview View has not idea what a draftsman is. So it wont load properly at start
            ViewDraw.Children.Add(framePreviewView);
            framePreviewView.PrepareForProject(mProject);
            CAPainterFrameSettingsView framSettingsView = new CAPainterFrameSettingsView(mProject, mFrame, CALocalize.Localize("Select Masking Frame"), "\uE3BF", framePreviewView);
            CAConfigurationViewControl configurationViewControl = framSettingsView.ConfigurationForLayer();
            ShowConfigurationView(configurationViewControl);
            configurationViewControl.Closed += (_, __) =>
            {
                OnFrameSettingsClosed(framePreviewView, framSettingsView, configurationViewControl);
            };
        }
        #endregion

        #region Animation Guides  

        /// <summary>
        /// Prefers the project's own guides file. It falls back to the bundled
        /// Assets/raw/guides.dp3 under the app base directory both when the project file is missing
        /// and when reading it returns null.
        /// </summary>
        private async Task LoadAnimationGuidesIntoPainterAsync()
        {
            var container = null as Dictionary<string, object>;

            string guidesFilePath = mProject.GetFilePath(GUIDES_DP3_FILE_NAME);
            if (File.Exists(guidesFilePath))
            {
                container = CAFileManager.GetDictonaryFromFile(guidesFilePath);
            }

            if (container == null)
            {
                // Load the fill guides
                container = CAFileManager.GetDictonaryFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "raw", "guides.dp3"));
            }
            await Load(container, null, null);
        }

        /// <summary>
        /// Shows the animation-guide layer menu for the current layers. The selected item's
        /// Identifier is cast to a layer type. Guide image and guide video go through media-library
        /// pickers, and any other type is created and added at once.
        /// </summary>
        private void AddLayerButton_Click(object sender, RoutedEventArgs e)
        {
            CAPainterAnimationGuideMenuView animationGuideViewController = new CAPainterAnimationGuideMenuView(GetLayers());
            CANavigationView dialog = new CANavigationView();
            animationGuideViewController.SetNavigationView(dialog);
            animationGuideViewController.DidSelectHandler = async (CASelectionItem item) =>
            {
                // The menu is closed before acting on the choice, so the media pickers opened next
                // do not stack on it.
                await dialog.CloseAsync();
                CAPainterLayer.CAPainterLayerType layerType = (CAPainterLayer.CAPainterLayerType)item.Identifier;
                switch (layerType)
                {
                    case CAPainterLayer.CAPainterLayerType.GuideMediaImage:
                        ActionAddImage(CAPainterLayer.CAPainterLayerType.GuideMediaImage);
                        break;
                    case CAPainterLayer.CAPainterLayerType.GuideMediaVideo:
                        ActionAddGuideVideo();
                        break;
                    default:
                        AddLayer(CreateLayerWithType(layerType));
                        break;
                }
                // For the image and video cases this runs as soon as the picker is shown, before
                // the user has chosen media, so the new layer appears only later.
                UpdateGUI();
            };
            dialog.Show(animationGuideViewController, ConfigurationAnchor);
        }

        #endregion

        /// <summary>
        /// Reading the property detaches the capture view from ViewZoom. Setting it inserts the new
        /// view at index 0, behind the panel's later children, and hides PreviewView.
        /// </summary>
        public UserControl CaptureView
        {
            get { ViewZoom.Children.Remove(mCaptureView); return mCaptureView; }
            set
            {
                mCaptureView = value;
                ViewZoom.Children.Insert(0, mCaptureView);

                PreviewView.Visibility = Visibility.Collapsed;
            }
        }

        #region Shapes and Themes

        /// <summary>
        /// A null item means nothing was chosen. Otherwise a shape layer is added first, then its
        /// text and font are taken from the chosen item's code and font.
        /// </summary>
        private void ActionAddShape()
        {
            CANavigationView dialog = new CANavigationView();

            CAPainterShapeSelectionSideBarMenuViewController viewController = new CAPainterShapeSelectionSideBarMenuViewController();
            viewController.SetNavigationView(dialog);
            viewController.DidSelectThemeHandler = async (CAPainterShapeItem item) =>
            {
                await dialog.CloseAsync();

                if (item == null)
                {
                    return;
                }
                CAPainterShapeLayer shapeLayer = (CAPainterShapeLayer)CreateLayerWithType(CAPainterLayer.CAPainterLayerType.Shape);
                AddLayer(shapeLayer);
                shapeLayer.SetText(item.code);
                shapeLayer.SetTextFont(item.font);
            };
            dialog.Show(viewController, ConfigurationAnchor);
        }

        /// <summary>
        /// Applies a theme in two steps. A theme bitmap becomes a MediaImage layer, and then each
        /// entry of dp3["data"]["layer"] is read. Only Text and Shape entries are recreated; every
        /// other layer type in the theme data is skipped.
        /// </summary>
        private async void ActionAddTheme()
        {
            CANavigationView dialog = new CANavigationView();

            CAPainterThemeSelectionSideBarMenuViewController viewController = new CAPainterThemeSelectionSideBarMenuViewController(mProject);
            viewController.SetNavigationView(dialog);
            viewController.DidSelectThemeHandler = async (CAThemeItem item) =>
            {
                await dialog.CloseAsync();

                if (item == null)
                {
                    return;
                }

                // If background image exists, add it as a media layer
                if (item.bitmap != null)
                {
                    // Create a media layer with the background image
                    AddImageLayerFromBitmap(
                        item.bitmap,
                        item.name,
                        CAPainterLayer.CAPainterLayerType.MediaImage
                    );
                }

                // If layers exist, add them as text/shape layers
                if (item.dp3 != null)
                {
                    // Load layer data usually contains layers with types, data properties, and optionally the BACKGROUND layer
                    object[] layersNumeric = ((item.dp3["data"] as Dictionary<string, object>)["layer"]) as object[];
                    List<object> layers = new List<object>(layersNumeric);

                    for (int i = 0; i < layers.Count; i++)
                    {
                        var layerData = layers[i] as Dictionary<string, object>;

                        // Get layer type from layerData["layer-type"] with values: text, shape, media, drawing etc...
                        CAPainterLayer.CAPainterLayerType layerType = (CAPainterLayer.CAPainterLayerType)layerData["layer-type"];
                        if (layerType == CAPainterLayer.CAPainterLayerType.Text || layerType == CAPainterLayer.CAPainterLayerType.Shape)
                        {
                            // Create the layer with it data and add it to the project
                            var layer = CreateLayerWithType(layerType);
                            // Each layer's data is loaded before it is added, so it enters the
                            // frame already configured.
                            await layer.Load(layerData);
                            AddLayer(layer);
                        }
                    }
                }
            };
            dialog.Show(viewController, ConfigurationAnchor);
        }

        /// <summary>
        /// The bitmap is loaded at the project image size. Because this method is async void,
        /// callers return at once and the layer is added only after the file has loaded.
        /// </summary>
        private async void AddImageLayerFromFile(string filePath, string name, CAPainterLayer.CAPainterLayerType layerType)
        {
            SoftwareBitmap bitmap = await CAFileManager.GetSoftwareBitmapFromFileAsync(filePath, mProject.GetProjectImageSize());
            AddImageLayerFromBitmap(bitmap, name, layerType);
        }

        /// <summary>
        /// Sizes the image to cover the whole canvas by taking the larger of the two scale factors,
        /// so one side may overflow. For a 1920×1080 canvas and a 1000×1000 image, factorW is 1.92
        /// and factorH is 1.08, so the image becomes 1920×1920. A null bitmap is treated as
        /// canvas-sized, giving a factor of 1.
        /// </summary>
        private async void AddImageLayerFromBitmap(SoftwareBitmap bitmap, string name, CAPainterLayer.CAPainterLayerType layerType)
        {
            // Layer Size
            CASize sizeCanvas = new CASize(ViewDraw.Width, ViewDraw.Height);
            CASize sizeImage = (bitmap is not null) ? new CASize(bitmap.PixelWidth, bitmap.PixelHeight) : sizeCanvas;

            // 1) Compute scale factors
            double factorW = sizeCanvas.Width / sizeImage.Width;
            double factorH = sizeCanvas.Height / sizeImage.Height;

            // 2) Take the larger factor
            double factor = Math.Max(factorW, factorH);

            // 3) Compute the new width/height
            var newWidth = sizeImage.Width * factor;
            var newHeight = sizeImage.Height * factor;

            var size = new CASize(newWidth, newHeight);

            CAPainterImageLayer imageLayer = (CAPainterImageLayer)CreateLayerWithType(layerType);
            AddLayer(imageLayer);
            imageLayer.LayerName = name ?? "";
            imageLayer.SetImage(bitmap);
            imageLayer.SetImageSize(size);
        }

        #endregion

        #region Image
        /// <summary>
        /// The media library is limited to images. The selected item's Identifier is used as the
        /// file path and its Label as the layer name. The layer type defaults to MediaImage, while
        /// the guide menu passes GuideMediaImage.
        /// </summary>
        private void ActionAddImage(CAPainterLayer.CAPainterLayerType layerType = CAPainterLayer.CAPainterLayerType.MediaImage)
        {
            CANavigationView dialog = new CANavigationView();
            Stop_Motion_Studio.UI.CAProjectMediaLibraryViewController mediaLibraryViewController = new Stop_Motion_Studio.UI.CAProjectMediaLibraryViewController(mProject);
            mediaLibraryViewController.SupportedMimetypes = new string[] { "image" };
            mediaLibraryViewController.DidSelectHandler = async (CASelectionItem item) =>
            {
                await dialog.CloseAsync();
                string filePath = (string)item.Identifier;
                string name = item.Label;

                AddImageLayerFromFile(filePath, name, layerType);
            };
            dialog.Show(mediaLibraryViewController, ConfigurationAnchor);
        }
        #endregion

        #region Video guide
        private async void ActionAddGuideVideo()
        {
            CANavigationView dialog = new CANavigationView();
            Stop_Motion_Studio.UI.CAProjectMediaLibraryViewController mediaLibraryViewController = new Stop_Motion_Studio.UI.CAProjectMediaLibraryViewController(mProject);
            mediaLibraryViewController.SupportedMimetypes = new string[] { "video" };
            mediaLibraryViewController.DidSelectHandler = async (CASelectionItem item) =>
            {
                await dialog.CloseAsync();
                string filePath = (string)item.Identifier;
                string name = item.Label;
                // The layer keeps only the file name, not the full path. LoadMedia is then given
                // the project to load the media with.
                Stop_Motion_Studio.Painter.Animation_Guides.CAPainterGuideMediaVideoLayer videoLayer = (Stop_Motion_Studio.Painter.Animation_Guides.CAPainterGuideMediaVideoLayer)CreateLayerWithType(CAPainterLayer.CAPainterLayerType.GuideMediaVideo);
                AddLayer(videoLayer);
                videoLayer.LayerName = name;
                videoLayer.SetVideoFileName(System.IO.Path.GetFileName(filePath));
                videoLayer.LoadMedia(mProject);
            };
            dialog.Show(mediaLibraryViewController, ConfigurationAnchor);
        }
        #endregion

        #region add draw layer    
        /// <summary>
        /// Returns true only after the active layer has actually been converted. Any dialog result
        /// other than Primary returns false and leaves the layer unchanged.
        /// </summary>
        private async Task<bool> RasterizeLayer()
        {
            ContentDialog confirmDeleteDialog = new ContentDialog
            {
                Title = CALocalize.LocalizedString("Do you want to convert this layer to a drawing layer so you can paint on it?"),
                Content = CALocalize.LocalizedString("You won’t be able to change its layer settings afterward."),
                PrimaryButtonText = CALocalize.LocalizedString("Convert"),
                SecondaryButtonText = CALocalize.LocalizedString("Cancel"),
                DefaultButton = ContentDialogButton.Primary
            };

            ContentDialogResult result = await ShowDialogAsync(this, confirmDeleteDialog);
            if (result == ContentDialogResult.Primary)
            {
                // Convert this layer to a draw layer
                await ConvertLayerToDrawingLayer();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when a new drawing layer was added; any other dialog result returns
        /// false with no change.
        /// </summary>
        private async Task<bool> AskToAddDrawLayer()
        {
            ContentDialog confirmDeleteDialog = new ContentDialog
            {
                Title = CALocalize.LocalizedString("Do you want to add a draw layer so you can paint on this frame?"),
                PrimaryButtonText = CALocalize.LocalizedString("Add Drawing"),
                SecondaryButtonText = CALocalize.LocalizedString("Cancel"),
                DefaultButton = ContentDialogButton.Primary
            };

            ContentDialogResult result = await ShowDialogAsync(this, confirmDeleteDialog);
            if (result == ContentDialogResult.Primary)
            {
                // Add the draw layer
                CAPainterDrawLayer drawLayer = (CAPainterDrawLayer)CreateLayerWithType(CAPainterLayer.CAPainterLayerType.Drawing);
                AddLayer(drawLayer);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the active layer with a drawing layer showing the same pixels. An active layer
        /// is required. The layer is rasterized at its own Width and Height, and the image becomes
        /// the new layer's masking image. The new layer is inserted at the old layer's index, which
        /// pushes the old layer one place down until it is deleted.
        /// </summary>
        private async Task ConvertLayerToDrawingLayer()
        {
            var layer = GetActiveLayer();
            // Convert that layer to an image and add a draw layer to this frame. The image layer is in the same possition the draw layer
            var bitmap = await RasterizeLayersAsync((int)layer.Width, (int)layer.Height, new List<CAPainterLayer> { layer });
            int indexOfLayerToRasterize = GetLayers().IndexOf(layer);
            CAPainterDrawLayer createdDrawLayer = (CAPainterDrawLayer)CreateLayerWithType(CAPainterLayer.CAPainterLayerType.Drawing);
            createdDrawLayer.SetMaskingImage(bitmap);
            AddLayer(createdDrawLayer, indexOfLayerToRasterize);

            // The undo action reverses the swap: it removes the drawing layer and puts the
            // original back at the index it was taken from.
            Stop_Motion_Studio.Util.CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Rasterize Layer"), () =>
            {
                DeleteLayer(createdDrawLayer);
                AddLayer(layer, indexOfLayerToRasterize);
            });

            DeleteLayer(layer);
            SetActiveLayer(createdDrawLayer);
        }
        #endregion

        /// <summary>
        /// Flattens every layer at the full canvas size.
        /// </summary>
        protected async Task<SoftwareBitmap> GetImageAsync()
        {
            var resultImage = await RasterizeLayersAsync((int)mCanvasSize.Width, (int)mCanvasSize.Height, GetLayers());
            return resultImage;
        }

        /// <summary>
        /// Rasterize the given layers. Will rasterize the layers in the given order in a image
        /// with the given size. Will use the opacity value of the layer.
        /// 
        /// Do not modify this image after rasterization.
        /// </summary>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="layers">List of laters.</param>
        /// <returns>Rasterisize image.</returns>
        async Task<Windows.Graphics.Imaging.SoftwareBitmap> RasterizeLayersAsync(int width, int height, List<CAPainterLayer> layers)
        {
            // The render target uses 96 DPI, so its size in DIPs equals its size in pixels. It is
            // disposed only when the method ends, after the awaited copy has finished reading it.
            CanvasDevice device = CanvasDevice.GetSharedDevice();
            using CanvasRenderTarget rasterizedImage = new CanvasRenderTarget(device, width, height, 96);
            using (CanvasDrawingSession session = rasterizedImage.CreateDrawingSession())
            {
                session.Clear(Microsoft.UI.Colors.Transparent);
                // draw all layers in the session ob the bitmap
                foreach (CAPainterLayer layer in layers)
                {
                    if (layer.Visibility == Visibility.Collapsed) continue;
                    CanvasRenderTarget img = await layer.Rasterize();
                    if (img == null) continue;

                    // Draw the layer at the correct position on the bitmap
                    Matrix3x2 transform = layer.GetLayerTransformMatrix(width, height);
                    session.Transform = transform;
                    session.DrawImage(img, 0, 0, img.Bounds, (float)layer.Opacity);
                    session.Transform = Matrix3x2.Identity;
                }
            }

            // copy the image to a SoftwareBitmap
            Windows.Graphics.Imaging.SoftwareBitmap softwareBitmap = await Windows.Graphics.Imaging.SoftwareBitmap.CreateCopyFromSurfaceAsync(
                rasterizedImage,
                Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied
            );

            return softwareBitmap;
        }

        /// <summary>
        /// Shows a cross for zoom, a hand for pan and an arrow for any other tool.
        /// </summary>
        private void UpdateOverlayCursor(CATool.CAToolType tool)
        {
            switch (tool)
            {
                case CATool.CAToolType.CAToolTypeZoom:
                    this.ProtectedCursor = Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.Cross);
                    break;
                case CATool.CAToolType.CAToolTypePan:
                    this.ProtectedCursor = Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.Hand);
                    break;
                default:
                    this.ProtectedCursor = Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.Arrow);
                    break;
            }
        }

        private CAPoint GetPointerPosition(PointerRoutedEventArgs e, UIElement relativeTo)
        {
            var pt = e.GetCurrentPoint(relativeTo);
            return new CAPoint(pt.Position.X, pt.Position.Y);
        }

        /// <summary>
        /// Read from CanvasModel.Tool on each access, so it always reflects the tool selected right
        /// now.
        /// </summary>
        private CATool.CAToolType ActiveToolType => CanvasModel.Tool.GetBrushType();

        private CATool ActiveTool => CanvasModel.Tool;

        /// <summary>
        /// A pan starts only with the pan tool and the left button. The start pointer position and
        /// scroll offsets are recorded, and the pointer is captured so moves outside the overlay
        /// still arrive. Presses are marked handled for every tool, so they never reach the
        /// elements beneath the overlay.
        /// </summary>
        private void PanZoomOverlay_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            if (ActiveToolType == CATool.CAToolType.CAToolTypePan)
            {
                var pt = e.GetCurrentPoint(ViewTouch);
                var point = new CAPoint(pt.Position.X, pt.Position.Y);

                // Left button starts pan
                if (pt.Properties.IsLeftButtonPressed)
                {
                    _isPanning = true;
                    _hasDragged = false;
                    _panStartPointer = point;
                    _panStartScroll = new CAPoint(ViewTouch.HorizontalOffset, ViewTouch.VerticalOffset);
                    PanZoomOverlay.CapturePointer(e.Pointer);
                    this.ProtectedCursor = Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeAll);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Positions are taken relative to ViewTouch itself rather than its scrolled content, so
        /// the scrolling this causes does not shift the measured delta.
        /// </summary>
        private void PanZoomOverlay_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (ActiveToolType != CATool.CAToolType.CAToolTypePan || !_isPanning) return;

            var currentPoint = e.GetCurrentPoint(ViewTouch);
            var current = new CAPoint(currentPoint.Position.X, currentPoint.Position.Y);

            // The delta is measured from the press, not from the previous move. For example, a
            // start scroll of (100, 50) and a pointer moved by (+30, −10) scroll to (70, 60).
            double deltaX = current.X - _panStartPointer.X;
            double deltaY = current.Y - _panStartPointer.Y;

            // 4px threshold to avoid treating jitter as a drag
            if (Math.Abs(deltaX) > 4 || Math.Abs(deltaY) > 4)
            {
                _hasDragged = true;
            }

            // Once the threshold has been crossed, _hasDragged stays true for the rest of the
            // gesture, so small later moves still scroll.
            if (_hasDragged)
            {
                ViewTouch.ChangeView(
                    _panStartScroll.X - deltaX,
                    _panStartScroll.Y - deltaY,
                    null,
                    disableAnimation: true);
            }
            e.Handled = true;
        }

        /// <summary>
        /// With the zoom tool, a left-button release zooms in by ZoomStep and any other release
        /// zooms out; ApplyZoomAtPoint then clamps the result. With the pan tool, the gesture state
        /// is reset. Pointer capture is released for every tool.
        /// </summary>
        private void PanZoomOverlay_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            var releasePoint = e.GetCurrentPoint(PanZoomOverlay);
            var releaseScreen = new CAPoint(releasePoint.Position.X, releasePoint.Position.Y);

            switch (ActiveToolType)
            {
                case CATool.CAToolType.CAToolTypeZoom:
                    bool isLeftClick = releasePoint.Properties.PointerUpdateKind
                                       == Microsoft.UI.Input.PointerUpdateKind.LeftButtonReleased;

                    double newZoom = isLeftClick
                        ? mCurrentZoom * ZoomStep
                        : mCurrentZoom / ZoomStep;

                    ApplyZoomAtPoint(newZoom, releaseScreen);
                    break;

                case CATool.CAToolType.CAToolTypePan:
                    _isPanning = false;
                    _hasDragged = false;
                    this.ProtectedCursor = Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.Hand);
                    break;
            }

            PanZoomOverlay.ReleasePointerCapture(e.Pointer);
            e.Handled = true;
        }

        /// <summary>
        /// The wheel zooms whatever tool is active. A positive delta zooms in, and the value is
        /// clamped here as well as inside ApplyZoomAtPoint.
        /// </summary>
        private void PanZoomOverlay_PointerWheelChanged(object sender, PointerRoutedEventArgs e)
        {
            var wheelPoint = e.GetCurrentPoint(PanZoomOverlay);
            var wheelPos = new CAPoint(wheelPoint.Position.X, wheelPoint.Position.Y);

            double newZoom = wheelPoint.Properties.MouseWheelDelta > 0
                ? Math.Min(mCurrentZoom * ZoomStep, MaxZoom)
                : Math.Max(mCurrentZoom / ZoomStep, MinZoom);

            ApplyZoomAtPoint(newZoom, wheelPos);
            e.Handled = true;
        }

        /// <summary>
        /// If capture is lost in mid-gesture, the pan state is cleared and the cursor is restored
        /// for the current tool, for example replacing the drag cursor shown during a pan.
        /// </summary>
        private void PanZoomOverlay_PointerCaptureLost(object sender, PointerRoutedEventArgs e)
        {
            _isPanning = false;
            _hasDragged = false;
            UpdateOverlayCursor(ActiveToolType);
        }

        /// <summary>
        /// Zooms so the content under the cursor stays under the cursor; the point is treated as a
        /// position within ViewTouch's viewport. A change smaller than 0.001 after clamping, such
        /// as another zoom-in at MaxZoom, does nothing.
        /// </summary>
        private void ApplyZoomAtPoint(double newZoom, CAPoint cursorScreenPos)
        {
            newZoom = Math.Clamp(newZoom, MinZoom, MaxZoom);
            if (Math.Abs(newZoom - mCurrentZoom) < 0.001) return;

            // Compute content point under cursor at current zoom
            double contentX = (ViewTouch.HorizontalOffset + cursorScreenPos.X) / mCurrentZoom;
            double contentY = (ViewTouch.VerticalOffset + cursorScreenPos.Y) / mCurrentZoom;

            double targetScrollX = contentX * newZoom - cursorScreenPos.X;
            double targetScrollY = contentY * newZoom - cursorScreenPos.Y;

            ZoomTo(newZoom);

            // Defer scroll change until ScrollView has measured the new content size,
            // dispatching at Low priority to apply the scroll after that layout pass.
            DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
                () => ViewTouch.ChangeView(targetScrollX, targetScrollY, null, disableAnimation: true));
        }
    }
}
