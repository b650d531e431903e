/*
 * A simple dialog window, owned by the application's main window, that closes when its OK button
 * is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace MrOrbit21
{
	/// <summary>
	/// Interaction logic for CenteredMessageBox.xaml
	/// </summary>
	public partial class CenteredMessageBox : Window
	{
		public CenteredMessageBox()
		{
			// Having the main window as owner keeps this dialog above it and minimizes it along
			// with it.
			this.Owner = Application.Current.MainWindow;
			InitializeComponent();
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
