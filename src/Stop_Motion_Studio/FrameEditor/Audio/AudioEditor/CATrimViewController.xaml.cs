/*
 * Wraps the trim view in a configuration panel with Trim and Fade buttons, feeds it waveform data
 * read from an audio file, and relays its trim callbacks to whoever sets TrimListener.
 */
using Stop_Motion_Studio.UI.Configuration;
using Stop_Motion_Studio.Util;
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Threading.Tasks;
using Windows.Storage;
namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor {
	[WinRT.GeneratedBindableCustomProperty]
	public sealed partial class CATrimViewController
		:
		UserControl, ICAConfigurationControl
	{
		/// <summary>
		/// Receives the playhead followed by five further values, exactly as the trim view reports
		/// them.
		/// </summary>
		public Action<int, int, int, int, int, int> TrimListener;

		CAConfigurationPanel ConfigurationPanel => ConfigurationPanelInternal;
		public CAIconProvider.CAIcon GetIcon() => CAIconProvider.CAIcon.Cut;
		public string GetTitle() => "Trim";
		public CATrimViewController()
		{
			this.InitializeComponent();
		}

		public async Task PrepareAudioAsync(StorageFile audioFile) {
			var waveF = new CAWaveformGenerator();

			var data = await waveF.GetFromWaveAudioFileAsync(audioFile, 1000, 0);
			TrimView.PrepareAudio(data);
		}

		public void Prepare(int begin, int end, int duration, int fadeIn, int fadeOut)
		{

			ConfigurationPanel.AddButton(CALocalize.LocalizedString("Trim"), 0);
			ConfigurationPanel.AddButton(CALocalize.LocalizedString("Fade"), 1);
			// Identifier 0 selects trim mode, and any other identifier selects fade mode.
			ConfigurationPanel.MiddleButtonAction = (identifier) => {
				if ((int)identifier == 0)
				{
					TrimView.SetTrimmMode();
				}
				else
				{
					TrimView.SetFadeMode();
				}
			};
			ConfigurationPanel.SelectButtonWithIdentifier(0);


			TrimView.Prepare(begin, end, duration, fadeIn, fadeOut);

			// Forwarding through this wrapper means TrimListener can be assigned or replaced after
			// Prepare and still receive callbacks.
			TrimView.TrimListener = (playhead, a, b, c, d, e) =>
			{
				TrimListener?.Invoke(playhead, a, b, c, d, e);
			};
			// Prepare always leaves the view in trim mode, which matches the button selected
			// above.
			TrimView.SetTrimmMode();
		}

		public void SetPlayheadToTimeIndex(int timeIndex) {
			TrimView.SetPlayheadToTimeIndex(timeIndex);
		}

	}
}
