// Stands in for CommunityToolkit.WinUI's ListViewExtensions.DeselectAll (package
// CommunityToolkit.WinUI.Extensions, not served here).
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace CommunityToolkit.WinUI
{
    public static class ListViewExtensions
    {
        /// <summary>Clears the selection: the selected item in single mode, every item's selection in multiple or extended mode.</summary>
        public static void DeselectAll(this ListViewBase list)
        {
            switch (list.SelectionMode)
            {
                case ListViewSelectionMode.Single:
                    list.SelectedItem = null;
                    break;
                case ListViewSelectionMode.Multiple:
                case ListViewSelectionMode.Extended:
                    list.DeselectRange(new ItemIndexRange(0, (uint)list.Items.Count));
                    break;
            }
        }
    }
}
