/*
 * Drives the chroma-key controls: Off, Green and Blue buttons choose the key colour, and a slider
 * from -10 to +10 sets the capture source's threshold sensitivity. The slider value v maps to the
 * threshold as min(1.0, 0.1 + (v + 10) × 0.05), and the current threshold t maps back as (t − 0.1)
 * × 20 − 10. After a colour button is picked, the optional listener is awaited while the control
 * is disabled. The slider is then enabled or disabled from the capture source's actual state, and
 * either the slider or the help text is shown.
 */
using System;
using System.Collections.Generic;
using Windows.UI;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Stop_Motion_Studio.UI;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using System.Linq;
using Windows.UI.Composition;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI.Xaml.Automation;
using Microsoft.Graphics.DirectX;
using calvirix.stopmotionstudio.project;
using StopMotionStudio.Configuration;
using System.Threading.Tasks;
using StopMotionStudio.Util;

namespace StopMotionStudio.Capture
{
    public sealed partial class CAChromaKeySensitivityView : CASliderSelectionViewControl
    {
        /// <summary>
        /// Awaited after each colour-button choice and passed whether chroma keying is now on.
        /// </summary>
        public interface CAChromaKeySensitivityViewListener
        {
            Task DidEnableChromaKeying(bool enabled);
        }

        private CACaptureChromaKeyDelegate? mCaptureSource = null;
        private CAChromaKeySensitivityViewListener? mChromaKeySensitivityViewListener = null;

        public CAChromaKeySensitivityView()
        {
            InitializeComponent();

            Title = StopMotionStudio.Util.CALocalize.Localize("Sensitivity");
            Info = StopMotionStudio.Util.CALocalize.Localize("Select a color to enable green screen filter.");
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.ChromaKeying;
        }

        public void PrepareForCaptureSource(CACaptureChromaKeyDelegate captureSource)
        {
            // Init slider
            this.mCaptureSource = captureSource;
            var max = 10.0f;
            var min = -10.0f;
            var value = 0.0f;
            var stepValue = this.GetStepValue(max - min);

            this.mMinimumValue = min;
            this.mMaximumValue = max;
            this.mStepValue = stepValue;
            this.mValue = value;
            this.mIsContinous = true;

            // Builds one label per step, including both ends; with a step of 2 there are 11
            // labels: -10, -8 … 0, +2 … +10. The cast truncates toward zero, so a value of -9.5 is
            // labelled "-9". Zero and negative values get no sign prefix, and positive values get
            // "+".
            var numSteps = (int)((max - min) / stepValue);
            var items = new List<CASelectionItem>();
            for (int i = 0; i <= numSteps; i++)
            {
                var item = new CASelectionItem(i);
                int v = (int)(min + (i * stepValue));
                if (v <= 0)
                {
                    item.SetName(string.Format("{0}", v));
                }
                else
                {
                    item.SetName(string.Format("+{0}", v));
                }
                items.Add(item);
            }
            SetSelectionItems(items);


            // Inverse of the change handler below: a threshold of 0.6 gives 0, and 0.1 gives -10.
            // The upper cap means a stored 1.0 appears as +8, not +10.
            double sensitivity = this.mCaptureSource.GetThresholdSensitivity() - 0.1;
            sensitivity *= 20.0;
            sensitivity -= 10.0;
            mValue = sensitivity;
            SetSelectedIdentifier(mValue);

            // Setup button view
            ConfigurationPanel.AddButton(CALocalize.Localize("Off"), 0);
            // Identifiers 0, 1 and 2 match the cases in MiddleButtonSelected.
            ConfigurationPanel.AddButton(CALocalize.Localize("Green"), 1);
            ConfigurationPanel.AddButton(CALocalize.Localize("Blue"), 2);
            ConfigurationPanel.MiddleButtonAction = new Action<object>((object identifier) =>
            {
                this.MiddleButtonSelected(identifier);
            });

            // Get current selection
            Color currentColor = this.mCaptureSource.GetColorToReplace();
            if (this.mCaptureSource.IsChromaKeyEnabled())
            {
                // Green is recognised only by the exact value that MiddleButtonSelected sets,
                // alpha 0 included; any other colour while enabled selects Blue.
                if (currentColor == Color.FromArgb(0, 0, 255, 0))
                {
                    ConfigurationPanel.SelectButtonWithIdentifier(1);
                }
                else
                {
                    ConfigurationPanel.SelectButtonWithIdentifier(2);
                }
            }
            else
            {
                ConfigurationPanel.SelectButtonWithIdentifier(0);
                // When keying is off, the slider starts disabled, just as MiddleButtonSelected
                // leaves it after Off.
                SetEnabled(false);
            }


            // Setup change listener
            DidChangeBlock = (double value) =>
            {
                // Example: a slider value of 0 becomes 10 × 0.05 = 0.5, plus 0.1 gives 0.6. A
                // value of +10 becomes 1.1 and is capped at 1.0.
                value += 10.0;
                value *= 0.05;
                double sensitivity = Math.Min(1.0, (0.1 + value));
                this.mCaptureSource.SetThresholdSensitivity(sensitivity);
            };


            ShowHelpText();
        }

        private void ShowHelpText()
        {
            // The choice follows the capture source's state, not the last button tapped.
            if (mCaptureSource.IsChromaKeyEnabled())
            {
                // Hide help
                isSliderShown = Visibility.Visible;
                isInfoShown = Visibility.Collapsed;
            }
            else
            {
                // Hide slider
                isSliderShown = Visibility.Collapsed;
                isInfoShown = Visibility.Visible;
            }
        }

        /// <summary>
        /// Identifiers are unboxed as ints; a value outside 0 to 2 changes no setting but still
        /// notifies the listener and refreshes the view.
        /// </summary>
        public async void MiddleButtonSelected(object identifier)
        {
            int selectedTag = (int)identifier;
            switch (selectedTag)
            {
                case 0: // off
                    mCaptureSource.SetChromaKeyEnabled(false);
                    break;

                case 1: // green
                    mCaptureSource.SetChromaKeyEnabled(true);
                    mCaptureSource.SetColorToReplace(Color.FromArgb(0, 0, 255, 0));
                    break;

                case 2: // blue
                    mCaptureSource.SetChromaKeyEnabled(true);
                    mCaptureSource.SetColorToReplace(Color.FromArgb(0, 0, 0, 255));
                    break;
            }

            if (mChromaKeySensitivityViewListener != null)
            {
                // The control is disabled while the listener runs, so further taps cannot start
                // another change before it finishes.
                IsEnabled = false;
                await mChromaKeySensitivityViewListener.DidEnableChromaKeying(mCaptureSource.IsChromaKeyEnabled());
                IsEnabled = true;
            }

            // Read from the capture source after the listener returns, so the slider reflects the
            // resulting state.
            SetEnabled(mCaptureSource.IsChromaKeyEnabled());


            ShowHelpText();
        }

        public void SetChromaKeySensitivityViewListener(CAChromaKeySensitivityViewListener listener)
        {
            this.mChromaKeySensitivityViewListener = listener;
        }
    }
}
