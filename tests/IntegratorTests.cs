/*
 * Integrates y0' = cos t·y0 and y1' = −y1² to t = 2 with 20, 40 and 80 steps for each method and
 * checks that the error falls by about 2^order per halving, and that the row-and-column overload
 * gives exactly the vector result.
 */
namespace ExplicitRungeKuttaSolver.Tests;

public class IntegratorTests
{
    // y0' = cos(t)·y0 and y1' = -y1², from 1 at t = 0: y0 = exp(sin t), y1 = 1/(1 + t).
    static decimal[] Rates(decimal[] y, decimal t) => new[] { (decimal)Math.Cos((double)t) * y[0], -y[1] * y[1] };

    /// <summary>
    /// The same rates for a state of one row and two columns.
    /// </summary>
    static decimal[,] Rates(decimal[,] y, decimal t) => new[,] { { (decimal)Math.Cos((double)t) * y[0, 0], -y[0, 1] * y[0, 1] } };

    [Theory]
    [InlineData(ExplicitIntegrator.IntegrationType.DormandPrince56, 5)]
    [InlineData(ExplicitIntegrator.IntegrationType.CashKarp45, 5)]
    [InlineData(ExplicitIntegrator.IntegrationType.LSERK54, 4)]
    [InlineData(ExplicitIntegrator.IntegrationType.LRK_3_2, 3)]
    public void ErrorFallsByTwoToTheOrderWhenTheStepHalves(ExplicitIntegrator.IntegrationType method, int order)
    {
        var integrator = new ExplicitIntegrator { StoredIntegrationTypes = method };
        var errors = new List<double>();
        foreach (int steps in new[] { 20, 40, 80 })
        {
            decimal dt = 2m / steps;
            decimal[] y = { 1, 1 };
            decimal[,] shaped = { { 1, 1 } };
            for (int i = 0; i < steps; i++)
            {
                y = integrator.CalculateStep(Rates, y, dt * i, dt);
                shaped = integrator.CalculateStep(Rates, shaped, dt * i, dt);
            }
            // Exact decimal equality holds because the matrix overload flattens row by row and
            // goes through the vector path.
            Assert.Equal(y, shaped.Cast<decimal>());
            errors.Add(Math.Max(Math.Abs((double)y[0] - Math.Exp(Math.Sin(2))), Math.Abs((double)y[1] - 1.0 / 3)));
        }
        // log2 of the error ratio estimates the order; the range allows from order − 0.3 up to
        // order + 1.
        Assert.InRange(Math.Log2(errors[0] / errors[1]), order - 0.3, order + 1.0);
        Assert.InRange(Math.Log2(errors[1] / errors[2]), order - 0.3, order + 1.0);
    }
}
