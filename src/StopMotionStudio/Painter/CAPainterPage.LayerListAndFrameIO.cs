/*
 * Runs the layer list, the layer clipboard actions, text and rename dialogs, the toolbar state,
 * and the loading and saving of a frame's painting for the painter page. The layer list in mLayers
 * and GridViewLayers is mirrored into the ViewDraw canvas, with list order reversed into child
 * order. Every menu, shortcut and toolbar button asks CanPerformAction first; that method returns
 * false for all actions while keyboard control is off, a configuration view is open, or the modal
 * block view is visible. Cut, copy, paste and duplicate move layers through the system clipboard
 * as UTF-8 XML under one custom format id. Frames are loaded from and saved to per-frame
 * "canvas-{id}" files in the project, and the mode decides which files are read or written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.frameeditor;
using Windows.UI;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.ApplicationModel.DataTransfer;
using System.Collections.Specialized;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Input;
using calvirix.stopmotionstudio.log;
using System.IO;
using System.Text;
using Windows.Graphics.Imaging;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using Microsoft.Win32;

namespace StopMotionStudio.Painter
{
    /// <summary>
    /// The layer based drawing pages.
    /// </summary>
    public partial class CAPainterPage : Page
    {

        /// <summary>
        /// Searches mLayers in order and returns the first item whose Layer is this exact instance,
        /// compared by reference; returns null when no item wraps the layer.
        /// </summary>
        private CAPainterLayerItem? GetLayerItemForLayer(CAPainterLayer layer) 
        {
            foreach (CAPainterLayerItem item in this.mLayers)
            {
                if (item.Layer == layer)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Flyout for layer management in paint mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridViewLayers_ItemRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            // find the layer.
            foreach (CAPainterLayerItem item in this.GridViewLayers.Items)
            {
                
                // Items that have no realized container give null here and are passed over; the
                // tapped item always has one.
                var container = this.GridViewLayers.ContainerFromItem(item) as GridViewItem;
                // The sender is the Grid at the root of an item's template, so the tapped item is
                // the one whose container holds that same Grid.
                if (container?.ContentTemplateRoot as Grid == sender)
                {
                    // When the tapped layer is already part of the selection, the selection is
                    // left alone so a multi-selection survives and the menu acts on all of it.
                    if (this.GetSelectedLayers().Contains(item.Layer))
                    {
                        // Do nathing if already selected.
                        break;
                    }
                    // A tapped layer outside the selection becomes the only active layer before
                    // the menu opens, so the menu acts on it.
                    this.SetActiveLayer(item.Layer);
                    break;
                }
            }
            // The flyout opens whether or not an item matched, anchored to the tapped element.
            this.LayerToolMenuFlyOut.ShowAt(sender as FrameworkElement);
        }

        /// <summary>
        /// Keeps ViewDraw's children in step with the layer list; only Add and Remove are handled,
        /// and Move, Replace and Reset change nothing on the canvas.
        /// </summary>
        private void Layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Only the first added item is used, so each Add is expected to carry a
                        // single layer.
                        CAPainterLayerItem newItem = e.NewItems[0] as CAPainterLayerItem;
                        // The Contains check keeps a layer view from being inserted twice when it
                        // is already on the canvas.
                        if (!this.ViewDraw.Children.Contains(newItem.Layer))
                        {
                            int viewIndex = e.NewStartingIndex;
                            // The list shows the top layer first while later canvas children draw
                            // on top, so the index is mirrored; e.g. with 3 children, list index 0
                            // inserts at 3 (topmost) and list index 2 inserts at 1.
                            int zIndex = this.ViewDraw.Children.Count - viewIndex;
                            this.ViewDraw.Children.Insert(zIndex, newItem.Layer);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        // As with Add, only the first removed item is taken off the canvas.
                        CAPainterLayerItem oldItem = e.OldItems[0] as CAPainterLayerItem;
                        if (this.ViewDraw.Children.Contains(oldItem.Layer))
                        {
                            this.ViewDraw.Children.Remove(oldItem.Layer);
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Enable and Disable a layer for editing if you select it in the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridViewLayers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every layer is disabled first, so at most one layer accepts input after the
            // selection changes.
            foreach (CAPainterLayer layer in this.GetLayers())
            {
                layer.SetEnabled(false);
            }
            // The resize handles are hidden on any selection change, so they never stay on a layer
            // that is no longer active.
            this.ResizeView.Visibility = Visibility.Collapsed;
            int itemCount = this.GridViewLayers.SelectedItems.Count;
            // A layer is enabled only when exactly one item is selected; with none or several, all
            // layers stay disabled.
            if (this.GridViewLayers.SelectedItems.Count == 1)
            {
                CAPainterLayer layer = (this.GridViewLayers.SelectedItem as CAPainterLayerItem).Layer;
                layer.SetEnabled(true);
                // Set the brush
                switch (layer)
                {
                    // Only drawing layers take a brush, and they get the current tool, so the tool
                    // stays in force after switching layers.
                    case CAPainterDrawLayer drawLayer:
                        drawLayer.SetBrush(this.ActiveTool);
                        break;
                }
            }

            // Refreshes button states, because the brush, erase, fill and move actions depend on
            // the selection count.
            this.UpdateGUI();
        }

        /// <summary>
        /// Layer Menu. prepare if is open.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayerMenuFlyOut_Opening(object sender, object e)
        {
            // Each menu item mirrors CanPerformAction at the moment the menu opens, so the items
            // follow the current selection and clipboard.
            this.LayerMenuItemCut.IsEnabled = this.CanPerformAction("cut");
            this.LayerMenuItemCopy.IsEnabled = this.CanPerformAction("copy");
            this.LayerMenuItemPaste.IsEnabled = this.CanPerformAction("paste");
            // Duplicate is gated by "copy", which CanPerformAction treats the same as "duplicate".
            this.LayerMenuItemDuplicate.IsEnabled = this.CanPerformAction("copy");
            this.LayerMenuItemDelete.IsEnabled = this.CanPerformAction("delete");
        }

        /// <summary>
        /// Cut layer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CutItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutCut();
        }


        /// <summary>
        /// Cut is copy followed by delete; the copy is awaited so the layers reach the clipboard
        /// before they leave the page.
        /// </summary>
        private async void HandleShortCutCut()
        {
            if (!CanPerformAction("cut"))
            {
                return;
            }
            try
            {
                // The layers are serialized into the clipboard before they are deleted.
                await this.HandleShortCutCopy();
                this.HandleShortCutDelete();
            } catch (Exception ex)
            {
                // Failures from either step are shown to the user and are not rethrown.
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 1263);
            }
        }

        /// <summary>
        /// Copy the layer into the clipboard.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutCopy();
        }

        /// <summary>
        /// Handle shortcut  copy.
        /// </summary>
        private async Task HandleShortCutCopy()
        {
            // Returns at once unless at least one selected layer can be copied.
            if (!CanPerformAction("copy"))
            {
                return;
            }
            try
            {
                List<CAPainterLayer> selectedLayers = this.GetSelectedLayers();
                await CopyLayersIntoPasteboardAsync(selectedLayers);
            } catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 1295);
            }
        }

        /// <summary>
        /// Encodes each selected layer that allows copying into a dictionary, wraps the list under
        /// the key "layer" as XML, and places the UTF-8 bytes on the clipboard under the custom
        /// format id that the paste code looks for.
        /// </summary>
        private async Task CopyLayersIntoPasteboardAsync(List<CAPainterLayer> selectedLayers)
        {
            //Write the selected layer to the clipboard.

            // create xml with the selected layers informations
            List<object> layers = new List<object>();

            foreach (CAPainterLayer layer in selectedLayers)
            {
                // Layers that refuse copying are skipped; if every one is skipped, an XML document
                // with an empty layer list is still written.
                if (layer.CanCopy() != true) continue;
                Dictionary<string, object> encodedLayer = await layer.Encode(true);
                layers.Add(encodedLayer);
            }
            string xml = CAFileManager.GetXMLFromDictionary(
                new Dictionary<string, object>() {
                    { "layer", layers}
                }
            );

            // clipboard data in a xml string (utf8)
            byte[] xmlData = Encoding.UTF8.GetBytes(xml);
            // An in-memory stream holds the bytes, and that same stream object is handed to the
            // data package.
            IRandomAccessStream stream = new InMemoryRandomAccessStream();
            
            // The bytes are written from position 0, and StoreAsync commits them to the stream
            // before the writer is disposed.
            using (DataWriter writer = new DataWriter(stream.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(xmlData);
                await writer.StoreAsync();
            }

            // create new datapackage with the data
            DataPackage dataPackage = new DataPackage();
            dataPackage.RequestedOperation = DataPackageOperation.Copy;  // this will enable copy
            // The format id here must match the one checked by paste and by
            // CanPerformAction("paste").
            dataPackage.SetData("com.calvirix.layers.data", stream);

            // write datapackage to the clipboard of the os
            try
            {
                // Clipboard errors are shown here and not passed to the caller, so the copy
                // handlers do not see them.
                await CAUtil.SetClipboardContentAsync(dataPackage);
            }
            catch (Exception e)
            {
                CAUtil.ShowErrorMessage(e, "CAProjectPainter", 1709);
            }
        }

        /// <summary>
        /// Handle shortcut paste.
        /// </summary>
        private async void HandleShortCutPaste()
        {
            // Paste is allowed only while the clipboard holds the custom layer format.
            if (!CanPerformAction("paste"))
            {
                return;
            }
            try
            {
                // New layers go in relative to the active layer; see
                // AddLayerFromPasteboardBeforeLayerAsync for how the index is chosen.
                await this.AddLayerFromPasteboardBeforeLayerAsync(beforelayer: this.GetActiveLayer());
            } catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 1325);
            }
        }

        /// <summary>
        /// Add a layer with the clipboard content before a layer.
        /// Does nothing if the clipboard contains no layer.
        /// </summary>
        /// <param name="beforelayer">Inster position.</param>
        private async Task AddLayerFromPasteboardBeforeLayerAsync(CAPainterLayer beforelayer)
        {
            // check if pasteboard has a valid data
            DataPackageView contnet = Clipboard.GetContent();
            // The clipboard format id must match the one written in CopyLayersIntoPasteboardAsync,
            // or pasting finds nothing.
            if (!contnet.Contains("com.calvirix.layers.data"))
            {
                // Paste does nothing when the custom format is absent.
                DLog.Debug("No valid pasteboard data.");
                return;
            }
            // get pasteboard data
            object data = await contnet.GetDataAsync("com.calvirix.layers.data");
            // Data that is not a random-access stream cannot be read below, so the paste stops
            // there.
            IRandomAccessStream stream = data as IRandomAccessStream;
            if (stream == null)
            {
                DLog.Debug("Clipboard data is not in expected stream format.");
                return;
            }
            
            // get xml from pasteboard
            string xml;
            using (DataReader reader = new DataReader(stream.GetInputStreamAt(0)))
            {
                // The whole stream is loaded in one call; its size is cast to a 32-bit count, and
                // all of it is decoded as UTF-8.
                await reader.LoadAsync((UInt32)stream.Size);
                byte[] buffer = new byte[stream.Size];
                reader.ReadBytes(buffer);
                xml = Encoding.UTF8.GetString(buffer);
            }

            // get dicitionary with infomations
            Dictionary<string, object> info = CAFileManager.GetDictonaryFromXML(xml);
            // XML that fails to parse ends the paste without changing any layer.
            if (info == null)
            {
                DLog.Debug("Failed to deserialize clipboard XML data.");
                return;
            }

            // get layer informations from clipborad
            object[] layerInfos = (object[])info["layer"];

            // add layer from clipboard
            List<object> layerMutable = new List<object>(layerInfos);
            // Entries are handled in the order they were copied.
            for (int i = 0; i < layerMutable.Count; i++)
            {
                // load or create layers
                Dictionary<string, object> dLayer = layerMutable[i] as Dictionary<string, object>;
                // Each entry carries its layer type under "layer-type", which is cast straight to
                // the layer type enum.
                CAPainterLayer.CAPainterLayerType layertype = (CAPainterLayer.CAPainterLayerType)dLayer["layer-type"];

                // load current layer
                if (layertype == CAPainterLayer.CAPainterLayerType.Erase)
                {
                    // An Erase entry is loaded into the active layer itself rather than into a new
                    // layer, and the return ends the paste, so entries after it are not handled.
                    await GetActiveLayer().Load(dLayer);
                    return;
                }
                else
                {
                    // create new layer and insert in canvas
                    CAPainterLayer layer = CreateLayerWithType(layertype);
                    // Types for which CreateLayerWithType returns null are skipped, and the loop
                    // goes on with the next entry.
                    if (layer == null) continue;
                    await layer.Load(dLayer);
                    // The target index is one past beforelayer in GetLayers() and is recomputed on
                    // every pass, so each pasted layer gets the same index; e.g. with layers A, B,
                    // C and beforelayer B, each new layer is passed index 2. If beforelayer is not
                    // in the list, IndexOf gives -1 and the index becomes 0.
                    int index = GetLayers().IndexOf(beforelayer);
                    index++;
                    AddLayer(layer, index);
                }
            }
        }

        /// <summary>
        /// Duplicate item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DuplicateItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutDuplicate();
        }

        /// <summary>
        /// Duplicate
        /// </summary>
        private async void HandleShortCutDuplicate()
        {
            // Duplicate is allowed when at least one selected layer can be copied.
            if (!CanPerformAction("duplicate"))
            {
                return;
            }
            try
            {
                // The copy is written to the clipboard before the paste reads it.
                await this.HandleShortCutCopy();
                // Duplicate is a round trip through the clipboard, so it replaces what the
                // clipboard held before.
                this.HandleShortCutPaste();
            } catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 1957);
            }
        }

        /// <summary>
        /// Paste.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasteItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutPaste();
        }

        /// <summary>
        /// Delete item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutDelete();
        }

        /// <summary>
        /// Handle shortcut  delete.
        /// </summary>
        private void HandleShortCutDelete()
        {
            // Delete needs more than one layer on the page and at least one selected layer that
            // allows deletion.
            if (!CanPerformAction("delete"))
            {
                return;
            }
            try
            {
                // All selected layers are passed, including any that refuse deletion; DeleteLayers
                // gets them as they are.
                this.DeleteLayers(this.GetSelectedLayers());
            } catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 1348);
            }
        }

        /// <summary>
        /// Rename item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RenameItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutRename();
        }

        /// <summary>
        /// Handle shortcut  rename.
        /// </summary>
        private void HandleShortCutRename()
        {
            // Rename has no case of its own in CanPerformAction, so only the shared checks apply.
            if (!CanPerformAction("rename"))
            {
                return;
            }
            try
            {
                this.Rename();
            } catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAPainterPage", 1325);
            }
        }

        /// <summary>
        /// Renames the active layer: the text box is filled with the current name, and the name
        /// changes only when the primary button closes the dialog.
        /// </summary>
        private async void Rename()
        {
            CAPainterLayer layer = this.GetActiveLayer();
            this.txtNewLayerName.Text = layer.LayerName;
            this.RenameDialog.Title = CALocalize.Localize("Rename");
            this.RenameDialog.PrimaryButtonText = CALocalize.Localize("Rename");
            this.RenameDialog.SecondaryButtonText = CALocalize.Localize("Cancel");
            ContentDialogResult result = await this.ShowDialogAsync(this, this.RenameDialog);
            if (result == ContentDialogResult.Primary)
            {
                // Whatever is in the text box is stored as is, including an empty string.
                layer.LayerName = this.txtNewLayerName.Text;
            }
        }

        /// <summary>
        /// layer item was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridViewLayers_ItemClick(object sender, ItemClickEventArgs e)
        {
        }

        /// <summary>
        /// Hide or show one layer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HideLayerButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the layer view itself, so toggling Visibility shows or hides
            // that layer on the canvas.
            UIElement layerView = (sender as Button).Tag as CAPainterLayer;
            layerView.Visibility = (layerView.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
        }

        /// <summary>
        /// Handler for the text layer's start-of-edit notification; it opens the text dialog and
        /// ignores the payload.
        /// </summary>
        private void NotificationPainterLayerDidStartTextEdit(object? sender, Dictionary<string, object> userData)
        {
            this.ShowTextEdit();
        }

        /// <summary>
        /// Opens the text dialog for the active layer, which is taken to be a text layer, and
        /// applies the result with undo support.
        /// </summary>
        private async void ShowTextEdit()
        {
            // Wait 50ms to consume all touch events.
            await Task.Delay(50);

            // The active layer is cast to a text layer; the code after this uses it without a null
            // check.
            var textLayer = this.GetActiveLayer() as CAPainterTextLayer;
            var text = textLayer.GetText();
            if (text != null)
            {
                // The localized placeholder is shown as an empty box rather than as text to edit.
                if (CALocalize.Localize("Double Click to Edit").Equals(text))
                {
                    this.textBoxEdit.Text = "";
                } else
                {
                    this.textBoxEdit.Text = text;
                }
            }
            // Turning off keyboard control makes CanPerformAction return false for every action,
            // so UpdateGUI disables the toolbar while the dialog is open.
            this.hasKeyboadControl = false;
            this.UpdateGUI();

            this.EditTextDialog.Title = CALocalize.Localize("Edit Text");
            this.EditTextDialog.PrimaryButtonText = CALocalize.Localize("Done");
            this.EditTextDialog.SecondaryButtonText = CALocalize.Localize("Cancel");
            this.textBoxEdit.PlaceholderText = CALocalize.Localize("Enter Text");

            ContentDialogResult result = await this.ShowDialogAsync(this, this.EditTextDialog);
            if (result == ContentDialogResult.Primary)
            {
                // An empty entry stores the localized placeholder again, so the layer always keeps
                // some visible text.
                if (this.textBoxEdit.Text.Length == 0)
                {
                    text = CALocalize.Localize("Double Click to Edit");
                } else
                {
                    text = this.textBoxEdit.Text;
                }
                // Cancel leaves the layer untouched; only Done writes the text and records an undo
                // step.
                this.SetTextIntoTextLayer(textLayer, text);
            }
            // Control is given back after the dialog closes on either button, and the toolbar is
            // refreshed again.
            this.hasKeyboadControl = true;
            this.UpdateGUI();
        }

        /// <summary>
        /// Sets a text layer's text and records the previous text as an undo step.
        /// </summary>
        private void SetTextIntoTextLayer(CAPainterTextLayer textLayer, string text)
        {
            string oldText = textLayer.GetText();

            // Add Undo / Redo
            CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Edit Text"), () => {
                // The undo closure calls this same method, which registers another closure
                // restoring the text it replaces, so each undo step records its own reverse.
                this.SetTextIntoTextLayer(textLayer, oldText);
            });

            // Set the new text.
            textLayer.SetText(text);
        }

        /// <summary>
        /// Set the tooltip text from the current language.
        /// </summary>
        private void SetTooltips()
        {
            // Keyboard hints are appended after the localized label; note that several buttons
            // share a key hint.
            ToolTipService.SetToolTip(this.BackButton, CALocalize.Localize("Back"));
            ToolTipService.SetToolTip(this.UndoButton, CALocalize.Localize("Undo") + " (Ctrl+Z)");
            ToolTipService.SetToolTip(this.RedoButton, CALocalize.Localize("Redo") + " (Ctrl+Y)");
            ToolTipService.SetToolTip(this.PanButton, CALocalize.Localize("Pan") + " (H)");
            ToolTipService.SetToolTip(this.ZoomButton, CALocalize.Localize("Zoom") + " (Z)");
            ToolTipService.SetToolTip(this.PreviousFrameButton, CALocalize.Localize("Previous Frame") + " (←)");
            ToolTipService.SetToolTip(this.NextFrameButton, CALocalize.Localize("Next Frame") + " (→)");
            ToolTipService.SetToolTip(this.FrameSelectButton, CALocalize.Localize("Select Frame to Edit"));
            ToolTipService.SetToolTip(this.SelectButton, CALocalize.Localize("Select") + " (V)");
            ToolTipService.SetToolTip(this.EditButton, CALocalize.Localize("Settings") + " (F)");
            ToolTipService.SetToolTip(this.ConcealButton, CALocalize.Localize("Restore") + " (B)");
            ToolTipService.SetToolTip(this.RevealButton, CALocalize.Localize("Erase") + " (E)");
            ToolTipService.SetToolTip(this.CleanFrameButton, CALocalize.Localize("Select Masking Frame"));
            ToolTipService.SetToolTip(this.ShowMatteButton, CALocalize.Localize("Show Matte"));
            ToolTipService.SetToolTip(this.BrushButton, CALocalize.Localize("Brush") + " (B)");
            ToolTipService.SetToolTip(this.EraseButton, CALocalize.Localize("Erase") + " (E)");
            ToolTipService.SetToolTip(this.FillButton, CALocalize.Localize("Fill") + " (G)");
            ToolTipService.SetToolTip(this.KeepGarbageMatteButton, CALocalize.Localize("Keep Garbage Matte"));
            ToolTipService.SetToolTip(this.LayerButton, CALocalize.Localize("Layers"));
            ToolTipService.SetToolTip(this.AddLayerButton, CALocalize.Localize("Add Layer"));
        }

        /// <summary>
        /// Wrapper to show a dialog as asynchronous call.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="dialog"></param>
        /// <returns></returns>
        private async Task<ContentDialogResult> ShowDialogAsync(FrameworkElement element, ContentDialog dialog)
        {
            // A WinUI ContentDialog needs a XamlRoot before it can be shown, so it is taken from
            // the element passed in.
            dialog.XamlRoot = element.XamlRoot;
            return await dialog.ShowAsync();
        }

        /// <summary>
        /// Sets each control's enabled state from CanPerformAction, so the toolbar follows the same
        /// rules as the shortcuts.
        /// </summary>
        private void UpdateGUI()
        {
            this.UndoButton.IsEnabled = this.CanPerformAction("undo");
            this.RedoButton.IsEnabled = this.CanPerformAction("redo");
            this.BackButton.IsEnabled = this.CanPerformAction("back");
            this.LayerButton.IsEnabled = this.CanPerformAction("layer");
            this.PreviousFrameButton.IsEnabled = this.CanPerformAction("previous_frame");
            this.FrameSelectButton.IsEnabled = this.CanPerformAction("select_frame");
            this.NextFrameButton.IsEnabled = this.CanPerformAction("next_frame");
            this.OnionskinController.IsEnabled = this.CanPerformAction("onion");
            this.EditButton.IsEnabled = this.CanPerformAction("layer_settings");
            // CleanFrameButton reads the "zoom" action, which falls through to the default case.
            this.CleanFrameButton.IsEnabled = this.CanPerformAction("zoom");

            this.BrushButton.IsEnabled = this.CanPerformAction("brush");
            this.EraseButton.IsEnabled = this.CanPerformAction("erase");
            this.SelectButton.IsEnabled = this.CanPerformAction("move");
            this.FillButton.IsEnabled = this.CanPerformAction("fill");
            this.PanButton.IsEnabled = this.CanPerformAction("pan");
            this.ZoomButton.IsEnabled = this.CanPerformAction("zoom");



            // "grid", "add_layer", "back", "layer" and "onion" have no case of their own, so they
            // are disabled only by the shared checks at the top of CanPerformAction.
            this.GridViewLayers.IsEnabled = this.CanPerformAction("grid");
            this.AddLayerButton.IsEnabled = this.CanPerformAction("add_layer");
        }

        private void CheckTool()
        {
        }

        /// <summary>
        /// Check if a action can be performed.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool CanPerformAction(string action)
        {
            // The three shared checks turn every action off while keyboard control is off, a
            // configuration view is open, or the modal block view is shown.
            if (!this.hasKeyboadControl)
            {
                return false;
            }
            if (this.ConfigurationAnchor.Children.Count != 0)
            {
                return false;
            }
            if (this.ModalBlockView.Visibility == Visibility.Visible)
            {
                return false;
            }

            switch (action)
            {
                // Copy and duplicate need at least one selected layer that allows copying.
                case "duplicate":
                case "copy":
                    {
                        List<CAPainterLayer> layers = this.GetSelectedLayers();
                        foreach (CAPainterLayer layer in layers)
                        {
                            if (layer.CanCopy())
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                case "delete":
                    {
                        // Need to keep 1 layer.
                        if (this.GetLayers().Count == 1)
                        {
                            return false;
                        }
                        List<CAPainterLayer> layers = this.GetSelectedLayers();
                        foreach (CAPainterLayer layer in layers)
                        {
                            if (layer.CanDelete())
                            {
                                return true;
                            }
                        }
                        return false;

                    }
                case "cut":
                    {
                        // Cut needs both: more than one layer with a deletable selected layer, and
                        // a copyable selected layer.
                        return this.CanPerformAction("delete") && this.CanPerformAction("copy");
                    }
                case "paste":
                    {
                        // Paste depends only on the custom format id being on the clipboard, not
                        // on the layers selected.
                        return Clipboard.GetContent().Contains("com.calvirix.layers.data");
                    }
                case "previous_frame":
                    {
                        // Frame stepping is blocked at the ends of the list and before a
                        // capture-type frame.
                        var theFrame = this.mProject.GetFrameList().GetPreviousFrame(this.mFrame);
                        return theFrame != null && theFrame.type != CAFrame.FrameType.FrameTypeCapture;
                    }
                case "next_frame":
                    {
                        var theFrame = this.mProject.GetFrameList().GetNextFrame(this.mFrame);
                        return theFrame != null && theFrame.type != CAFrame.FrameType.FrameTypeCapture;
                    }
                case "undo":
                    {
                        return CAUndoManager.Instance.CanUndo();
                    }
                case "redo":
                    {
                        return CAUndoManager.Instance.CanRedo();
                    }
                case "move":
                case "fill":
                case "brush":
                case "erase":
                    {
                        // Drawing tools and move need exactly one selected layer.
                        bool selected = this.GetSelectedLayers().Count == 1;
                        if (!selected)
                        {
                            return false;
                        }

                        // Mask mode turns all four of these tools off.
                        if (this.mMode == CAPainterViewControllerMode.Mask)
                        {
                            return false;
                        }
                        // In guide mode move works on any layer, while brush, erase and fill need
                        // a Drawing layer as the active layer.
                        if (this.mMode == CAPainterViewControllerMode.AnimationGuide)
                        {
                            if (action == "move")
                            {
                                return true;
                            }
                            bool editableLayer = (this.GetActiveLayer().GetPainterLayerType() == CAPainterLayer.CAPainterLayerType.Drawing);
                            return editableLayer;
                        }
                        return true;
                    }
                default:
                    {
                        // Any action name without a case, including unknown strings, is allowed
                        // once the shared checks pass.
                        return true;
                    }
            }
        }

        private async void ViewDraw_Tapped(object sender, TappedRoutedEventArgs e)
        {
            await this.HandleTapped();
        }

        /// <summary>
        /// Lets the active layer handle the tap first, and acts itself only when the layer declines
        /// it.
        /// </summary>
        private async Task HandleTapped()
        {
            if (this.GetActiveLayer() == null)
            {
                DLog.Debug("No current layer!");
                return;
            }

            // Handling in layer?
            if (!this.GetActiveLayer().HandleTapped())
            {
                // With a drawing tool on a layer that can't take it, an Image layer leads to an
                // offer to add a drawing layer and any other type leads to rasterizing.
                if (this.ActiveToolType != CATool.CAToolType.CAToolTypeSelection)
                {
                    // non drawing layer, lunch dialog to Rasterizie t or add drawing layer.
                    if (this.GetActiveLayer().GetPainterLayerType() == CAPainterLayer.CAPainterLayerType.Image)
                    {
                        DLog.Debug("Frame layer ask to add draw layer.");
                        await this.AskToAddDrawLayer();
                    } else
                    {
                        DLog.Debug("Need to rasterize first.");
                        await this.RasterizeLayer();
                    }
                }
                else
                {
                    // With the selection tool, a declined tap shows the resize handles around the
                    // active layer.
                    this.ShowResizeRect();
                }
            }
        }

        private void ShowResizeRect()
        {
            if (this.GetActiveLayer() == null)
            {
                return;
            }
            this.ResizeView.Visibility = Visibility.Visible;
            // The zoom scale and the scroll view are passed so the handles line up with the layer
            // at the current zoom.
            this.ResizeView.ResizeLayer(layer: this.GetActiveLayer(), zoomScale: this.ViewZoom.Scale.X, scrollView: this.ScrollViewContent);
        }

        private void HideResizeRect()
        {
            this.ResizeView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Load a given frame into painter.
        /// Scretch out the painter and load maybe existing layers in layer file or the frame image.
        /// </summary>
        /// <param name="frame"></param>
        private async Task LoadFrameIntoPainterAsync(CAFrame frame)
        {
            // Mask mode paints over the current frame with the previous frame as the mask; the
            // other modes load the cached frame JPEG and any saved layer file.
            CAImageProducer imageProducer = new CAImageProducer(this.mProject);
            // Load the image for mask and get the image for the current frame + (mask)
            if (this.mMode == CAPainterViewControllerMode.Mask)
            {
                CAFrame previousFrame = this.mProject.GetFrameList().GetPreviousFrame(frame);
                // The mask stays null for the first frame, which has no previous frame.
                SoftwareBitmap frameMask = null;
                if (previousFrame != null)
                {
                    frameMask = await imageProducer.GetSoftwareBitmapForFrameAsync(previousFrame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame);
                }
                SoftwareBitmap framePixel = await imageProducer.GetSoftwareBitmapForFrameAsync(frame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame);
                // No layer dictionary is passed in Mask mode, so no saved layers are loaded.
                await this.Load(null, frameMask, framePixel);
            }
            else
            {
                // Load the image for the current frame
                string fileNameCanvasOriginalImage = string.Format("canvas-{0}.jpg", frame.frameID);
                SoftwareBitmap framePixel = null;
                string framePath = this.mProject.GetFilePath(fileNameCanvasOriginalImage);
                if (File.Exists(framePath))
                {
                    framePixel = await CAFileManager.GetSoftwareBitmapFromFileAsync(framePath);
                }
                // When the cached JPEG is missing or can't be read, the frame image is rendered
                // and written out as a JPEG at quality 0.9, so later loads use the file.
                if (framePixel == null)
                {
                    // Do this for avoid swizzleing!
                    framePixel = await imageProducer.GetSoftwareBitmapForFrameAsync(frame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame);
                    var size = new CASize(framePixel.PixelWidth, framePixel.PixelHeight);
                    await this.mProject.WriteSoftwareBitmapToFileAsJpeg(framePixel, size, 0.9, fileNameCanvasOriginalImage);
                }
                // Load the .cv2 background files.
                string path = string.Format("canvas-{0}.cv2", frame.frameID);
                string filepath = this.mProject.GetFilePath(path);
                Dictionary<string, object>? dict = null;
                // Without a layer file, Load gets a null dictionary along with the frame image.
                if (File.Exists(filepath))
                {
                    dict = CAFileManager.GetDictonaryFromFile(filepath);
                }
                await this.Load(dict, null, framePixel);
            }
        }

        /// <summary>
        /// Save the current frame for painting.
        /// Save the layers, Save the image.
        /// </summary>
        /// <param name="frame"></param>
        private async Task SaveFrameFromPainterAsync(CAFrame frame)
        {
            // Save the layers into the layer file 
            if (this.mMode != CAPainterViewControllerMode.Mask)
            {
                // Encode and store the file.
                Dictionary<string, object> dict = await this.Encode();
                string? path = null;
                // Sequence mode keeps a layer file per frame id, and guide mode a single shared
                // guide file; any other mode encodes the layers but writes no file.
                if (this.mMode == CAPainterViewControllerMode.AnimationSequence)
                {
                    path = String.Format("canvas-{0}.cv2", frame.frameID);
                }
                if (this.mMode == CAPainterViewControllerMode.AnimationGuide)
                {
                    path = CAPainterPage.GUIDES_DP3_FILE_NAME;
                }
                if (path != null)
                {
                    this.mProject.writeDictonaryToFile(dict, path);
                }
            }
            // Save the image 
            // (no export only painering mode)
            if (this.mMode != CAPainterViewControllerMode.AnimationGuide)
            {
                CAImageProducer imageProducer = new CAImageProducer(this.mProject);
                SoftwareBitmap image = await this.GetImageAsync();
                await imageProducer.StoreImageForFrame(image, frame);
                // The thumbnail is rebuilt after the image is stored, so it shows the new
                // painting.
                frame.ThumbImage = imageProducer.GetThumbnailImageForFrame(frame);
            }
        }

        /// <summary>
        /// Shows the frame position with a 1-based index; e.g. index 0 in a list of 10 frames gives
        /// "1 / 10".
        /// </summary>
        private void UpdateFrameNumber()
        {
            // Update Frame Number display.
            var i = this.mProject.GetFrameList().GetIndexOfFrame(this.mFrame);
            var n = this.mProject.GetFrameList().Count;
            string framePositionText = String.Format("{0} / {1}", i + 1, n);
            this.FrameSelectButton.Content = framePositionText;
        }

        /// <summary>
        /// Leave the painter.
        /// </summary>
        /// <returns></returns>
        private async void BackButton_Click(object sender, RoutedEventArgs e)
        {
            DLog.Debug("Painter back button clicked.");
            // Showing the modal block first makes CanPerformAction return false for every action
            // while the page is being left.
            this.ModalBlockView.Visibility = Visibility.Visible;
            this.On_BackRequestedAsync();
        }

        /// <summary>
        /// Opens a frame picker made of a preview view placed on the canvas and a settings view
        /// shown as a configuration view.
        /// </summary>
        private void FrameSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Preview
            calvirix.stopmotion.frameeditor.CAPreviewView framePreviewView = new calvirix.stopmotion.frameeditor.CAPreviewView();
            // The preview is added to ViewDraw, so it must be taken off again when the picker
            // closes.
            this.ViewDraw.Children.Add(framePreviewView);
            framePreviewView.PrepareForProject(this.mProject);

            // FrameSettings
            CAPainterFrameSettingsView framSettingsView = new CAPainterFrameSettingsView(this.mProject, this.mFrame, CALocalize.Localize("Select Frame to Edit"), "\uE3B6",framePreviewView);

            var configurationViewControl = framSettingsView.ConfigurationForLayer();
            this.ShowConfigurationView(configurationViewControl);
            // On close the button is unchecked, the configuration view hidden, and the preview and
            // settings view removed and closed, whether or not the picker was cancelled.
            configurationViewControl.Closed += async (o, a) =>
            {
                this.FrameSelectButton.IsChecked = false;
                this.HideConfigurationView();
                // Dispose the preview and the framesettings view
                this.ViewDraw.Children.Remove(framePreviewView);
                framSettingsView.Close();
                framePreviewView = null;
                // A confirmed choice jumps to the frame at the playhead; cancelling puts the
                // playhead back on the frame being edited.
                if (!configurationViewControl.IsCanceled)
                {
                    try
                    {
                        await this.GotoFrameAsync(this.mProject.GetFrameList().FrameAtPlayhead, false);
                    }
                    catch (Exception ex)
                    {
                        // Errors while changing frames are shown to the user and not rethrown,
                        // since this runs in an async event handler.
                        CAUtil.ShowErrorMessage(ex, "CAProjectPainter", 303);
                    }
                }
                else
                {
                    this.mProject.GetFrameList().FrameAtPlayhead = this.mFrame;
                }
            };
        }

    }
}
