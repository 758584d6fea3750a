using Microsoft.UI.Xaml.Media.Imaging;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;
using System.Collections.Generic;
using calvirix.stopmotionstudio.project;
using Windows.Graphics.Imaging;
using Windows.UI;

namespace Stop_Motion_Studio.FrameEditor.ProjectSettings
{
    /// <summary>
    /// Binds the filter picker to a project: changes are previewed by notification and written back
    /// only on commit.
    /// </summary>
    internal class CAProjectMovieEffectSelectionView
        : CAMovieEffectSelectionViewController,
            ICAConfigurationControl,
            ICAConfigurationCancelable
    {
        private string? _lastIdentifier;
        private CAProject _project;

        public CAProjectMovieEffectSelectionView()
            : base() { }

        public void PrepareForProject(CAProject project, SoftwareBitmap image)
        {
            _project = project;
            PrepareControl(image);

            // PrepareControl may still be awaiting its resize, so SetFilter keeps the selection
            // until the items exist.
            _lastIdentifier = _project.Filter;
            SetFilter(_lastIdentifier);

            SetAction(filter =>
            {
                _lastIdentifier = filter;
                CANotificationManager.PostNotification(
                    this,
                    "NotificationDidChangeFilter",
                    new Dictionary<string, object?> { ["effect"] = _lastIdentifier }
                );
            });
        }

        /// <summary>
        /// Posting a payload without an effect tells listeners to drop the preview filter and go
        /// back to the project's; the project itself was never changed.
        /// </summary>
        public new void CancelConfiguration()
        {
            CANotificationManager.PostNotification(
                this,
                "NotificationDidChangeFilter",
                new Dictionary<string, object>()
            );
        }

        public new void CommitConfiguration()
        {
            // This is the only place the project's filter is written.
            _project.Filter = _lastIdentifier;
        }
    }
}
