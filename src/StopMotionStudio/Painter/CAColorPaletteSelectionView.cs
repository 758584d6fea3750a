/*
 * Shows a palette of colour swatches whose hex-string identifiers are read from a stored XML
 * dictionary under "painter_colors", or from the predefined colours when nothing is stored.
 * Selecting a swatch turns its identifier into a Color, passes it to the callback given to
 * SetAction and enables the Edit button. Edit opens a picker seeded with the last selected value,
 * replaces the selected swatch with the picked hex string, reports the colour and writes the whole
 * list back. SetAction must run before any selection or edit, because the callback is invoked
 * directly.
 */
namespace StopMotionStudio.Painter;

using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.UI.Configuration;
using StopMotionStudio.Util;
using Windows.UI;
using Windows.UI.Input.Inking;
using System;
using System.Collections.Generic;
using calvirix.stopmotionstudio.util;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;
using Microsoft.UI;

class CAColorPaletteSelectionView : CASelectionViewControl, ICAConfigurationCancelable
{

    /// <summary>
    /// Hex string of the current colour; the picker dialog is seeded from it.
    /// </summary>
    private string lastSelectedValue;
    private Button btnColor;
    private Action<Color> mAction;

    /// <summary>
    /// Returns null when nothing is stored, which the constructor treats as "use predefined
    /// colours"; otherwise expects "colors" to hold an object array of strings.
    /// </summary>
    private List<string> LoadColors()
    {
        string colorsPlist = CADataManager.StringValueForKey("painter_colors", null);
        if (colorsPlist == null)
        {
            return null;
        }
        Dictionary<string,object> dict = CAFileManager.GetDictonaryFromXML(colorsPlist);
        List<string> colors = new List<string>();

        foreach(var color in new List<object>((object[])dict["colors"]))
        {
            colors.Add(color as string);
        }
        return colors;
    }

    /// <summary>
    /// Writes identifiers in current list order, so the next LoadColors rebuilds the same order
    /// including edited swatches.
    /// </summary>
    private void SaveColors()
    {
        List<object> colors = new List<object>();
        foreach(var item in mItems)
        {
            colors.Add(item.Identifier);
        }
        Dictionary<String, Object> dict = new Dictionary<String, Object>();
        dict["colors"] = colors;
        CADataManager.SetObject(CAFileManager.GetXMLFromDictionary(dict), "painter_colors");
    }

    public CAColorPaletteSelectionView() : base()
    {
        InitializeComponent();

        Icon = CAIconProvider.CAIcon.Color;
        Title = CALocalize.LocalizedString("Color");

        List<CASelectionItem> l = new List<CASelectionItem>();
        List<string> colors = LoadColors();
        if (colors == null)
        {
            colors = CAColor.GetPredefinedColors();
        }
        foreach(var color in colors)
        {
            // The identifier also serves as the swatch colour, so selection and display stay tied
            // to the same hex string.
            var i = new CASelectionItem(color, null, null, " ");
            i.Color = color;
            l.Add(i);
        }
        SetItems(l);

        DidChangeBlock = delegate (CASelectionItem item) {
            lastSelectedValue = (string)item.Identifier;
            Color c = CAColor.FromString(lastSelectedValue);
            mAction(c);
            btnColor.IsEnabled = true;
        };

        btnColor = ConfigurationPanel.SetRightButton(CALocalize.LocalizedString("Edit"), CAConfigurationPanel.CAButtonStyle.CAButtonStyleRegular, delegate (bool result)
        {
            ShowColorPickerDialog();
        });
        // Disabled until a swatch is selected, so the dialog always has a selected item to
        // replace.
        btnColor.IsEnabled = false;

    }

    public void SetAction(Action<Color> action)
    {
        mAction = action;
    }

    public void SetColor(Color color)
    {
        string hexColor = CAColor.ToHexString(color);
        // The lowercased string is used both to select and to look up below, so a stored
        // identifier only matches if it is lowercase too.
        lastSelectedValue = hexColor.ToLower();
        SetSelectedIdentifier(hexColor.ToLower());
        
        // Check if the color exists in the list, enable Edit button if it does
        if (GetIndexForIdentifier(hexColor.ToLower()) >= 0)
        {
            btnColor.IsEnabled = true;
        }
    }

    private async void ShowColorPickerDialog()
    {
        CAColorPickerDialog colorPickerDialog = new CAColorPickerDialog();

        // Set color dialog initial color
        Color c = CAColor.FromString(lastSelectedValue);
        colorPickerDialog.SetColor(c);

        colorPickerDialog.XamlRoot = this.XamlRoot;
        await colorPickerDialog.ShowAsync();
        // The dialog's field is overwritten only by Update, so on Cancel it still holds the seed
        // colour and the swatch is rewritten with that colour and saved.
        string hexString = CAColor.ToHexString(colorPickerDialog.color).ToLower();
        CASelectionItem item = GetSelectedItem();
        // The item is replaced at its own index, keeping palette order for SaveColors.
        int index = mItems.IndexOf(item);
        item.Identifier = hexString;
        item.Color = hexString;
        mItems[index] = item;
        SetSelectedIdentifier(hexString);
        
        // Send the updated color back to the tool options
        mAction(colorPickerDialog.color);
        
        SaveColors();
    }

    public void CancelConfiguration()
    {
    }

    public void CommitConfiguration()
    {
    }

}
