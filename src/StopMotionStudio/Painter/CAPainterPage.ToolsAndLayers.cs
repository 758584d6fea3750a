/*
 * Builds the painter's layer stack from a saved dictionary or from frame bitmaps, switches drawing
 * tools, adds and removes layers with undo, opens per-layer settings panels and applies zoom.
 * Layers live in two parallel collections: ViewDraw.Children holds the layer views from bottom to
 * top, and mLayers holds the layer grid's items in reverse order, so the topmost layer comes
 * first. AddLayer and DeleteLayer keep both collections in step and each registers the opposite
 * action with the undo manager. The active layer is whichever item GridViewLayers has selected,
 * and tool selection, settings and deletion all read it from there. Each user command is first
 * checked with CanPerformAction, and its exceptions are shown through CAUtil.ShowErrorMessage
 * rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;
using System.Diagnostics;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Graphics.Printing;
using Windows.Storage;
using Windows.Storage.Pickers;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Windows.Graphics.Printing.OptionDetails;
using System.Numerics;
using Microsoft.UI.Xaml.Navigation;
using Windows.UI;
using Stop_Motion_Studio.Painter;
using static Stop_Motion_Studio.Painter.CAPainterMediaImageLayer;
using Stop_Motion_Studio.Painter.Animation_Guides;
using calvirix.stopmotionstudio.log;
using Stop_Motion_Studio.Util;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Microsoft.UI.Xaml.Shapes;
using Windows.Graphics.Printing.PrintTicket;

namespace StopMotionStudio.Painter
{
    public partial class CAPainterPage : Page
    {
        //-----------------------------------------------------------
        #region Load Layer
        //-----------------------------------------------------------
        protected async Task Load(Dictionary<string, object> dict, SoftwareBitmap imagePrevious, SoftwareBitmap imageFrame)
        {
            
            //Set to canvas size...
            CASize size = mProject.GetProjectImageSize();
            // A canvas size that was already set wins over the project image size, so a later Load
            // keeps the current canvas. The chosen size is then stored back so zoom and
            // fit-to-screen calculations can use it.
            if (mCanvasSize != null)
                size = mCanvasSize;
            mCanvasSize = size;
            
            // ViewZoom and ViewDraw both take the canvas size in unscaled units.
            // CreateLayerWithType later reads ViewDraw's size, so this assignment must come before
            // any layer is created.
            ViewZoom.Width = ViewDraw.Width =  size.Width;
            ViewZoom.Height = ViewDraw.Height = size.Height;
            
            
            //Load last brush configuration...
            LoadBrushConfiguration();

            // The preview shows the frame before mFrame in the project's frame list, not the frame
            // being edited.
            PreviewView.PrepareForProject(mProject);
            CAFrame frame = this.mProject.GetFrameList().GetPreviousFrame(this.mFrame);
            PreviewView.ShowFrame(frame);

            //Paint Frame
            if(mMode == CAPainterViewControllerMode.Mask)
            {
                //Paintover Mode...
                this.CloseLayerOverview();
                // Paint-over mode works on a fixed two-layer stack, so the layer pane is closed
                // and its toggle hidden. The previous image goes in first as the bottom layer
                // named "Clean Frame". An erase layer then goes on top with the current frame as
                // its masking image, and it becomes the active layer because AddLayer selects
                // whatever it adds.
                this.LayerButton.Visibility = Visibility.Collapsed;
                this.AddImageLayerFromBitmap(imagePrevious,"Clean Frame", CAPainterLayer.CAPainterLayerType.Image);
                CAPainterEraseLayer eraserLayer = (CAPainterEraseLayer)CreateLayerWithType(CAPainterLayer.CAPainterLayerType.Erase);
                eraserLayer.SetMaskingImage(imageFrame);
                this.AddLayer(eraserLayer);                
            } else {
                // A dictionary without a "version" key counts as version 0.0, which the next check
                // treats as image-only. For example, a dictionary holding only "version" = 2.5
                // also loads as a single image layer.
                double version = 0.0;
                if (dict != null)
                {
                    if (dict.ContainsKey("version"))
                    {
                        version = Convert.ToDouble(dict["version"]);
                        DLog.Debug($"Version {version}");
                    }
                }

                // Without a dictionary, or below version 3.0, no layer list is read. The whole
                // frame bitmap becomes one image layer with no name.
                if (dict == null || (version < 3.0))
                {
                    //Image only Mode...
                    this.AddImageLayerFromBitmap(imageFrame, null, CAPainterLayer.CAPainterLayerType.Image);
                } else
                {
                    // From version 3.0 on, the layer descriptions are read from
                    // dict["data"]["layer"] as an object array. They are added in array order, and
                    // AddLayer appends each to the end of ViewDraw, so the first entry ends up as
                    // the bottom layer.
                    object[] layer = (object[])((((dict["data"]) as Dictionary<string, object>))["layer"]);
                    List<object> layersToLoad = new List<object>(layer);
                    for(int i = 0; i < layersToLoad.Count; i++)
                    {
                        Dictionary<string, object> dictLayer = layersToLoad[i] as Dictionary<string, object>;
                        // Each entry's "layer-type" value is cast straight to the layer type enum.
                        // CreateLayerWithType returns null for types it has no case for, and such
                        // entries are skipped.
                        var layerType = (CAPainterLayer.CAPainterLayerType)dictLayer["layer-type"];
                        var _layer = this.CreateLayerWithType(layerType);
                        if (_layer != null)
                        {
                            // Each layer is awaited in turn, so the stack is built in order and
                            // the next layer is not created until this one has finished loading.
                            await _layer.Load(dictLayer);

                            // For files below version 6.0, an image layer's pixels come from the
                            // current frame bitmap rather than from what the layer's own Load
                            // restored.
                            if (version < 6.0 && _layer.GetPainterLayerType() == CAPainterLayer.CAPainterLayerType.Image)
                            {
                                ((CAPainterImageLayer)_layer).SetImage(imageFrame);
                            }
                            this.AddLayer(_layer);
                        }
                    }
                }
            }
        }

        #endregion

        #region UI

        #region UI Command
        
        /// <summary>
        /// Shared by the undo button and the keyboard shortcut. Nothing happens if the action is
        /// not permitted or the undo stack is empty, and an exception from the undo step is shown
        /// to the user rather than rethrown.
        /// </summary>
        private void HandleShortCutUndo()
        {
            if (!this.CanPerformAction("undo")) return;

            try
            {
                if (CAUndoManager.Instance.CanUndo())
                {
                    CAUndoManager.Instance.Undo();
                }
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 509);
                return;
            }
        }

        /// <summary>
        /// Mirrors HandleShortCutUndo for the redo stack, using the "redo" permission key and its
        /// own error code.
        /// </summary>
        private void HandleShortCutRedo()
        {
            if (!this.CanPerformAction("redo")) return;

            try
            {
                if (CAUndoManager.Instance.CanRedo())
                {
                    CAUndoManager.Instance.Redo();
                }
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 528);
                return;
            }
        }

        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutUndo();
        }

        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutRedo();
        }

        /// <summary>
        /// Reflects the undo manager's current state on the two toolbar buttons. It has to be
        /// called again after any change to the undo stack, because nothing here refreshes the
        /// buttons on its own.
        /// </summary>
        private void UpdateUndoRedo()
        {
            this.UndoButton.IsEnabled = CAUndoManager.Instance.CanUndo();
            this.RedoButton.IsEnabled = CAUndoManager.Instance.CanRedo();
        }
        #endregion
        #region BrushConfiguration

        /// <summary>
        /// Brush width, alpha and color are read from stored settings, with defaults of 10, 1.0 and
        /// the given hex color string. The color is kept as a hex string and parsed by
        /// CAColor.FromString.
        /// </summary>
        private void LoadBrushConfiguration()
        {
            //Load
            CanvasModel.Width = CADataManager.IntValueForKey("brush_width",10);
            CanvasModel.Alpha = (float)CADataManager.DoubleValueForKey("brush_alpha",1.0);
            string strColor = CADataManager.StringValueForKey("brush_color","#e44913");
            CanvasModel.Color = CAColor.FromString(strColor);
        }

        /// <summary>
        /// Writes the same three keys that LoadBrushConfiguration reads. The color is converted
        /// back to a hex string so the next load can parse it.
        /// </summary>
        private void SaveBrushConfiguration()
        {
            //Save
            CADataManager.SetObject(CanvasModel.Width, "brush_width");
            CADataManager.SetObject(CanvasModel.Alpha, "brush_alpha");
            CADataManager.SetObject(CAColor.ToHexString(CanvasModel.Color),"brush_color");
        }

        #endregion

        #region Tool Selection

        

        /// <summary>
        /// Central tool switch used by every tool button.
        /// </summary>
        public void SelectTool(CATool.CAToolType toolType)
        {
            this.HideResizeRect();

            // The pan/zoom overlay only catches pointer input while the zoom or pan tool is
            // active. For any other tool, input passes through to the layers beneath it.
            bool showPanZoomOverlay = ((toolType == CATool.CAToolType.CAToolTypeZoom) || (toolType == CATool.CAToolType.CAToolTypePan));
            this.PanZoomOverlay.IsHitTestVisible = showPanZoomOverlay;

            this.UpdateOverlayCursor(toolType);

            // The model must switch tools before the next lines read CanvasModel.Tool. Otherwise
            // the active layer would be handed the previous tool.
            this.CanvasModel.SelectTool(toolType); //fire up all view that need to set the active brush.

            // Only draw and erase layers take a brush. For any other active layer, or when no
            // layer is selected, the tool changes on the model alone.
            if (this.GetActiveLayer() is CAPainterDrawLayer drawLayer)
            {
                drawLayer.SetBrush(this.CanvasModel.Tool);
            }
            if (this.GetActiveLayer() is CAPainterEraseLayer eraseLayer)
            {
                eraseLayer.SetBrush(this.CanvasModel.Tool);
            }
        }

        /// <summary>
        /// Each tool button follows the same pattern. It checks its permission key, calls
        /// SelectTool with its tool type and reports any exception with its own error code.
        /// </summary>
        private void DrawButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanPerformAction("brush")) return;

            try
            {
                this.SelectTool(CATool.CAToolType.CAToolTypePaint);
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 730);
                return;
            }
        }

        private void PanButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanPerformAction("pan")) return;

            try
            {
                this.SelectTool(CATool.CAToolType.CAToolTypePan);
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 739);
                return;
            }
        }

        private void ZoomButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanPerformAction("zoom")) return;

            try
            {
                this.SelectTool(CATool.CAToolType.CAToolTypeZoom);
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 747);
                return;
            }
        }

        private void EraseButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanPerformAction("erase")) return;

            try
            {
                this.SelectTool(CATool.CAToolType.CAToolTypeEraser);
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 756);
                return;
            }
        }

        private void FillButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanPerformAction("fill")) return;

            try
            {
                this.SelectTool(CATool.CAToolType.CAToolTypeFill);
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 765);
                return;
            }
        }

        private void SelectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanPerformAction("selection")) return;

            try
            {
                this.SelectTool(CATool.CAToolType.CAToolTypeSelection);
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 774);
                return;
            }
        }

        private void RevealButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanPerformAction("reveal")) return;

            try
            {
                this.SelectTool(CATool.CAToolType.CAToolTypeReveal);
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 783);
                return;
            }
        }

        private void ConcealButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CanPerformAction("conceal")) return;

            try
            {
                this.SelectTool(CATool.CAToolType.CAToolTypeConceal);
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 792);
                return;
            }
        }

        private void ShowMatteButton_Click(object sender, RoutedEventArgs e)
        {
            // Treats the active layer as an erase layer and passes the toggle's checked state to
            // its garbage matte display.
            CAPainterEraseLayer eraseLayer = (CAPainterEraseLayer)this.GetActiveLayer();
            eraseLayer.ShowGarbageMatte((bool)this.ShowMatteButton.IsChecked);
        }
        #endregion
        #region Layer Settings


        /// <summary>
        /// This method is async void and is called without await, so the try/catch here is the only
        /// place where a failure in OpenLayerSettings is caught.
        /// </summary>
        private async void HandleShortCutLayerSettings()
        {
            if (!this.CanPerformAction("layer_settings")) return;

            try
            {
                await this.OpenLayerSettings(); 
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 784);
                return;
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutLayerSettings();
        }
        #endregion

        private void OpenCloseLayerOverviewButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortOpenCloseLayerView();
        }
        private void HandleShortOpenCloseLayerView()
        {
            if (!this.CanPerformAction("layer_open_close")) return;

            try
            {
                this.OpenCloseLayerOverview();
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 880);
                return;
            }
        }
        //============
        #region Layer Pane
        

        private void OpenCloseLayerOverview()
        {
            // The pane follows the toggle button's checked state rather than flipping its own
            // state, so the button and the pane always agree.
            this.MainSplitView.IsPaneOpen = (bool)LayerButton.IsChecked;
        }
        private void CloseLayerOverview()
        {
            // Forces the pane closed without touching LayerButton's checked state. Mask-mode
            // loading uses it.
            this.MainSplitView.IsPaneOpen = false;
        }
        /// <summary>
        /// Picks a settings view that matches the active layer's type, hands it the layer, and
        /// shows the view's configuration control as a modal panel.
        /// </summary>
        private async Task OpenLayerSettings()
        {
            CAPainterLayer layer = this.GetActiveLayer();
            CAConfigurationViewControl? configurationViewControl = null;
            CAPainterLayer.CAPainterLayerType layerType = layer.GetPainterLayerType();
            
            // Most settings views get the layer through a field. The draw and mask views get it
            // through setters together with the active tool, and the mask view also gets the brush
            // preview. The aspect mask view gets no layer at all.
            switch (layerType)
            {
                case CAPainterLayer.CAPainterLayerType.Text :
                    CAPainterTextSettingsView textSettings = new CAPainterTextSettingsView();
                    textSettings.mTextLayer = (CAPainterTextLayer)layer;
                    configurationViewControl = textSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.Drawing :
                    CAPainterBrushSettingsView brushSettings = new CAPainterBrushSettingsView();
                    brushSettings.SetDrawLayer((CAPainterDrawLayer)layer);
                    brushSettings.SetBrush(this.ActiveTool);
                    configurationViewControl = brushSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.Erase:
                    CAPainterMaskSettingsView maskSettings = new CAPainterMaskSettingsView();
                    maskSettings.SetDrawLayer((CAPainterEraseLayer)layer);
                    maskSettings.SetBrush(this.ActiveTool);
                    maskSettings.SetBrushPreview(this.BrushPreviewView);
                    configurationViewControl = maskSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.Shape:
                    CAPainterShapeSettingsView shapeSettings = new CAPainterShapeSettingsView();
                    shapeSettings.mShapeLayer = (CAPainterShapeLayer)layer;
                    configurationViewControl = shapeSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.Background:
                    CAPainterBackgroundSettingsView backSettings = new CAPainterBackgroundSettingsView();
                    backSettings.mBackgroundLayer = (CAPainterBackgroundLayer)layer;
                    configurationViewControl = backSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.Image:
                case CAPainterLayer.CAPainterLayerType.MediaImage:
                    CAPainterImageSettingsView imageSettings = new CAPainterImageSettingsView();
                    imageSettings.mImageLayer = (CAPainterImageLayer)layer;
                    configurationViewControl = imageSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.SolidColor:
                    CAPainterSolidColorSettingsView solidSettings = new CAPainterSolidColorSettingsView();
                    solidSettings.mLayer = (CAPainterSolidColorLayer)layer;
                    configurationViewControl = solidSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.Face3D:
                    CAPainter3DFaceSettingsView faceSettings = new CAPainter3DFaceSettingsView();
                    faceSettings.mFaceLayer = (CAPainter3DFaceLayer)layer;
                    configurationViewControl = faceSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideGrid:
                    CAPainterGuideGridSettingsView gridSettings = new CAPainterGuideGridSettingsView();
                    gridSettings.mLayer = (CAPainterGuideGridLayer)layer;
                    configurationViewControl = gridSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideTVSafe:
                    CAPainterGuideTVSafeSettingsView tvSafeSettings = new CAPainterGuideTVSafeSettingsView();
                    tvSafeSettings.mLayer = (CAPainterGuideTVSafeLayer)layer;
                    configurationViewControl = tvSafeSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideCurve:
                    CAPainterGuideCurveSettingsView curveSettings = new CAPainterGuideCurveSettingsView();
                    curveSettings.mLayer = (CAPainterGuideCurveLayer)layer;
                    configurationViewControl = curveSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideAspect:
                    CAPainterGuideAspectSettingsView aspectSettings = new CAPainterGuideAspectSettingsView();
                    aspectSettings.mLayer = (CAPainterGuideAspectLayer)layer;
                    configurationViewControl = aspectSettings.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideSocialMedia:
                    CAPainterGuideSocialMediaSettingsView socialMediaView = new CAPainterGuideSocialMediaSettingsView();
                    socialMediaView.mLayer = (CAPainterGuideSocialMediaLayer)layer;
                    configurationViewControl = socialMediaView.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideAspectMask:
                    CAPainterGuideAspectMaskSettingsView maskView = new CAPainterGuideAspectMaskSettingsView();
                    configurationViewControl = maskView.ConfigurationForLayer();
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideCameraInfo:
                    CAPainterGuideCameraInfoSettingsView camInfoView = new CAPainterGuideCameraInfoSettingsView();
                    camInfoView.mLayer = (CAPainterGuideCameraInfoLayer)layer;
                    configurationViewControl = camInfoView.ConfigurationForLayer();
                    break;
                // Any type not listed above, such as the guide media image and video layers, falls
                // through to the generic media guide settings, which receive the layer as the base
                // type.
                default:
                    CAPainterGuideMediaSettingsView mediaView = new CAPainterGuideMediaSettingsView();
                    mediaView.mLayer = layer;
                    configurationViewControl = mediaView.ConfigurationForLayer();
                    break;
            }

            // A snapshot of the layer is taken before editing so that Cancel can restore it.
            // Background layers get no snapshot, so cancelling their settings leaves any changes
            // in place.
            Dictionary<string, object>? backItem = null;
            if (layer.GetPainterLayerType() != CAPainterLayer.CAPainterLayerType.Background)
            {
                Dictionary<string, object> backLayer;
                bool playing = false;
                backLayer = await layer.Encode(playing);
                backItem = backLayer;
            }

             HideResizeRect();
            ShowConfigurationView(configurationViewControl);
            // When the panel closes it is removed and the edit toggle is unchecked. On cancel, the
            // snapshot is converted to XML and back to a dictionary, and then loaded into the same
            // layer object, overwriting the edits.
            configurationViewControl.Closed += async (o, a) =>
            {
                HideConfigurationView();
                this.EditButton.IsChecked = false;
                if (configurationViewControl.IsCanceled && backItem != null) {
                    //Undo - cancel configuration...
                    string data = CAFileManager.GetXMLFromDictionary(backItem);
                    await layer.Load(CAFileManager.GetDictonaryFromXML(data));
                }
            };
        }

        /// <summary>
        /// The configuration control is placed in ConfigurationAnchor. The modal block view is made
        /// visible and the GUI is refreshed.
        /// </summary>
        protected void ShowConfigurationView(CAConfigurationViewControl configurationViewControl)
        {
            this.ConfigurationAnchor.Children.Add(configurationViewControl);
            this.ModalBlockView.Visibility = Visibility.Visible;
            this.UpdateGUI();
        }

        protected void HideConfigurationView()
        {
            // Clearing removes every child of the anchor, not just one control, and then the modal
            // block view is collapsed.
            this.ConfigurationAnchor.Children.Clear();
            this.ModalBlockView.Visibility = Visibility.Collapsed;
            this.UpdateGUI();
        }
        
        private void AddMediaFlyOut_Opening(object sender, object e)
        {
        }

        /// <summary>
        /// Direct layer types are created at the canvas size and added on top. Shape, background
        /// and template layers go through their own action methods instead.
        /// </summary>
        private void AddDrawLayerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.AddLayer(this.CreateLayerWithType(CAPainterLayer.CAPainterLayerType.Drawing));
        }

        private void AddTextLayerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.AddLayer(this.CreateLayerWithType(CAPainterLayer.CAPainterLayerType.Text));
        }

        private void AddShapeLayerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.ActionAddShape();
        }
        private void AddSolidColorLayerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.AddLayer(this.CreateLayerWithType(CAPainterLayer.CAPainterLayerType.SolidColor));
        }
        private void AddBackgroundMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.ActionAddImage(CAPainterLayer.CAPainterLayerType.MediaImage);
        }
        private void AddFaceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.AddLayer(this.CreateLayerWithType(CAPainterLayer.CAPainterLayerType.Face3D));
        }
        private void AddTemplateLayerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.ActionAddTheme();
        }
        //============

        private CAPainterLayer CreateLayerWithType(CAPainterLayer.CAPainterLayerType layerType)
        {
            // Uses ViewDraw's current size, which Load set to the canvas size, so new layers match
            // the canvas.
            CASize size = new CASize(ViewDraw.Width, ViewDraw.Height);
            return CreateLayerWithType(layerType,size);
        }
        /// <summary>
        /// Factory from layer type to a new layer of the given size.
        /// </summary>
        private CAPainterLayer CreateLayerWithType(CAPainterLayer.CAPainterLayerType layerType, CASize size)
        {
            CAPainterLayer layer;
            switch (layerType)
            {
                case CAPainterLayer.CAPainterLayerType.Text:
                    layer = new CAPainterTextLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.Shape:
                    layer = new CAPainterShapeLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.MediaImage:
                    layer = new CAPainterMediaImageLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.Image:
                    layer = new CAPainterImageLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.Background:
                    layer = new CAPainterBackgroundLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.Drawing:
                    // Draw and erase layers get the active tool as their brush right away, so they
                    // can paint as soon as they are added.
                    layer = new CAPainterDrawLayer(size);
                    ((CAPainterDrawLayer)layer).SetBrush(this.ActiveTool);
                    break;
                case CAPainterLayer.CAPainterLayerType.Erase:
                    layer = new CAPainterEraseLayer(size);
                    ((CAPainterEraseLayer)layer).SetBrush(this.ActiveTool);
                    break;
                case CAPainterLayer.CAPainterLayerType.Face3D:
                    layer = new CAPainter3DFaceLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.SolidColor:
                    layer = new CAPainterSolidColorLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideGrid:
                    layer = new CAPainterGuideGridLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideTVSafe:
                    layer = new CAPainterGuideTVSafeLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideSocialMedia:
                    layer = new CAPainterGuideSocialMediaLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideAspect:
                    // Aspect guide layers start with the project's mask ratio name as their
                    // identifier.
                    layer = new CAPainterGuideAspectLayer(size);
                    ((CAPainterGuideAspectLayer)layer).MaskIdentifier = this.mProject.MaskRatioName;
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideCurve:
                    layer = new CAPainterGuideCurveLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideMediaImage:
                    layer = new CAPainterGuideMediaImageLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideMediaVideo:
                    layer = new CAPainterGuideMediaVideoLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideCameraInfo:
                    layer = new CAPainterGuideCameraInfoLayer(size);
                    break;
                case CAPainterLayer.CAPainterLayerType.GuideAspectMask:
                    layer = new CAPainterGuideAspectMaskLayer(size);
                    break;
                // Unsupported types return null after a debug log. AddLayer ignores null and Load
                // skips it, so an unknown type leaves the stack unchanged.
                default:
                    DLog.Debug("Layer not supported.");
                    return null;
            }
            return layer;
        }
        /// <summary>
        /// Appending at ViewDraw.Children.Count puts the new layer on top of the stack.
        /// </summary>
        private void AddLayer(CAPainterLayer layer)
        {
            this.AddLayer(layer, ViewDraw.Children.Count);
        }
        private void AddLayer(CAPainterLayer layer, int atIndex)
        {
            // A null layer is ignored, so factory results can be passed in without checking them
            // first.
            if (layer == null) {
                DLog.Debug("No layer!");
                return;
            }
            // The undo action for an add is to delete the same layer object. DeleteLayer in turn
            // registers re-adding it at its old index, so the two actions mirror each other.
            CAUndoManager.Instance.prepareWithInvocationTarget(StopMotionStudio.Util.CALocalize.LocalizedString("Add Layer"), () =>
            {
                this.DeleteLayer(layer);
            });

            //Insert the Layer
            ViewDraw.Children.Insert(atIndex, layer);
            CAPainterLayerItem layerItem = new CAPainterLayerItem(layer);
            // mLayers is in the reverse order of ViewDraw. For example, with three layers A, B, C
            // in ViewDraw and C, B, A in mLayers, inserting X at ViewDraw index 1 gives A, X, B,
            // C. The mLayers index is then 3 - 1 = 2, which gives C, B, X, A. This only holds
            // while both collections have the same count before the insert.
            this.mLayers.Insert(this.mLayers.Count-atIndex, layerItem);

            //select the layer
            this.SetActiveLayer(layer);
        }
        /// <summary>
        /// Wrapping the deletions in an undo group lets a single undo restore all of them. Layers
        /// whose CanDelete returns false are skipped.
        /// </summary>
        private void DeleteLayers(List<CAPainterLayer> layers)
        {
            //Delete grouped undo...
            CAUndoManager.Instance.BeginUndoGrouping();

            //Delete layers...
            foreach (CAPainterLayer layer in layers)
            {
                if (layer.CanDelete())
                {
                    this.DeleteLayer(layer);
                }
            }

            //end undo grouping...
            CAUndoManager.Instance.EndUndoGrouping();
        }
        /// <summary>
        /// Deletion only happens while more than one layer exists, so the last layer can never be
        /// removed. Calls made with a single layer do nothing and register no undo.
        /// </summary>
        private void DeleteLayer(CAPainterLayer layer)
        {
            int layerCount = this.GetLayers().Count;
            if (layerCount > 1)
            {
                // If the deleted layer is the active one, selection moves to a neighbor first.
                // This is the layer below it, or, when it is the bottom layer at index 0, the
                // layer above it. For example, deleting the active layer at index 2 selects index
                // 1.
                if (layer == this.GetActiveLayer()) {
                    int nextIndex = this.GetLayers().IndexOf(layer);
                    if (nextIndex == 0)
                    {
                        nextIndex++;
                    } else {
                        nextIndex--;
                    }
                    this.SetActiveLayer(this.GetLayers()[nextIndex]);
                }
                // The ViewDraw index is captured before removal so that undo can reinsert the
                // layer at exactly the same depth.
                int atLayerIndex = this.ViewDraw.Children.IndexOf(layer);
                CAUndoManager.Instance.prepareWithInvocationTarget(StopMotionStudio.Util.CALocalize.LocalizedString("Delete Layer"), () =>
                {
                    this.AddLayer(layer, atLayerIndex);
                });
                this.ViewDraw.Children.Remove(layer);
                this.mLayers.Remove(this.GetLayerItemForLayer(layer));
            }
        }
        /// <summary>
        /// Returns a new list in ViewDraw order, bottom layer first. Every child is cast to
        /// CAPainterLayer, so ViewDraw is expected to hold only layers.
        /// </summary>
        private List<CAPainterLayer> GetLayers()
        {
            List<CAPainterLayer> layers = new List<CAPainterLayer>();
            for (int i = 0; i < ViewDraw.Children.Count; i++) {
                layers.Add((CAPainterLayer)this.ViewDraw.Children[i]);
            }
            return layers;
        }
        /// <summary>
        /// Returns null when the layer grid has no selection.
        /// </summary>
        private CAPainterLayer? GetActiveLayer()
        {
            CAPainterLayerItem item = this.GridViewLayers.SelectedItem as CAPainterLayerItem;
            if (item == null)
                return null;
            return item.Layer;
            
        }
        /// <summary>
        /// Selecting the matching grid item is what makes a layer active, since GetActiveLayer
        /// reads it back from the grid's selection.
        /// </summary>
        private void SetActiveLayer(CAPainterLayer layer)
        {
            CAPainterLayerItem layerItem = this.GetLayerItemForLayer(layer);
            this.GridViewLayers.SelectedItem = layerItem;
            
        }
        /// <summary>
        /// Returns the layers for all selected grid items, in the grid's selection order.
        /// DeleteLayers can take this list directly.
        /// </summary>
        private List<CAPainterLayer> GetSelectedLayers()
        {
            List<CAPainterLayer> layers = new List<CAPainterLayer>();
            foreach (object _item in this.GridViewLayers.SelectedItems) { 
                CAPainterLayerItem item = (CAPainterLayerItem)_item;
                CAPainterLayer layer = item.Layer;
                layers.Add(layer);
            }
            return layers;
        }
        #endregion

        #region Zoom
        /// <summary>
        /// Returns 1.0 until a canvas size is known. Otherwise it takes the smaller of the width
        /// and height ratios and reduces it by ten percent. For example, a 1000×800 view and a
        /// 1920×1080 canvas give min(0.5208, 0.7407) × 0.9 ≈ 0.469.
        /// </summary>
        private double CalculateZoomForFitToScreen()
        {
            if (mCanvasSize == null)
                return 1.0;
            double viewWidth = ViewTouch.ActualWidth;
            double viewHeight = ViewTouch.ActualHeight;
            double imageWidth = mCanvasSize.Width;
            double iamgeHeight = mCanvasSize.Height;
            
            double fitWdith = viewWidth / imageWidth;
            double fitHeight = viewHeight / iamgeHeight;
            double fitZoom = Math.Min(fitWdith, fitHeight);
            //leave some space.
            return fitZoom * 0.9;
        }
        private void ZoomTo(double zoom)
        {
            // A requested zoom of exactly 0.9 is treated as a request to fit the canvas to the
            // screen and is replaced by the computed fit zoom.
            if (zoom == 0.9){
                zoom = this.CalculateZoomForFitToScreen();
            }

            //Calculate neu resize rect...
            ViewZoom.Scale = new Vector3((float)zoom, (float)zoom, 1.0f);

            // The scaled size sets the size of the resize container that surrounds the zoomed
            // canvas.
            double newWidth = this.mCanvasSize.Width *zoom;
            double newHeight = this.mCanvasSize.Height *zoom;

            // A zero or negative size skips the rest, including storing the zoom, but the scale
            // set just above has already been applied.
            if (newWidth <= 0.0 || newHeight <= 0.0) { //Cant be 0.0 - means app was just loaded... 
                return;
            }

            ViewZoomResize.Width = newWidth;
            ViewZoomResize.Height = newHeight;

            // A visible resize rectangle is shown again so that it is recalculated for the new
            // zoom.
            if (this.ResizeView.Visibility == Visibility.Visible)
            {
                this.ShowResizeRect();
            }
            
            // The stored zoom and the brush preview are updated last, so the preview draws brush
            // sizes at the current zoom.
            mCurrentZoom = zoom;
            this.BrushPreviewView.Zoom = zoom;
        }

        #endregion

        #endregion

    }
}
