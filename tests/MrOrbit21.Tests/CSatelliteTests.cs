/*
 * Checks CSatellite's pass, sunrise and calendar results for one day against fixed expected
 * values. Tle fills a CSatellite by slicing fixed columns of a two-line element set and turning
 * angles into radians. The constructor sets the static site and minimum elevation that each
 * computation reads, and xUnit builds a fresh instance per test, so every test starts from that
 * state.
 */
using System;
using Xunit;

namespace MrOrbit21.Tests
{
	// Drives CSatellite as MainWindow does: the site as displaySiteInfo sets it, the
	// satellite as parseLine1/parseLine2 read the TLE, the minimum elevation as
	// buttonMakePredictions_Click sets it. Expected passes come from SGP4 and a solar ephemeris.
	public class CSatelliteTests
	{
		/// <summary>
		/// Degrees per radian, 180/π.
		/// </summary>
		const double Deg = 57.29577951308232;
		/// <summary>
		/// 20 September 2008, day 264 of that leap year, which is the ISS epoch date.
		/// </summary>
		static readonly int Day = CSatellite.JulianDay(2008, 9, 20);

		static CSatellite Tle(string name, string line1, string line2)
		{
			CSatellite sat = new CSatellite();
			sat.m_Name = name;
			sat.m_NasaName = line1.Substring(2, 5);
			sat.m_Name2 = line1.Substring(9, 2) + " " + line1.Substring(11, 5);
			sat.m_MeanMotionDot = double.Parse(line1.Substring(33, 10));
			// Day 1 is 1 January, hence the -1: day 264.51782528 lands 263.51782528 days after
			// JulianDay(2008, 1, 1).
			sat.m_Epoch = double.Parse(line1.Substring(20, 12)) + CSatellite.JulianDay(int.Parse(line1.Substring(18, 2)) + 2000, 1, 1) - 1;
			sat.m_inclination = double.Parse(line2.Substring(7, 9)) / Deg;
			sat.m_BigOmega = double.Parse(line2.Substring(16, 9)) / Deg;
			// The leading '.' restores the eccentricity's implied decimal point, turning "0006703"
			// into 0.0006703.
			string temp = '.' + line2.Substring(26, 37);
			sat.m_eccentricity = double.Parse(temp.Substring(0, 8));
			sat.m_LittleOmega = double.Parse(temp.Substring(9, 8)) / Deg;
			// Kept as a fraction of a revolution: 325.0288 / 360 ≈ 0.903.
			sat.m_MeanAnomaly = double.Parse(temp.Substring(18, 8)) / 360.0;
			sat.m_MeanMotion = double.Parse(temp.Substring(27));
			sat.m_SizeForMagPrediciton = sat.m_NasaName == "25544" ? 7000000.0 : 40000.0;
			return sat;
		}

		static CSatellite Iss()
		{
			return Tle("ISS (ZARYA)",
				"1 25544U 98067A   08264.51782528 -.00002182  00000-0 -11606-4 0  2927",
				"2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.72125391563537");
		}

		public CSatelliteTests()
		{
			// Same site as SiteEditor's defaults, with West longitude negative.
			CSatellite.m_SiteLatitude = 32.3166666667 / Deg;
			CSatellite.m_SiteLongitude = -106.7666666667 / Deg;
			CSatellite.m_SiteTimeZoneHour = 6;
			CSatellite.m_SiteElevationFeet = 3992;
			CSatellite.m_minElevation = 20 / Deg;
		}

		static CSatellite.Prediction[] Passes(CSatellite sat, int iOpt, out int n)
		{
			CSatellite.Prediction[] pr = new CSatellite.Prediction[16];
			n = sat.ComputeSightings(Day, ref pr, iOpt);
			return pr;
		}

		[Fact]
		public void AllDayFindsBothIssPasses()
		{
			CSatellite.Prediction[] pr = Passes(Iss(), 0, out int n);

			Assert.Equal(2, n);
			Assert.Equal(3.5475, pr[0].t, 0.01);
			Assert.Equal(44.0, pr[0].az, 1.0);
			Assert.Equal(67.7, pr[0].el, 1.0);
			Assert.Equal(376, pr[0].distance, 10.0);
			Assert.Equal(19.9572, pr[1].t, 0.01);
			Assert.Equal(319.9, pr[1].az, 1.0);
			Assert.Equal(31.2, pr[1].el, 1.0);
			Assert.Equal(640, pr[1].distance, 10.0);
			Assert.Equal("25544", pr[1].NasaName);
		}

		[Fact]
		public void EveningKeepsOnlyTheSunlitPassAndMorningDropsTheShadowedOne()
		{
			// Option 2 keeps only the 19.96 pass, and option 1 keeps none, so the 3.55 pass is
			// rejected as well.
			CSatellite.Prediction[] pr = Passes(Iss(), 2, out int n);
			Assert.Equal(1, n);
			Assert.Equal(19.9572, pr[0].t, 0.01);

			Passes(Iss(), 1, out n);
			Assert.Equal(0, n);
		}

		[Fact]
		public void SunriseAndSunsetAtTheSite()
		{
			CSatellite.Sunset(Day, out double sunrise, out double sunset);

			// Less the six time-zone hours, the expected times are 6.971 h (about 06:58) and
			// 19.025 h (about 19:01).
			Assert.Equal(6.971, sunrise - 6, 0.05);
			Assert.Equal(19.025, sunset - 6, 0.05);
		}

		[Fact]
		public void CalendarConversions()
		{
			int jd = CSatellite.JulianDay(2000, 1, 1);
			Assert.Equal(2451545, jd);
			// 1 January 2000 was a Saturday, so 6 stands for Saturday.
			Assert.Equal(6, CSatellite.JD2DOW(jd));

			CSatellite.UnJulian(jd, out int year, out int month, out int day);
			Assert.Equal((2000, 1, 1), (year, month, day));
		}

		[Fact]
		public void DaysPassesOfTwoSatellitesSortInTimeOrder()
		{
			CSatellite[] sats = { Iss(), Tle("TESTSAT",
				"1 99999U 08001A   08264.00000000  .00000000  00000-0  00000-0 0  0000",
				"2 99999  97.5000 100.0000 0010000  90.0000 270.0000 14.80000000000000") };
			CSatellite.Prediction[] pa = new CSatellite.Prediction[1000];
			int count = 0;
			foreach (CSatellite sat in sats) {
				CSatellite.Prediction[] pr = Passes(sat, 0, out int n);
				for (int k = 0; k < n; k++) {
					pa[count++] = pr[k];
				}
			}

			// Only the first count slots are sorted; after sorting, the two ISS and two TESTSAT
			// passes alternate in time.
			Array.Sort(pa, 0, count, new PredictionCompare());

			Assert.Equal(4, count);
			Assert.Equal(new[] { "25544", "99999", "25544", "99999" }, Array.ConvertAll(pa[..count], p => p.NasaName));
		}
	}
}
