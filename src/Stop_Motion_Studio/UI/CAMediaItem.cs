/*
 * Holds one media entry for data binding: a name, enabled flag and thumbnail that raise
 * PropertyChanged when set, plus file path, MIME type and extension fields.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Stop_Motion_Studio.UI
{
	public class CAMediaItem : INotifyPropertyChanged
	{
		string _name;
		/// <summary>
		/// Items start enabled until Enabled is set to false.
		/// </summary>
		bool _isEnabled = true;
		ImageSource _thumbImage;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}
		public bool Enabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
				OnPropertyChanged("Enabled");
			}
		}
		/// <summary>
		/// File, MimeType and Extension raise no change notification, so bound views only see
		/// values set before binding.
		/// </summary>
		public string File { get; set; }
		public string MimeType { get; set; }
		public string Extension { get; set; }
		public ImageSource ThumbImage
		{
			get
			{
				return _thumbImage;
			}
			set
			{
				_thumbImage = value;
				OnPropertyChanged("ThumbImage");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
