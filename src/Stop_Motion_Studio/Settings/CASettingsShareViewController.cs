/*
 * Shows one item that opens the Windows share sheet with a web link and a localized invitation
 * text. Selecting it subscribes to the window's DataRequested event and shows the share UI. The
 * handler fills in the data when Windows asks for it and then unsubscribes itself. No preference
 * identifier is set, because nothing is stored.
 */
using System;
using calvirix.stopmotionstudio.project;
using StopMotionStudio.FrameEditor.ProjectSettings;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.Util;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Util;
using Windows.ApplicationModel.DataTransfer;
using WinRT.Interop;

namespace Stop_Motion_Studio.Settings
{
    class CASettingsShareViewController : CASettingsItemsViewPage
    {
        public async override void Prepare() {

            CAIconProvider iconProvider = new CAIconProvider();
                        
            // Manaul
            CASelectionItem itemManual = new CASelectionItem(0);
            itemManual.SetName("Share a link to Stop Motion Studio");
            itemManual.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Windows_Share, Stop_Motion_Studio.Util.CAColor.SytemPurple);
            items.Add(itemManual);

            footerText = "Spread the good word.";
            
            base.Prepare();
            
        }
        
        protected override void DidSelectItem(CASelectionItem item)
        {
            var hWnd = App.WindowHandle;
            
            // A desktop WinUI app has no view-bound DataTransferManager, so the interop helpers
            // take the main window handle from App.WindowHandle.
            DataTransferManager dataTransferManager = DataTransferManagerInterop.GetForWindow(hWnd);
            dataTransferManager.DataRequested += OnDataRequested;
            DataTransferManagerInterop.ShowShareUIForWindow(hWnd);
        }
        
        private void OnDataRequested(DataTransferManager sender, DataRequestedEventArgs args) {
            // Removing the handler first means each selection adds one handler that runs once.
            // Otherwise handlers would pile up and fill the same request repeatedly.
            sender.DataRequested -= OnDataRequested;
            DataRequest request = args.Request;
            request.Data.SetWebLink(new Uri("https://link.app.example/buy"));
            request.Data.Properties.Title = CALocalize.Localize("Hi, I'm using Stop Motion Studio, an amazing app to create terrific stop-action movies. Let's make a movie! Download now: https://www.stopmotionstudio.com");
        }
    }
}
