/*
 * Converts OS National Grid references into WGS84 latitude and longitude. Parse reads the two grid
 * letters and the digits into a GridReference in metres, and returns the NaN-filled Invalid value
 * for most bad input instead of throwing. GridReferenceToPosition then runs two stages in order.
 * First, an inverse transverse Mercator projection on the Airy 1830 ellipsoid gives OSGB36
 * latitude and longitude in radians. Second, OSGB36ToWGS84 converts that point to Earth-centred
 * Cartesian coordinates, applies a Helmert transform and reads it back off the WGS84 ellipsoid.
 */
using System;
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.PelroZo
{
	struct GridReference
	{
		public double Easting;
		public double Northing;
		
		/// <summary>
		/// Parse returns this on failure. Test it with IsValid, because NaN is unequal to
		/// everything under ==.
		/// </summary>
		public static readonly GridReference Invalid = new GridReference(Double.NaN, Double.NaN);

		public static bool IsValid(GridReference gridref)
		{
			// default(GridReference) is (0, 0), so it passes this check.
			return !Double.IsNaN(gridref.Easting) && !Double.IsNaN(gridref.Northing);
		}

		public GridReference(double easting, double northing)
		{
			Easting = easting;
			Northing = northing;
		}
	}

	/// <summary>
	/// Parses OS grid references and converts them to WGS84 positions.
	/// </summary>
	class OSGridReference
	{
		/// <summary>
		/// ecc holds the eccentricity squared, (a² − b²) / a², not the eccentricity itself.
		/// </summary>
		public class RefEll
		{
			public double maj;
			public double min;
			public double ecc;

			public RefEll(double major, double minor)
			{
				maj = major;
				min = minor;
				ecc = ((major * major) - (minor * minor)) / (major * major);
			}
		}

		private static double Deg2Rad(double x)
		{
			return (x * (Math.PI / 180.0));
		}

		private static double Rad2Deg(double x)
		{
			return (x * (180.0 / Math.PI));
		}

		private static double SinSquared(double x)
		{
			return (Math.Sin(x) * Math.Sin(x));
		}

		/// <summary>
		/// Both arguments are in radians and are overwritten in place. Height above the ellipsoid
		/// is taken as zero.
		/// </summary>
		private static void OSGB36ToWGS84(ref double latitude, ref double longitude)
		{
			RefEll Airy1830 = new RefEll(6377563.396, 6356256.909); // Airy
			double a = Airy1830.maj;
			double b = Airy1830.min;
			double eSquared = Airy1830.ecc;
			double lat = latitude;
			double lon = longitude;
			// v is the prime vertical radius of curvature at this latitude, used to place the
			// point in Earth-centred Cartesian coordinates.
			double v = a / (Math.Sqrt(1 - (eSquared * SinSquared(lat))));
			double h = 0;
			double x = (v + h) * Math.Cos(lat) * Math.Cos(lon);
			double y = (v + h) * Math.Cos(lat) * Math.Sin(lon);
			double z = ((1 - eSquared) * v + h) * Math.Sin(lat);
			double tx = 446.448;
			double ty = -125.157;
			double tz = 542.060;
			double s = -0.0000204894;
			double rx = Deg2Rad(0.00004172222);
			double ry = Deg2Rad(0.00006861111);
			double rz = Deg2Rad(0.00023391666);
			// Small-angle Helmert transform: translate by tx, ty, tz, scale by 1 + s and rotate by
			// rx, ry, rz, which must be radians for this linear form.
			double xB = tx + (x * (1 + s)) + (-rz * y) + (ry * z);
			double yB = ty + (rz * x) + (y * (1 + s)) + (-rx * z);
			double zB = tz + (-ry * x) + (rx * y) + (z * (1 + s));
			RefEll WGS84 = new RefEll(6378137.0, 6356752.3141);
			a = WGS84.maj;
			b = WGS84.min;
			eSquared = WGS84.ecc;
			// Atan(y/x) only returns values from −π/2 to π/2, so the result holds where xB is
			// positive.
			double longitude1 = Math.Atan(yB / xB);
			double hypotenuse = Math.Sqrt((xB * xB) + (yB * yB));
			// First latitude estimate. The loop refines it nine times (i runs from 1 to 9) and
			// recomputes v each pass, because v depends on latitude.
			double latitude1 = Math.Atan(zB / (hypotenuse * (1 - eSquared)));
			for (int i = 1; i < 10; i++)
			{
				v = a / (Math.Sqrt(1 - (eSquared * SinSquared(latitude1))));
				latitude1 = Math.Atan((zB + (eSquared * v * Math.Sin(latitude1))) / hypotenuse);
			}
			latitude = latitude1;
			longitude = longitude1;
		}

		public static EarthPosition GridReferenceToPosition(GridReference gridref)
		{
			EarthPosition OSGB36position = GridReferenceToOSGB36Position(gridref); //Returns Lat Lon in radians
			double latitude = OSGB36position.LatitudeInRadians;
			double longitude = OSGB36position.LongitudeInRadians;
			OSGB36ToWGS84(ref latitude, ref longitude);
			// FromRadians takes longitude first.
			OSGB36position = EarthPosition.FromRadians(longitude, latitude);
			return OSGB36position;
		}

			private static EarthPosition GridReferenceToOSGB36Position(GridReference gridref)
		{
			//Input the OS grid ref
			double easting = gridref.Easting;
			double northing = gridref.Northing;
			//Get the Lat and Lon in Radians
			double a = 6377563.396, b = 6356256.91;               // Airy 1830 major & minor semi-axes
			double F0 = 0.9996012717;                             // NatGrid scale factor on central meridian
			double lat0 = 49 * Math.PI / 180, lon0 = -2 * Math.PI / 180;  // NatGrid true origin
			double N0 = -100000, E0 = 400000;                             // northing & easting of true origin, metres
			double e2 = 1 - (b * b) / (a * a);                          // eccentricity squared
			double n = (a - b) / (a + b), n2 = n * n, n3 = n * n * n;             // n, n², n³
			double lat = lat0, M = 0;
			// Each pass moves lat by the remaining northing error divided by a·F0, then recomputes
			// the meridional arc M from lat0 to the new lat.
			do
			{
				lat = (northing - N0 - M) / (a * F0) + lat;
				double Ma = (1 + n + (5.0 / 4.0) * n2 + (5.0 / 4.0) * n3) * (lat - lat0);
				double Mb = (3 * n + 3 * n * n + (21.0 / 8.0) * n3) * Math.Sin(lat - lat0) * Math.Cos(lat + lat0);
				double Mc = ((15.0 / 8.0) * n2 + (15.0 / 8.0) * n3) * Math.Sin(2 * (lat - lat0)) * Math.Cos(2 * (lat + lat0));
				double Md = (35.0 / 24.0) * n3 * Math.Sin(3 * (lat - lat0)) * Math.Cos(3 * (lat + lat0));
				M = b * F0 * (Ma - Mb + Mc - Md);
			} while (northing - N0 - M >= 0.00001);  // ie until < 0.01mm
			double cosLat = Math.Cos(lat), sinLat = Math.Sin(lat);
			double nu = a * F0 / Math.Sqrt(1 - e2 * sinLat * sinLat);
			double rho = a * F0 * (1 - e2) / Math.Pow(1 - e2 * sinLat * sinLat, 1.5);
			double eta2 = nu / rho - 1;
			double tanLat = Math.Tan(lat);
			double tan2lat = tanLat * tanLat, tan4lat = tan2lat * tan2lat, tan6lat = tan4lat * tan2lat;
			double secLat = 1 / cosLat;
			double nu3 = nu * nu * nu, nu5 = nu3 * nu * nu, nu7 = nu5 * nu * nu;
			// Series coefficients of the inverse projection. VII to IX correct latitude with even
			// powers of the easting offset; X to XIIA build longitude from odd powers.
			double VII = tanLat / (2 * rho * nu);
			double VIII = tanLat / (24 * rho * nu3) * (5 + 3 * tan2lat + eta2 - 9 * tan2lat * eta2);
			double IX = tanLat / (720 * rho * nu5) * (61 + 90 * tan2lat + 45 * tan4lat);
			double X = secLat / nu;
			double XI = secLat / (6 * nu3) * (nu / rho + 2 * tan2lat);
			double XII = secLat / (120 * nu5) * (5 + 28 * tan2lat + 24 * tan4lat);
			double XIIA = secLat / (5040 * nu7) * (61 + 662 * tan2lat + 1320 * tan4lat + 720 * tan6lat);
			double dE = (easting - E0), dE2 = dE * dE, dE3 = dE2 * dE, dE4 = dE2 * dE2, dE5 = dE3 * dE2, dE6 = dE4 * dE2, dE7 = dE5 * dE2;
			// On the central meridian (easting 400000) dE is zero, so lat is unchanged and lon
			// equals lon0.
			lat = lat - VII * dE2 + VIII * dE4 - IX * dE6;
			double lon = lon0 + X * dE - XI * dE3 + XII * dE5 - XIIA * dE7;
			EarthPosition position = EarthPosition.FromRadians(lon, lat);
			return position;
		}

		/// <summary>
		/// Throws on null. Returns Invalid for fewer than four characters, letters outside the
		/// grid, or an odd digit count or one above ten.
		/// </summary>
		public static GridReference Parse(string gridref)
		{
			if (gridref == null) { throw new NullReferenceException("gridref"); }
			gridref = gridref.Trim();
			if (gridref.Length < 4) { return GridReference.Invalid; }

			int l1 = char.ToUpper(gridref[0]) - 65;                    // get numeric values of grid letters
			int l2 = char.ToUpper(gridref[1]) - 65;                    // shuffle down letters after 'I'
			if (l1 > 7) { l1--; }
			if (l2 > 7) { l2--; }


			// Example "SU": S is 18, shifted to 17; U is 20, shifted to 19. So e100km = (15 % 5)·5
			// + 19 % 5 = 4 and n100km = 19 − 15 − 3 = 1.
			int e100km = ((l1 - 2) % 5) * 5 + (l2 % 5);
			int n100km = 19 - (int)(Math.Floor(l1 / 5.0) * 5) - (int)Math.Floor(l2 / 5.0);

			if ((e100km < 0) || (e100km > 6) || (n100km < 0) || (n100km > 12)) { return GridReference.Invalid; }

			string easting = e100km.ToString(CultureInfo.InvariantCulture);
			string northing = n100km.ToString(CultureInfo.InvariantCulture);
			// Spaces are removed only after the letters. "SU 1234 5678" yields "12345678", so
			// easting becomes "41234" and northing "15678".
			gridref = gridref.Substring(2).Replace(" ", String.Empty);
			easting += gridref.Substring(0, gridref.Length / 2);
			northing += gridref.Substring(gridref.Length / 2);

			// Padding with 5s places the point at the centre of the square the precision names.
			// Eight digits add one 5 each, giving 412345 and 156785.
			switch (gridref.Length)
			{
				case 0: // letters only
					easting += "50000"; northing += "50000";
					break;
				case 2: // 2-digit refs
					easting += "5000"; northing += "5000";
					break;
				case 4: // 4-digit refs
					easting += "500"; northing += "500";
					break;
				case 6: // 6-digit refs
					easting += "50"; northing += "50";
					break;
				case 8: // 8-digit refs
					easting += "5"; northing += "5";
					break;
				case 10: // 10-digit refs
					break;
				default: return GridReference.Invalid;
			}

			double vEasting, vNorthing;
			if (TryParseDouble(easting, out vEasting) && TryParseDouble(northing, out vNorthing))
			{
				return new GridReference(vEasting, vNorthing);
			}
			else
			{
				return GridReference.Invalid;
			}
		}

		/// <summary>
		/// Invariant culture keeps the result independent of regional number settings.
		/// </summary>
		private static bool TryParseDouble(string input, out double result)
		{
			return Double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}
	}
}
