using System;
using System.Collections.Generic;

namespace Garvelix.Aviation;

public class WeightAndBalanceSituation
{
    public WeightAndBalanceSituation(WeightBalanceCalculationEntry empty)
    {
        Entries = new List<WeightBalanceCalculationEntry>();
        Entries.Add(empty);
    }

    public List<WeightBalanceCalculationEntry> Entries;
    public WeightBalanceCalculationEntry Total { get; private set; }
    public bool Overweight { get; private set; }
    public bool LonEnvelopeValid { get; private set; }
    public bool LatEnvelopeValid { get; private set; }

    public void UpdateTotal(Aircraft aircraft)
    {
        Total = WeightBalanceCalculationEntry.CalculateTotals(Entries);
        if (aircraft.WeightBalanceType == WeightBalanceType.Simple)
        {
            Overweight = Total.Weight > aircraft.MaximumWeight;
            // Simple aircraft only check weight between empty and maximum; the arm is not checked.
            LonEnvelopeValid = Total.Weight >= aircraft.EmptyWeight && Total.Weight <= aircraft.MaximumWeight;
        }
        else
        {
            // Starts at 0, so an empty envelope marks any positive total as overweight.
            double largestWeight = 0;
            foreach (KeyValuePair<double, double> kvp in aircraft.WeightCogEnvelope)   // Determine the maximum weight for the envelope
                largestWeight = Math.Max(largestWeight, kvp.Value);
            Overweight = Total.Weight > largestWeight;
            LonEnvelopeValid = PointInPolygon(aircraft.WeightCogEnvelope, Total.ArmLon, Total.Weight);
        }
        // Only helicopters have lateral limits; all other types always pass.
        if (aircraft.WeightBalanceType == WeightBalanceType.Helicopter)
            LatEnvelopeValid = Total.ArmLat >= aircraft.MinimumArmLat && Total.ArmLat <= aircraft.MaximumArmLat;
        else
            LatEnvelopeValid = true;
    }

    public static bool PointInPolygon(List<KeyValuePair<double, double>> envelope, double cog, double weight)
    {
        //Converting the list of KeyValyePairs from aircraft.WeightCogEnvelope to an array of Point for
        //compatibility with the original point in polygon algorithm from ray casting
        PF[] fkvp = new PF[envelope.Count];
        for (int ii = 0; ii < fkvp.Length; ii++)
            fkvp[ii] = new PF(envelope[ii].Key, envelope[ii].Value);
        return PointInPolygon(fkvp, new PF(cog, weight));
    }
    struct PF
    {
        public PF(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X;
        public double Y;
    }

    /// <summary>
    /// Determines whether the point at <paramref name="position" /> is within the
    /// <paramref name="points">specified polygon</paramref>. 
    /// </summary>
    /// <remarks>	
    /// THIS CODE WAS ADAPTED FROM A DOCUMENTED CODE EXAMPLE FOUND AT:
    /// 
    /// http://msdn2.microsoft.com/en-us/library/aa478211.aspx
    /// 
    /// In order to follow the original code as closely as possible, the code inside the
    /// for-loop preserves most of the variable names from the original code. 
    /// </remarks>
    private static bool PointInPolygon(PF[] points, PF position)
    {
        bool result = false;
        // i trails pointIndex, starting at the last vertex, so the closing edge back to the first
        // vertex is tested too. An empty envelope returns false.
        for (int pointIndex = 0, i = points.Length - 1; pointIndex < points.Length; i = pointIndex++)
        {
            // Half-open test on Y, so a vertex on the ray's level counts for one edge only.
            // Horizontal edges never pass it, so the division below never sees a zero denominator.
            if (((points[pointIndex].Y <= position.Y && position.Y < points[i].Y)
                || (points[i].Y <= position.Y && position.Y < points[pointIndex].Y))
                && (position.X < ((points[i].X - points[pointIndex].X) * (position.Y - points[pointIndex].Y) / (points[i].Y - points[pointIndex].Y) + points[pointIndex].X)))
            {
                // Each edge crossing flips the result; an odd count means inside.
                if (result == true)
                    result = false;
                else
                    result = true;
            }
        }
        return result;
    }
}
