/*
 * Builds the filter picker for the audio editor from a fixed list of effect names. Each item gets
 * its list index as identifier, and the clip's current effect is selected. The editor stores that
 * identifier as the clip's effect number and hands it to the audio filter, so the order of the
 * names decides which effect each number means.
 */
using StopMotionStudio.Util;
using System.Collections.Generic;
using System.Linq;
using StopMotionStudio.Configuration;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Stop_Motion_Studio.Util;

namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor
{
    class CAAudioEffectSelectionViewController : CASelectionViewControl
    {
        public CAAudioEffectSelectionViewController(int currectEffect)
        {
            InitializeComponent();
            Icon = CAIconProvider.CAIcon.Filter;
            Title = CALocalize.LocalizedString("Filter");
            // Index 0 has to stay None, because rendering treats effect 0 as no filter.
            var content = new string[] { 
                "None",
                "Space",
                "Broken",
                "Walkie Talkie",
                "Echo",
                "Mystery",
                "Robot",
                "Alien",
                "Electricity",
                "Android",
                "Evil",
                "Radio",
                "Phaser",
                "Tunnel",
                "Distorted",
                "Traffic Control",
                "Choppy",
                "Frog",
                "Reverb",
                "Bounce",
                "Reverse"
            };

            var items = new List<CASelectionItem>();
            for (int i = 0; i < content.Count(); i++)
            {
                var s = content[i];
                items.Add(new CASelectionItem(identifier: i, Label: CALocalize.LocalizedString(s)));
            }

            SetItems(items);
            SetSelectedIdentifier(currectEffect);

            this.ConfigurationPanel.Visibility = Visibility.Visible;
        }

        protected override void RenderTextBlock(TextBlock textBlock, CASelectionItem item)
        {
            base.RenderTextBlock(textBlock, item);
            // Applies the smaller item font style, looked up in the app resources, after the base
            // rendering.
            textBlock.Style = (Style)Application.Current.Resources["CASelectionViewItemFontSmallStyle"];
        }
    }
}
