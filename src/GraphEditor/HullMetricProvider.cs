using System;
using System.Collections.Generic;

namespace FenreDex.GraphEditor
{
    /// <summary>
    /// Provides computed series for hull metrics.
    /// Returns 181-index arrays (0..180) where available; null indicates unavailable sample.
    /// Retains analytic helpers for GM_t reference reuse and AVS angle computation.
    /// </summary>
    public class HullMetricProvider
    {
        /// <summary>
        /// Available metric catalog for stability-style graph tabs.
        /// Label: user-facing text. Value: internal metric key.
        /// </summary>
        public static readonly Dictionary<string, string> AvailableMetricsFull = new Dictionary<string, string>
        {
            { "RM - Righting Moment", "rm" },
            { "GZ - Righting Lever", "gz" },
            { "LWL - Length Waterline", "lwl" },
            { "BWL - Beam Waterline", "bwl" },
            { "LWL/BWL ratio", "lwl/bwl" },
            { "T - Draft", "t" },
            { "WSA - Wetted Surface Area", "wsa" },
            { "WPA - Wetted Projected Area", "wpa" },
            { "LCB - X coordinate of CB (Frame of Reference)", "lcb" },
            { "TCB - Y coordinate of CB (Frame of Reference)", "tcb" },
            { "VCB - Z coordinate of CB (Frame of Reference)", "vcb" },
            { "LCF - X coordinate of CF (Frame of Reference)", "lcf" },
            { "CB.X - X coordinate of CB (World)", "cbx" },
            { "CB.Y - Y coordinate of CB (World)", "cby" },
            { "CB.Z - Z coordinate of CB (World)", "cbz" },
            { "CF.X - X coordinate of CF (World)", "cfx" },
            { "LCB % of LWL", "lcb%" },
            { "LCF %  of LWL", "lcf%" },
            { "BMt - Transversal Metacentric Height", "bmt" },
            { "BMl - Longitudinal Metacentric Height", "bml" },
            { "Trim", "trim" },
            { "Zshift - Immersion", "zshift" }
        };

        /// <summary>
        /// Restricted catalog used by the stability graph where plugin-only metrics are hidden on this tab.
        /// </summary>
        public static readonly Dictionary<string, string> AvailableMetricsStability = new Dictionary<string, string>
        {
            { "RM - Righting Moment", "rm" },
            { "GZ - Righting Lever", "gz" }
        };

        /// <summary>
        /// Gets a 181-index computed series for the requested hull metric.
        /// </summary>
        public static void GetValues(string key, SFHull hull, out double?[] values, out string unit)
        {
            // The array exists before any check, so each normal return yields 181 slots, all of
            // them null when hull.Stability is null.
            values = new double?[181];
            if (hull == null)
                throw new ArgumentNullException("hull");

            // This first switch only validates the key and picks its unit; an unknown key throws
            // ArgumentException before any data is read, and both switches list the same keys.
            switch (key)
            {
                case "rm": unit = "kg*m"; break;
                case "gz": unit = "mm"; break;
                case "gmt": unit = "mm"; break;
                case "lwl": unit = "mm"; break;
                case "bwl": unit = "mm"; break;
                case "t": unit = "mm"; break;
                case "lcb": unit = "mm"; break;
                case "tcb": unit = "mm"; break;
                case "vcb": unit = "mm"; break;
                case "lcf": unit = "mm"; break;
                case "cbx": unit = "mm"; break;
                case "cby": unit = "mm"; break;
                case "cbz": unit = "mm"; break;
                case "cfx": unit = "mm"; break;
                case "bmt": unit = "mm"; break;
                case "bml": unit = "mm"; break;
                case "zshift": unit = "mm"; break;
                case "wsa": unit = "m²"; break;
                case "wpa": unit = "m²"; break;
                case "lcb%": unit = "%"; break;
                case "lcf%": unit = "%"; break;
                case "lwl/bwl": unit = ""; break;
                case "trim": unit = "deg"; break;
                default:
                    throw new ArgumentException("Unknown metric: '" + key + "'", "key");
            }

            // A null Stability array returns early with every slot still null, after the unit has
            // already been set.
            SFHull[] stabArray = hull.Stability;
            if (stabArray == null)
                return;

            int count = stabArray.Length;
            // The loop always runs to index 180, so a longer Stability array is read only up to
            // its 181st entry and a shorter one leaves the tail null.
            for (int i = 0; i <= 180; i++)
            {
                if (i >= count || stabArray[i] == null)
                {
                    values[i] = null;
                    continue;
                }

                switch (key)
                {
                    case "rm":
                        values[i] = stabArray[i].RM;
                        break;
                    case "gz":
                        values[i] = stabArray[i].GZ;
                        break;
                    case "gmt":
                        // This is the straight line from the upright state: entry 0's GM_t and GZ
                        // are used for every index, not entry i's, and only indices 0 to 30 get a
                        // value. The null check above still runs first. Example: GM_t = 500 mm, GZ
                        // at 0 = 0, i = 10 gives 500 × 0.1745 ≈ 87.3 mm.
                        if (count > 0 && stabArray[0] != null && i <= 30)
                        {
                            double rad = i * Math.PI / 180.0;
                            values[i] = stabArray[0].GM_t * rad + stabArray[0].GZ;
                        }
                        else
                            values[i] = null;
                        break;
                    case "lwl":
                        values[i] = stabArray[i].LWL;
                        break;
                    case "bwl":
                        values[i] = stabArray[i].BWL;
                        break;
                    case "lwl/bwl":
                        values[i] = stabArray[i].LWLonBWL;
                        break;
                    case "t":
                        values[i] = stabArray[i].T;
                        break;
                    case "wsa":
                        // Dividing by 1e6 matches the m² unit chosen above, while length metrics
                        // are passed through in mm.
                        values[i] = stabArray[i].WSA / 1e6;
                        break;
                    case "wpa":
                        values[i] = stabArray[i].WPA / 1e6;
                        break;
                    case "lcb":
                        values[i] = stabArray[i].LCB;
                        break;
                    case "tcb":
                        values[i] = stabArray[i].TCB;
                        break;
                    case "vcb":
                        values[i] = stabArray[i].VCB;
                        break;
                    case "lcf":
                        values[i] = stabArray[i].LCF;
                        break;
                    case "cbx":
                        values[i] = stabArray[i].CB.X;
                        break;
                    case "cby":
                        values[i] = stabArray[i].CB.Y;
                        break;
                    case "cbz":
                        values[i] = stabArray[i].CB.Z;
                        break;
                    case "cfx":
                        values[i] = stabArray[i].CF.X;
                        break;
                    case "lcb%":
                        values[i] = stabArray[i].LCB_perc;
                        break;
                    case "lcf%":
                        values[i] = stabArray[i].LCF_perc;
                        break;
                    case "bmt":
                        values[i] = stabArray[i].BM_t;
                        break;
                    case "bml":
                        values[i] = stabArray[i].BM_l;
                        break;
                    case "trim":
                        values[i] = stabArray[i].Trim;
                        break;
                    case "zshift":
                        values[i] = stabArray[i].ZShift;
                        break;
                }
            }
        }

        /// <summary>
        /// Retrieves the GM_t reference series truncated to the provided length.
        /// </summary>
        public static double[] GetGmTReferenceData(SFHull hull, int length)
        {
            if (hull == null)
                throw new ArgumentNullException("hull");

            double?[] tmp;
            string unit;
            // Slots past index 30 or without a stability entry become NaN; TruncateArray returns
            // the whole array when length is 181 or more and an empty one when length is zero or
            // negative.
            GetValues("gmt", hull, out tmp, out unit);
            return TruncateArray(ToDoubleArray(tmp), length);
        }

        /// <summary>
        /// Finds the angle of vanishing stability (AVS) from the GZ series.
        /// </summary>
        public static double? FindAvsAngleFromGz(SFHull hull, double[] heelAngles)
        {
            if (hull == null)
                throw new ArgumentNullException("hull");
            // At least two heel angles are needed to form one segment; fewer yields null rather
            // than an exception.
            if (heelAngles == null || heelAngles.Length < 2)
                return null;

            double?[] rawGz;
            string unit;
            GetValues("gz", hull, out rawGz, out unit);

            // Nulls become NaN here so the scan below can skip them with IsNaN.
            double[] gzValues = ToDoubleArray(rawGz);
            // Only data up to the last finite GZ is scanned, and a series with no finite value
            // beyond index 0 returns null.
            int limit = LastValidIndex(gzValues);
            if (limit < 1)
                return null;

            // GZ index i pairs with heelAngles[i], so the scan length is whichever of the two runs
            // out first.
            int count = Math.Min(limit + 1, heelAngles.Length);
            if (count < 2)
                return null;

            double[] angles = TruncateArray(heelAngles, count);
            gzValues = TruncateArray(gzValues, count);

            const double epsilon = 1e-9;
            // The flag makes the scan ignore the zero or negative GZ near upright, so the upright
            // zero is not reported as the vanishing angle. The pair in which a positive value
            // first appears only sets the flag and is not itself tested for a crossing.
            bool seenPositive = false;

            for (int i = 1; i < count; i++)
            {
                double x0 = angles[i - 1];
                double y0 = gzValues[i - 1];
                double x1 = angles[i];
                double y1 = gzValues[i];

                // A segment touching a NaN or infinite GZ is skipped whole, so no crossing is read
                // across a gap.
                if (double.IsNaN(y0) || double.IsInfinity(y0) || double.IsNaN(y1) || double.IsInfinity(y1))
                    continue;

                if (!seenPositive)
                {
                    if (y0 > epsilon || y1 > epsilon)
                        seenPositive = true;
                    continue;
                }

                // GZ within epsilon of zero at the segment end returns that angle without
                // interpolating.
                if (Math.Abs(y1) <= epsilon && Math.Abs(y0) > epsilon)
                    return x1;

                // A strict sign change counts as a crossing in either direction, negative to
                // positive included.
                if ((y0 > epsilon && y1 < -epsilon) || (y0 < -epsilon && y1 > epsilon))
                {
                    // Linear interpolation to zero. Example: angles 60 and 61 with GZ 20 and -10
                    // give t = 20 / 30 ≈ 0.667, so the AVS is about 60.67°.
                    double t = (-y0) / (y1 - y0);
                    return x0 + (x1 - x0) * t;
                }
            }

            // Null when GZ never turns positive or never returns to zero within the scanned range.
            return null;
        }

        #region Helpers

        /// <summary>
        /// A null input gives an empty array, which LastValidIndex then reports as -1.
        /// </summary>
        private static double[] ToDoubleArray(double?[] src)
        {
            if (src == null)
                return new double[0];

            double[] result = new double[src.Length];
            for (int i = 0; i < src.Length; i++)
                result[i] = src[i].HasValue ? src[i].Value : double.NaN;
            return result;
        }

        /// <summary>
        /// Scans from the end and returns the highest index holding a finite value, or -1 when
        /// there is none.
        /// </summary>
        private static int LastValidIndex(double[] data)
        {
            if (data == null || data.Length == 0)
                return -1;

            for (int i = data.Length - 1; i >= 0; i--)
            {
                double y = data[i];
                if (!double.IsNaN(y) && !double.IsInfinity(y))
                    return i;
            }
            return -1;
        }

        private static double[] TruncateArray(double[] source, int length)
        {
            if (source == null || length <= 0)
                return new double[0];
            // The source itself is returned, not a copy, when it is no longer than the requested
            // length, so in FindAvsAngleFromGz angles can be the caller's heelAngles array;
            // neither caller writes to the result.
            if (length >= source.Length)
                return source;

            double[] result = new double[length];
            Array.Copy(source, result, length);
            return result;
        }

        #endregion
    }
}
