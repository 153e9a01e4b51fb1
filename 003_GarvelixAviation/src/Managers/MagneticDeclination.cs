/*
 * Computes magnetic declination for a date, position and altitude from a spherical harmonic field
 * model read from a text stream. The constructor parses fixed 80-character records into model
 * headers and a flat list of coefficient records, with each header's Offset pointing at its first
 * coefficient. CalculateDeclination picks a model and loads its coefficients into gh1 and gh2 with
 * getshc, then blends them into gha for the date and into ghb for one year later. shval3 and dihf
 * turn each blended set into field components and angles. Every step shares instance fields, so
 * each call overwrites the previous results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace Garvelix.Aviation.Managers
{
	public class MagneticDeclination
	{
		/// <summary>
		/// Every line of the model stream must be exactly this long, or reading throws.
		/// </summary>
		private const int RECL = 80;
		private const int MAXMOD = 30;
		private const int MAXDEG = 13;
		private const int MAXCOEFF = 196;
		private const float RAD2DEG = 57.29578f;

		/// <summary>
		/// These are coefficient workspaces indexed from 1, with index 0 unused: gh1 and gh2 hold
		/// raw model coefficients, and gha and ghb hold the blended sets for the date and for the
		/// year after.
		/// </summary>
		private float[] gh1 = new float[MAXCOEFF];
		private float[] gh2 = new float[MAXCOEFF];
		private float[] gha = new float[MAXCOEFF];
		private float[] ghb = new float[MAXCOEFF];

		/// <summary>
		/// The temp fields hold results for the year-after pass (gh 4), while the plain fields
		/// below hold results for the date (gh 3); d and i stay in radians until
		/// CalculateDeclination converts d.
		/// </summary>
		private float dtemp;
		private float ftemp;
		private float htemp;
		private float itemp;
		private float xtemp;
		private float ytemp;
		private float ztemp;

		private float d = 0;
		private float f = 0;
		private float h = 0;
		private float i = 0;
		private float x = 0;
		private float y = 0;
		private float z = 0;

		/// <summary>
		/// data holds one empty placeholder per header, so a model's coefficient records start at
		/// the index stored in its Offset.
		/// </summary>
		List<MagneticDeclinationModel> models;
		List<MagneticDeclinationModelData> data;

		float minimumYear, maximumYear;
		/// <summary>
		/// Set only after the whole stream has parsed; a null stream leaves it false, so
		/// CalculateDeclination returns NaN.
		/// </summary>
		bool modelLoaded;

		public MagneticDeclination(Stream modelStream)
		{
			models = new List<MagneticDeclinationModel>();
			data = new List<MagneticDeclinationModelData>();
			ReadModels(modelStream);
		}

		/// <summary>
		/// Read in the MAG models from a stream.
		/// </summary>
		private void ReadModels(Stream stream)
		{
			int linecnt = 0;
			int modcnt = -1;

			minimumYear = float.MaxValue;
			maximumYear = float.MinValue;

			if (stream == null)
				return;

			using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
			{
				int offset = 0;
				while (reader.Peek() != -1)
				{
					string line = reader.ReadLine();
					offset += line.Length + 2;
					linecnt++;
					// A line of any other length aborts the whole load with
					// InvalidOperationException and leaves modelLoaded false.
					if (line.Length != RECL)
					{
						throw new InvalidOperationException();
					}
					// Lines starting with three spaces are model headers holding name, epoch,
					// Max1, Max2, Max3, YearMin and YearMax.
					if (line.StartsWith("   "))
					{
						modcnt++;
						MagneticDeclinationModel model = new MagneticDeclinationModel();
						model.Offset = offset;
						// Collapses runs of spaces to single spaces so that Split yields one field
						// per value.
						for (; line.IndexOf("  ") != -1; line = line.Replace("  ", " "))
							;
						line = line.Trim();
						string[] split = line.Split(new char[]{' '});
						model.Name = split[0];
						model.Epoch = float.Parse(split[1], CultureInfo.InvariantCulture);
						model.Max1 = int.Parse(split[2], CultureInfo.InvariantCulture);
						model.Max2 = int.Parse(split[3], CultureInfo.InvariantCulture);
						model.Max3 = int.Parse(split[4], CultureInfo.InvariantCulture);
						model.YearMin = float.Parse(split[5], CultureInfo.InvariantCulture);
						model.YearMax = float.Parse(split[6], CultureInfo.InvariantCulture);

						models.Add(model);
						data.Add(new MagneticDeclinationModelData());
						// Replaces the earlier value with the list index just past the
						// placeholder, which is where this model's first coefficient record will
						// be stored.
						model.Offset = data.Count;

						minimumYear = Math.Min(minimumYear, model.YearMin);
						maximumYear = Math.Max(maximumYear, model.YearMax);
					}
					else
					{
						for (; line.IndexOf("  ") != -1; line = line.Replace("  ", " "))
							;
						line = line.Trim();
						string[] split = line.Split(new char[]{' '});
						MagneticDeclinationModelData dataItem = new MagneticDeclinationModelData();
						// Coefficient lines hold degree, order, a main g/h pair and a second g/h
						// pair; getshc checks degree against Field2 and order against Field1.
						dataItem.Field2 = int.Parse(split[0], CultureInfo.InvariantCulture);
						dataItem.Field1 = int.Parse(split[1], CultureInfo.InvariantCulture);
						dataItem.Field3 = float.Parse(split[2], CultureInfo.InvariantCulture);
						dataItem.Field4 = float.Parse(split[3], CultureInfo.InvariantCulture);
						dataItem.Field5 = float.Parse(split[4], CultureInfo.InvariantCulture);
						dataItem.Field6 = float.Parse(split[5], CultureInfo.InvariantCulture);

						data.Add(dataItem);
					}
				}
			}

			modelLoaded = true;
		}

		public float CalculateDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
		{
			warning = MagneticDeclinationWarning.None;

			if (!modelLoaded)
				return float.NaN;

			int lflag = 0;
			int iflag = 3;
			float zmsl = -999999;

			zmsl = altitude;
			iflag = 1;

			lflag = 0;
			int lval = 0;
			float dlatmax = 99999;
			int idevplus = 0;
			float dlatmin = 99999;
			MagneticDeclinationModel model = null;
			int nmax;

			// Takes the first model whose [YearMin, YearMax) range holds the calendar year; a year
			// outside every range falls back to the last model.
			for (int index = 0; index < this.models.Count; index++)
			{
				MagneticDeclinationModel value = models[index];
				if (date.Year >= value.YearMin && date.Year < value.YearMax)
				{
					model = value;
					break;
				}
			}
			if (model == null)
				model = models[models.Count - 1];

			// Convert feet to kilometres
			zmsl /= 3280.084f;

			// Fractional year, where a DayOfYear of 73 adds 0.2.
			float year = date.Year + (float)(date.DayOfYear / 365.0);

			// A Max2 of 0 marks a model with no second coefficient set, and such a model is
			// interpolated toward the next model in the list, which must exist. Otherwise getshc
			// reads the second set from the same records with flag 0, and extrapsh uses it as
			// yearly rates from Epoch.
			if (model.Max2 == 0)
			{
				MagneticDeclinationModel model2 = models[models.IndexOf(model) + 1];
				getshc(this.models, 1, model.Offset, model.Max1, 1);
				getshc(this.models, 1, model2.Offset, model2.Max1, 2);
				// gh 3 fills gha for the date and gh 4 fills ghb for one year later; both calls
				// return the same larger degree, so nmax ends up the same either way.
				nmax = interpsh(year, model.YearMin, model.Max1, model2.YearMin, model2.Max1, 3);
				nmax = interpsh(year + 1f, model.YearMin, model.Max1, model2.YearMin, model2.Max1, 4);
			}
			else
			{
				getshc(this.models, 1, model.Offset, model.Max1, 1);
				getshc(this.models, 0, model.Offset, model.Max2, 2);
				nmax = extrapsh(year, model.Epoch, model.Max1, model.Max2, 3);
				nmax = extrapsh(year + 1f, model.Epoch, model.Max1, model.Max2, 4);
			}

			// Order matters here: shval3 must fill x, y and z (or the temp set) before dihf
			// derives h, f, i and d from them.
			shval3(iflag, latitude, longitude, zmsl, nmax, 3);
			dihf(3);
			shval3(iflag, latitude, longitude, zmsl, nmax, 4);
			dihf(4);
			
			// Calculate change in declination
			float diff_d = (dtemp - d) * RAD2DEG;
			// Wraps the yearly change into (-180, 180], so a raw 359 degrees becomes -1, which
			// times 60 is -60 arc-minutes.
			if (diff_d > 180)
				diff_d -= 360;
			if (diff_d <= -180)
				diff_d += 360;
			diff_d *= 60;

			// Calculate change in inclination
			float diff_i = (itemp - i) * RAD2DEG * 60;

			d *= RAD2DEG;
			i *= RAD2DEG;

			// These change values are computed alongside d, but only d and warning leave the
			// method.
			float diff_h = (htemp - h) - 0;
			float diff_x = (xtemp - x) - 0;
			float diff_y = (ytemp - y) - 0;
			float diff_z = (ztemp - z) - 0;
			float diff_f = (ftemp - f) - 0;

			// A horizontal intensity below 100 makes declination NaN; below 1000 the warning is
			// VeryWeakForce, and from 1000 up to 5000 it is WeakForce.
			if (h < 100.0)
			{
				d = float.NaN;
				diff_d = float.NaN;
			}

			if (h < 1000.0)
			{
				lflag = 0;
				idevplus = 1;
				if (h < dlatmin)
					dlatmin = h;
			}
			else if (h < 5000.0 && idevplus == 0)
			{
				lflag = 1;
				if (h < dlatmax)
					dlatmax = h;
			}

			// Within 0.001 degree of either pole, the horizontal components and declination become
			// NaN and the warning is Pole, overriding the weak-force flags; latitude 89.9995
			// qualifies.
			if (90.0 - Math.Abs(latitude) <= 0.001)
			{
				x = float.NaN;
				y = float.NaN;
				d = float.NaN;
				diff_x = float.NaN;
				diff_y = float.NaN;
				diff_d = float.NaN;
				lval = 1;
				lflag = 0;
				idevplus = 0;
			}

			if (idevplus != 0)
				warning = MagneticDeclinationWarning.VeryWeakForce;
			else if (lflag != 0)
				warning = MagneticDeclinationWarning.WeakForce;
			else if (lval != 0)
				warning = MagneticDeclinationWarning.Pole;

			return d;
		}

		/// <summary>
		/// Extract spherical harmonic coefficients from the loaded model data
		/// </summary>
		/// <param name="gh">Extract from workspace gh1 (1), or gh2 (2)</param>
		private int getshc(List<MagneticDeclinationModel> models, int iflag, int offset, int nmax_of_gh, int gh)
		{
			int coefficientIndex = 0;
			int status;
			int degree;
			int order;
			float gCoefficient;
			float hCoefficient;
			bool flag = false;
			coefficientIndex = 0;
			status = 0;
			int recordIndex = offset;
			degree = 1;
			// Walks degrees 1 to nmax and orders 0 to degree, reading one record per pair from
			// offset onward. It stores g for every pair, plus h when order is non-zero, which
			// gives nmax*(nmax+2) values; nmax 12 reads 90 records and fills indices 1 to 168.
			for (; degree <= nmax_of_gh; degree++)
			{
				order = 0;
				for (; order <= degree; order++)
				{
					MagneticDeclinationModelData model = data[recordIndex];
					recordIndex++;

					int field1 = model.Field1;
					int field2 = model.Field2;

					// Flag 1 takes the main pair (Field3/Field4), and any other value takes the
					// second pair (Field5/Field6).
					if (iflag == 1)
					{
						gCoefficient = model.Field3;
						hCoefficient = model.Field4;
					}
					else
					{
						gCoefficient = model.Field5;
						hCoefficient = model.Field6;
					}

					// A record out of sequence stops the walk with -2 and leaves the workspace
					// partly overwritten.
					if (degree != field2 || order != field1)
					{
						status = -2;
						return status;
					}
					coefficientIndex++;
					switch (gh)
					{
						case 1:
							gh1[coefficientIndex] = gCoefficient;
							break;
						case 2:
							gh2[coefficientIndex] = gCoefficient;
							break;
						default:
							throw new Exception();
					}
					if (field1 != 0)
					{
						coefficientIndex++;
						switch (gh)
						{
							case 1:
								gh1[coefficientIndex] = hCoefficient;
								break;
							case 2:
								gh2[coefficientIndex] = hCoefficient;
								break;
							default:
								throw new Exception();
						}
					}
				}
			}
			return status;
		}

		private int extrapsh(float date, float dte1, int nmax1, int nmax2, int gh)
		{
			int commonCoefficientCount;
			int largerCoefficientCount;
			int largerDegree;
			int coefficientIndex;
			// Years elapsed since the epoch: a date 2.5 years after the epoch scales each rate by
			// 2.5, giving g = gh1 + 2.5*gh2.
			float value = date - dte1;
			if (nmax1 == nmax2)
			{
				commonCoefficientCount = nmax1 * (nmax1 + 2);
				largerDegree = nmax1;
			}
			else
			{
				// When the degrees differ, coefficients beyond the smaller set are copied from gh1
				// if gh1 is larger, or taken as value*gh2 if gh2 is larger.
				if (nmax1 > nmax2)
				{
					commonCoefficientCount = nmax2 * (nmax2 + 2);
					largerCoefficientCount = nmax1 * (nmax1 + 2);
					switch (gh)
					{
						case 3:
							coefficientIndex = commonCoefficientCount + 1;
							while (coefficientIndex <= largerCoefficientCount)
							{
								gha[coefficientIndex] = this.gh1[coefficientIndex];
								coefficientIndex++;
							}
							break;
						case 4:
							coefficientIndex = commonCoefficientCount + 1;
							while (coefficientIndex <= largerCoefficientCount)
							{
								ghb[coefficientIndex] = this.gh1[coefficientIndex];
								coefficientIndex++;
							}
							break;
						default:
							throw new Exception();
					}
					largerDegree = nmax1;
				}
				else
				{
					commonCoefficientCount = nmax1 * (nmax1 + 2);
					largerCoefficientCount = nmax2 * (nmax2 + 2);
					switch (gh)
					{
						case 3:
							coefficientIndex = commonCoefficientCount + 1;
							while (coefficientIndex <= largerCoefficientCount)
							{
								gha[coefficientIndex] = (float)(value * this.gh2[coefficientIndex]);
								coefficientIndex++;
							}
							break;
						case 4:
							coefficientIndex = commonCoefficientCount + 1;
							while (coefficientIndex <= largerCoefficientCount)
							{
								ghb[coefficientIndex] = (float)(value * this.gh2[coefficientIndex]);
								coefficientIndex++;
							}
							break;
						default:
							throw new Exception();
					}
					largerDegree = nmax2;
				}
			}
			switch (gh)
			{
				case 3:
					coefficientIndex = 1;
					while (coefficientIndex <= commonCoefficientCount)
					{
						gha[coefficientIndex] = gh1[coefficientIndex] + value * gh2[coefficientIndex];
						coefficientIndex++;
					}
					break;
				case 4:
				coefficientIndex = 1;
					while (coefficientIndex <= commonCoefficientCount)
					{
						ghb[coefficientIndex] = gh1[coefficientIndex] + value * gh2[coefficientIndex];
						coefficientIndex++;
					}
					break;
				default:
					throw new Exception();
			}
			// Returns the larger degree, which sets how many terms shval3 sums.
			return largerDegree;
		}

		private int interpsh(float date, float dte1, int nmax1, float dte2, int nmax2, int gh)
		{
			int commonCoefficientCount;
			int largerCoefficientCount;
			int largerDegree;
			int coefficientIndex;
			// Fraction of the way from the first epoch to the second: with epochs E and E+5 and
			// date E+2 it is 0.4, so each common coefficient becomes gh1 + 0.4*(gh2 - gh1).
			float value = (date - dte1) / (dte2 - dte1);
			if (nmax1 == nmax2)
			{
				commonCoefficientCount = nmax1 * (nmax1 + 2);
				largerDegree = nmax1;
			}
			else
			{
				if (nmax1 > nmax2)
				{
					commonCoefficientCount = nmax2 * (nmax2 + 2);
					largerCoefficientCount = nmax1 * (nmax1 + 2);
					switch (gh)
					{
						case 3:
							coefficientIndex = commonCoefficientCount + 1;
							while (coefficientIndex <= largerCoefficientCount)
							{
								// Extra gh1 coefficients are scaled by (1 - value), as if the
								// missing gh2 values were zero.
								gha[coefficientIndex] = (float)(gh1[coefficientIndex] + value * -gh1[coefficientIndex]);
								coefficientIndex++;
							}
							break;
						case 4:
							coefficientIndex = commonCoefficientCount + 1;
							while (coefficientIndex <= largerCoefficientCount)
							{
								ghb[coefficientIndex] = (float)(gh1[coefficientIndex] + value * -gh1[coefficientIndex]);
								coefficientIndex++;
							}
							break;
						default:
							throw new Exception();
					}
					largerDegree = nmax1;
				}
				else
				{
					commonCoefficientCount = nmax1 * (nmax1 + 2);
					largerCoefficientCount = nmax2 * (nmax2 + 2);
					switch (gh)
					{
						case 3:
							coefficientIndex = commonCoefficientCount + 1;
							while (coefficientIndex <= largerCoefficientCount)
							{
								// Extra gh2 coefficients are scaled by value, treating the missing
								// gh1 values as zero.
								gha[coefficientIndex] = (float)(value * gh2[coefficientIndex]);
								coefficientIndex++;
							}
							break;
						case 4:
							coefficientIndex = commonCoefficientCount + 1;
							while (coefficientIndex <= largerCoefficientCount)
							{
								ghb[coefficientIndex] = (float)(value * gh2[coefficientIndex]);
								coefficientIndex++;
							}
							break;
						default:
							throw new Exception();
					}
					largerDegree = nmax2;
				}
			}
			switch (gh)
			{
				case 3:
					coefficientIndex = 1;
					while (coefficientIndex <= commonCoefficientCount)
					{
						gha[coefficientIndex] = gh1[coefficientIndex] + value * (gh2[coefficientIndex] - gh1[coefficientIndex]);
						coefficientIndex++;
					}
					break;
				case 4:
					coefficientIndex = 1;
					while (coefficientIndex <= commonCoefficientCount)
					{
						ghb[coefficientIndex] = gh1[coefficientIndex] + value * (gh2[coefficientIndex] - gh1[coefficientIndex]);
						coefficientIndex++;
					}
					break;
				default:
					throw new Exception();
			}
			return largerDegree;
		}

		/// <summary>
		/// Sums the harmonic series for set gh, where 3 means gha into x, y and z and 4 means ghb
		/// into the temp fields. Latitude and longitude are in degrees, and nmax comes from the
		/// blend step; the method returns 0.
		/// </summary>
		private int shval3(int igdgc, float flat, float flon, float elev, int nmax, int gh)
		{
			float a = 6371.2f;
			float dtor = 0.01745329f;
			float ga = 4.068063e+07f;
			float gb = 4.04083e+07f;
			float slat, clat;
			float locElev;
			float r;
			float ratio;
			float aa;
			float ar;
			float d1;
			float d2;
			float f1;
			float f2;
			float fm = 0f;
			float fn = 0f;
			float fm2;
			float[] sp = new float[14];
			float[] cp = new float[14];
			float[] p = new float[119];
			float[] dp = new float[119];
			double arg;
			int degree;
			int coefficientIndex;
			int order;
			int termCount;
			int num = 0;
			locElev = elev;
			r = flat * dtor;
			slat = (float)Math.Sin(r);
			// A latitude within 0.001 degree of a pole is clamped to ±89.999 for the cosine, which
			// keeps clat above zero; slat has already used the unclamped value.
			if (90.0 - flat < 0.001)
			{
				r = (float)(89.999);
			}
			else
			{
				if (90.0 + flat < 0.001)
				{
					r = -89.999f;
				}
				else
				{
					r = flat;
				}
			}

			r *= dtor;
			clat = (float)Math.Cos(r);
			r = flon * dtor;
			sp[1] = (float)Math.Sin(r);
			cp[1] = (float)Math.Cos(r);
			switch (gh)
			{
				case 3:
					x = 0f;
					y = 0f;
					z = 0f;
					break;
				case 4:
					xtemp = 0f;
					ytemp = 0f;
					ztemp = 0f;
					break;
				default:
					throw new Exception();
			}

			aa = 0f;
			ar = 1f;
			coefficientIndex = 1;
			degree = 0;
			order = 1;
			// This is the count of (degree, order) pairs for degrees 1 to nmax: nmax 12 gives 90,
			// and p, dp, sp and cp are sized for nmax up to 13.
			termCount = nmax * (nmax + 3) / 2;
			// With igdgc 1, the latitude terms and elevation are converted using ga and gb, and ar
			// and aa are kept so the last step can rotate x and z back. Any other value leaves ar
			// at 1 and aa at 0, so that rotation changes nothing.
			if (igdgc == 1)
			{
				d1 = ga * clat * clat;
				d2 = gb * slat * slat;
				f2 = d1 + d2;
				r = (float)f2;
				f1 = (float)Math.Sqrt(r);
				arg = elev * (elev + 2.0 * f1) + (ga * d1 + gb * d2) / f2;
				locElev = (float)Math.Sqrt(arg);
				ar = (elev + f1) / locElev;
				aa = (ga - gb) / f1 * slat * clat / locElev;
				d1 = slat;
				slat = slat * ar - clat * aa;
				clat = clat * ar + d1 * aa;
			}

			ratio = a / locElev;
			r = 3f;
			d1 = (float)Math.Sqrt(r);
			// Seeds the first four terms, (1,0), (1,1), (2,0) and (2,1); from termIndex 5 on,
			// terms come from recurrences.
			p[1] = 2f * slat;
			p[2] = 2f * clat;
			p[3] = 4.5f * slat * slat - 1.5f;
			p[4] = 3f * d1 * clat * slat;
			dp[1] = -clat;
			dp[2] = slat;
			dp[3] = -3f * clat * slat;
			dp[4] = d1 * (slat * slat - clat * clat);
			int termIndex = 1;
			for (; termIndex <= termCount; termIndex++)
			{
				// degree is n and order is m. When m passes n, the degree advances
				// and fm becomes ratio^(n+2).
				if (degree < order)
				{
					order = 0;
					degree++;
					r = ratio;
					d2 = degree + 2;
					fm = (float)Math.Pow(r, d2);
					fn = degree;
				}
				fm2 = order;

				if (termIndex >= 5)
				{
					// A diagonal term (n,n) is built from (n-1,n-1) at termIndex - n - 1, and it
					// is where sp and cp for a new order are first made by angle addition;
					// termIndex 5 is (2,2) and reads p[2].
					if (order == degree)
					{
						arg = 1.0 - 0.5 / fm2;
						r = (float)Math.Sqrt(arg);
						int lowerDiagonalIndex = termIndex - degree - 1;
						p[termIndex] = (1f + 1f / fm2) * r * clat * p[lowerDiagonalIndex];
						dp[termIndex] = r * (clat * dp[lowerDiagonalIndex] + slat / fm2 * p[lowerDiagonalIndex]);
						sp[order] = sp[order - 1] * cp[1] + cp[order - 1] * sp[1];
						cp[order] = cp[order - 1] * cp[1] - sp[order - 1] * sp[1];
					}
					else
					{
						arg = fn * fn - fm2 * fm2;
						r = (float)Math.Sqrt(arg);
						arg = (fn - 1.0) * (fn - 1.0) - fm2 * fm2;
						d2 = (float)Math.Sqrt(arg) / r;
						d1 = (2f * fn - 1f) / r;
						// Off-diagonal terms use (n-1,m) and (n-2,m); termIndex 6 is (3,0) and
						// reads p[3], which is (2,0), and p[1], which is (1,0).
						int degreeBelowIndex = termIndex - degree;
						int twoDegreesBelowIndex = termIndex - 2 * degree + 1;
						p[termIndex] = (fn + 1f) * (d1 * slat / fn * p[degreeBelowIndex] - d2 / (fn - 1f) * p[twoDegreesBelowIndex]);
						dp[termIndex] = d1 * (slat * dp[degreeBelowIndex] - clat / fn * p[degreeBelowIndex]) - d2 * dp[twoDegreesBelowIndex];
					}
				}

				switch (gh)
				{
					case 3:
						r = fm * gha[coefficientIndex];
						break;
					case 4:
						r = fm * ghb[coefficientIndex];
						break;
					default:
						throw new Exception();
				}

				// Order 0 uses one coefficient and other orders use a g/h pair, so coefficientIndex steps by 2.
				if (order == 0)
				{
					switch (gh)
					{
						case 3:
							x += r * dp[termIndex];
							z -= r * p[termIndex];
							break;
						case 4:
							xtemp += r * dp[termIndex];
							ztemp -= r * p[termIndex];
							break;
						default:
							throw new Exception();
					}

					coefficientIndex++;
				}
				else
				{
					switch (gh)
					{
						case 3:
							d2 = fm * gha[coefficientIndex + 1];
							d1 = r * cp[order] + d2 * sp[order];
							x += d1 * dp[termIndex];
							z -= d1 * p[termIndex];
							// When clat is not positive, the east term uses dp and slat instead of
							// dividing by clat.
							if (clat > 0f)
							{
								y += (r * sp[order] - d2 * cp[order]) * fm2 * p[termIndex] / ((fn + 1f) * clat);
							}
							else
							{
								y += (r * sp[order] - d2 * cp[order]) * dp[termIndex] * slat;
							}
							coefficientIndex += 2;
							break;
						case 4:
							d2 = fm * ghb[coefficientIndex + 1];
							d1 = (float)(r * cp[order] + d2 * sp[order]);
							xtemp += d1 * dp[termIndex];
							ztemp -= d1 * p[termIndex];
							if (clat > 0.0)
							{
								ytemp += (float)((r * sp[order] - d2 * cp[order]) * fm2 * p[termIndex] / ((fn + 1f) * clat));
							}
							else
							{
								ytemp += (float)((r * sp[order] - d2 * cp[order]) * dp[termIndex] * slat);
							}
							coefficientIndex += 2;
							break;
						default:
							throw new Exception();
					}
				}
				order++;
			}

			// Rotates x and z by ar and aa, undoing the conversion made at the start.
			switch (gh)
			{
				case 3:
					r = x;
					x = x * ar + z * aa;
					z = z * ar - r * aa;
					break;
				case 4:
					r = xtemp;
					xtemp = xtemp * ar + ztemp * aa;
					ztemp = ztemp * ar - r * aa;
					break;
				default:
					throw new Exception();
			}
			return num;
		}

		/// <summary>
		/// Takes x, y and z (gh 3) or the temp set (gh 4) and sets h to the horizontal magnitude
		/// and f to the total, with i = atan2(z, h) and d = 2*atan2(y, h + x), which equals
		/// atan2(y, x). The loop body runs once, and the method returns gh.
		/// </summary>
		private int dihf(int gh)
		{
			int num = gh;
			int pass;
			float temp;
			float dist3;

			double b = 3.141592654;

			float dhf = 0.0001f;
			switch (gh)
			{
				case 3:
				pass = 1;
					while (pass <= 1)
					{
						temp = (float)(x * x + y * y);
						h = (float)Math.Sqrt(temp);
						temp = (float)(temp + z * z);
						f = (float)Math.Sqrt(temp);
						// A total below 0.0001 makes d and i NaN, and a horizontal magnitude below
						// it makes d NaN.
						if (f < dhf)
						{
							d = float.NaN;
							i = float.NaN;

						}
						else
						{
							i = (float)Math.Atan2(z, h);
							if (h < dhf)
							{
								d = float.NaN;
							}
							else
							{
								dist3 = h + x;
								// When h + x falls below the threshold, the field points almost
								// opposite x and the half-angle form breaks down, so d is set to
								// pi.
								if (dist3 < dhf)
								{
									d = (float)b;
								}
								else
								{
									d = (float)(2 * Math.Atan2(y, dist3));
								}
							}
						}
						pass++;
					}
					break;
				case 4:
					pass = 1;
					while (pass <= 1)
					{
						temp = xtemp * xtemp + ytemp * ytemp;
						htemp = (float)Math.Sqrt(temp);
						temp = (float)(temp + ztemp * ztemp);
						ftemp = (float)Math.Sqrt(temp);
						if (ftemp < dhf)
						{
							dtemp = float.NaN;
							itemp = float.NaN;
						}
						else
						{
							itemp = (float)Math.Atan2(ztemp, htemp);
							if (htemp < dhf)
							{
								dtemp = float.NaN;
							}
							else
							{
								dist3 = htemp + xtemp;
								if (dist3 < dhf)
								{
									dtemp = (float)b;
								}
								else
								{
									dtemp = (float)(2.0 * Math.Atan2(ytemp, dist3));
								}
							}
						}

						pass++;
					}
					break;
				default:
					throw new Exception();
			}
			return num;
		}
	}
}
