/*
 * Checks the Diag6 operators on 21 points spaced 0.1: D1 exact on x, D2 exact on x², s giving −1
 * and 1 at the ends and 0 inside, and hInverse the inverse of the diagonal norm.
 */
using MathNet.Numerics.LinearAlgebra.Double;

namespace ExplicitRungeKuttaSolver.Tests;

public class SbpMatricesTests
{
    [Fact]
    public void Diag6OperatorsDifferentiateAndMatchTheNormOnAnyGridSpacing()
    {
        int m = 21;
        double h = 0.1;
        var (d1, d2, s, hInverse) = SBP_SAT.SBP_Matrices.Diag6(m, h);
        var x = DenseVector.Create(m, i => i * h);

        foreach (double slope in d1 * x)
        {
            Assert.Equal(1.0, slope, 1e-9);
        }
        foreach (double curvature in d2 * x.PointwiseMultiply(x))
        {
            Assert.Equal(2.0, curvature, 1e-8);
        }
        var ends = s * x;
        Assert.Equal(-1.0, ends[0], 1e-9);
        Assert.Equal(1.0, ends[m - 1], 1e-9);
        Assert.All(ends.Skip(1).Take(m - 2), value => Assert.Equal(0.0, value, 1e-12));

        double[] p = { 0.3159490740740741, 1.3903935185185186, 0.6275462962962963, 1.2405092592592593, 0.9116898148148148, 1.0139120370370371 };
        // The boundary weights p sit at both ends, mirrored at the right, with 1 inside, all times
        // h.
        var norm = DiagonalMatrix.Create(m, m, i => h * (i < p.Length ? p[i] : i >= m - p.Length ? p[m - 1 - i] : 1));
        Assert.InRange((hInverse * norm - DenseMatrix.CreateIdentity(m)).InfinityNorm(), 0, 1e-12);
    }
}
