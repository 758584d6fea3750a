using Microsoft.UI.Xaml.Controls;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Filter;
using Stop_Motion_Studio.Util;
using System.Collections.Generic;
using Windows.Graphics.Imaging;

namespace Stop_Motion_Studio.FrameEditor.ProjectSettings
{
    /// <summary>
    /// Filter picker whose items show the same thumbnail with each filter applied.
    /// </summary>
    internal class CAMovieEffectSelectionViewController : CASelectionViewControl, ICAConfigurationCancelable
    {
        protected SoftwareBitmap image;

        public CAMovieEffectSelectionViewController()
        {
            InitializeComponent();

            Icon = CAIconProvider.CAIcon.Filter;
            Title = CALocalize.LocalizedString("Filter");
        }

        /// <summary>
        /// This is async void, so callers cannot await it; the item list and DidChangeBlock are set
        /// only after the resize completes, and the filter given to SetFilter is selected then.
        /// </summary>
        public async void PrepareControl(SoftwareBitmap bitmap)
        {
            // Resize to thumbnail size
            image = await CAImageUtil.ResizeSoftwareBitmapAsync(bitmap, 160, 90);

            // Build items
            List<CASelectionItem> items = new List<CASelectionItem>();

            // None item
            items.Add(new CASelectionItem("None", null, "None"));

            // Bitmap Filters
            foreach (var name in CAFilterFactory.GetAvailableFilterNames())
            {
                var item = new CASelectionItem(name, null, null);
                item.SetName(CALocalize.Localize(name));
                items.Add(item);
            }

            SetItems(items);
            SetSelectedIdentifier(mFilter);

            // Block commiting selection
            DidChangeBlock = item =>
            {
                // The "None" item reports the string "None", not null, so the action receives
                // "None" when no filter is chosen.
                string? identifier = (string)item.Identifier;
                mAction(identifier);
            };
        }

        private System.Action<string> mAction;
        private string mFilter;

        public void SetAction(System.Action<string> action)
        {
            mAction = action;
        }

        public void SetFilter(string filter)
        {
            mFilter = filter;
            SetSelectedIdentifier(filter);
        }

        /// <summary>
        /// This function is called by the library when a new image needs to be rendered.
        /// </summary>
        protected override async void RenderImageBlock(Image imageView, CASelectionItem item)
        {
            // A copy is filtered so that the shared thumbnail stays unmodified for the other
            // items.
            SoftwareBitmap modifiedImage = SoftwareBitmap.Copy(image);

            var identifier = (string)item.Identifier;
            // Unknown identifiers get no filter from the factory and render the plain thumbnail.
            if (identifier != "None")
            {
                var filter = CAFilterFactory.GetFilter(identifier);
                filter?.Process(modifiedImage);
            }

            CAImageUtil.SetImageSourceAsync(modifiedImage, imageView);
        }

        // Configuration control comformation
        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
        }
    }
}
