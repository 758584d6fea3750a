/*
 * Wraps a colour picker in a dialog whose public field holds the result after ShowAsync: the
 * picked colour if Update was pressed, otherwise the seed passed to SetColor.
 */
namespace StopMotionStudio.Painter;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI.Input.Inking;
using StopMotionStudio.Util;

using calvirix.stopmotionstudio.util;

public sealed partial class CAColorPickerDialog : ContentDialog
{
    public Windows.UI.Color color;

    public CAColorPickerDialog()
    {
        InitializeComponent();
        Title = null;
        PrimaryButtonText = CALocalize.Localize("Update");
        SecondaryButtonText = CALocalize.Localize("Cancel");
    }

    /// <summary>
    /// Call before showing, so the result field and the visible picker start from the same colour.
    /// </summary>
    public void SetColor(Windows.UI.Color color)
    {
        this.color = color;
        ColorPickerView.Color = color;
    }

    private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        this.color = ColorPickerView.Color;
    }

    private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {

    }
}
