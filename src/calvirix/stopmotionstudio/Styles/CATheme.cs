using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace calvirix.stopmotionstudio.Styles
{
    /// <summary>
    /// The app's theme brushes, taken from the system theme resources.
    /// </summary>
    public class CATheme
    {
        public static CATheme Instance { get; } = new CATheme();

        public Brush SystemAccentColorBrush => (Brush)Application.Current.Resources["SystemControlHighlightAccentBrush"];
    }
}
