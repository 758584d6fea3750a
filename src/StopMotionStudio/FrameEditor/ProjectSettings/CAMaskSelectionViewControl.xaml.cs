/*
 * Offers the aspect-ratio masks listed by CAAspectRatioOptions, each shown as a small preview
 * image. Choosing an item posts NotificationDidChangeMask with the ratio and its name, so
 * listeners can show the mask at once, while the project itself is changed only by
 * CommitConfiguration. CancelConfiguration posts the project's stored ratio again so those
 * listeners return to it.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using calvirix.stopmotionstudio.project;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.FrameEditor.ProjectSettings;
using StopMotionStudio.Util;
using System.Collections.Generic;
using calvirix.stopmotionstudio.util;
using Microsoft.UI;

namespace StopMotionStudio.FrameEditor.ProjectSettings
{
    public sealed partial class CAMaskSelectionViewControl : CASelectionViewControl, Stop_Motion_Studio.Configuration.ICAConfigurationCancelable
    {
        public CAProject Project
        {
            set
            {
                mProject = value;
                // originalSelected keeps the project's value from the moment Project is set, so
                // commit can tell whether anything changed.
                lastSelected = originalSelected = mProject.MaskRatioName;
                SetSelectedIdentifier(lastSelected);
                DidChangeBlock = (CASelectionItem item) =>
                {
                    lastSelected = (string)item.Identifier;
                    // The tag is the boxed double ratio stored in the constructor.
                    double ratio = (double)item.GetTag();
                    CANotificationManager.PostNotification(this, "NotificationDidChangeMask", new Dictionary<string, object>
                    {
                        {"MaskRatio", ratio },
                        {"identifier", lastSelected }
                    });
                };
            }
        }

        private CAProject mProject;
        private string lastSelected = null;
        private string originalSelected = null;

        public CAMaskSelectionViewControl()
        {
            this.InitializeComponent();
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.AspectRatio;
            Title = CALocalize.LocalizedString("Aspect Ratio");



            List<CASelectionItem> maskItems = new List<CASelectionItem>();

            Dictionary<string, double> aspectRatios = new CAAspectRatioOptions().GetAspectRatios();
            string[] order = new CAAspectRatioOptions().GetAspectRatioOrder();

            int index = 0;
            foreach (string name in order)
            {
                var item = new CASelectionItem(name);

                // Every name in the order list must exist in the dictionary; otherwise this lookup
                // throws.
                double ratio = aspectRatios[name];

                item.SetTag(ratio);

                item.SetName(CALocalize.Localize(name));
                maskItems.Add(item);
                index++;
            }
            SetItems(maskItems);
        }

        protected async override void RenderImageBlock(Image imageView, CASelectionItem item)
        {
            double ratio = (double) item.GetTag();

            // A new preview is generated on every render, always at this fixed size whatever the
            // item's ratio.
            CASize size = new CASize(160, 90);
            imageView.Source = CAPreviewMaskViewImageGenerator.GenerateMaskImageSource(size, ratio, Colors.Black);
        }

        public void CancelConfiguration()
        {
            //Cancel the change.
            double ratio = mProject.MaskRatio;
            // These still hold the state from before this control's changes, because nothing is
            // written to the project before commit.
            string id = mProject.MaskRatioName;
            CANotificationManager.PostNotification(this, "NotificationDidChangeMask", new Dictionary<string, object>
            {
                {"MaskRatio", ratio },
                {"identifier", id }
            });

        }

        public void CommitConfiguration()
        {
            // An unchanged choice leaves the project untouched; otherwise only the name is stored.
            if (originalSelected == lastSelected) return;
            mProject.MaskRatioName = lastSelected;
        }
    }
}
