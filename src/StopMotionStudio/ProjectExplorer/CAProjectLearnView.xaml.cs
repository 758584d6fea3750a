/*
 * Shows a titled set of help items and forwards a clicked item to a handler. SetupSection stores
 * the title, the items and the handler. It must run before any click, because
 * GridProjects_ItemClick calls the stored handler.
 */
namespace StopMotionStudio.ProjectExplorer
{
    using System;
    using System.Collections.ObjectModel;

    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;

    using calvirix.stopmotionstudio.log;

    public sealed partial class CAProjectLearnView : UserControl
    {
        private ObservableCollection<CAProjectHelpItem> helpItems { get; set; }
        private Action<CAProjectHelpItem> mClickHandler;

        public CAProjectLearnView()
        {
            this.InitializeComponent();
        }

        public void SetupSection(Action<CAProjectHelpItem> clickHandler, string title, ObservableCollection<CAProjectHelpItem> items)
        {
            this.headerLabel.Text = title;
            this.helpItems = items;
            this.mClickHandler = clickHandler;
        }

        private void GridProjects_ItemClick(object sender, ItemClickEventArgs e)
        {
            DLog.Debug("Click Click!!!");
            // The handler gets null if the clicked object is not a CAProjectHelpItem.
            var item = e.ClickedItem as CAProjectHelpItem;
            this.mClickHandler(item);
        }
    }
}
