using System;
using System.Collections.Generic;


namespace FenvoDex.USTools
{
	public class VFCalcCore
	{
		// Rows in one column of a PW spectrum.
		private const int ColumnHeight = 128;

		/// <summary>
		/// Maximum-velocity curve of a PW spectrum. rawData holds one 128-byte column per time step
		/// (column t is rawData[t * 128] to rawData[t * 128 + 127]), rows from the top, with zero
		/// velocity in row baseLine - 1, flow toward the probe above it and away below it, one row a
		/// Doppler bin. curveData[t] gets baseLine minus the envelope's speed in rows on the side of
		/// the baseline that holds the flow (baseLine plus it below; baseLine where there is none).
		/// peaks gets the columns of successive whole systolic peaks, and sds the systolic peak and
		/// the end-diastolic column of the first whole cycle (then S and D of the next cycles).
		/// Returns 1 when the spectrum holds flow with at least two whole cycles; the peak slots past
		/// the last peak found repeat it, so the first and the last slot span the cycles found.
		/// Otherwise returns 0. Array lengths are passed alongside each array, as the former native
		/// call had them.
		/// </summary>
		internal static int GetCurveImage(byte[] rawData, int rawDataLength, int baseLine, int[] curveData, int[] peaks, int peakCount, int[] sds, int sdCount)
		{
			int n = Math.Min(rawDataLength / ColumnHeight, curveData.Length);
			for (int i = 0; i < peakCount; i++) peaks[i] = -1;
			for (int i = 0; i < sdCount; i++) sds[i] = -1;
			for (int t = 0; t < n; t++) curveData[t] = baseLine;
			int zero = baseLine - 1;
			if (n <= 0 || zero < 8 || zero > ColumnHeight - 9) return 0;
			// Columns the history has not filled yet are all 0.
			bool[] filled = new bool[n];
			int filledCount = 0;
			for (int t = 0; t < n; t++)
				for (int r = 0; r < ColumnHeight && !filled[t]; r++)
					if (rawData[t * ColumnHeight + r] != 0) { filled[t] = true; filledCount++; }
			if (filledCount == 0) return 0;
			// Mean grey of each row. The flow is on the side whose rows next to zero are brighter; the
			// noise is the other side away from zero. Without flow both sides are alike.
			double[] rowMean = new double[ColumnHeight];
			for (int t = 0; t < n; t++)
				if (filled[t])
					for (int r = 0; r < ColumnHeight; r++) rowMean[r] += rawData[t * ColumnHeight + r] / (double)filledCount;
			double above = 0, below = 0;
			for (int d = 1; d <= 3; d++) { above += rowMean[zero - d] / 3; below += rowMean[zero + d] / 3; }
			bool up = above >= below;
			int sign = up ? -1 : 1, reach = up ? zero : ColumnHeight - 1 - zero;
			int[] histogram = new int[256];
			int noiseCount = 0;
			for (int t = 0; t < n; t++)
				if (filled[t])
					for (int d = 8; d <= (up ? ColumnHeight - 1 - zero : zero); d++) { histogram[rawData[t * ColumnHeight + zero - sign * d]]++; noiseCount++; }
			int noise = Percentile(histogram, noiseCount, 0.5);
			if (Math.Max(above, below) - noise < 16) return 0;
			// Each column's grey d rows from zero on the flow side, averaged over about 1/250 of the
			// columns around it, and its brightest value.
			int half = Math.Max(2, n / 500);
			double[][] grey = new double[n][];
			double[] level = new double[n];
			List<double> strengths = new List<double>();
			for (int t = 0; t < n; t++)
			{
				if (!filled[t]) continue;
				grey[t] = new double[reach + 2];
				int count = 0;
				for (int k = Math.Max(0, t - half); k <= Math.Min(n - 1, t + half); k++)
				{
					if (!filled[k]) continue;
					count++;
					for (int d = 0; d <= reach; d++) grey[t][d] += rawData[k * ColumnHeight + zero + sign * d];
				}
				for (int d = 0; d <= reach; d++) grey[t][d] /= count;
				for (int d = 1; d < reach; d++) level[t] = Math.Max(level[t], (grey[t][d - 1] + grey[t][d] + grey[t][d + 1]) / 3);
				grey[t][reach + 1] = noise;
				if (level[t] - noise >= 16) strengths.Add(level[t] - noise);
			}
			if (strengths.Count == 0) return 0;
			strengths.Sort();
			double strength = strengths[strengths.Count / 2];
			// Past the fastest flow the grey falls off like a parabola (the Doppler bins' Gaussian
			// spread, in dB): a fall f is reached sqrt(f) times some rows out. So where a column has
			// fallen by fall1 (1/12 of the typical height above the noise) it is as far beyond its
			// fastest flow as the fall by fall2 (four times as much) lies beyond that; that distance is
			// taken on average over the strong columns.
			double fall1 = strength / 12, fall2 = strength / 3, spread = 0;
			int strong = 0;
			for (int t = 0; t < n; t++)
				if (filled[t] && level[t] - noise >= strength / 2)
				{
					spread += Crossing(grey[t], reach, level[t] - fall2) - Crossing(grey[t], reach, level[t] - fall1);
					strong++;
				}
			spread /= strong;
			int[] edge = new int[n];
			for (int t = 0; t < n; t++)
			{
				edge[t] = baseLine;
				if (filled[t] && level[t] - noise >= 16)
					edge[t] = baseLine + sign * (int)Math.Round(Math.Max(0, Crossing(grey[t], reach, level[t] - fall1) - spread));
			}
			// A median over 5 columns takes out speckle; v is the speed in rows off the baseline.
			int[] v = new int[n];
			int[] window = new int[5];
			int vMin = int.MaxValue, vMax = 0;
			for (int t = 0; t < n; t++)
			{
				for (int j = 0; j < 5; j++) window[j] = edge[Math.Clamp(t + j - 2, 0, n - 1)];
				Array.Sort(window);
				curveData[t] = window[2];
				v[t] = Math.Abs(window[2] - baseLine);
				vMin = Math.Min(vMin, v[t]);
				vMax = Math.Max(vMax, v[t]);
			}
			if (vMax < 3) return 0;
			// A systolic peak is the fastest column of a rise above 60% of the speed range that comes
			// after a fall below 40% and falls below it again, so peaks cut off at either end are left out.
			int hi = vMin + (vMax - vMin) * 3 / 5, lo = vMin + (vMax - vMin) * 2 / 5;
			List<int> found = new List<int>();
			int state = 0, best = 0; // 0 before the first fall, 1 low, 2 in a peak
			for (int t = 0; t < n; t++)
			{
				if (state == 2)
				{
					if (v[t] > v[best]) best = t;
					if (v[t] < lo) { found.Add(best); state = 1; }
				}
				else if (v[t] < lo) state = 1;
				else if (state == 1 && v[t] > hi) { state = 2; best = t; }
			}
			if (found.Count < 2) return 0;
			for (int i = 0; i < peakCount; i++) peaks[i] = found[Math.Min(i, found.Count - 1)];
			// End-diastole of a cycle: the last column before the next peak at the lowest speed between
			// the two peaks, i.e. the foot of the next upstroke.
			for (int i = 0; i < sdCount && i / 2 < found.Count; i++)
			{
				int s = found[i / 2];
				if (i % 2 == 0) { sds[i] = s; continue; }
				if (i / 2 + 1 >= found.Count) break;
				int next = found[i / 2 + 1], low = v[s];
				for (int t = s; t < next; t++) low = Math.Min(low, v[t]);
				for (int t = next - 1; t >= s; t--)
					if (v[t] <= low) { sds[i] = t; break; }
			}
			return 1;
		}

		// Outermost distance from zero at which s (past reach it is the noise) reaches level,
		// interpolated between rows.
		private static double Crossing(double[] s, int reach, double level)
		{
			for (int d = reach; d >= 0; d--)
				if (s[d] >= level) return d + (s[d] - level) / Math.Max(s[d] - s[d + 1], 1e-9);
			return 0;
		}

		private static int Percentile(int[] histogram, int count, double fraction)
		{
			int sum = 0;
			for (int g = 0; g < 256; g++)
			{
				sum += histogram[g];
				if (sum >= count * fraction) return g;
			}
			return 255;
		}

		/// <summary>
		/// Vessel walls around (centerx, centery) in a B-mode region; roi is sizewidth x sizeheight
		/// grey bytes, row by row from the top. The centre lies in the dark lumen. Rays from it in each
		/// direction up to 80 degrees off vertical run both ways to the first bright pixel, and the
		/// shortest such chord crosses the vessel. result_start is that chord's end on the upper wall
		/// and result_end its end on the lower wall, in roi pixels; result_angle is the vessel's
		/// direction in radians (Atan2 with y pointing down, -pi/2..pi/2). Results come back through
		/// the ref parameters, which are only meaningful when the call returns true; it returns false
		/// when the centre is not in a dark lumen or no chord meets walls on both sides in the region.
		/// </summary>
		internal static bool SetROI(byte[] roi, int sizewidth, int sizeheight, int centerx, int centery, ref float result_angle, ref int result_start_x, ref int result_start_y, ref int result_end_x, ref int result_end_y)
		{
			int w = sizewidth, h = sizeheight;
			if (w < 2 || h < 2 || centerx < 0 || centery < 0 || centerx >= w || centery >= h) return false;
			// 3 x 3 mean against speckle.
			double[] img = new double[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int sum = 0;
					for (int j = -1; j <= 1; j++)
						for (int i = -1; i <= 1; i++)
							sum += roi[Math.Clamp(y + j, 0, h - 1) * w + Math.Clamp(x + i, 0, w - 1)];
					img[y * w + x] = sum / 9.0;
				}
			// Lumen grey from the 5 x 5 around the centre, tissue grey at the 90th percentile; a wall
			// is brighter than halfway between them.
			double lumen = 0;
			for (int j = -2; j <= 2; j++)
				for (int i = -2; i <= 2; i++)
					lumen += img[Math.Clamp(centery + j, 0, h - 1) * w + Math.Clamp(centerx + i, 0, w - 1)] / 25;
			double[] sorted = (double[])img.Clone();
			Array.Sort(sorted);
			double tissue = sorted[(int)(sorted.Length * 0.9)];
			if (tissue - lumen < 20) return false;
			double threshold = (lumen + tissue) / 2;
			// Chords through the centre for directions -80..80 degrees off vertical. A chord grows as
			// 1 / cos of its angle off the vessel's normal, so the middle of the directions within a
			// pixel of the shortest one is the normal.
			double[] chord = new double[161];
			int shortest = 0;
			for (int a = 0; a < chord.Length; a++)
			{
				double alpha = (a - 80) * Math.PI / 180;
				chord[a] = Ray(img, w, h, centerx, centery, alpha, 1, threshold) + Ray(img, w, h, centerx, centery, alpha, -1, threshold);
				if (chord[a] < chord[shortest]) shortest = a;
			}
			if (double.IsInfinity(chord[shortest])) return false;
			int first = shortest, last = shortest;
			while (first > 0 && chord[first - 1] <= chord[shortest] + 1) first--;
			while (last < chord.Length - 1 && chord[last + 1] <= chord[shortest] + 1) last++;
			double normal = ((first + last) / 2.0 - 80) * Math.PI / 180;
			double down = Ray(img, w, h, centerx, centery, normal, 1, threshold);
			double upward = Ray(img, w, h, centerx, centery, normal, -1, threshold);
			if (double.IsInfinity(down) || double.IsInfinity(upward)) return false;
			result_start_x = (int)Math.Round(centerx - Math.Sin(normal) * upward);
			result_start_y = (int)Math.Round(centery - Math.Cos(normal) * upward);
			result_end_x = (int)Math.Round(centerx + Math.Sin(normal) * down);
			result_end_y = (int)Math.Round(centery + Math.Cos(normal) * down);
			result_angle = (float)-normal;
			return true;
		}

		// Distance from (x, y) along sign * (sin alpha, cos alpha) to where the grey first reaches
		// threshold, sampled bilinearly every half pixel; infinity when the region ends first.
		private static double Ray(double[] img, int w, int h, int x, int y, double alpha, int sign, double threshold)
		{
			double dx = sign * Math.Sin(alpha), dy = sign * Math.Cos(alpha), before = img[y * w + x];
			for (double d = 0.5; ; d += 0.5)
			{
				double fx = x + dx * d, fy = y + dy * d;
				if (fx < 0 || fy < 0 || fx > w - 1 || fy > h - 1) return double.PositiveInfinity;
				int ix = Math.Min((int)fx, w - 2), iy = Math.Min((int)fy, h - 2);
				double tx = fx - ix, ty = fy - iy;
				double g = (img[iy * w + ix] * (1 - tx) + img[iy * w + ix + 1] * tx) * (1 - ty)
					+ (img[(iy + 1) * w + ix] * (1 - tx) + img[(iy + 1) * w + ix + 1] * tx) * ty;
				if (g >= threshold) return d - 0.5 * (g - threshold) / Math.Max(g - before, 1e-9);
				before = g;
			}
		}
	}
}
