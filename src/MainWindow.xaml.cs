using Microsoft.UI.Xaml;

/// <summary>
/// The main window. Its content is the root frame, which starts on the main page.
/// </summary>
public sealed partial class MainWindow : Window
{
	public MainWindow()
	{
		this.InitializeComponent();
		RootFrame.Navigate(typeof(StopMotionStudio.MainPage));
	}
}
