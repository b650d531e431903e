/*
 * A WPF main window that reads satellite orbital elements, computes the passes visible from one
 * observing site, and prints them as fixed-width text in `richTextBoxResults`. Settings live under
 * one current-user registry key: `Grid_Loaded` restores them, and `Window_Closing` and the button
 * handlers write them back. `readSatDat` fills `m_SatArray`/`m_nSats`, either from a file of
 * three-line records or from a single stored element set whose path text starts with "TLE".
 * `displaySiteInfo` copies the site into static fields of `CSatellite`, so it must run before any
 * prediction. `m_WhatsUp` records what the text box currently shows, and the double-click handler
 * uses it to decide how to parse the clicked line. Long loops call `DoEvents`, so a second click
 * on the same button reaches the handler again and sets `m_bAbort`, which the running loop checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using System.Windows.Media.Effects;

namespace MrOrbit21 {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {

		/// <summary>
		/// Set by each handler that rewrites the results box; the double-click handler reads it to
		/// choose how to parse the clicked line, and ignores clicks in any other mode.
		/// </summary>
		enum WhatIsDisplayed { Nothing, Predictions, SatData, SinglePass, HelpInfo };

		/// <summary>
		/// When false, `buttonShowSats_Click` lists the current `m_SatArray` without reading the
		/// file again; the double-click handler clears it briefly so the list shows only the chosen
		/// satellite.
		/// </summary>
		bool m_bRead;
		/// <summary>
		/// Lets the Make Predictions button act as Abort: a second click while this is true only
		/// sets `m_bAbort`.
		/// </summary>
		bool m_bMakingPredictions;
		bool m_bShowingSats;
		/// <summary>
		/// Set by the re-entered button handler and polled after each `DoEvents` in the long loops;
		/// the loop owner clears it once it stops.
		/// </summary>
		bool m_bAbort;
		bool m_bPrefAzDecimal;
		String m_SiteName;
		String m_SatDatFilename;
		String m_PredictionsFilename;
		double m_Longitude;				// degrees
		double m_Latitude;
		int m_ElevationFeet;
		int m_TimeZoneHour;				// hour West of GMT
		/// <summary>
		/// Count of usable entries in `m_SatArray`; after a double-click on the satellite list it
		/// becomes 1 while the array keeps its old length.
		/// </summary>
		int m_nSats;
		/// <summary>
		/// Prediction time filter: 0 means all day, bit 1 means morning, bit 2 means afternoon, so
		/// 3 means both halves.
		/// </summary>
		int m_iOpt;
		/// <summary>
		/// Whole degrees from the combo box; each prediction run converts it to radians for
		/// `CSatellite`.
		/// </summary>
		int m_minElevation;
		/// <summary>
		/// 1 prints the heading in degrees, 2 prints an arrow for the direction of motion, and any
		/// other value prints a compass point.
		/// </summary>
		int m_PrefGoingRadio;
		string m_MrOrbitRegistrySection;

		CSatellite[] m_SatArray;
		WhatIsDisplayed m_WhatsUp;

		public MainWindow() {
			InitializeComponent();
			// Sends `Trace` output to the default listener, which writes to the debugger output.
			System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.DefaultTraceListener());

			// Provisional value only, because `Grid_Loaded` overwrites it from the registry.
			m_iOpt = 2;
			m_bRead = true;
			m_bMakingPredictions = false;
			m_bShowingSats = false;
			m_MrOrbitRegistrySection = @"Software\Jordan's Programs\MrOrbit21";
			m_MrOrbitRegistrySection = @"Software\Casey's Programs\MrOrbit21";
		}

		/// <summary>
		/// Runs once at startup: it restores window geometry and options, shows the monthly
		/// reminder, and loads the site. It calls `displaySiteInfo`, which the prediction code
		/// depends on.
		/// </summary>
		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			int dat, top, left;
			int year;
			int jd, jdprev;
			RegistryKey key;
			string siteSection;

			// `CreateSubKey` opens the key, or creates it on first run so that every `GetValue`
			// falls back to its default.
			key = Registry.CurrentUser.CreateSubKey(m_MrOrbitRegistrySection);

			//----------------------------------------------------------
			// Restore window position to where user left it
			//----------------------------------------------------------
			dat = (int)key.GetValue("WindowPosition", 0);
			// Position is packed as Top*65536 + Left by `Window_Closing`; for example, Top 100 and
			// Left 200 are stored as 6553800 and unpacked here into 100 and 200.
			Top = top = dat / 65536;
			Left = left = dat - top * 65536;

			// In case it goes off the screen
			if (Top < 0 || Top > SystemParameters.PrimaryScreenHeight - 200.0) {
				// Resets the window to the screen edge if the saved position would leave less than
				// 200 pixels of it visible on the primary screen.
				Top = 0;
			}

			if (Left < 0 || Left > SystemParameters.PrimaryScreenWidth - 200.0) {
				Left = 0;
			}

			//----------------------------------------------------------
			// Restore window size to where user left it
			//----------------------------------------------------------
			dat = (int)key.GetValue("WindowSize", 47055597);
			// Size uses the same packing as position, with Height in the upper part and Width in
			// the remainder.
			Height = top = dat / 65536;
			Width = left = dat - top * 65536;


			//----------------------------------------------------------
			// Print a reminder of how to use Details window
			//----------------------------------------------------------
			// Get today's date
			year = DateTime.Now.Date.Year;
			// Day numbers are compared as Julian days so the 30-day gap is correct across month
			// and year boundaries.
			jd = CSatellite.JulianDay(year, DateTime.Now.Date.Month, DateTime.Now.Date.Day);
			jdprev = (int)key.GetValue("Reminder", 0);
			// The stored default of 0 makes the reminder appear on first run; the double-click
			// handler also refreshes the stored day when the user opens a pass.
			if (jd - jdprev > 30) {

				MyMessageBox("You can see the position of a satellite every 10 seconds it is above the horizon by " +
							 "double-clicking on a prediction line.", "Reminder");
				key.SetValue("Reminder", jd);
			}

			//----------------------------------------------------------
			// Restore satellite dat / tle file
			//----------------------------------------------------------
			m_SatDatFilename = (string)key.GetValue("SatDatFilename", @"c:\satdat.txt");
			// This text box doubles as a mode switch: text beginning with "TLE" makes `readSatDat`
			// use the single element set kept in the registry.
			textBoxSatDat.Text = m_SatDatFilename;

			//----------------------------------------------------------
			// Restore predictions output filename
			//----------------------------------------------------------
			m_PredictionsFilename = (string)key.GetValue("PredictionsFilename", @"c:\predictions.txt");
			textBoxPredictionsFilename.Text = m_PredictionsFilename;

			//iOpt = 0, show all day
			//iOpt = 1, show only 0:00 - 11:59 am, local time morning passages
			//iOpt = 2, show only 12:00 - 23:59 pm, local time afternoon passes
			//iOpt = 3, show both
			dat = (int)key.GetValue("AmPmAll", 2);
			// A stored value of 0 or below means "all day", with the AM/PM boxes kept as magnitude
			// bits; for example, -3 restores all day with both boxes checked but hidden.
			// `Window_Closing` writes that form.
			if (dat <= 0) {
				dat = -dat;
				m_iOpt = 0;
				checkBoxAM.Visibility = Visibility.Hidden;
				checkBoxPM.Visibility = Visibility.Hidden;
			}
			else {
				m_iOpt = dat;
			}
			checkBoxAllDay.IsChecked = (m_iOpt == 0);
			// Bit 1 restores the morning box and bit 2 restores the afternoon box, so a positive 3
			// checks both.
			checkBoxAM.IsChecked = ((dat & 1) > 0);
			checkBoxPM.IsChecked = ((dat & 2) > 0);

			//----------------------------------------------------------
			// Restore user set minimum elevation for predictions
			//----------------------------------------------------------
			// Set list of possible values in combo box
			this.comboBoxMinElevation.Items.Add("20°");
			// Every entry is two digits followed by the degree sign, which
			// `comboBoxMinElevation_SelectionChanged` relies on when it strips index 2.
			this.comboBoxMinElevation.Items.Add("25°");
			this.comboBoxMinElevation.Items.Add("30°");
			this.comboBoxMinElevation.Items.Add("35°");
			this.comboBoxMinElevation.Items.Add("40°");
			this.comboBoxMinElevation.Items.Add("45°");
			this.comboBoxMinElevation.Items.Add("50°");
			this.comboBoxMinElevation.Items.Add("55°");
			this.comboBoxMinElevation.Items.Add("60°");
			this.comboBoxMinElevation.Items.Add("65°");
			// Get user set minimum elevation
			m_minElevation = (int)key.GetValue("MinElevation", 20);
			// Setting `Text` to a value that is not in the list (for example 22) leaves
			// `m_minElevation` at the stored number without selecting any entry.
			comboBoxMinElevation.Text = m_minElevation.ToString() + "°";


			//----------------------------------------------------------
			// Restore prediction output preferences
			//----------------------------------------------------------
			m_bPrefAzDecimal = ((int)key.GetValue("PrefAzDecimal", 1)) > 0;
			// Preferences are stored as integers; `PrefAzDecimal` is 1 or 0 as written by
			// `buttonPreferences_Click`.
			m_PrefGoingRadio = (int)key.GetValue("PrefGoingRadio", 1);

			//----------------------------------------------------------
			// Restore site data
			//----------------------------------------------------------
			dat = (int)key.GetValue("SiteNum", 0);	// number zero always exists
			// Each site has its own subkey named site0, site1 and so on, and `SiteNum` picks which
			// one is loaded.
			siteSection = $"{m_MrOrbitRegistrySection}\\site{dat}";
			key = Registry.CurrentUser.CreateSubKey(siteSection);

			m_SiteName = (string)key.GetValue("SiteName", "Las Cruces");
			// Coordinates are stored as strings and parsed with the current culture, so they must
			// have been written with the same decimal separator.
			m_Longitude = double.Parse((string)key.GetValue("Longitude", (-106.7666666667).ToString()));
			m_Latitude = double.Parse((string)key.GetValue("Latitude", (32.3166666667).ToString()));
			m_ElevationFeet = (int)key.GetValue("ElevationFeet", 3992);
			m_TimeZoneHour = (int)key.GetValue("TimeZoneHour", 6);

			// Must run before any prediction, because it pushes the site values into
			// `CSatellite`'s static fields.
			displaySiteInfo();

			//----------------------------------------------------------
			// Restore start and stop times for predictions
			//----------------------------------------------------------
			datePickerStop.SelectedDate = DateTime.Now.Date;
			// Both pickers start at today, so one click of Make Predictions covers a single day.
			datePickerStart.SelectedDate = DateTime.Now.Date;
		}

		//----------------------------------------------------------
		// Replaces regular MessageBox.Show with a custom one that
		// comes up in StartupLocation CenterOwner
		//----------------------------------------------------------
		public static void MyMessageBox(string message, string title = "Message") {

			// Shown modally, so the calling handler waits until the box is dismissed.
			CenteredMessageBox messageBox = new CenteredMessageBox();
			messageBox.Title = title;
			messageBox.textBlockMessage.Text = message;
			messageBox.ShowDialog();
		}

		//------------------------------------------------------------
		// Display site information at top of window
		//------------------------------------------------------------
		void displaySiteInfo() {
			// Builds a six-line summary for `textBoxSiteData`, with degrees and rounded minutes
			// for each coordinate.
			StringBuilder t = new StringBuilder(1024, 1024);
			double temp;
			int ihr, min;

			t.Append(m_SiteName);

			temp = Math.Abs(m_Longitude);
			ihr = (int)temp;
			// Minutes are rounded to nearest; for example, 106.7667 gives 106 degrees and
			// (0.7667*60 + 0.5) = 46 minutes.
			min = (int)((temp - ihr) * 60.0 + 0.5);

			// The sign of the sine picks the hemisphere, which for values in -180..180 matches the
			// sign of the longitude (negative means West).
			if (Math.Sin(m_Longitude / 57.29577951308232) < 0.0) {
				t.AppendFormat("\n{0}  {1}  West Longitude", ihr, min);
			}
			else {
				t.AppendFormat("\n{0}  {1}  East Longitude", ihr, min);
			}
			temp = Math.Abs(m_Latitude);
			ihr = (int)temp;
			min = (int)((temp - ihr) * 60.0 + 0.5);
			if (Math.Sin(m_Latitude / 57.29577951308232) < 0.0) {
				t.AppendFormat("\n{0}  {1}  South Latitude", ihr, min);
			}
			else {
				t.AppendFormat("\n{0}  {1}  North Latitude", ihr, min);
			}

			t.AppendFormat("\n{0} feet elevation", m_ElevationFeet);

			// Positive hours are west of GMT, following the convention of `m_TimeZoneHour`.
			if (m_TimeZoneHour > 0) {
				t.AppendFormat("\nTimezone is {0} hours west of GMT", m_TimeZoneHour);
			}
			else if (m_TimeZoneHour == 0) {
				t.Append("\nTimezone is GMT");
			}
			else {
				t.AppendFormat("\nTimezone is {0} hours east of GMT", -m_TimeZoneHour);
			}

			textBoxSiteData.Text = t.ToString();

			// Hands the site to `CSatellite` with angles in radians (57.2958 degrees per radian);
			// every later position calculation uses these static values.
			CSatellite.m_SiteLatitude = m_Latitude / 57.29577951308232;
			CSatellite.m_SiteLongitude = m_Longitude / 57.29577951308232;
			CSatellite.m_SiteTimeZoneHour = m_TimeZoneHour;
			CSatellite.m_SiteElevationFeet = m_ElevationFeet;

		}

		//------------------------------------------------------------
		// User press change site
		//------------------------------------------------------------
		private void buttonChangeSite_Click(object sender, RoutedEventArgs e) {
			SiteEditor se = new SiteEditor();
			se.m_MrOrbitRegistrySection = m_MrOrbitRegistrySection;
			// The editor is modal; its fields are read only when it reports OK. Longitude and
			// latitude are rebuilt from degrees and minutes, then signed by the editor's direction
			// factor.
			se.ShowDialog();
			if (se.m_bOKWasPressed) {
				m_SiteName = se.m_SiteName;

				m_Longitude = se.m_LongitudeDeg + se.m_LongitudeMin / 60.0;
				m_Longitude *= se.m_WestEast;

				m_Latitude = se.m_LatitudeDeg + se.m_LatitudeMin / 60.0;
				m_Latitude *= se.m_NorthSouth;

				m_ElevationFeet = se.m_ElevationFeet;
				m_TimeZoneHour = se.m_TimeZoneHour;
				displaySiteInfo();
			}
		}



		//------------------------------------------------------------
		// Download satellite dat file from Internet
		//------------------------------------------------------------
		private void buttonBrowseSatDat_Click(object sender, RoutedEventArgs e) {
			// Opens the download dialog pre-filled from the registry, then saves the user's
			// choices back when OK is pressed.
			string temp;

			// Registry configuration
			RegistryKey key = Registry.CurrentUser.CreateSubKey(m_MrOrbitRegistrySection);

			// Create WebData window and get it ready
			WebData wd = new WebData();
			wd.textBoxSatDat.Text = textBoxSatDat.Text;
			wd.m_OtherURL = (string)key.GetValue("OtherURL", @"https://www.celestrak.com/NORAD/elements/starlink.txt");
			wd.textBoxTLE.Text = (string)key.GetValue("TLE", @" ");
			temp = (string)key.GetValue("SatDatFolder", @"C:\");
			// Normalises the stored folder: an empty value becomes `C:\`, and a trailing backslash
			// is added so that file names can be appended directly.
			if (temp.Length == 0) {
				temp = @"C:\";
			}
			if (temp[temp.Length - 1] != '\\') {
				temp = temp + @"\";
			}
			wd.textBoxSatDatFolder.Text = temp;

			// Show WebData window modal
			wd.ShowDialog();

			// If user pressed OK
			if (wd.m_bOKWasPressed) {
				key.SetValue("SatDatFolder", wd.textBoxSatDatFolder.Text);
				key.SetValue("OtherURL", wd.textBoxOther.Text);
				textBoxSatDat.Text = wd.textBoxSatDat.Text;
				key.SetValue("SatDatFilename", textBoxSatDat.Text);
				// The single element set is saved only when the chosen input is the TLE mode, so
				// file mode leaves any earlier stored set unchanged.
				if (wd.textBoxSatDat.Text.StartsWith("TLE")) {
					key.SetValue("TLE", wd.textBoxTLE.Text);
				}
				// Refreshes the satellite list if it is on screen, so it reflects the newly chosen
				// file.
				if (m_WhatsUp == WhatIsDisplayed.SatData) {
					buttonShowSats_Click(null, null);
				}
			}
		}

		// Button to select filename for prediction output. Does not create the
		// file in this function - that's done elsewhere when user presses 
		// Save to file button
		private void buttonBrowseOutputFilename_Click(object sender, RoutedEventArgs e) {
			// Picks only a name; the file is written by `buttonSaveToFile_Click`.
			string temp;
			int i;
			RegistryKey key = Registry.CurrentUser.CreateSubKey(m_MrOrbitRegistrySection);


			// See if there is a user selected folder we can start with
			temp = textBoxPredictionsFilename.Text;
			i = temp.LastIndexOf('\\');
			// Starts the dialog in the folder of the current output name, then in the folder of
			// the input file, then at `c:\`; a path whose only backslash is at index 0 counts as
			// having no folder.
			if (i > 0) {
				temp = temp.Remove(i + 1);
			}
			else {
				// There is no user selected folder for output, try the path of the Satellite data dat file
				temp = textBoxSatDat.Text;
				i = temp.LastIndexOf('\\');
				if (i > 0) {
					temp = temp.Remove(i + 1);
				}
				// No user selected data file, start in c drive
				else {
					temp = @"c:\";
				}
			}

			// Show save file dialog
			System.Windows.Forms.SaveFileDialog saveFile = new System.Windows.Forms.SaveFileDialog();
			saveFile.Title = "Save data file";
			saveFile.Filter = "Text files (*.txt)|*.txt|Dat files (*.dat)|*.dat|All files (*.*)|*.*";
			saveFile.DefaultExt = ".txt";
			saveFile.InitialDirectory = temp;
			// `buttonSaveToFile_Click` asks about overwriting at save time, so the dialog does not
			// ask here.
			saveFile.OverwritePrompt = false;	// Do my own "overwrite prompt" later

			// If user obeyed
			if (saveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) {

				// Show selected filename to user
				textBoxPredictionsFilename.Text = saveFile.FileName;

				// Save selected path in registry configuration
				key.SetValue("PredictionsFilename", saveFile.FileName);
			}

		}

		// Button to copy predictions to output folder as separate text file
		private void buttonSaveToFile_Click(object sender, RoutedEventArgs e) {
			// Writes the plain text of the whole results box, so whatever is displayed
			// (predictions, satellite list or pass details) is saved as it looks.
			TextRange tr;


			// Can't save what's not there
			if (richTextBoxResults.Document.Blocks.Count < 5) {
				// Fewer than five blocks is treated as a box holding no real output.
				MyMessageBox("There is nothing to save.", "Message");
				return;
			}

			// Check cannot be blank
			if (textBoxPredictionsFilename.Text.Length < 3) {
				// A name shorter than three characters is rejected as missing.
				MyMessageBox("Missing File Name", "Message");
				return;
			}

			// Check user wants to overwrite
			if (File.Exists(textBoxPredictionsFilename.Text)) {
				if (MessageBox.Show("File exists, overwrite?", "File exist", MessageBoxButton.YesNo) == MessageBoxResult.No) {
					return;
				}
			}

			// Write out tab delimited columns (tsv)
			tr = new TextRange(richTextBoxResults.Document.ContentStart, richTextBoxResults.Document.ContentEnd);
			// `WriteAllText` replaces any existing file; the prompt above is the only guard.
			File.WriteAllText(textBoxPredictionsFilename.Text, tr.Text);
		}

		// Make sure stop date is equal or greater than start date
		private void datePickerStart_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
			// Only moves the stop date forward to match the start; it returns early while either
			// picker is empty.
			DateTime? ds, dh;

			ds = datePickerStart.SelectedDate;
			dh = datePickerStop.SelectedDate;

			if (!ds.HasValue || !dh.HasValue) {
				return;
			}

			if (dh < ds) {
				datePickerStop.SelectedDate = ds;
			}


		}

		//-------------------------------------------------------------------------
		// The boss method - make predictions based on all user input
		//-------------------------------------------------------------------------
		private void buttonMakePredictions_Click(object sender, RoutedEventArgs e) {
			// Reads the elements, then for each day from start to stop collects the passes of all
			// satellites, sorts them by time and appends one block per day. Clicking again while
			// it runs turns the button into Abort.
			StringBuilder s = new StringBuilder(4096, 4096);
			string[] monthName = { "", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
			string[] dayWeekName = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
			int i, j, days;
			double sunrise, sunset;
			int count;
			// `pr` receives one satellite's passes for one day (16 slots), and `pa` gathers the
			// passes of all satellites for that day before sorting.
			CSatellite.Prediction[] pr = new CSatellite.Prediction[16];
			CSatellite.Prediction[] pa = new CSatellite.Prediction[1000];
			IComparer pc = new PredictionCompare();
			DateTime date;
			int dayWeek, iYear, iMonth, iDay, jd, numberOfDays;

			// Press abort
			if (m_bMakingPredictions) {
				// This is the re-entered call made through `DoEvents` in the loops below; it only
				// raises the flag, and the running call clears state when it stops.
				m_bAbort = true;
				return;
			}
			m_bMakingPredictions = true;

			// Disables every control except this button, so the user can still abort but cannot
			// change inputs mid-run.
			enableAll(false, buttonMakePredictions);
			buttonMakePredictions.Content = "Abort";

			// Read satellite dat / tle file into memory
			if (!readSatDat()) {
				m_bMakingPredictions = false;
				enableAll(true);
				buttonMakePredictions.Content = "Make Predictions";
				return;
			}


			// Get list of days to make predictions for
			date = (DateTime)datePickerStart.SelectedDate;
			iYear = date.Year;
			iMonth = date.Month;
			iDay = date.Day;
			jd = CSatellite.JulianDay(iYear, iMonth, iDay);
			dayWeek = CSatellite.JD2DOW(jd);
			numberOfDays = nDays(iMonth, iYear);
			date = (DateTime)datePickerStop.SelectedDate;
			// Inclusive count of days; for example, start 1 March and stop 3 March gives 1 + 2 = 3
			// days.
			days = 1 + CSatellite.JulianDay(date.Year, date.Month, date.Day) - jd;

			PredictionHeader();
			// Converts the elevation threshold to radians for `CSatellite`.
			CSatellite.m_minElevation = m_minElevation / 57.29577951308232;

			for (int iDayNum = 0; iDayNum < days; iDayNum++) {

				// Pumps UI messages so that an Abort click and repaints can get through between
				// days.
				System.Windows.Forms.Application.DoEvents();
				if (m_bAbort) {
					break;
				}

				CSatellite.Sunset(jd, out sunrise, out sunset);
				// Shifts sunrise and sunset by the zone offset, matching the local times printed
				// for each pass.
				sunset -= m_TimeZoneHour;
				sunrise -= m_TimeZoneHour;

				// Loop over sats, compute sightings, store in pa
				count = 0;
				// Stops taking new satellites once 984 passes are stored, so one more satellite's
				// 16 `pr` slots cannot overrun the 1000-entry `pa`. This holds as long as
				// `ComputeSightings` returns no more than 16.
				for (i = 0; i < m_nSats && count < 1000 - 16; i++) {
					j = m_SatArray[i].ComputeSightings(jd, ref pr, m_iOpt);
					for (int k = 0; k < j; k++) {
						pa[count++] = pr[k];
					}
				}

				// Warns that the day's list was cut short once the cap on passes was reached.
				if (count >= 1000 - 16) {
					System.Console.Beep();
					MyMessageBox(string.Format("Hit the limit of {0} predictions", 1000), "Too many predictions");
				}

				// If any satellite come in for this day
				if (count > 0) {

					// Sort the pa array according to time
					System.Array.Sort(pa, 0, count, pc);

					// Now write them all out
					richTextBoxResults.AppendText("\n");
					s.Clear();
					s.AppendFormat("{0} {1} {2} {3} Sunrise: ", dayWeekName[dayWeek], iDay, monthName[iMonth], iYear);
					// Hours are truncated and minutes come from `minit`, so 19.75 prints as 19:45.
					s.AppendFormat("{0}:{1} Sunset: {2}:{3}\n", ((int)sunrise).ToString("00"), minit(sunrise).ToString("00"), ((int)sunset).ToString("00"), minit(sunset).ToString("00"));
					richTextBoxResults.AppendText(s.ToString());
					richTextBoxResults.AppendText("    Time    Az.  Ele  Going  Dist   R.A.  Dec.  Mag   Name                     Name 2    NASA\n");

					for (i = 0; i < count; i++) {

						System.Windows.Forms.Application.DoEvents();
						if (m_bAbort) {
							break;
						}

						// `pa[i].t` is a fractional hour, split into rounded h:m:s; for example,
						// 20.5 gives 20:30:00.
						HourMinSec(pa[i].t, out int hours, out int min, out int sec);
						s.Clear();
						s.AppendFormat("  {0}:{1}:{2} ", hours.ToString("00"), min.ToString("00"), sec.ToString("00"));
						// Azimuth, elevation, heading and distance are rounded to whole numbers by
						// adding 0.5 before truncating.
						int az = (int)(pa[i].az + 0.5);
						int el = (int)(pa[i].el + 0.5);
						int going = (int)(pa[i].going + 0.5);
						int distance = (int)(pa[i].distance + 0.5);
						int ra = (int)pa[i].ra;
						int ramin = minit(pa[i].ra);
						if (m_bPrefAzDecimal) {
							s.AppendFormat("{0,4} {1,4} ", az, el);
						}
						else {
							s.AppendFormat("{0,4} {1,4} ", azToCompass(az), el);
						}
						if (m_PrefGoingRadio == 2) {
							// Reuses `hours` as the signed turn from azimuth to heading, brought
							// into -180..180; for example, az 350 and going 10 give -340, then
							// +20, which prints "-->".
							hours = going - az;
							if (hours > 180)
								hours -= 360;
							if (hours < -180)
								hours += 360;
							// If passing straight overhead, don't display direction
							if (pa[i].el > 85.0) {
								if (m_bPrefAzDecimal) {
									s.AppendFormat("{0,5} ", going);
								}
								else {
									s.AppendFormat("{0,5} ", azToCompass(going));
								}
							}
							else {
								// Otherwise display direction sat is moving
								if (hours > 0) {
									s.AppendFormat("  --> ");
								}
								else {
									s.AppendFormat("  <-- ");
								}
							}
						}
						else if (m_PrefGoingRadio == 1) {
							s.AppendFormat("{0,5} ", going);
						}
						else {
							s.AppendFormat("{0,5} ", azToCompass(going));
						}
						// R.A. is split into whole hours and `minit` minutes; declination keeps
						// one decimal place.
						s.AppendFormat("{0,6}  {1,2}:{2,2} {3,5:N1} ", distance, ra.ToString("00"), ramin.ToString("00"), pa[i].dec);
						s.AppendFormat("{0,4:N1}   {1} {2}", pa[i].mag, pa[i].name, pa[i].name2);
						// The catalogue number is always the last five characters of a line, which
						// the double-click handler relies on to identify the satellite.
						s.AppendFormat("  {0, 5}\n", pa[i].NasaName);
						richTextBoxResults.AppendText(s.ToString());

					}
				}

				// Increment day
				jd++;
				dayWeek = CSatellite.JD2DOW(jd);   // 0 = Sunday
				iDay++;
				if (iDay > numberOfDays) {
					iDay = 1;
					iMonth++;
					if (iMonth > 12) {
						iMonth = 1;
						iYear++;
					}
					// `nDays` must be recomputed for the new month so the next rollover uses the
					// right month length.
					numberOfDays = nDays(iMonth, iYear);  // number of days in current month
				}

			}
			// Sets the mode even after an abort, so double-clicks on a partial listing are still
			// parsed as predictions.
			m_WhatsUp = WhatIsDisplayed.Predictions;
			m_bMakingPredictions = false;
			m_bAbort = false;
			enableAll(true);
			buttonMakePredictions.Content = "Make Predictions";
		}


		// enable / disable everything accept except button (or buttons in other overloaded version of enableAll)
		void enableAll(bool bEnable = true, object except = null) {

			// Each control stays enabled only if `bEnable` is true or it is the `except` object.
			// Calling with no arguments re-enables everything.
			buttonMakePredictions.IsEnabled = bEnable || (buttonMakePredictions == except);
			buttonBrowseOutputFilename.IsEnabled = bEnable || (buttonBrowseOutputFilename == except);
			buttonBrowseSatDat.IsEnabled = bEnable || (buttonBrowseSatDat == except);
			buttonChangeSite.IsEnabled = bEnable || (buttonChangeSite == except);
			buttonHelp.IsEnabled = bEnable || (buttonHelp == except);
			buttonPrint.IsEnabled = bEnable || (buttonPrint == except);
			buttonSaveToFile.IsEnabled = bEnable || (buttonSaveToFile == except);
			buttonShowSats.IsEnabled = bEnable || (buttonShowSats == except);
			buttonPreferences.IsEnabled = bEnable || (buttonPreferences == except);
			datePickerStart.IsEnabled = bEnable || (datePickerStart == except);
			datePickerStop.IsEnabled = bEnable || (datePickerStop == except);
			checkBoxAllDay.IsEnabled = bEnable || (checkBoxAllDay == except);
			checkBoxAM.IsEnabled = bEnable || (checkBoxAM == except);
			checkBoxPM.IsEnabled = bEnable || (checkBoxPM == except);
			comboBoxMinElevation.IsEnabled = bEnable || (checkBoxPM == except);
			textBoxPredictionsFilename.IsEnabled = bEnable || (textBoxPredictionsFilename == except);
			textBoxSatDat.IsEnabled = bEnable || (textBoxSatDat == except);

			// Process any pending messages
			System.Windows.Forms.Application.DoEvents();

		}

		// Read in Satellite dat file. Lines are always in triplets. First line is 
		// name of satellite (25 chars). Second and third lines give details of orbit
		bool readSatDat() {
			// Fills `m_SatArray`/`m_nSats` and returns false after showing a message on any
			// failure. Those fields may be partly overwritten after a failure.
			int i, iSat;
			int iCacheCount;
			string sLine1, sLine2, sLine3;

			// TLE check
			if (textBoxSatDat.Text.StartsWith("TLE")) {
				// In TLE mode the three lines come from the registry string, separated by '\n',
				// with any '\r' stripped from the name line.
				RegistryKey key = Registry.CurrentUser.CreateSubKey(m_MrOrbitRegistrySection);
				string tle = (string)key.GetValue("TLE", @" ");

				int i1 = tle.IndexOf('\n');
				// Requires a name line of at least three characters and a first element line of at
				// least 40 characters before the next newline.
				if (i1 < 3) {
					MyMessageBox("TLE data missing", "Message");
					return false;
				}

				sLine1 = tle.Substring(0, i1);
				tle = tle.Substring(i1 + 1);
				i1 = sLine1.IndexOf('\r');
				if (i1 > 0){
					sLine1 = sLine1.Substring(0, i1);
				}

				i1 = tle.IndexOf('\n');
				if (i1 < 40){
					MyMessageBox("Error reading in TLE line 1 (middle line)", "Message");
					return false;
				}
				sLine2 = tle.Substring(0, i1);
				// The third line is everything left in the string, so a trailing newline stays
				// attached.
				sLine3 = tle.Substring(i1 + 1);
				if (sLine3.Length < 40){
					MyMessageBox("Error reading in TLE line 2 (last line)", "Message");
					return false;
				}

				m_nSats = 1;
				m_SatArray = new CSatellite[1];
				m_SatArray[0] = new CSatellite();
				m_SatArray[0].m_Name = sLine1;

				// Element lines are parsed by fixed column, so leading spaces or shifted fields
				// make parsing fail.
				if (!parseLine1(sLine2, 0)) {
					MyMessageBox("Error reading in TLE", "Message");
					return false;
				}
				return parseLine2(sLine3, 0);
			}

			iSat = 0;
			// Reads the file twice: the first pass counts records and checks that the lines begin
			// with '1' and '2', and the second pass allocates the array to that count and parses
			// each record.
			for (i = 0; i < 2; i++) {
				FileStream f;
				// Open dat file
				try {
					// The file is opened with `FileShare.None`, so opening fails if another
					// process has it open.
					f = File.Open(textBoxSatDat.Text, FileMode.Open, FileAccess.Read, FileShare.None);

				}
				catch {
					MyMessageBox("Could not open input file", "Message");
					return false;
				}


				// Make array of CSatellite for number of satellites in the dat file
				if (i == 1) {
					// Here `iSat` still holds the record count from the first pass.
					m_SatArray = new CSatellite[iSat];
					m_nSats = 0;
				}


				// Read all three lines at a time
				iSat = 0;
				iCacheCount = 0;
				TextReader reader = new StreamReader(f);
				try {
					// Each name line must be followed by a line beginning '1' and one beginning
					// '2'; a stray line where a name is expected makes the next check fail and
					// report its line number.
					while ((sLine1 = reader.ReadLine()) != null) {
						iCacheCount++;

						// Save name of satellite
						if (i == 1) {
							m_SatArray[iSat] = new CSatellite();
							m_SatArray[iSat].m_Name = sLine1;
						}

						// Read second line
						sLine2 = reader.ReadLine();
						iCacheCount++;
						// Parsing runs only in the second pass; the first pass checks just the
						// first character.
						if (string.IsNullOrEmpty(sLine2) || sLine2[0] != '1' || (i == 1 && !parseLine1(sLine2, iSat))) {
							f.Close();
							sLine1 = string.Format("Input file bad at line {0}", iCacheCount);
							MyMessageBox(sLine1, "Message");
							return false;
						}


						// Read third line
						sLine3 = reader.ReadLine();
						iCacheCount++;
						if (string.IsNullOrEmpty(sLine3) || sLine3[0] != '2' || (i == 1 && !parseLine2(sLine3, iSat))) {
							f.Close();
							sLine1 = string.Format("Input file bad at line {0}", iCacheCount);
							MyMessageBox(sLine1, "Message");
							return false;
						}

						// Beginning of next CSatellite
						iSat++;

					}
				}
				finally {
					if (reader != null)
						reader.Dispose();
				}

				// Close dat file
				f.Close();
			}

			// An empty file passes both loops and leaves zero satellites with a result of true.
			m_nSats = iSat;

			return true;
		}

		// Parse TLE line 1 of current satellite in main array
		bool parseLine1(string temp, int iSat)
		{
			try
			{
				// Uses the standard element-line columns: catalogue number, international
				// designator as year plus launch piece, two-digit epoch year, fractional epoch
				// day, and the first derivative of mean motion.
				m_SatArray[iSat].m_NasaName = temp.Substring(2, 5);
				m_SatArray[iSat].m_Name2 = temp.Substring(9, 2) + " " + temp.Substring(11, 5);

				int iyr = Int32.Parse(temp.Substring(18, 2));
				double t = double.Parse(temp.Substring(20, 12), CultureInfo.InvariantCulture);
				m_SatArray[iSat].m_MeanMotionDot = double.Parse(temp.Substring(33, 10), CultureInfo.InvariantCulture);

				// The epoch becomes a Julian date; for example, day 1.5 gives JD(1 January) + 0.5.
				// The two-digit year is always placed in the 2000s.
				m_SatArray[iSat].m_Epoch = t + CSatellite.JulianDay(iyr + 2000, 1, 1) - 1;
			}
			catch (Exception e)
			{
				// Any bad field (a short line or a non-numeric substring) makes this return false
				// instead of throwing.
				return false;
			}
			return true;
		}

		// Parse TLE line 2 of current satellite in main array
		bool parseLine2(string temp, int iSat)
		{
			try
			{
				// Inclination and right ascension of the ascending node are read in degrees and
				// converted to radians.
				m_SatArray[iSat].m_inclination = double.Parse(temp.Substring( 7, 9), CultureInfo.InvariantCulture);
				m_SatArray[iSat].m_BigOmega = double.Parse(temp.Substring(16, 9), CultureInfo.InvariantCulture);
				m_SatArray[iSat].m_inclination /= 57.29577951308232; // rad
				m_SatArray[iSat].m_BigOmega /= 57.29577951308232;

				// Eccentricity is written without its leading decimal point, so a '.' is
				// prepended. After that, every later index in `temp` is one higher than its column
				// in the original line.
				temp = '.' + temp.Substring(26, 37);
				m_SatArray[iSat].m_eccentricity = double.Parse(temp.Substring(0, 8), CultureInfo.InvariantCulture);
				m_SatArray[iSat].m_LittleOmega = double.Parse(temp.Substring( 9, 8), CultureInfo.InvariantCulture);
				m_SatArray[iSat].m_MeanAnomaly = double.Parse(temp.Substring(18, 8), CultureInfo.InvariantCulture);
				// Mean motion runs to the end of the slice, which stops before the
				// revolution-number columns.
				m_SatArray[iSat].m_MeanMotion = double.Parse(temp.Substring(27), CultureInfo.InvariantCulture);

				m_SatArray[iSat].m_LittleOmega /=  57.29577951308232;
				// Mean anomaly is stored as a fraction of an orbit, so 180 degrees becomes 0.5.
				m_SatArray[iSat].m_MeanAnomaly /= 360.0;

				// Sets the size value used for magnitude estimates, with a larger value for
				// catalogue number 25544.
				m_SatArray[iSat].m_SizeForMagPrediciton = 40000.0;
				if (m_SatArray[iSat].m_NasaName == "25544") {
					m_SatArray[iSat].m_SizeForMagPrediciton = 7000000.0;  // ISS is MUCH BIGGER HERE
				}

			}
			catch (Exception e)
			{
				return false;
			}

			return true;
		}

		// Return number of days in month accounting for leap year
		int nDays(int m, int year)
		{
			// February has 29 days whenever the year is divisible by 4, with no other leap-year
			// rule applied.
			int n = 31;
			switch (m)
			{
				case 4:
				case 6:
				case 9:
				case 11:
					n = 30;
					break;

				case 2:
					n = 28;
					if (year % 4 == 0)
						n = 29;
					break;
			}
			return n;
		}


		// Clear out text bloc and fill header of file (date)
		void PredictionHeader()
		{
			// Clears the results box and writes the site header; both the prediction run and the
			// single-pass view start with it.
			StringBuilder s = new StringBuilder(1024);

			richTextBoxResults.FontSize = 12;
			richTextBoxResults.Document.Blocks.Clear();

			s.AppendFormat("Satellite predictions for {0}\n\n\n", m_SiteName);
			richTextBoxResults.AppendText(s.ToString());

			s.Clear();
			// Uses `minit` for the minutes, so they are truncated rather than rounded, unlike
			// `displaySiteInfo`.
			s.AppendFormat("Longitude = {0} {1} {2}   ", (int)Math.Abs(m_Longitude), minit(m_Longitude), m_Longitude >= 0.0 ? "East" : "West");
			s.AppendFormat("Latitude = {0} {1} {2}   ", (int)Math.Abs(m_Latitude), minit(m_Latitude), m_Latitude >= 0.0 ? "North" : "South");
			s.AppendFormat("Altitude = {0} feet\n", m_ElevationFeet);
			richTextBoxResults.AppendText(s.ToString());

			s.Clear();
			s.AppendFormat("All times given are {0} hours from GMT\n\n", m_TimeZoneHour);
			richTextBoxResults.AppendText(s.ToString());


		}


		// Return minutes of the hour, example  25.3(deg) --> 53(min)
		int minit(double degree)
		{
			double d;
			int m;


			// Only the magnitude is used and the sign is dropped. The added 0.001 keeps values
			// such as 0.5 from truncating to 29. For example, 25.3 gives 0.301*60 = 18.06, so 18.
			d = Math.Abs(degree);
			m = (int)(60.0 * (d + 0.001 - (int)d));

			return m;
		}

		// Return hours, minutes, and seconds from real number of hours, and round out
		// last second of a minute
		void HourMinSec(double h, out int i, out int j, out int k)
		{
			double tempj;

			// Truncates to hours and minutes, then rounds the seconds; a rounded 60 carries
			// upward, so 13.99999 becomes 14:00:00. Hours are not wrapped past 24.
			i = (int)h;
			tempj = 60.0 * (h - i);
			j = (int)tempj;
			k = (int)(60.0 * (tempj - j) + 0.5);
			if (k == 60)
			{
				k = 0;
				j = j + 1;
				if (j == 60)
				{
					j = 0;
					i = i + 1;
				}
			}
			return;
		}

		// Return hours, minutes, from real number of hours, and round out
		// last minute of an hour
		void HourMin(double h, out int i, out int j)
		{
			// Same carry as `HourMinSec` at minute precision; for example, 5.9999 gives 6:00.
			i = (int)h;
			j = (int)(60.0 * (h - i) + 0.5);
			if (j == 60)
			{
				j = 0;
				i = i + 1;
			}
			return;
		}

		// Update output option for predictions based on UI
		void UpdateIOPT()
		{
			// Recomputes `m_iOpt` from the check boxes: "all day" hides AM/PM and gives 0;
			// otherwise AM adds 1 and PM adds 2.
			if (checkBoxAllDay.IsChecked == true)
			{
				checkBoxAM.Visibility = Visibility.Hidden;
				checkBoxPM.Visibility = Visibility.Hidden;
				m_iOpt = 0;
				return;
			}

			checkBoxAM.Visibility = Visibility.Visible;
			checkBoxPM.Visibility = Visibility.Visible;
			m_iOpt = 0;
			if (checkBoxAM.IsChecked == true) m_iOpt = m_iOpt + 1;
			if (checkBoxPM.IsChecked == true) m_iOpt = m_iOpt + 2;
			if (m_iOpt == 0)
			{
				// Having neither half selected is not allowed, so PM is checked again and used.
				m_iOpt = 2;  // always produce output for one time period
				checkBoxPM.IsChecked = true;
			}
			return;
		}

		private void checkBoxAllDay_Click(object sender, RoutedEventArgs e)
		{
			UpdateIOPT();
		}


		private void checkBoxAM_Click(object sender, RoutedEventArgs e)
		{
			UpdateIOPT();
		}


		private void checkBoxPM_Click(object sender, RoutedEventArgs e)
		{
			UpdateIOPT();
		}

		/// <summary>
		/// Lists each satellite's designations, inclination, eccentricity, period and
		/// perigee/apogee heights, with the same Abort mechanism as predictions.
		/// </summary>
		private void buttonShowSats_Click(object sender, RoutedEventArgs e) {
			StringBuilder s = new StringBuilder(4096, 4096);

			if (m_bShowingSats) {
				m_bAbort = true;
				return;
			}

			enableAll(false, buttonShowSats);
			buttonShowSats.Content = "Abort";

			// Reads the file only when `m_bRead` is set; the double-click handler clears it so the
			// trimmed array is listed instead.
			if (m_bRead && !readSatDat()) {
				enableAll();
				buttonShowSats.Content = "Show Sats";
				return;
			}

			// The flag is set only after a successful read, so a click during the read itself does
			// not count as an abort.
			m_bShowingSats = true;
			richTextBoxResults.FontSize = 12;
			richTextBoxResults.Document.Blocks.Clear();
			richTextBoxResults.AppendText("Sat\n\n");
			richTextBoxResults.AppendText("Num <------- Satellite designations ------->   Incl.   Ecc.  Period  Perigee  Apogee\n");
			richTextBoxResults.AppendText("                                               (deg)         (min.)    (km)    (km)\n");
			richTextBoxResults.AppendText("\n");


			// Print out info about satellites
			for (int i = 0; i < m_nSats; i++) {

				System.Windows.Forms.Application.DoEvents();
				if (m_bAbort) {
					break;
				}

				s.Clear();
				CSatellite sat = m_SatArray[i];
				// Kepler's third law with mean motion in revolutions per day gives the semi-major
				// axis in km. For example, 15.5 rev/day gives about 6795 km, so about 417 km above
				// the 6378.16 km Earth radius, and a period of 1440/15.5 = 92.9 minutes.
				double sma = 42241.1 * Math.Pow(sat.m_MeanMotion, -2.0 / 3.0);
				double perigee = (1.0 - sat.m_eccentricity) * sma;
				double apogee = (1.0 + sat.m_eccentricity) * sma;
				perigee -= 6378.16;
				apogee -= 6378.16;
				// The catalogue number sits in a five-wide column followed by five numeric
				// columns; the double-click handler counts back over these columns to find it.
				s.AppendFormat("{0,3} {1,8} {2,25} {3,5}", i + 1, sat.m_Name2, sat.m_Name, sat.m_NasaName);
				s.AppendFormat("   {0,5:N1}   {1,5:N4}  ", sat.m_inclination * 57.29577951308232, sat.m_eccentricity);
				s.AppendFormat("{0,5:N1}  {1,5}   {2,5}\n", 1440.0 / sat.m_MeanMotion, (int)(perigee + 0.5), (int)(apogee + 0.5));
				richTextBoxResults.AppendText(s.ToString());
			}
			m_WhatsUp = WhatIsDisplayed.SatData;
			enableAll();
			buttonShowSats.Content = "Show Sats";
			m_bAbort = false;
			m_bShowingSats = false;
		}


		// Use printer
		private void buttonPrint_Click(object sender, RoutedEventArgs e)
		{

			// Uses the same five-block "nothing here" threshold as saving.
			if (richTextBoxResults.Document.Blocks.Count < 5)
			{
				System.Windows.Forms.MessageBox.Show("There is nothing to print.");
				return;
			}

			PrintDialog pd = new PrintDialog();
			if (pd.ShowDialog() == true)
			{
				FixedDocument fd = new FixedDocument();
				fd.DocumentPaginator.PageSize = new Size(pd.PrintableAreaWidth,
															pd.PrintableAreaHeight);
				FontFamily ff = new FontFamily("Courier New");

				TextRange tr = new TextRange(richTextBoxResults.Document.ContentStart,
											 richTextBoxResults.Document.ContentEnd);

				// Copy to stringbuilder
				StringBuilder sb = new StringBuilder(65536);
				sb.Append(tr.Text);

				// Estimates characters per line from the printable width, for 12-point Courier
				// New.
				int linelength = (int)(1.45 * pd.PrintableAreaWidth / 12.0); // No idea why the 1.45 is needed

				int j = 0;
				// Wraps long lines in place: it scans each line, and when one is longer than
				// `linelength` it turns the last space before the limit into a newline; if there
				// is no space, it inserts a newline at the limit.
				while (true)
				{
					int i;
					for (i = 0; i < linelength && i + j < sb.Length; i++)
					{
						if(sb[i+j] == '\n')
						{
							j += i + 1;  // number of characters
							i = 0;   // go to next character
						}
					}
					// bail out if there are no more characters that need to be shifted
					if (i + j >= sb.Length)
						break;

					int k = i + j;
					while (i > 0)
					{
						if (sb[i + j] == ' ')
						{
							sb[i + j] = '\n';
							j += i + 1;
							break;
						}
						else
						{
							if (i == 1)
							{
								sb.Insert(k, '\n');
								j = k + 1;
								break;
							}
							i--;
						}
					}
				}


				// Splits the wrapped text into pages of `linesPerPage` lines, one `TextBlock` per
				// `FixedPage`. Each page ends just before its last newline, and `k1` skips that
				// newline.
				bool bFinished = false;
				int k1 = 0;
				while (!bFinished)
				{
					TextBlock tb = new TextBlock();

					tb.FontFamily = ff;
					tb.FontSize = 12;
					// Assumes a line height of 15 units for 12-point text.
					int linesPerPage = (int)(pd.PrintableAreaHeight / 15.0);
					tb.FontStretch = FontStretches.Normal;
					tb.FontStyle = FontStyles.Normal;
					tb.FontWeight = FontWeights.Normal;
					tb.TextWrapping = TextWrapping.NoWrap;
					tb.Margin = new Thickness(5.0, 10.0, 5.0, 10.0);
					tb.Padding = new Thickness(20.0);

					int q = 0;
					int jj = 0;
					for (; k1 + jj < sb.Length; jj++)
					{
						if (sb[jj + k1] == '\n')
						{
							q++;
							if (q >= linesPerPage)
							{
								break;
							}
						}
					}

					if (k1 + jj >= sb.Length)
					{
						bFinished = true;
						tb.Text = sb.ToString().Substring(k1);
					}
					else
					{
						tb.Text = sb.ToString().Substring(k1, jj);
					}

					k1 += jj + 1;

					FixedPage fp = new FixedPage();
					fp.Width = fd.DocumentPaginator.PageSize.Width;
					fp.Height = fd.DocumentPaginator.PageSize.Height;
					fp.Children.Add(tb);

					PageContent pc = new PageContent();
					((System.Windows.Markup.IAddChild)pc).AddChild(fp);

					fd.Pages.Add(pc);

				}

				// The string is the job name the print spooler shows.
				pd.PrintDocument(fd.DocumentPaginator, @"Mr Orbit 2021");
			}

		}


		// Handle double-click
		private void richTextBoxResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Rebuilds the clicked line and then acts on it depending on `m_WhatsUp`: on the
			// satellite list it keeps only that satellite and stores its element set; on
			// predictions it lists the pass at 10-second steps.
			int i, j, k;
			int iSat;
			int year, month, day;
			StringBuilder s = new StringBuilder(6000, 6000);
			char[] chars = new char[256];
			double hourGMT;
			string fltline;
			string cc;
			int jd, dayWeek;
			double sunrise, sunset;
			double az, el, dot, losr, ra, dec, shadow, magest;
			bool bSunSide;
			string sHour;
			double dsave;

			string[] monthName = { "", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
			string[] dayWeekName = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

			StringBuilder sb;

			RegistryKey key = Registry.CurrentUser.CreateSubKey(m_MrOrbitRegistrySection);


			enableAll(false);

			#region copycode

			// Code to get the TextPointer where a double-click occurs in the RichTextBox
			TextPointer textPointer = richTextBoxResults.CaretPosition;

			// Collects up to 100 characters on each side of the caret within the current run. This
			// is taken as the clicked line, which holds when each appended line is its own run.
			textPointer.GetTextInRun(LogicalDirection.Backward, chars, 0, 256);

			sb = new StringBuilder(256, 256);
			for (i = 0; i < 100; i++)
			{
				if (chars[i] == '\0')
					break;
				sb.Append(chars[i]);
			}

			// Clears the buffer so that a shorter forward read is still ended by '\0'.
			for (i = 0; i < 256; i++)
			{
				chars[i] = '\0';
			}

			textPointer.GetTextInRun(LogicalDirection.Forward, chars, 0, 256);
			for (i = 0; i < 100; i++)
			{
				if (chars[i] == '\0')
					break;
				sb.Append(chars[i]);
			}
			#endregion

			fltline = sb.ToString();

			if (m_WhatsUp == WhatIsDisplayed.SatData)
			{
				// Walks left from the end of the line over six numeric columns (apogee, perigee,
				// period, eccentricity, inclination, catalogue number). The last run scanned must
				// be exactly five digits long.
				int l = fltline.Length - 1;
				if (l < 50)
				{
					enableAll();
					return;
				}
				k = 0;
				for (j = 0; j < 6; j++)
				{
					while (fltline[l] == ' ')
					{
						l--;
						if (l < 30)
						{
							enableAll();
							return;
						}
					}

					k = 0;
					while ((fltline[l] >= '0' && fltline[l] <= '9') || fltline[l] == '.')
					{
						l--;
						k++;
						if (l < 30)
						{
							enableAll();
							return;
						}
					}
				}

				if (k != 5)
				{
					enableAll();
					return;
				}
				cc = fltline.Substring(l + 1, 5);
				if (cc.Length != 5)
				{
					enableAll();
					return;
				}
				// Moves the matching satellite to slot 0 and sets the count to 1, so later
				// predictions cover only it. If nothing matches, the array stays unchanged.
				for (i = 0; i < m_nSats; i++)
				{
					if (m_SatArray[i].m_NasaName == cc)
					{
						m_SatArray[0] = m_SatArray[i];
						m_nSats = 1;
						break;
					}
				}

				/* Pull TLE out of large TLE file */
				m_bRead = false;
				buttonShowSats_Click(null, null);
				m_bRead = true;

				cc = "1 " + cc + "U ";
				string prev = "";
				try
				{
					using (StreamReader sr2 = new StreamReader(textBoxSatDat.Text))
					{
						String l2;
						while ((l2 = sr2.ReadLine()) != null)
						{
							if (l2.IndexOf(cc) == 0)
							{
								String l3 = sr2.ReadLine();
								textBoxSatDat.Text = "TLE " + prev;
								key.SetValue("TLE", prev + "\n" + l2 + "\n" + l3);
							}
							prev = l2;  // save name line
						}
					}
				}
				catch (Exception e1)
				{

				}
				
				enableAll();
				return;
			}

			if (m_WhatsUp != WhatIsDisplayed.Predictions)
			{
				enableAll();
				return;
			}

			int hours, mins, secs2;
			try
			{
				// The first ':' in the line belongs to the hh:mm:ss time of the pass, and the
				// three two-digit fields are read around it.
				i = fltline.IndexOf(':');
				if (i < 2)
				{
					enableAll();
					return; // sorry, nothing here - probably double clicked in "Sat" "Num" area
				}

				hours = Int32.Parse(fltline.Substring(i - 2, 2));
				mins = Int32.Parse(fltline.Substring(i + 1, 2));
				secs2 = Int32.Parse(fltline.Substring(i + 4, 2));
			}
			catch (Exception e1)
			{
				enableAll();
				System.Windows.Forms.MessageBox.Show(e1.ToString());
				return;
			}

			i = fltline.Length;
			// Relies on the prediction line ending with the catalogue number right-aligned in five
			// characters.
			cc = fltline.Substring(i - 5); // last five characters are name of satellite

			// Find satellite in list
			iSat = -1;
			for (i = 0; i < m_nSats; i++)
			{
				if (cc == m_SatArray[i].m_NasaName)
				{
					iSat = i;
					break;
				}
			}

			// If somehow couldn't find it in the array
			if (iSat < 0)
			{
				enableAll();
				return;
			}

			TextRange t = new TextRange(richTextBoxResults.Document.ContentStart, richTextBoxResults.Document.ContentEnd);
			// Finds the first occurrence of the clicked line in the full text, then walks back one
			// line at a time (each at most 100 characters) until a line containing "Sunrise:",
			// which is the day header above it.
			i = k = t.Text.IndexOf(fltline) - 2;
			if (k < 0)
			{
				enableAll();
				return;
			}

			for (; ; )
			{
				for (j = 0; j < 100; j++)
				{
					if (t.Text[i - 1] == '\n')
					{
						break;
					}
					i--;
					if (i < 1)
					{
						enableAll();
						return;
					}
				}
				if (j == 100)
				{
					enableAll();
					return;
				}

				sHour = t.Text.Substring(i, k - i);
				if (sHour.IndexOf("Sunrise:") > 0)
				{
					break;
				}
				i = k = i - 2; // don't know why subtracting two helps, but it does
			}

			// Find day of the month
			day = 0;
			// Takes the first one- or two-digit number in the header as the day; for example,
			// "Tuesday 12 March 2024 Sunrise:" gives 12, with `j` left on the following space.
			for (j = 0; j < 20; j++)
			{
				if (sHour[j] >= '0' && sHour[j] <= '9')
				{
					day = Int32.Parse(sHour.Substring(j, 1));
					j++;
					if (sHour[j] > '9' || sHour[j] < '0')
						break;
					day = 10 * day + Int32.Parse(sHour.Substring(j, 1));
					j++;
					break;
				}
			}
			if (day == 0)
			{
				enableAll();
				return;
			}

			// The next word is the month name and the four characters after the following space
			// are the year.
			i = j + 1;
			j = sHour.Substring(i).IndexOf(" ");
			cc = sHour.Substring(i, j);
			i += j;

			// Find month
			month = 0;
			for (j = 1; j < 13; j++)
			{
				if (cc == monthName[j])
				{
					month = j;
					break;
				}
			}

			if (month == 0)
			{
				enableAll();
				return;
			}


			// Must have found everything OK, so bring up the single pass details window
			year = Int32.Parse(sHour.Substring(i + 1, 4));
			jd = CSatellite.JulianDay(year, month, day);
			CSatellite.Sunset(jd, out sunrise, out sunset);
			sunset -= m_TimeZoneHour;
			sunrise -= m_TimeZoneHour;
			dayWeek = CSatellite.JD2DOW(jd);   // 0 = Sunday
			PredictionHeader();
			s.Clear();
			s.AppendFormat("     {0}               {1}             {2}\n\n", m_SatArray[iSat].m_Name.Trim(), m_SatArray[iSat].m_Name2, m_SatArray[iSat].m_NasaName);
			richTextBoxResults.AppendText(s.ToString());
			s.Clear();

			s.AppendFormat("{0} {1} {2} {3}       Sunrise: ", dayWeekName[dayWeek], day, monthName[month], year);
			s.AppendFormat("{0}:{1} Sunset: {2}:{3}\n\n", ((int)sunrise).ToString("00"), minit(sunrise).ToString("00"), ((int)sunset).ToString("00"), minit(sunset).ToString("00"));
			richTextBoxResults.AppendText(s.ToString());

			richTextBoxResults.AppendText("  Time    Azimuth   Elevation   Distance   LOSR    Mag    R.A.   Dec.  Shadow\n");
			// Converts the clicked local time back to GMT hours, which are what `CSatellite` uses
			// for positions.
			hourGMT = hours + mins / 60.0 + secs2 / 3600.0 + m_TimeZoneHour;
			// Steps back 10 seconds at a time until the satellite is at or below the horizon. The
			// loop below prints that step first, so the table starts at the horizon.
			while (true)
			{
				hourGMT -= 10.0 / 3600.0;
				m_SatArray[iSat].GetSatellitePosition(jd, hourGMT);
				m_SatArray[iSat].GetElevation(out el);
				if (el <= 0)
					break;
			}

			do
			{
				m_SatArray[iSat].GetAzimuth(out az);
				m_SatArray[iSat].GetDirOfTravel(out dot);
				losr = m_SatArray[iSat].LOSR();
				m_SatArray[iSat].GetRaDec(out ra, out dec);

				magest = m_SatArray[iSat].MagEstimate(jd, out shadow, out bSunSide);

				// Converts each step back to local time for printing.
				HourMinSec(hourGMT - m_TimeZoneHour, out i, out j, out k);
				dsave = m_SatArray[iSat].m_ds;
				s.Clear();
				if (m_bPrefAzDecimal) {
					sHour = ((int)(az * 57.29577951308232 + 0.5)).ToString();
				} else {
					sHour = azToCompass((int)(az * 57.29577951308232 + 0.5));
				}
				s.AppendFormat("{0,2}:{1,2}:{2,2} {3,6} {4,9} {5,12}",
					i.ToString("00"), j.ToString("00"), k.ToString("00"), 
					sHour, 
					(int)(el * 57.29577951308232 + 0.5), (int)(dsave + 0.5));
				// R.A. is given in hours and is printed as hh:mm.
				HourMin(ra, out i, out j);

				s.AppendFormat("  {0,8:N4} {1,5:N1}   {2,2}:{3,2} {4,6:N1}  ", losr, magest, i.ToString("00"), j.ToString("00"), dec);
				// Prints "Sun Side" in place of the shadow distance when `MagEstimate` reports
				// that side.
				if (bSunSide)
				{
					s.AppendFormat("Sun Side\n");
				}
				else
				{
					s.AppendFormat("{0}\n", (int)(shadow + 0.5));
				}
				richTextBoxResults.AppendText(s.ToString());

				hourGMT += 10.0 / 3600.0;
				m_SatArray[iSat].GetSatellitePosition(jd, hourGMT);
				m_SatArray[iSat].GetElevation(out el);
			} while (el > 0.0);
			richTextBoxResults.AppendText("\n");
			richTextBoxResults.AppendText("Note:\n");
			richTextBoxResults.AppendText("        Distances are given in kilometers\n");
			richTextBoxResults.AppendText("\n");
			richTextBoxResults.AppendText("        LOSR is line of sight rate in degrees / second\n");
			richTextBoxResults.AppendText("\n");
			richTextBoxResults.AppendText("        Shadow is distance satellite is from Earth's Shadow");

			day = DateTime.Now.Date.Day;
			month = DateTime.Now.Date.Month;
			year = DateTime.Now.Date.Year;
			// Records today's Julian day as the last reminder day, since the user has now used
			// this feature; this holds the startup reminder back for 30 days.
			day = CSatellite.JulianDay(year, month, day);
			key.SetValue("Reminder", day);

			m_WhatsUp = WhatIsDisplayed.SinglePass;
			enableAll();
		}

		// User pressed Help
		private void buttonHelp_Click(object sender, RoutedEventArgs e) {

			// Help mode makes double-clicks on the text do nothing.
			m_WhatsUp = WhatIsDisplayed.HelpInfo;
			richTextBoxResults.FontSize = 15;
			richTextBoxResults.Document.Blocks.Clear();
			richTextBoxResults.AppendText("USING YOUR SATELLITE PREDICTIONS FROM MR. ORBIT\n\n\n" +
				"The first thing you will need to do is find the longitude, latitude, elevation, and time zone of the place you want predictions for. " +
				"Google Earth is great for this. You can also get longitude / latitude from https://www.findlatitudeandlongitude.com/ and elevation from " +
				"https://www.freemaptools.com/elevation-finder.htm \n\n" +
				"Before you can start you need satellite data. There is a place on the Internet where you can get data which are updated daily. " +
				"You will store the data on your hard drive. To make predictions you select a data file and hit the Make Predictions button. " +
				"When you press the Browse... button for the input filename you get a window which allows you to download current data from the Internet. " +
				"In this window you select a folder to store all the data files. You do this one time and then always use the same folder (e.g. C:\\MrOrbit). " +
				"There are two options for downloading a file from the Internet. The first is 100 (or so) Brightest which is permanent and the other can be any " +
				"of your choosing. Click on the \"Where to get satellite data\" link to see other options. When you press the \"Get\" button next to the " +
				"100 (or so) Brightest the file is saved as Visual_2021_090.txt where the first number is the year and the second number is the day number in " +
				"the year (1-366). The ISS is included in the visual.txt file and for convenience another file named ISS_Alone is saved also. That way you " +
				"can make a month's predictions for just the ISS and not have to see all the other dimmer satellites.\n\n" +
				"Your satellite predictions are custom made for your location. The longitude, latitude, and altitude are given so you will know exactly " +
				"where the predictions are made for. If you move 50 miles away you may notice that the satellites are displaced somewhat from the predicted values.\n\n" +
				"The approximate time of sunrise and sunset are given to make sure you are using the correct time zone. For each satellite passage the time and " +
				"position are given for when the satellite is at its closest. AZIMUTH is an angle which tells you which direction you should face to spot the " +
				"satellite. North is 0, east is 90, south is 180, and west is 270. ELEVATION is an angle which tells you how far to look up to see the satellite. " +
				"20 is low on the horizon and 90 is straight up. GOING tells you the direction the satellite is going. It is measured from north, the same as AZIMUTH. " +
				"DISTANCE tells you how close the satellite will be in kilometers. To convert to miles multiply by 0.621. MAG is an estimate of how bright the satellite " +
				"will be. The smaller the number the brighter. The North Star is magnitude 2. The magnitude predictions are way off for everything but the ISS.\n\n" +
				"For those who have star maps the right ascension (R.A.) and declination (Dec.) are given.\n\nExample:\n\n" +
				"Time  Azimuth  Elevation  Going  Distance Mag  R.A. Dec.  Name\n" +
				"18:37   98         57      188     1040   3.7  8.7  22    IRAS\n\n" +
				"The IRAS satellite will pass at 6:37 p.m., 1040 kilometers (or 646 miles) away. To see it you face east and look up 57 degress from the horizon. " +
				"The satellite will be moving to the south.\n\n" +
				"If you double-click on a prediction line you will get a page showing where the satellite will be every 10 seconds that it is above the horizon. " +
				"The distance the satellite is from Earth's shadow is given so you can estimate when the satellite will disappear.\n\n" +
				"Sometimes you're interested in just one satellite. On the window that allows you to download satellite data is a place labeled Enter TLE here: " +
				"where you can enter data for a single satellite. TLE stands for two line elements but there are actually 3 lines. " +
				"You could enter the numbers by hand but it is most likely not going to work because you wouldn't get each number in the exact column it needs to be in. " +
				"You can cut and paste from the Internet and another option is to double-click on a satellite after pressing the Show Sats button. For example, " +
				"using the 100 (or so) Brightest you press Show Sats and see one labeled \"THOR AGENA D R/B\" and you double-click on it. Now you have removed all " +
				"the other satellites and if you go to the window where you enter TLE you will see the data for the satellite you just double-clicked on.\n\n" +
				"Starlink satellites are launched 60 at a time and for a while they are all trailing each other in a long line. The \"Starlink split\" button " +
				"downloads the latest Starlink elements and creates a separate file for each launch. Each file will have ~60 satellites. This way you can make " +
				"predictions for when you have a chance to see a string of Starlink satellites fly by. The files are named YYnnn.txt where YY is the year of " +
				"launch and nnn is the n'th launch of that year. So 20088.txt is the 88th launch of 2020. You should start with the most recent launch and work " +
				"your way back. If the launch was too long ago the satellites won't be together in a line anymore.");

		}

		// Write out last state and size of window so user doesn't have to bother
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			int i;

			RegistryKey key = Registry.CurrentUser.CreateSubKey(m_MrOrbitRegistrySection);

			// Save window position for next startup
			i = (int)Top * 65536 + (int)Left;
			key.SetValue("WindowPosition", i);

			// Save window size for next startup
			i = (int)Height * 65536 + (int)Width;
			key.SetValue("WindowSize", i);

			// Save preference of prediction time
			i = m_iOpt;
			// For "all day", the AM/PM boxes are stored as a negative bit value, so they are
			// restored as they were; the earlier `Grid_Loaded` comment explains the decoding.
			if (i == 0)
			{

				if (checkBoxAM.IsChecked == true) i++;
				if (checkBoxPM.IsChecked == true) i += 2;
				i = -i;
			}
			key.SetValue("AmPmAll", i);

			// Save user selected minimum elevation
			key.SetValue("MinElevation", m_minElevation);

		}

		private void buttonPreferences_Click(object sender, RoutedEventArgs e)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(m_MrOrbitRegistrySection);

			Preferences pref = new Preferences();
			pref.m_bPrefAzDecimal = m_bPrefAzDecimal;
			pref.m_PrefGoingRadio = m_PrefGoingRadio;
			// Results are copied and saved only when the dialog returns true, with the decimal
			// flag stored as 1 or 0.
			bool? result = pref.ShowDialog();
			if (result == true)
			{
				m_bPrefAzDecimal = pref.m_bPrefAzDecimal;
				m_PrefGoingRadio = pref.m_PrefGoingRadio;
				key.SetValue("PrefAzDecimal", m_bPrefAzDecimal ? 1 : 0);
				key.SetValue("PrefGoingRadio", m_PrefGoingRadio);
			}

			return;
		}

		// User selected the minumum elevation for predictions
		private void comboBoxMinElevation_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Takes the newly selected item and removes the degree sign (character 176) at index
			// 2, which every list entry has; for example, "45°" becomes 45.
			string z = (string)e.AddedItems[0];

			// Strip of degree symbol for conversion to digits
			if (z[2] == 176)
			{
				z = z.Remove(2);
			}
			m_minElevation = Int32.Parse(z);
		}

		string azToCompass(int az) {

			string[] compassPoint = { "N  ", "NNE", "NE ", "ENE", "E  ", "ESE", "SE ", "SSE", "S  ", "SSW", "SW ", "WSW", "W  ", "WNW", "NW ", "NNW" };

			// Each of the 16 points covers 22.5 degrees centred on its direction, so 11.25 is
			// added before dividing. For example, 100 gives 111.25/22.5 = 4, which is "E  "; 350
			// gives 16, which wraps to "N  ".
			az = (int)((az + 11.25) / 22.5);
			if (az > 15) {
				az = 0;
			}

			return compassPoint[az];

		}
	}
}
