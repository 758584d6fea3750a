using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;

namespace StopMotionStudio.Configuration
{
    /// <summary>
    /// One entry of a selection grid or list: the value it stands for (Identifier) and what the
    /// cell shows (label, image asset or file, icon, text drawn in the tile, background colour).
    /// </summary>
    [WinRT.GeneratedBindableCustomProperty]
    public partial class CASelectionItem
    {
        public object Identifier { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public BitmapImage BitmapImage { get; set; }
        public CAIconProvider.CAIcon Icon { get; set; } = CAIconProvider.CAIcon.None;
        public object Tag { get; set; }
        public bool Selected { get; set; }
        public bool Enabled { get; set; } = true;
        /// <summary>Asset name or file path of the picture shown in the cell.</summary>
        public string Image { get; set; }
        /// <summary>Text drawn inside the tile.</summary>
        public string Imagelabel { get; set; }
        /// <summary>Background of the cell as a hex string ("#f8d028").</summary>
        public string Color { get; set; }
        /// <summary>Color as the brush the cell's background binds to; null when none is set.</summary>
        public Brush ColorBrush => Color == null ? null : new SolidColorBrush(CAColor.FromString(Color));

        public CASelectionItem(object identifier, string image = null, string Label = null)
        {
            this.Identifier = identifier;
            this.Image = image;
            this.Label = Label;
        }

        public CASelectionItem(object identifier, string label, CAIconProvider.CAIcon icon)
        {
            this.Identifier = identifier;
            this.Label = label;
            this.Icon = icon;
        }

        public CASelectionItem(object identifier, string image, string label, string imagelabel)
        {
            this.Identifier = identifier;
            this.Image = image;
            this.Label = label;
            this.Imagelabel = imagelabel;
        }

        public void SetName(string name)
        {
            this.Label = name;
        }

        public void SetImage(string image)
        {
            this.Image = image;
        }

        public object GetIdentifier()
        {
            return this.Identifier;
        }

        public object GetTag()
        {
            return this.Tag;
        }

        public void SetTag(object tag)
        {
            this.Tag = tag;
        }
    }
}
