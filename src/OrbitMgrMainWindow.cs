using System;
using System.Windows;

namespace MrOrbit21
{
	class CSatellite
	{

		/// <summary>
		/// These site values are static, so they are shared by every CSatellite.
		/// </summary>
		public static double m_SiteLongitude = 0.0, // east longitude, radians
					  m_SiteLatitude = 0.0; // latitude, radians
		public static int m_SiteElevationFeet = 0,
				   m_SiteTimeZoneHour = 0;
		/// <summary>
		/// 0.35 rad is about 20 degrees.
		/// </summary>
		public static double m_minElevation = 0.35; // radians

		//---[ CSatellite attributes ]
		//---[ From TLE ]
		public string m_Name, m_Name2, m_NasaName;
		public double m_inclination;
		public double m_BigOmega; // radians
		public double m_LittleOmega;
		public double m_eccentricity;
		public double m_MeanAnomaly;
		public double m_MeanMotion; // rev/day
		public double m_MeanMotionDot;
		public double m_SizeForMagPrediciton;
		public double m_Epoch; // epoch of the elements (Julian day), used by GetSatellitePosition

		//---[ computed by GetSatellitePosition ]
		private double m_xsat, m_ysat, m_zsat;  // km
		private double m_rsat; // km
		private double m_asat; // km
		private double m_xEarth, m_yEarth, m_zEarth;
		private double m_xc; // distance in the xy plane from the center of the Earth to the site

		private double m_gamma, m_z;
		private double m_co, m_so;
		private double m_dx, m_dy, m_dz;	// satellite minus position of observer
		private double m_vxs, m_vys, m_vzs;// velocity of satellite
		public double m_ds; // range

		//---[ structure returned by ComputeSightings ]
		public struct Prediction
		{
			public string name, NasaName, name2;
			public double t, az, el, going, distance, mag, ra, dec;
		} 

		public CSatellite() // constructor
		{ m_Name = null; m_Name2 = null; m_NasaName = null;
		  m_inclination = 0; m_BigOmega = 0; m_LittleOmega = 0; m_eccentricity = 0; 
		  m_MeanAnomaly = 0; m_MeanMotion = 0; m_MeanMotionDot = 0; m_SizeForMagPrediciton = 0; m_Epoch = 0;}
		
		//---[ ComputeSightings ]--------------------------------------------------

		public int ComputeSightings(int julie, ref Prediction[] predictions, int iOpt)
		// Finds the passes on the day julie that rise above m_minElevation, stores up to 16 of
		// them in predictions and returns the number of passes iNumPasses.
		// iOpt = 2 : start the search at ss
		// iOpt = 1 : stop the search after sr
		// iOpt > 0 : skip passes between sr and ss, passes in the Earth's shadow and passes in daylight

		{
			bool bSunSide;
			double t, az, el, ss, sr, t1, Asun, going, time_of_day, sun_ra, sun_dec, mag, HeightAboveShadow, ra, dec, COSSUNDIST;
            int iNumPasses = 0;

			double cd, sd;
			double cp, sp;

			cp = Math.Cos(CSatellite.m_SiteLatitude);	/// lat of observer
			sp = Math.Sin(CSatellite.m_SiteLatitude);	/// lat of observer
			// 0.006694542 is the squared eccentricity of the Earth ellipsoid. 6335.461 below is
			// 6378.16 * (1 - 0.006694542), and 3280.84 converts feet to km.
			double x = Math.Sqrt(1.0 - 0.006694542 * sp * sp); // 1 - eccen^2 * sp^2

			m_xc = (6378.16 / x + m_SiteElevationFeet / 3280.84) * cp;  // distance 
				//in the xy plane from the center of the Earth to a point on the Earth's surface 

			m_zEarth = (6335.461 / x + m_SiteElevationFeet / 3280.84) * sp;
			double rEarth = Math.Sqrt(m_xc * m_xc + m_zEarth * m_zEarth);

			double st;

			SunLoc(julie, out sun_ra, out sun_dec);
			Sunset(julie, out sr, out ss);
			t = m_SiteTimeZoneHour;

			if (iOpt == 2)
				t = ss;

			cd = Math.Cos(m_inclination);
			sd = Math.Sin(m_inclination);
			// Perigee radius in km. For n = 15.5 rev/day, 42241.1 / 15.5^(2/3) ≈ 6796 km semimajor
			// axis, times (1 - e).
			t1 = (1.0 - m_eccentricity) * 42241.1 * Math.Pow(m_MeanMotion, -2.0 / 3.0); // perigee
			
			double e2 = Math.Pow(1.0 - m_eccentricity * m_eccentricity, 2.0);
			st = julie - m_Epoch + t / 24.0;   // st = time since epoch of the elements

			// The node regression rate grows as n^(7/3) and with cos i.
			double k = m_BigOmega - st * cd * 0.00023265 / e2 * Math.Pow(m_MeanMotion, 7.0/3.0); // regression of node
						
			double ukx = Math.Sin(k) * sd;
			double uky = -Math.Cos(k) * sd;

			do // search loop
			{
				time_of_day = sideral(julie, t, CSatellite.m_SiteLongitude);
				m_xEarth = m_xc * Math.Cos(time_of_day);
				m_yEarth = m_xc * Math.Sin(time_of_day);
				var temp = Math.Abs(m_xEarth*ukx + m_yEarth*uky + m_zEarth*cd) / rEarth;

				double q;

				if (temp > 1.0)
					temp = 1.0;
				q = Math.Sqrt(1.0 - temp*temp);

				// The orbit plane is too far from the site for this pass to reach it. Step two
				// hours and let the Earth's rotation bring the site round.
				if ( t1 *  q < rEarth)
				{
					t += 2.0;
					if (t > 24.0 + CSatellite.m_SiteTimeZoneHour) // searched whole day
						break;
					continue;
				}

				// find the closest approach to the site
				FindClosest(julie, ref t);

				if (( Math.Abs(t) > 50.0) || // there's no closest approach
					(t > 24.0 + CSatellite.m_SiteTimeZoneHour) || // out of range
					( (t > sr) && (iOpt == 1) ))
					break;

				// pass is too early, advance to next orbit
				if ((t< CSatellite.m_SiteTimeZoneHour) ||
					 ((iOpt > 0) && (t > sr) && (t < ss)))
				{
					// One orbit as seen from the rotating site, 24/(n - cos i) hours. For n = 15.5
					// and cos i = 0.7 this is 24/14.8 ≈ 1.62 h.
					t += 24.0 / (m_MeanMotion - cd);
					continue;
				}

				// see if sat is above horizon		
				GetElevation(out el);
				if (el > CSatellite.m_minElevation)
				{
				
					GetAzimuth(out az);
					GetDirOfTravel(out going);

					mag = MagEstimate(julie, out HeightAboveShadow, out bSunSide);
					// If sat is in the Earth's shadow, try the next orbit.

					if ( ( HeightAboveShadow < -100.0) &&
						 ( !bSunSide ) &&
						 ( iOpt > 0 )
						) 
					{
						t += 24.0 / (m_MeanMotion - cd);
						if (iOpt > 0)
						{

							if ((t > sr) && (t < ss))
								t = ss; // get far enough away from it.

						}

						continue;
					}

					COSSUNDIST = Math.Cos(sun_dec);
					COSSUNDIST = (m_xEarth*Math.Cos(sun_ra)*COSSUNDIST + m_yEarth*Math.Sin(sun_ra)*COSSUNDIST + m_zEarth*Math.Sin(sun_dec)) / Math.Sqrt(m_xc*m_xc + m_zEarth*m_zEarth);
					if (Math.Abs(COSSUNDIST) > 1.0) // numerical precision
						COSSUNDIST = COSSUNDIST/Math.Abs(COSSUNDIST); 

					// Asun is the sun's altitude at the site in degrees, so -8 means the sun must
					// be at least 8 degrees below the horizon.
					Asun = 90.0 - Math.Acos(COSSUNDIST) * 57.29577951308232;

					if ( (iOpt > 0) && (Asun > -8.0)) // sun not far enough below the horizon
					{
						t += 24.0 / (m_MeanMotion - cd);
						if (t > sr && t < ss)
							t = ss; // get far enough away from it.

						continue;
					}

					// valid sighting
					if (iNumPasses <= 15)
					{	
						// t runs from m_SiteTimeZoneHour to 24 + m_SiteTimeZoneHour, so the stored
						// time lies in 0..24.
						predictions[iNumPasses].t = t - CSatellite.m_SiteTimeZoneHour;
						if (az < 0.0)
							az += 2.0 * Math.PI;
						predictions[iNumPasses].az = az * 57.29577951308232;
						predictions[iNumPasses].distance = m_ds;
						predictions[iNumPasses].el = el * 57.29577951308232;
						predictions[iNumPasses].going = going * 57.29577951308232;
						predictions[iNumPasses].mag = mag;
						predictions[iNumPasses].name = m_Name;
						predictions[iNumPasses].NasaName = m_NasaName;
						predictions[iNumPasses].name2 = m_Name2;
			
						GetRaDec (out ra, out dec);

						predictions[iNumPasses].ra = ra;
						predictions[iNumPasses].dec = dec;

						iNumPasses++;
					}
				}

				// advance to next orbit
				t += 24.0 / (m_MeanMotion - cd);

				if (iOpt > 0)
				{

					if ((t > sr) && (t < ss))
						t = ss; // get far enough away from it.
				}

			} while (true);

			return iNumPasses;
		}

		//---[ Sunset ] ---------------------------------------

		public static void Sunset(int jd, out double sr, out double ss)
		// Finds solar rise and set for local time (hrs) for given jd,
		// latitude, and east longitude.
		// It uses the function SunLoc to estimate the RA and DEC of the sun.
		{

			double cp, sp; // cospl sinpl
			double cs, sl, se, sf, sg;
			double cr, sw, tt;
			double sun_ra, sun_dec;

			SunLoc(jd, out sun_ra, out sun_dec);

			cp = Math.Cos(CSatellite.m_SiteLatitude);
			sp = Math.Sin(CSatellite.m_SiteLatitude);

			tt = CSatellite.sideral(jd, 0, CSatellite.m_SiteLongitude);


			cs = Math.Cos(sun_ra) * Math.Cos(sun_dec) * cp;
			sl = Math.Sin(sun_ra) * Math.Cos(sun_dec) * cp;
			se = Math.Sin(sun_dec) * sp;
			cr = cs * cs + sl * sl - se * se;
			// A negative value means the sun never crosses the horizon that day. It is clamped so
			// Sqrt stays defined.
			if (cr < 0.0)
			{
				cr = 0.0;
			}

			sw = Math.Sqrt(cr);
			sf = -sl * se + cs * sw;
			sg = -sl * se - cs * sw;

			cr = -cs * se + sl * sw;
			se = -cs * se - sl * sw;
			// 3.819718634 is 12/pi, converting radians to hours.
			se = (Math.Atan2(sf, se) - tt) * 3.819718634;
			cs = (Math.Atan2(sg, cr) - tt) * 3.819718634;

			// The truncated whole-day shift usually puts the time after m_SiteTimeZoneHour. With
			// zone -5 and se = -10, (5/24 + 1) truncates to 1, giving ss = 14.
			ss = se + 24.0 * (int)((CSatellite.m_SiteTimeZoneHour - se) / 24.0 + 1.0);
			sr = cs + 24.0 * (int)((CSatellite.m_SiteTimeZoneHour - cs) / 24.0 + 1.0);

			return;
		}

		//---[ SunLoc ]-----------------------------------------

		static void SunLoc(int jd, out double sun_ra, out double sun_dec)
		// Estimates the right ascention and declination of the sun
		// as a function of julian day
		// Uses: Solar Ephemeris (Van Flandern and Pulkkinen) Ap. J. Supp. 41 pg. 391-411
	{
		double sd, cd, ms, mc, me, ds, sa, sb;
		
		ds = 0.9891538 + 0.002737911 * (jd - 2445700);
		ds = (ds - (int)ds) * 2 * Math.PI;
		me = Kepler(ds, 0.0167091);
		mc = 2.0 * Math.Atan(1.016851 * Math.Tan(me / 2.0)) + 4.935121;
		cd = Math.Cos(mc);
		sd = Math.Sin(mc);
		ms = 0.917408;
		sa = sd * ms;
		sb = 0.3979486;
		sun_ra = Math.Atan2(sa, cd);
		sun_dec = Math.Asin(sd * sb);

	}


		//---[ Kepler ]-----------------------------------------

		static double Kepler(double ma, double e)
	{
		double dl = ma, ta, t1, t2;

		t2 = ta = t1 = dl;

		for (int i = 0; i < 1000; i++)
		{
			ta = ma + e * Math.Sin(dl);
			// Fixed-point iteration stops when a value repeats one of the last three. After 1000
			// rounds without that it returns 0.
			if (ta == t1 || ta == t2 || ta == dl)
			{
				return ta;
			}

			t1 = t2;
			t2 = dl;
			dl = ta;
		}

		return 0;
	}

		//---[ sideral ]-----------------------------------------

		static double sideral(int jd, double t, double longitude)
		// Returns the siderial (local) time for a given julian day,
		// time of day, and longitude
		// t : hr [0, 24]
		// longditude :  east longitude, rad
	{
		double dum;
		const double tpi = 2 * Math.PI;

		// A day holds 23.93447 sidereal hours. Adding tpi before the loop keeps a negative
		// fractional part or longitude above zero, so the result lies in (0, 2pi].
		dum = 0.2745969 + 0.002737918 * (jd - 2445700) + t / 23.93447;
		dum = (dum - (int)dum) * tpi + longitude + tpi;
		while (dum > tpi)
			dum -= tpi;
		return dum;
	}

		//---[ FindClosest ] -------------------------------------------------

		private void FindClosest(int Julie, ref double t)
		// Moves t (hours) to the time of closest approach of the satellite to the site.
		// Each step expands the squared distance around t to third order in the time
		// step and solves the resulting cubic with Cardano's formula.
	{
		// 0.2625162 is 2pi / 23.93447 rad per hour.
		const double omega_e = 0.2625162; // rotation of the Earth, rad/hr
		double vx, vy, ax, ay;
		double go, cdT, sdT, v, cosi, sini, gu;
		double rx, ry, rz;
		bool bDone = false;
		int iteration=0;
		while (true)
		{
				
			GetSatellitePosition(Julie, t);
			// velocity and acceleration of the site
			vx = -m_yEarth * omega_e; 
			vy = m_xEarth * omega_e; 
			ax = -m_xEarth * omega_e * omega_e;
			ay = -m_yEarth * omega_e * omega_e;
					
			// velocity of the satellite, km/hr
			go = (m_z - m_gamma); 
			cdT = Math.Cos(go);
			sdT = Math.Sin(go);
			// Vis-viva speed with GM = 398601 km^3/s^2, times 3600 for km/hr.
			v = Math.Sqrt(398601.0 * (2.0 / m_rsat - 1.0 / m_asat)) * 3600.0;
			cosi = Math.Cos(m_inclination);
			sini = Math.Sin(m_inclination);
			m_vxs = -v * (sdT * m_co + cdT * cosi * m_so);
			m_vys = -v * (sdT * m_so - cdT * cosi * m_co);
			m_vzs = v * cdT * sini;

			// acceleration of the satellite, GM in km^3/hr^2
			gu = -5.16586896e+12 / Math.Pow(m_rsat, 3.0);
			rx = gu * m_xsat;
			ry = gu * m_ysat;
			rz = gu * m_zsat;

			// relative position, velocity and half acceleration
			double dx = ( m_xsat - m_xEarth );
			double dvx = (m_vxs - vx);
			double hax = 0.5*(rx - ax);
			double rax = hax + hax;
			
			double dy = ( m_ysat - m_yEarth );
			double dvy =  ( m_vys - vy);
			double hay = 0.5*(ry - ay);
			double ray = hay + hay;
			
			double dz = ( m_zsat - m_zEarth );
			double dvz = ( m_vzs );
			double haz = 0.5*rz;
			double raz = haz + haz;

			// coefficients of the cubic in the time step
			var c0 = dvx*dx + dvy*dy + dvz*dz;
			var c1 = dx*rax + dy*ray + dz*raz + dvx*dvx + dvy*dvy + dvz*dvz;
			var c2 = dvx*rax + dvy*ray + dvz*raz + dvx*hax + dvy*hay + dvz*haz;
			var c3 = hax*rax + hay*ray + haz*raz;

			var dt1 = c2 / c3;
			var dt2 = c1 / c3;
			var dt3 = c0 / c3;
			var hp = dt2 - dt1 * dt1 / 3.0;

			var cube = (2.0 * dt1 * dt1 * dt1 - 9.0 * dt1 * dt2) / 27.0 + dt3;
			var discriminant = cube * cube / 4.0 + hp * hp * hp / 27.0;

			// A negative discriminant means three real roots with no single one to pick, so the
			// search moves on by half of the 24/(n - cos i) orbit step.
			if (discriminant < 0.0)
			{
				// no single real root, try half an orbit later
				t = t + 12.0 / (m_MeanMotion - cosi);
				continue;
			}

			// Cardano's formula
			var sqrtDiscriminant = Math.Sqrt(discriminant);
			double p = -cube / 2.0 + sqrtDiscriminant;	
			double temp = Math.Pow(Math.Abs(p), 1.0 / 3.0);
			if (p < 0.0)
				temp = -temp;

			p = -cube / 2.0 - sqrtDiscriminant;
			double m = Math.Pow(Math.Abs(p), 1.0 / 3.0);
			if (p < 0.0) 
				m = -m;
			
			m = temp + m - dt1 / 3.0;

			t = t + m;
			iteration++;

			// The search gives up by pushing |t| past 50 hours or after 100 steps.
			// ComputeSightings reads |t| > 50 as "no closest approach".
			if (Math.Abs(t) > 50.0 || iteration > 99)
				bDone = true;

			if (bDone)
			{
				GetSatellitePosition(Julie, t);
				return;
			}

			// After a step under 10 s the loop makes one more step and then returns, refreshing
			// the position at the final t.
			if (Math.Abs(m) < 0.002778) // 10 seconds
				bDone = true;
		}
		
	}

		//---[ GetElevation ] -----------------------------------------

		public void GetElevation(out double el)
	{
		// This sets m_dx, m_dy, m_dz and m_ds, which GetAzimuth, GetRaDec, MagEstimate and LOSR
		// read. Call it after GetSatellitePosition and before them.
		m_dx = m_xsat - m_xEarth;
		m_dy = m_ysat - m_yEarth;
		m_dz = m_zsat - m_zEarth;
		m_ds = Math.Sqrt(m_dx * m_dx + m_dy * m_dy + m_dz * m_dz);

		double dum;
		double y;

		dum = Math.Sqrt(m_xc * m_xc + m_zEarth * m_zEarth) * this.m_ds;
		y = (m_xEarth * m_dx + m_yEarth * m_dy + m_zEarth * m_dz) / dum;
		if (Math.Abs(y) > 1.0) // shouldn't happen
			y /= Math.Abs(y);
		el = Math.Asin(y);

	}

		//---[ GetAzimuth ] -----------------------------------------

		public void GetAzimuth(out double az)
		// Computes azimuth angle given latitude, satellite-site
		// vector :  az=0: north
	{
		az = Math.Atan2(m_dy * m_xEarth - m_dx * m_yEarth,
			m_dz * Math.Cos(CSatellite.m_SiteLatitude) * m_xc - m_dy * Math.Sin(CSatellite.m_SiteLatitude) * m_yEarth - m_dx * Math.Sin(CSatellite.m_SiteLatitude) * m_xEarth);

		if (az < 0)
			az += 2 * Math.PI;
	}

		//---[ LOSR ] -----------------------------------------------------

		public double LOSR()
		// Returns the angular rate in deg/s of the satellite as seen
		// from the site, for a satellite position (m_dx, m_dy, m_dz)
		// and velocity (m_vxs, m_vys, m_vzs)
	{
		double vx, vy, v, cs, ss;

		// velocity relative to the rotating earth
		vx = m_vxs + m_yEarth * 7.292116666666666e-05;
		vy = m_vys - m_xEarth * 7.292116666666666e-05;

		// speed and cosine of the angle to the line of sight
		v = Math.Sqrt(vx * vx + vy * vy + m_vzs * m_vzs);
		cs = Math.Abs(m_dx * vx + m_dy * vy + m_dz * m_vzs) / (v * m_ds);

		if (cs > 1.0) // shouldn't happen
			cs = 1.0;
		ss = Math.Sqrt(1 - cs * cs);

		return 57.29577951308232 * ss * v / m_ds;
	}


		//---[ DirOfTravel ] ---------------------------------------------------

		public void GetDirOfTravel(out double dot)
		// direction of travel in radians, measured from N
	{
		
		double den = Math.Sqrt(m_xsat*m_xsat+m_ysat*m_ysat);
		  double ca = m_ysat/den;
		  double sa = m_xsat/den;

		  double cp = m_zsat/m_rsat;
		  double sp = den/m_rsat;

		  double go = m_z - m_gamma;
		  double cd = Math.Cos(go);
		  double sd = Math.Sin(go);

		  // No 3600 factor here, so this overwrites m_vxs..m_vzs in km/s, while FindClosest leaves
		  // them in km/hr. LOSR's 7.29e-5 rad/s Earth rate fits only after this method has run.
		  double omega = Math.Sqrt(398601.0*(2.0/m_rsat - 1.0 / m_asat));
		  m_vxs = -omega*(sd*m_co+cd*Math.Cos(m_inclination)*m_so);
		  m_vys = -omega*(sd*m_so-cd*Math.Cos(m_inclination)*m_co);
		  m_vzs = omega*cd*Math.Sin(m_inclination);

		  // direction of travel wrt N
		  double X = m_vys*sa-m_vxs*ca;
		  double Y = m_vzs*sp-m_vys*ca*cp-m_vxs*cp*sa;
		  dot = Math.Atan2( X , Y );
		  if (dot < 0)
			dot += 2.0*Math.PI;
	}

		//---[ GetSatellitePosition ]--------------------

		public void GetSatellitePosition(int Julie, double t)
		// gets position of satellite (m_xsat, m_ysat, m_zsat)
		// based on time julie (julian day) + t (hours)
	{
		double si, ci, e, e2, q, go, time_of_day;
		double arga_p, avg_mm, mod_mm, temp, perigee, node, ea, ta;
	  
		si = Math.Sin(m_inclination);
		ci = Math.Cos(m_inclination);
		e = m_eccentricity;
		e2 = Math.Pow(1.0 - e * e, 2.0);
		q = Math.Sqrt((1.0 + e) / (1.0 - e)); // relates eccentric and true anomaly
		go = Julie - m_Epoch + t / 24.0;
		time_of_day = sideral(Julie, t, CSatellite.m_SiteLongitude);
		m_xEarth = m_xc * Math.Cos(time_of_day);
		m_yEarth = m_xc * Math.Sin(time_of_day);

		// update mean anomaly
		arga_p = m_MeanAnomaly + m_MeanMotion * go + m_MeanMotionDot*go*go;
			
		// m_MeanAnomaly is taken in revolutions here, to match m_MeanMotion in rev/day. The cast
		// truncates toward zero, so a negative remainder needs the +1 to land in [0, 1).
		arga_p -= (int) arga_p;
		if (arga_p < 0)
			arga_p += 1.0;
		arga_p = arga_p * 2.0 * Math.PI;
		
		// mean motion averaged since epoch and current mean motion
		avg_mm = m_MeanMotion + m_MeanMotionDot * go / 2.0;
		mod_mm = m_MeanMotion + m_MeanMotionDot * go;

		// adjust for oblateness of earth
		temp = -go * 0.00023265 / e2 * Math.Pow(avg_mm, 7.0 / 3.0);
		// The perigee drift factor changes sign where sin^2 i = 0.8, at about 63.4 degrees
		// inclination.
		perigee = m_LittleOmega + temp * (2.5 * Math.Pow(si, 2.0) - 2.0);

		// update right ascention of ascending node
		node = m_BigOmega + temp * ci;

		m_so = Math.Sin(node);
		m_co = Math.Cos(node);

		// solve Kepler's equation
		ea = Kepler(arga_p, e);
		ta = 2.0 * Math.Atan(q * Math.Tan(ea / 2.0)); // true anomaly
		m_gamma = Math.Atan(e * Math.Sin(ta) / (1.0 + e * Math.Cos(ta))); // flight path angle
		m_z = ta + perigee; // argument of latitude


		// satellite coordinates
		double cq = Math.Cos(m_z);
		double sq = Math.Sin(m_z);
		m_asat = 42241.1 * Math.Pow(mod_mm, -2.0 / 3.0); // semimajor axis km
		m_rsat = m_asat * (1.0 - e * Math.Cos(ea));
		m_xsat = m_rsat * (cq * m_co - sq * ci * m_so);
		m_ysat = m_rsat * (cq * m_so + sq * ci * m_co);
		m_zsat = m_rsat * sq * si;

	}

		//---[ GetRaDec ]-------------------------------------------------

		public void GetRaDec(out double ra, out double dec)
		// Compute right ascention and declination for the satellite
	{
		// Atan2 gives (-0.5, 0.5] revolutions, so the next line yields (12, 36] and the loop
		// brings it into (0, 24] hours.
		ra = Math.Atan2(m_dy, m_dx) / 2.0 / Math.PI;
		ra = 24.0 * (ra - (int)ra) + 24.0;
		while (ra > 24.0) // shouldn't happen
			ra -= 24.0;
		dec = m_dz / m_ds;
		if (Math.Abs(dec) > 1.0) // shouldn't happen
			dec /= Math.Abs(dec);
		dec = 57.29577951308232 * Math.Asin(dec);
	}

		//---[ MagEstimate ] -----------------------------------

		public double MagEstimate(int jd, out double HeightAboveShadow, out bool bSunSide)
		// This formula determines the magnitude based on the size of the object,
		// the distance to the observer and the phase angle to the sun
	{
		double sun_ra, sun_dec;
		SunLoc(jd, out sun_ra, out sun_dec);

		double cd = Math.Cos(sun_ra) * Math.Cos(sun_dec);
		double sd = Math.Sin(sun_ra) * Math.Cos(sun_dec);
		double se = Math.Sin(sun_dec);
		double cosine = (cd * m_dx + sd * m_dy + se * m_dz) / m_ds;
 
		if (Math.Abs(cosine) > 1.0) // floating point errors
			cosine /= Math.Abs(cosine);
		double A = Math.Acos(cosine);
		double mag = m_SizeForMagPrediciton * A / ( Math.PI * m_ds * m_ds);

		if (mag < 1.0e-6)
			mag = 1.0e-6; // so -log(0) doesn't happen
		// Dividing by 0.9210 (ln 10 / 2.5) gives -2.5 log10. The 1e-6 floor caps the raw value
		// near 15, and the result is then rounded to 0.1 and held at 9.9.
		mag = -Math.Log(mag) / .9210;

		mag = (int)(mag * 10 + 0.5) / 10.0;
		if (mag > 9.9)
			mag = 9.9;


		double z = Math.Sqrt(m_xc*m_xc + m_zEarth*m_zEarth);

		cd = Math.Cos(sun_ra) * Math.Cos(sun_dec);
		sd = Math.Sin(sun_ra) * Math.Cos(sun_dec);
		se = Math.Sin(sun_dec);
		cosine = (cd*m_xsat + sd*m_ysat + se*m_zsat) / m_rsat;  // where the sun is seen from the satellite
		
		bSunSide = cosine > 0;

		if (Math.Abs(cosine) > 1.0) // floating point can be a problem.
			cosine /= Math.Abs(cosine);

		// This is the distance from the sun-Earth line less the site radius. Below -100 km on the
		// far side, ComputeSightings treats the satellite as in shadow.
		HeightAboveShadow = m_rsat * Math.Sqrt(1.0 - cosine*cosine) - z ;
		
		return mag;
	}

		//---[ JD2DOW ] ------------------------------------------------

		public static int JD2DOW(int jd)
	{
		return (jd + 1) % 7;
	}

		//---[ JulianDay ] ---------------------------------------------
		public static int JulianDay(int year,	int month,	int day)
		//Convert the day, year, month to julian day 
		// valid after the year 1582 	  
	{	
		double B;
		int A, C;
		B = 0.0;
		C = 0;
		
		int y = year;
		int m = month;

		// January and February count as months 13 and 14 of the year before, so a leap day falls
		// at the end of the counted year. 30.6001 keeps the truncation from dropping a day on
		// exact products.
		if (m<3)
		{
			y--;
			m += 12;
		}

		if (y<0) // negative numbers round differently
		{
			B = -0.75;
		}
		else if ((year == 1582 && (month > 10 || (month == 10 && day > 4 )))||(year > 1582))
		{ 
			A = y/100;
			C = 2 - A + A/4;
		}

		return (int)( 365.25*y + B) + (int)(30.6001*(m+1)) + day + C + 1720995;
	}

		//---[ UnJulian ]-------------------------------------
		
		public static void UnJulian(int jd,	out int year, out int month, out int day)
	{
		int b, c, y, d;

		// Integer truncating division does the calendar rounding, so jd must be positive.
		c = jd + 68569;
		d = 4 * c / 146097;
		c = c - (146097 * d + 3) / 4 ;
		b = 4000 * (c + 1) / 1461001;  
		c = c - 1461 * b / 4 + 31;  
		y = 80 * c / 2447;  
		day = c - 2447 * y / 80;  
		c = y / 11;  
		month = y + 2 - 12 * c;  
		year = 100 * (d - 49) + b + c;

	}

	}

	//---[ PredictionCompare ]-----------------------------------------
	// Orders the boxed predictions of a day by local time, earliest first

	class PredictionCompare : System.Collections.IComparer
	{
		public int Compare(object a, object b)
		{
			// Both arguments must be boxed Prediction values or the unboxing cast throws.
			return ((CSatellite.Prediction)a).t.CompareTo(((CSatellite.Prediction)b).t);
		}
	}
}
