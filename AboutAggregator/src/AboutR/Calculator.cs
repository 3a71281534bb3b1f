/*
 * Runs a correspondence analysis on a contingency table with MathNet.Numerics and returns
 * coordinates on two axes for each row and each column. Correspondence turns the table into
 * proportions, builds the standardized residuals and takes their SVD. Score then turns each
 * singular-vector entry into a principal coordinate.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace AboutR
{
	/// <summary>
	/// Correspondence analysis (the R engine the code called can't be had here; computed with MathNet.Numerics):
	/// SVD of the standardized residuals, scores in principal coordinates on the first two axes.
	/// </summary>
	public static class Calculator
	{
		public static CorrespondenceResult Correspondence(double[,] data, string[] itemNames, string[] categoryNames)
		{
			var p = Matrix<double>.Build.DenseOfArray(data);
			p = p / p.RowSums().Sum();
			var r = p.RowSums();
			var c = p.ColumnSums();
			// Each cell becomes (observed − expected) / sqrt(expected), where expected = r[i] *
			// c[j]; e.g. p = 0.2, r = 0.5, c = 0.3 gives (0.2 − 0.15) / sqrt(0.15) ≈ 0.129.
			var s = Matrix<double>.Build.Dense(p.RowCount, p.ColumnCount, (i, j) => (p[i, j] - r[i] * c[j]) / Math.Sqrt(r[i] * c[j]));
			var svd = s.Svd(true);

			var result = new CorrespondenceResult { RowScores = new Dictionary<string, AxesValue>(), ColumnScores = new Dictionary<string, AxesValue>() };
			// Rows are keyed by categoryNames and columns by itemNames, so each array needs one
			// entry per row or per column; a repeated name keeps the last score.
			for (int i = 0; i < p.RowCount; i++)
				result.RowScores[categoryNames[i]] = new AxesValue { XValue = Score(svd.U, svd.S, r, i, 0), YValue = Score(svd.U, svd.S, r, i, 1) };
			var v = svd.VT.Transpose();
			for (int j = 0; j < p.ColumnCount; j++)
				result.ColumnScores[itemNames[j]] = new AxesValue { XValue = Score(v, svd.S, c, j, 0), YValue = Score(v, svd.S, c, j, 1) };
			return result;
		}

		private static double Score(Matrix<double> vectors, Vector<double> singular, Vector<double> mass, int index, int axis)
		{
			// The coordinate is vectors[index, axis] × singular[axis] / sqrt(mass[index]); an axis
			// past the number of singular values, as in a one-row or one-column table, scores 0.
			return axis < singular.Count ? vectors[index, axis] * singular[axis] / Math.Sqrt(mass[index]) : 0;
		}
	}

	public class CorrespondenceResult
	{
		public Dictionary<string, AxesValue> ColumnScores { get; set; }
		public Dictionary<string, AxesValue> RowScores { get; set; }
	}

	public class AxesValue
	{
		public double XValue { get; set; }
		public double YValue { get; set; }
	}
}
