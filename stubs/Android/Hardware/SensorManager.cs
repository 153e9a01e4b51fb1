// Part of the stand-in for the Android platform (Mono.Android): the sensor service. This host has no
// sensors, so GetDefaultSensor finds none and no listener is ever called. The static helpers are the
// plain rotation arithmetic of android.hardware.SensorManager.
using System;
using System.Collections.Generic;

namespace Android.Hardware
{
	public sealed class SensorManager : Java.Lang.Object
	{
		internal SensorManager()
		{
		}

		/// <summary>Always null: there is no sensor of any type.</summary>
		public Sensor GetDefaultSensor(SensorType type)
		{
			return null;
		}

		public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriod)
		{
			return false;
		}

		public void UnregisterListener(ISensorEventListener listener, Sensor sensor)
		{
		}

		/// <summary>Turns a rotation vector (x, y, z[, w]) into a 3x3 or 4x4 row-major rotation matrix.</summary>
		public static void GetRotationMatrixFromVector(float[] r, float[] rotationVector)
		{
			float q1 = rotationVector[0];
			float q2 = rotationVector[1];
			float q3 = rotationVector[2];
			float q0;
			if (rotationVector.Length >= 4)
			{
				q0 = rotationVector[3];
			}
			else
			{
				q0 = 1 - q1 * q1 - q2 * q2 - q3 * q3;
				q0 = q0 > 0 ? (float)Math.Sqrt(q0) : 0;
			}

			float sq_q1 = 2 * q1 * q1;
			float sq_q2 = 2 * q2 * q2;
			float sq_q3 = 2 * q3 * q3;
			float q1_q2 = 2 * q1 * q2;
			float q3_q0 = 2 * q3 * q0;
			float q1_q3 = 2 * q1 * q3;
			float q2_q0 = 2 * q2 * q0;
			float q2_q3 = 2 * q2 * q3;
			float q1_q0 = 2 * q1 * q0;

			int n = r.Length == 16 ? 4 : 3;
			r[0] = 1 - sq_q2 - sq_q3;
			r[1] = q1_q2 - q3_q0;
			r[2] = q1_q3 + q2_q0;
			r[n] = q1_q2 + q3_q0;
			r[n + 1] = 1 - sq_q1 - sq_q3;
			r[n + 2] = q2_q3 - q1_q0;
			r[2 * n] = q1_q3 - q2_q0;
			r[2 * n + 1] = q2_q3 + q1_q0;
			r[2 * n + 2] = 1 - sq_q1 - sq_q2;
			if (n == 4)
			{
				r[3] = r[7] = r[11] = r[12] = r[13] = r[14] = 0;
				r[15] = 1;
			}
		}

		/// <summary>
		/// Rewrites the rotation matrix inR for a device whose X and Y axes are turned onto the given
		/// world axes; false when the two axes are the same or not valid.
		/// </summary>
		public static bool RemapCoordinateSystem(float[] inR, Axis x, Axis y, float[] outR)
		{
			int ix = (int)x, iy = (int)y;
			if (inR.Length != outR.Length)
				return false;
			if ((ix & 0x7C) != 0 || (iy & 0x7C) != 0)
				return false;
			if ((ix & 0x3) == 0 || (iy & 0x3) == 0)
				return false;
			if ((ix & 0x3) == (iy & 0x3))
				return false;

			// Z is X cross Y; its sign flips when X and Y are a left-handed pair.
			int iz = ix ^ iy;
			int xa = (ix & 0x3) - 1;
			int ya = (iy & 0x3) - 1;
			int za = (iz & 0x3) - 1;
			int axisY = (za + 1) % 3;
			int axisZ = (za + 2) % 3;
			if (((xa ^ axisY) | (ya ^ axisZ)) != 0)
				iz ^= 0x80;

			bool sx = ix >= 0x80;
			bool sy = iy >= 0x80;
			bool sz = iz >= 0x80;

			int rowLength = inR.Length == 16 ? 4 : 3;
			for (int j = 0; j < 3; j++)
			{
				int offset = j * rowLength;
				for (int i = 0; i < 3; i++)
				{
					if (xa == i) outR[offset + i] = sx ? -inR[offset + 0] : inR[offset + 0];
					if (ya == i) outR[offset + i] = sy ? -inR[offset + 1] : inR[offset + 1];
					if (za == i) outR[offset + i] = sz ? -inR[offset + 2] : inR[offset + 2];
				}
			}
			if (rowLength == 4)
			{
				outR[3] = outR[7] = outR[11] = outR[12] = outR[13] = outR[14] = 0;
				outR[15] = 1;
			}
			return true;
		}

		/// <summary>Azimuth, pitch and roll in radians from a rotation matrix.</summary>
		public static float[] GetOrientation(float[] r, float[] values)
		{
			if (r.Length == 9)
			{
				values[0] = (float)Math.Atan2(r[1], r[4]);
				values[1] = (float)Math.Asin(-r[7]);
				values[2] = (float)Math.Atan2(-r[6], r[8]);
			}
			else
			{
				values[0] = (float)Math.Atan2(r[1], r[5]);
				values[1] = (float)Math.Asin(-r[9]);
				values[2] = (float)Math.Atan2(-r[8], r[10]);
			}
			return values;
		}
	}

	public sealed class Sensor : Java.Lang.Object
	{
		Sensor()
		{
		}
	}

	public sealed class SensorEvent : Java.Lang.Object
	{
		SensorEvent()
		{
		}

		public Sensor Sensor { get; private set; }

		public IList<float> Values { get; private set; }
	}

	public interface ISensorEventListener
	{
		void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);

		void OnSensorChanged(SensorEvent e);
	}

	public enum SensorType
	{
		RotationVector = 11
	}

	public enum SensorDelay
	{
		Ui = 2
	}

	public enum SensorStatus
	{
		NoContact = -1,
		Unreliable = 0,
		AccuracyLow = 1,
		AccuracyMedium = 2,
		AccuracyHigh = 3
	}

	public enum Axis
	{
		X = 1,
		Y = 2,
		Z = 3,
		MinusX = 129,
		MinusY = 130,
		MinusZ = 131
	}
}
