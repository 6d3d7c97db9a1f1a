using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVIFEN.Tools.Data
{
    /// <summary>
    /// Helpers for rectangular arrays.
    /// </summary>
    public static class Arrays
    {
        /// <summary>
        /// Flattens a [columns, rows] array. With xfastest the first index runs fastest, so element
        /// [x, y] lands at y * columns + x (the row-major order of an image grid); otherwise
        /// [i, j] lands at i * length(1) + j (C# memory order).
        /// </summary>
        public static T[] Flatten2D<T>(this T[,] array, bool xfastest)
        {
            int w = array.GetLength(0);
            int h = array.GetLength(1);
            var result = new T[w * h];
            for (int i = 0; i < w; i++)
                for (int j = 0; j < h; j++)
                {
                    if (xfastest)
                        result[j * w + i] = array[i, j];
                    else
                        result[i * h + j] = array[i, j];
                }
            return result;
        }

        /// <summary>
        /// Concatenates the rows of a jagged array; with rowsfirst the rows are taken in order,
        /// otherwise element i of every row comes before element i + 1 (rows may differ in length).
        /// </summary>
        public static T[] Flatten2Djagged<T>(this T[][] array, bool rowsfirst)
        {
            if (rowsfirst)
                return array.SelectMany(r => r).ToArray();
            var result = new List<T>();
            int max = array.Length == 0 ? 0 : array.Max(r => r.Length);
            for (int i = 0; i < max; i++)
                foreach (var row in array)
                    if (i < row.Length)
                        result.Add(row[i]);
            return result.ToArray();
        }

        /// <summary>
        /// Largest element (NaN elements are skipped).
        /// </summary>
        public static double Max2D(this double[,] array)
        {
            double max = double.MinValue;
            foreach (var v in array)
                if (!double.IsNaN(v) && v > max)
                    max = v;
            return max;
        }

        /// <summary>
        /// Sum of all elements.
        /// </summary>
        public static double Sum(this double[,] array)
        {
            double sum = 0;
            foreach (var v in array)
                sum += v;
            return sum;
        }

        /// <summary>
        /// Arithmetic mean (NaN for an empty list).
        /// </summary>
        public static double Mean(this IEnumerable<double> values)
        {
            var list = values.ToList();
            return list.Count == 0 ? double.NaN : list.Sum() / list.Count;
        }

        /// <summary>
        /// Mean of the rows of a jagged array: element j of the result is the mean of element j of
        /// every row (rows may differ in length).
        /// </summary>
        public static double[] ArrayMeanRow(this double[][] rows)
        {
            int max = rows.Length == 0 ? 0 : rows.Max(r => r.Length);
            var result = new double[max];
            for (int j = 0; j < max; j++)
                result[j] = rows.Where(r => j < r.Length).Select(r => r[j]).Mean();
            return result;
        }

        /// <summary>
        /// Element-wise conversion to double.
        /// </summary>
        public static double[,] ToDouble2D(this float[,] array)
        {
            var result = new double[array.GetLength(0), array.GetLength(1)];
            for (int i = 0; i < array.GetLength(0); i++)
                for (int j = 0; j < array.GetLength(1); j++)
                    result[i, j] = array[i, j];
            return result;
        }
        /// <summary>
        /// Transposed copy of a matrix of any element type.
        /// </summary>
        public static T[,] Transpose<T>(this T[,] array)
        {
            var result = new T[array.GetLength(1), array.GetLength(0)];
            for (int i = 0; i < array.GetLength(0); i++)
                for (int j = 0; j < array.GetLength(1); j++)
                    result[j, i] = array[i, j];
            return result;
        }

        /// <summary>
        /// The plane [*, *, z] of a three-dimensional array.
        /// </summary>
        public static double[,] GetDimensionZ(double[,,] array, int z)
        {
            var result = new double[array.GetLength(0), array.GetLength(1)];
            for (int i = 0; i < array.GetLength(0); i++)
                for (int j = 0; j < array.GetLength(1); j++)
                    result[i, j] = array[i, j, z];
            return result;
        }

        /// <summary>
        /// The part [x0..x1, y0..y1] (bounds included) of a [x, y] array.
        /// </summary>
        public static double[,] GetSubArray(double[,] array, int x0, int x1, int y0, int y1)
        {
            if (x0 < 0 || y0 < 0 || x1 < x0 || y1 < y0 || x1 >= array.GetLength(0) || y1 >= array.GetLength(1))
                throw new ArgumentOutOfRangeException(nameof(array), $"[{x0}..{x1}, {y0}..{y1}] is not inside the array");
            var result = new double[x1 - x0 + 1, y1 - y0 + 1];
            for (int i = x0; i <= x1; i++)
                for (int j = y0; j <= y1; j++)
                    result[i - x0, j - y0] = array[i, j];
            return result;
        }

        /// <summary>
        /// The range [x0..x1, y0..y1] (bounds included) of a [x, y] array; as GetSubArray.
        /// </summary>
        public static double[,] GetRange(double[,] array, int x0, int x1, int y0, int y1)
        {
            return GetSubArray(array, x0, x1, y0, y1);
        }

        /// <summary>
        /// A float copy of a double matrix.
        /// </summary>
        public static float[,] ToFloatDouble2D(this double[,] array)
        {
            var result = new float[array.GetLength(0), array.GetLength(1)];
            for (int i = 0; i < array.GetLength(0); i++)
                for (int j = 0; j < array.GetLength(1); j++)
                    result[i, j] = (float)array[i, j];
            return result;
        }

        /// <summary>
        /// A copy mirrored along the first index (flipX) and/or the second index (flipY).
        /// </summary>
        public static T[,] Flip<T>(this T[,] array, bool flipX, bool flipY)
        {
            int w = array.GetLength(0), h = array.GetLength(1);
            var result = new T[w, h];
            for (int i = 0; i < w; i++)
                for (int j = 0; j < h; j++)
                    result[i, j] = array[flipX ? w - 1 - i : i, flipY ? h - 1 - j : j];
            return result;
        }

        /// <summary>
        /// Every element times factor, as a new array.
        /// </summary>
        public static double[,] ArrayMultiply(double[,] array, double factor)
        {
            var result = new double[array.GetLength(0), array.GetLength(1)];
            for (int i = 0; i < array.GetLength(0); i++)
                for (int j = 0; j < array.GetLength(1); j++)
                    result[i, j] = array[i, j] * factor;
            return result;
        }

        /// <summary>
        /// Sum of all elements.
        /// </summary>
        public static float Sum(this float[,] array)
        {
            float sum = 0;
            foreach (float v in array)
                sum += v;
            return sum;
        }
    }
}
