/*
 * Modal dialog for two display preferences: the caller sets the public fields, the panel's load
 * handler copies them onto radio buttons, and OK writes the choices back and returns true from
 * ShowDialog.
 */
using System.Windows;

namespace MrOrbit21 {
	/// <summary>
	/// Interaction logic for Preferences.xaml
	/// </summary>
	public partial class Preferences : Window {

		public bool m_bPrefAzDecimal;		// true: azimuth in degrees, false: compass points
		public int m_PrefGoingRadio;		// 0: compass points, 1: degrees, 2: arrow

		public Preferences() {
			InitializeComponent();
			Owner = Application.Current.MainWindow;
		}

		/// <summary>
		/// Values outside 0 to 2 leave every going button unchecked.
		/// </summary>
		private void StackPanel_Loaded(object sender, RoutedEventArgs e) {
			radioButtonAzDegrees.IsChecked = m_bPrefAzDecimal;
			radioButtonAzCompass.IsChecked = !m_bPrefAzDecimal;
			radioButtonGoingCompass.IsChecked = m_PrefGoingRadio == 0;
			radioButtonGoingDegrees.IsChecked = m_PrefGoingRadio == 1;
			radioButtonGoingArrow.IsChecked = m_PrefGoingRadio == 2;
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e) {
			m_bPrefAzDecimal = radioButtonAzDegrees.IsChecked == true;
			if (radioButtonGoingDegrees.IsChecked == true) {
				m_PrefGoingRadio = 1;
			}
			else if (radioButtonGoingArrow.IsChecked == true) {
				m_PrefGoingRadio = 2;
			}
			else {
				// Compass is the fallback, including when no going button is checked.
				m_PrefGoingRadio = 0;
			}
			// This closes a dialog opened with ShowDialog.
			DialogResult = true;
		}
	}
}
