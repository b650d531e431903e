/*
 * Shows and edits the observing site kept in the current user's registry and returns it through
 * public fields. m_MrOrbitRegistrySection must be set before the window loads: Grid_Loaded reads
 * SiteNum there to choose the site subkey, keeps that path in m_SiteSection and fills the boxes,
 * and buttonOK_Click later parses the boxes, writes that same subkey and sets m_bOKWasPressed.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace MrOrbit21 {
	/// <summary>
	/// Interaction logic for SiteEditor.xaml
	/// </summary>
	public partial class SiteEditor : Window {

		public string m_MrOrbitRegistrySection;
		public string m_SiteName;
		public bool m_bOKWasPressed;
		/// <summary>
		/// These hold magnitudes only; the sign is kept in m_WestEast and m_NorthSouth.
		/// </summary>
		public int m_LongitudeDeg;
		public int m_LatitudeDeg;
		public int m_ElevationFeet;
		public int m_TimeZoneHour;		// hour West of GMT
		public double m_LongitudeMin;
		public double m_LatitudeMin;
		public int m_WestEast;			// -1 West, +1 East
		public int m_NorthSouth;		// +1 North, -1 South

		string m_SiteSection;

		public SiteEditor() {
			InitializeComponent();
			Owner = Application.Current.MainWindow;
		}

		// Show the site the main window restored at start
		private void Grid_Loaded(object sender, RoutedEventArgs e) {
			double longitude, latitude;

			RegistryKey key = Registry.CurrentUser.CreateSubKey(m_MrOrbitRegistrySection);
			// A missing SiteNum gives 0, so section S reads S\site0, while SiteNum 2 reads
			// S\site2.
			m_SiteSection = $"{m_MrOrbitRegistrySection}\\site{(int)key.GetValue("SiteNum", 0)}";
			key.Close();
			key = Registry.CurrentUser.CreateSubKey(m_SiteSection);

			textBoxSiteName.Text = (string)key.GetValue("SiteName", "Las Cruces");
			// Angles are stored as text in signed decimal degrees, and the defaults are turned
			// into text so they go through the same parse.
			longitude = double.Parse((string)key.GetValue("Longitude", (-106.7666666667).ToString()));
			latitude = double.Parse((string)key.GetValue("Latitude", (32.3166666667).ToString()));
			textBoxElevationFeet.Text = ((int)key.GetValue("ElevationFeet", 3992)).ToString();
			textBoxTimeZoneHour.Text = ((int)key.GetValue("TimeZoneHour", 6)).ToString();
			key.Close();

			textBoxLongitudeDeg.Text = ((int)Math.Abs(longitude)).ToString();
			// Example: -106.7666666667 shows 106 degrees and 0.7666666667 × 60 = 46.000000002
			// minutes, rounded to 46, with West checked.
			textBoxLongitudeMin.Text = Math.Round((Math.Abs(longitude) - (int)Math.Abs(longitude)) * 60.0, 4).ToString();
			radioButtonWest.IsChecked = longitude < 0.0;
			radioButtonEast.IsChecked = longitude >= 0.0;

			textBoxLatitudeDeg.Text = ((int)Math.Abs(latitude)).ToString();
			textBoxLatitudeMin.Text = Math.Round((Math.Abs(latitude) - (int)Math.Abs(latitude)) * 60.0, 4).ToString();
			radioButtonNorth.IsChecked = latitude >= 0.0;
			radioButtonSouth.IsChecked = latitude < 0.0;
		}

		// Keep the new site and save it for the next start
		private void buttonOK_Click(object sender, RoutedEventArgs e) {
			string bad = null;

			// Only the first field that fails is reported; fields parsed before it keep their new
			// values, but nothing is saved and the window stays open.
			if (!int.TryParse(textBoxLongitudeDeg.Text, out m_LongitudeDeg)) {
				bad = "Longitude degrees";
			}
			else if (!double.TryParse(textBoxLongitudeMin.Text, out m_LongitudeMin)) {
				bad = "Longitude minutes";
			}
			else if (!int.TryParse(textBoxLatitudeDeg.Text, out m_LatitudeDeg)) {
				bad = "Latitude degrees";
			}
			else if (!double.TryParse(textBoxLatitudeMin.Text, out m_LatitudeMin)) {
				bad = "Latitude minutes";
			}
			else if (!int.TryParse(textBoxElevationFeet.Text, out m_ElevationFeet)) {
				bad = "Elevation";
			}
			else if (!int.TryParse(textBoxTimeZoneHour.Text, out m_TimeZoneHour)) {
				bad = "Time zone";
			}
			if (bad != null) {
				MainWindow.MyMessageBox(bad + " is not a number", "Message");
				return;
			}

			m_SiteName = textBoxSiteName.Text;
			m_WestEast = radioButtonWest.IsChecked == true ? -1 : 1;
			m_NorthSouth = radioButtonSouth.IsChecked == true ? -1 : 1;

			RegistryKey key = Registry.CurrentUser.CreateSubKey(m_SiteSection);
			key.SetValue("SiteName", m_SiteName);
			// Example: 106 degrees 46 minutes West gives (106 + 46/60) × -1 = -106.7666…, which
			// Grid_Loaded splits again on the next load.
			key.SetValue("Longitude", ((m_LongitudeDeg + m_LongitudeMin / 60.0) * m_WestEast).ToString());
			key.SetValue("Latitude", ((m_LatitudeDeg + m_LatitudeMin / 60.0) * m_NorthSouth).ToString());
			key.SetValue("ElevationFeet", m_ElevationFeet);
			key.SetValue("TimeZoneHour", m_TimeZoneHour);
			key.Close();

			m_bOKWasPressed = true;
			Close();
		}
	}
}
