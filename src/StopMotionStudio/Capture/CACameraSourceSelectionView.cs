/*
 * Builds the list of capture sources the user can pick as the camera, and keeps that list current
 * as sources are added or removed. Each item's identifier is the source ID. Picking an item, or
 * one of the per-device buttons, posts "NotificationDidSelectCaptureSource" instead of switching
 * the camera directly. PrepareForCaptureSource must run after construction: it marks the active
 * source and fills the configuration panel from the stored controller. The observers registered in
 * the constructor stay attached until the control is unloaded.
 */
using Stop_Motion_Studio;
using Stop_Motion_Studio.UI.Configuration;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Capture.RemoteCamera;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Collections.Generic;

namespace StopMotionStudio.Capture
{
    internal class CACameraSourceSelectionView : CASelectionViewControl
    {
        public CACameraSourceSelectionView()
        {
            InitializeComponent();

            // Seeds the list from every source available at construction time, keyed by ID so that
            // later add and remove notifications and SetSelectedIdentifier can match items by that
            // string.
            var theItems = new List<CASelectionItem>();
            foreach(var captureSource in CACaptureSources.Instance.GetAvailableCaptureSources())
            {
                theItems.Add(new CASelectionItem(captureSource.GetID(), null, null, CALocalize.LocalizedString(captureSource.GetName())));
            }

            SetItems(theItems);

            Title = CALocalize.LocalizedString("Camera");
            Icon = CAIconProvider.CAIcon.CaptureSource;

            // The block reads the item's identifier back as a string, so it depends on every item
            // being created with a source ID.
            DidChangeBlock = (CASelectionItem item) =>
            {
                var theSource = CACaptureSources.Instance.GetCaptureSourceWithID((string)item.Identifier);
                CANotificationManager.PostNotification(this,
                    "NotificationDidSelectCaptureSource",
                    userInfo: new Dictionary<string, object>()
                {
                    { "CAPTURESOURCE", theSource.GetID() },
                });
            };

            // Both observers are removed in UserControl_Unloaded, which keeps them from acting on
            // a control that is no longer shown.
            CANotificationManager.RegisterObserver(this, "NOTIFICATION_CAPTURESOURCE_ADDED", NotificationCaptureSourceAdded);
            CANotificationManager.RegisterObserver(this, "NOTIFICATION_CAPTURESOURCE_REMOVED", NotificationCaptureSourceRemoved);
        }

        private CACameraController mCameraController;
        private CACaptureSource mCaptureSource;

        protected override void UserControl_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            base.UserControl_Unloaded(sender, e);
            CANotificationManager.UnregisterObserver(this);
        }

        protected override void RenderTextBlock(Microsoft.UI.Xaml.Controls.TextBlock textBlock, CASelectionItem item)
        {
            base.RenderTextBlock(textBlock, item);
            textBlock.Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["CASelectionViewItemFontSmallStyle"];

        }
        private async void NotificationCaptureSourceAdded(object sender, Dictionary<string, object> userData )
        {
            // The notification payload is read and the list is changed only inside the queued
            // action, on the main dispatcher queue.
            App.MainDispatcherQueue.TryEnqueue(() =>
            {
                // The payload must carry "source id", or the dictionary lookup throws.
                var id = (string)userData["source id"];
                var theSource = CACaptureSources.Instance.GetCaptureSourceWithID(id);
                var itemSelected = new CASelectionItem(theSource.GetID(), null, null, CALocalize.LocalizedString(theSource.GetName()));
                this.AddItem(itemSelected);
            });
        }

        private async void NotificationCaptureSourceRemoved(object sender, Dictionary<string, object> userData)
        {
            App.MainDispatcherQueue.TryEnqueue(() =>
            {
                var id = (string)userData["source id"];
                RemoveItem(id);
            });
        }

        /// <summary>
        /// If both arguments are non-null, the controller's source ID is applied second, so its
        /// selection wins.
        /// </summary>
        public void PrepareForCaptureSource(CACameraController cameraController, CACaptureSource captureSource)
        {
            mCaptureSource = captureSource;
            mCameraController = cameraController;
            if(mCaptureSource != null )
            {
                SetSelectedIdentifier(mCaptureSource.GetID());
            }
            if(mCameraController != null )
            {
                SetSelectedIdentifier(mCameraController.GetCaptureSourceID());
            }
            SetConfigButton();
            SetupCameraButtons();
        }

        /// <summary>
        /// Adds device-switch buttons only when the controller reports two or more cameras. With
        /// exactly two, index 0 is labelled "Rear" and index 1 "Front". With three or more, each
        /// button uses the device's localized name, or a numbered fallback for index i + 1 when the
        /// name is null. Each button's identifier is the device index that MiddleButtonSelected
        /// receives.
        /// </summary>
        private void SetupCameraButtons()
        {
            if (mCameraController == null)
            {
                return;
            }
            if(mCameraController.GetNumberOfCameras() < 2)
            {
                return;
            }
            for(int i = 0; i < mCameraController.GetNumberOfCameras(); i++)
            {

                if (mCameraController.GetNumberOfCameras() == 2)
                {
                    if (i == 0)
                    {
                        ConfigurationPanel.AddButton(CALocalize.LocalizedString("Rear"), i);
                    }
                    else
                    {
                        ConfigurationPanel.AddButton(CALocalize.LocalizedString("Front"), i);
                    }
                }
                else
                {
                    var cameraName = mCameraController.GetDeviceName(i);
                    if (cameraName != null)
                    {
                        cameraName = CALocalize.LocalizedString(cameraName);
                    }
                    else
                    {
                        cameraName = string.Format(CALocalize.LocalizedString("Camera %d"), i + 1);
                    }
                    ConfigurationPanel.AddButton(cameraName, i);
                }

                var currentDevice = mCameraController.GetCurrentDevice();
                ConfigurationPanel.MiddleButtonAction = (identifier) => { MiddleButtonSelected(identifier); };
            }
        }

        /// <summary>
        /// Posts the same notification as a list selection, but adds "DEVICE" so that a specific
        /// camera of the current source is chosen; the identifier must be a boxed int, as
        /// SetupCameraButtons supplies.
        /// </summary>
        public void MiddleButtonSelected(object identifier)
        {
            int didx = (int)identifier;
            var theCameraController = mCameraController;

            CANotificationManager.PostNotification(this,
                "NotificationDidSelectCaptureSource",
                userInfo: new Dictionary<string, object>()
                {
                    { "CAPTURESOURCE", theCameraController.GetCaptureSourceID() },
                    { "DEVICE", didx }
                });

        }

        /// <summary>
        /// Only CARemoteManualCamera controllers get a "Configure" left button, which opens that
        /// camera's own configuration.
        /// </summary>
        public void SetConfigButton()
        {
            if (mCameraController == null)
            {
                return;
            }
            if (mCameraController is CARemoteManualCamera)
            {
                ConfigurationPanel.SetLeftButton(CALocalize.LocalizedString("Configure"), CAConfigurationPanel.CAButtonStyle.CAButtonStyleRegular, (result) => {
                    ((CARemoteManualCamera)mCameraController).ShowConfiguration();
                });
            }
        }
    }
}
