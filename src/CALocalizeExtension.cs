// Markup extension that localizes its Key through CALocalize, falling back to Default (or the key itself).
using Microsoft.UI.Xaml.Markup;
using StopMotionStudio.Util;

[MarkupExtensionReturnType(ReturnType = typeof(string))]
public class CALocalizeExtension : MarkupExtension
{
    public string Key { get; set; }
    public string? Default { get; set; }

    protected override object ProvideValue()
    {
        // An empty key returns Default, or an empty string, without a lookup.
        if (string.IsNullOrEmpty(Key))
        {
            return Default ?? string.Empty;
        }

        var localized = CALocalize.Localize(Key);
        if (string.IsNullOrEmpty(localized))
        {
            // Showing the key when no translation exists keeps a visible hint instead of a blank
            // label.
            return Default ?? Key;
        }

        return localized;
    }
}
