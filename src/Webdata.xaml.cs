/*
 * Offers several ways to choose the satellite data file used for predictions: browsing for a file,
 * downloading a list into a chosen folder, pulling the ISS entry out of the visual list, splitting
 * the Starlink list by launch, or using pasted element text. Each download button saves its file
 * under a name stamped with the UTC year and a three-digit day of year, then puts the resulting
 * path in textBoxSatDat. While a download runs on the UI thread, enableAll locks every control.
 * The caller reads m_bOKWasPressed and the text boxes after the window closes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Automation.Provider;
using System.Windows.Threading;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Windows.Navigation;



namespace MrOrbit21 {
    /// <summary>
    /// Interaction logic for WebData.xaml
    /// </summary>
    public partial class WebData : Window {
        /// <summary>
        /// Cleared in Grid_Loaded and set only by the OK button, so closing the window any other
        /// way leaves it false.
        /// </summary>
        public bool m_bOKWasPressed;
        /// <summary>
        /// Copied into textBoxOther when the grid loads, so the caller must set it before showing
        /// the window.
        /// </summary>
        public string m_OtherURL;
        /// <summary>
        /// Set only when buttonGet100_Click runs to its end; buttonISSOnly_Click clears it first so
        /// that null afterwards means the extraction did not finish.
        /// </summary>
        public string m_ISSFilename;


        public WebData() {
            InitializeComponent();
            // Ties this dialog to the application's main window.
            Owner = Application.Current.MainWindow;
        }   // constructor


        private void Hyperlink_RequestNavigate(object sender,
                   System.Windows.Navigation.RequestNavigateEventArgs e) {
            // Hands the link's absolute URI to the shell to open, rather than navigating inside
            // this window; Handled stops any further navigation.
            System.Diagnostics.Process.Start(
                  new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }


        private void Grid_Loaded(object sender, RoutedEventArgs e) {
            StringBuilder sb = new StringBuilder(4096);
            sb.Append("When you press the Make Predictions button MrOrbit will read in satellite data from ");
            sb.Append("your hard drive from a file you select. Before you browse for the file you want you ");
            sb.Append("now have the option of getting the latest version of satellite data.");
            textBlockInfo.Text = sb.ToString();
            textBoxVisual.Text = "https://www.celestrak.com/NORAD/elements/visual.txt";
            textBoxOther.Text = m_OtherURL;
            m_bOKWasPressed = false;
        }   // Grid_Loaded


        private void buttonSatDatFolder_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog dlg;

            using (dlg = new System.Windows.Forms.FolderBrowserDialog()) {
                // The browser starts at whatever folder is currently typed in the box.
                dlg.SelectedPath = textBoxSatDatFolder.Text;
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK) {
                    textBoxSatDatFolder.Text = dlg.SelectedPath;
                }
            }   // using
        }   // buttonSatDatFolder_Click


        private void buttonBrowseSatDat_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.OpenFileDialog dlg =
                  new System.Windows.Forms.OpenFileDialog();
            dlg.Title = "Open satellite data file";
            dlg.Filter = "Text files (*.txt)|*.txt|Dat files (*.dat)|*.dat|All files (*.*)|*.*";
            dlg.DefaultExt = ".txt";
            dlg.InitialDirectory = textBoxSatDatFolder.Text;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                textBoxSatDat.Text = dlg.FileName;
            }
        }   // buttonBrowseSatDat_Click


        private void buttonOK_Click(object sender, RoutedEventArgs e) {
            m_bOKWasPressed = true;
            Close();
        }   // buttonOK_Click


        private void buttonGet100_Click(object sender, RoutedEventArgs e) {
            DateTime utc = DateTime.UtcNow;
            FileStream fsVisual, fsISS;
            int nDOY;
            string filenameVisual = "";
            string filenameISS;

            // Appending the backslash to the text box itself lets file names be concatenated
            // directly onto its text below.
            if (!textBoxSatDatFolder.Text.EndsWith("\\"))
                textBoxSatDatFolder.Text += "\\";
            if (!Directory.Exists(textBoxSatDatFolder.Text)) {
                MyMessageBox(textBoxSatDatFolder.Text + " folder does not exist", "Message");
                return;
            }   // if textBoxSatDatFolder.Text does not exist

            enableAll(false);
            // One plus the difference of the JulianDay values for today and January 1, so January
            // 1 gives 1 and February 3 gives 34, written as "034".
            nDOY = 1 + CSatellite.JulianDay(utc.Year, utc.Month, utc.Day) - CSatellite.JulianDay(utc.Year, 1, 1);
            filenameVisual = textBoxSatDatFolder.Text + "Visual_" + utc.Year.ToString() + "_" + nDOY.ToString("000") + ".txt";
            using (WebClient client = new WebClient()) {
                try {   // in case there is no internet connection.
                    // Sets the TLS protocols for the whole process before the https download.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    client.DownloadFile(textBoxVisual.Text, filenameVisual);
                }
                catch {
                    // Any exception, such as no connection, is reported, and the controls are
                    // re-enabled before returning.
                    MyMessageBox("Failed to get " + filenameVisual, "Message");
                    enableAll(true);
                    return;
                }
                // The visual file becomes the selected data file even if the ISS extraction below
                // fails.
                textBoxSatDat.Text = filenameVisual;
                // For example Visual_<year>_034.txt becomes ISS_Alone_<year>_034.txt in the same
                // folder.
                filenameISS = filenameVisual.Replace("Visual", "ISS_Alone");
                string sLine1;
                try {   // in case the Visual file does not exist yet.  UTC may be ahead of the US.
                    fsVisual = File.Open(filenameVisual, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                catch {
                    // Returns without a message and leaves m_ISSFilename unchanged.
                    enableAll(true);
                    return;
                }
                try {
                    // FileMode.Create truncates any ISS file left from an earlier run on the same
                    // day.
                    fsISS = File.Open(filenameISS, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch {
                    enableAll(true);
                    // The visual stream has no reader wrapping it yet on this path, so it is
                    // closed by hand.
                    fsVisual.Close();
                    return;
                }
                // The first line containing "ISS" is taken as the name line, and the next two
                // lines as its elements; only that first match is copied. If the last lines run
                // out, ReadLine returns null and WriteLine writes an empty line.
                using (TextReader tr = new StreamReader(fsVisual)) {
                    while ((sLine1 = tr.ReadLine()) != null) {
                        if (sLine1.IndexOf("ISS") >= 0) {
                            using (TextWriter tw = new StreamWriter(fsISS)) {
                                tw.WriteLine(sLine1);
                                tw.WriteLine(tr.ReadLine());
                                tw.WriteLine(tr.ReadLine());
                            }
                            fsISS.Close();
                            break;
                        }   // if this is for the ISS
                    }   //while
                }   // using tr
                fsVisual.Close();
                fsISS.Close();
            }   // using WebClient other than Visual
            enableAll(true);
            // Reached even when no line contains "ISS", in which case the named file is empty.
            m_ISSFilename = filenameISS;
        }   // buttonGet100_Click


        /// <summary>
        /// Here the backslash goes into the builder, not into the text box, and the folder check
        /// uses the raw text.
        /// </summary>
        private void buttonGetOther_Click(object sender, RoutedEventArgs e) {
            DateTime utc = DateTime.UtcNow;
            int pos, nDOY;
            StringBuilder sb = new StringBuilder(1024);

            nDOY = 1 + CSatellite.JulianDay(utc.Year, utc.Month, utc.Day) - CSatellite.JulianDay(utc.Year, 1, 1);
            sb.Append(textBoxSatDatFolder.Text);
            if (!textBoxSatDatFolder.Text.EndsWith("\\"))
                sb.Append('\\');
            if (!Directory.Exists(textBoxSatDatFolder.Text)) {
                MyMessageBox(textBoxSatDatFolder.Text + " folder does not exist", "Message");
                return;
            }   // if textBoxSatDatFolder.Text does not exist
            pos = textBoxOther.Text.LastIndexOf('/');
            // With no slash, or with a slash as the last character, the name would be empty, so it
            // returns silently. This also guarantees that s below has at least one character.
            if (pos < 0 || pos == textBoxOther.Text.Length - 1)
                return;
            enableAll(false);
            string s = textBoxOther.Text.Substring(pos + 1);
            // An ASCII lowercase first letter is shifted by its offset from 'a' to the matching
            // capital.
            if (s[0] >= 'a' && s[0] <= 'z')
                sb.Append((char)('A' + s[0] - 'a'));
            else
                sb.Append(s[0]);
            s = s.Substring(1);
            // The date goes before the last dot of the remaining name, so ".../active.txt" becomes
            // "Active_<year>_034.txt". With no dot after the first character, ".txt" is appended
            // and no date is added.
            pos = s.LastIndexOf('.');
            if (pos > 0)
                sb.Append(s.Insert(pos, "_" + utc.Year.ToString() + "_" + nDOY.ToString("000")));
            else {
                sb.Append(s);
                sb.Append(".txt");
            }
            s = sb.ToString();
            using (WebClient client = new WebClient()) {
                try {   // in case there is no internet connection.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    client.DownloadFile(textBoxOther.Text, s);
                }
                catch {
                    MyMessageBox("Failed to get " + s, "Message");
                    enableAll(true);
                    return;
                }
            }   // using
            textBoxSatDat.Text = s;
            enableAll(true);
        }   // buttonGetOther_Click



        private void buttonUseTLE_Click(object sender, RoutedEventArgs e) {
            // Needs more than 50 characters and a first newline after position 10. The first line,
            // with any trailing '\r' kept, is stored with the prefix "TLE ".
            if (textBoxTLE.Text.Length > 50) {
                int pos = textBoxTLE.Text.IndexOf('\n');
                if (pos > 10)
                    textBoxSatDat.Text = "TLE " + textBoxTLE.Text.Substring(0, pos);
            }   // if there is enough text
        }   // buttonUseTLE_Click


        /// <summary>
        /// Every button and text box is toggled. DoEvents pumps the queue so the new state is
        /// painted before a blocking download starts.
        /// </summary>
        private void enableAll(bool bEnable = true) {
            buttonBrowseSatDat.IsEnabled = bEnable;
            buttonGet100.IsEnabled = bEnable;
            buttonGetOther.IsEnabled = bEnable;
            buttonOK.IsEnabled = bEnable;
            buttonSatDatFolder.IsEnabled = bEnable;
            buttonUseTLE.IsEnabled = bEnable;
            buttonISSOnly.IsEnabled = bEnable;
            buttonStarlinkSplit.IsEnabled = bEnable;
            textBoxOther.IsEnabled = bEnable;
            textBoxSatDat.IsEnabled = bEnable;
            textBoxSatDatFolder.IsEnabled = bEnable;
            textBoxTLE.IsEnabled = bEnable;
            textBoxVisual.IsEnabled = bEnable;
            System.Windows.Forms.Application.DoEvents();
        }   // enableAll


        /// <summary>
        /// Shows the dialog modally, so the calling handler waits until it is dismissed.
        /// </summary>
        static public void MyMessageBox(string message, string title = "Message") {
            CenteredMessageBox dlg = new CenteredMessageBox();
            dlg.Title = title;
            dlg.textBlockMessage.Text = message;
            dlg.ShowDialog();
        }   // MyMessageBox

        /// <summary>
        /// Runs the Visual download handler directly; its sender and event arguments are unused, so
        /// nulls are passed.
        /// </summary>
        private void buttonISSOnly_Click(object sender, RoutedEventArgs e) {
            m_ISSFilename = null;
            buttonGet100_Click(null, null);
            if (m_ISSFilename != null)
                textBoxSatDat.Text = m_ISSFilename;
        }   // buttonISSOnly_Click

        /// <summary>
        /// Downloads the Starlink list, then copies consecutive three-line records into one file
        /// per launch. The launch is taken from characters 9 to 13 of the record's first element
        /// line, the launch year and number in the standard element format. Records must be grouped
        /// by launch: a launch that appears again later recreates its file and overwrites it.
        /// </summary>
        private void buttonStarlinkSplit_Click(object sender, RoutedEventArgs e) {
            // don't destroy the original master file
            FileStream fsSatIn, fsSatOut;
            DateTime utc = DateTime.UtcNow;
            bool bNewFile;
            int nDOY = 1 + CSatellite.JulianDay(utc.Year, utc.Month, utc.Day) - CSatellite.JulianDay(utc.Year, 1, 1);

            if (!textBoxSatDatFolder.Text.EndsWith("\\"))
                textBoxSatDatFolder.Text += '\\';
            if (!Directory.Exists(textBoxSatDatFolder.Text)) {
                MyMessageBox(textBoxSatDatFolder.Text + " folder does not exist", "Message");
                return;
            }   // if textBoxSatDatFolder.Text does not exist
            enableAll(false);
            string masterFilename, newFilename;
            masterFilename = string.Format("{0}Starlink_{1}_{2}.txt",
                        textBoxSatDatFolder.Text, utc.Year.ToString(), nDOY.ToString("000"));
            using (WebClient client = new WebClient()) {
                try {   // in case there is no internet connection.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    client.DownloadFile("https://www.celestrak.com/NORAD/elements/starlink.txt", masterFilename);
                }
                catch {
                    enableAll(true);
                    MyMessageBox("Failed to get " + masterFilename, "Message");
                    return;
                }
            }   // using
            try {
                fsSatIn = File.Open(masterFilename, FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch {
                enableAll(true);
                MyMessageBox("Could not open " + masterFilename, "Message");
                return;
            }
            int nFilesWritten = 0;
            string sLine1, sLine2, sLine3, sLaunch, prevLaunch;
            // Disposing the reader closes fsSatIn on every exit, including the early returns.
            using (TextReader tr = new StreamReader(fsSatIn)) {
                sLine1 = tr.ReadLine();
                if (sLine1 != null) {
                    sLine2 = tr.ReadLine();
                    sLine3 = tr.ReadLine();
                    // Assumes at least three lines; a second line shorter than 14 characters
                    // throws here.
                    prevLaunch = sLine2.Substring(9, 5);
                    for (; ; ) {
                        bNewFile = false;
                        // For example, a launch code 20074 gives "20074.txt" in the data folder.
                        newFilename = textBoxSatDatFolder.Text + prevLaunch + ".txt";
                        try {
                            fsSatOut = File.Open(newFilename, FileMode.Create, FileAccess.Write, FileShare.None);
                        }
                        catch {
                            MyMessageBox("Failed to open " + newFilename, "Message");
                            enableAll(true);
                            return;
                        }
                        nFilesWritten++;
                        using (TextWriter tw = new StreamWriter(fsSatOut)) {
                            tw.WriteLine(sLine1);
                            tw.WriteLine(sLine2);
                            tw.WriteLine(sLine3);
                            // Records are read three lines at a time, and a trailing partial
                            // record is dropped. When the code changes, the new record stays in
                            // sLine1 to sLine3 and becomes the first record written to the next
                            // file.
                            for (;;) {
                                sLine1 = tr.ReadLine();
                                if (sLine1 == null)
                                    break;
                                sLine2 = tr.ReadLine();
                                if (sLine2 == null)
                                    break;
                                sLine3 = tr.ReadLine();
                                if (sLine3 == null)
                                    break;
                                sLaunch = sLine2.Substring(9, 5);
                                if (prevLaunch != sLaunch) {
                                    prevLaunch = sLaunch;
                                    bNewFile = true;
                                    break;
                                }   // if new launch code
                                tw.WriteLine(sLine1);
                                tw.WriteLine(sLine2);
                                tw.WriteLine(sLine3);
                            }   // for looping through lines
                        }   // using TextWriter
                        // Reopens a file named after the launch code that has just been updated.
                        if (bNewFile)
                            continue;
                        // End of input: the last file written is selected and the number of files
                        // is reported.
                        Console.Beep();
                        textBoxSatDat.Text = newFilename;
                        sLine1 = nFilesWritten.ToString() + " files extracted from " + masterFilename +
                            "\nFinal launch " + prevLaunch + ".txt has been selected.";
                        MyMessageBox(sLine1 + " You will have to browse to select one of the other launches.", "Finished");
                        enableAll(true);
                        return;
                    }   // forever
                }   // if we read the first line
            }   // using TextReader
        }   // buttonStarlinkSplit_Click
    }   // class WebData
}   // namespace MrOrbit21
