namespace ExplicitRungeKuttaSolver;

/// <summary>
/// Explicit Runge–Kutta integrator in decimal arithmetic. <see cref="StoredIntegrationTypes"/> chooses the method,
/// each kept as its Butcher tableau: the rows of A (stage i weighs the rates of the stages before it) and the
/// weights b; the stage times c are the row sums of A.
/// </summary>
public class ExplicitIntegrator
{
    public enum IntegrationType
    {
        DormandPrince56,
        CashKarp45,
        LSERK54,
        LRK_3_2
    }

    /// <summary>
    /// The method that <see cref="CalculateStep(Func{decimal[], decimal, decimal[]}, decimal[], decimal, decimal)"/> uses.
    /// </summary>
    public IntegrationType StoredIntegrationTypes { get; set; }

    // Kennedy, Carpenter & Lewis (2000), RK3(2)4[2R+]C: the weights b1 and b2 stand in its tableau too.
    private const decimal LRK_b1 = 1017324711453m / 9774461848756m;
    private const decimal LRK_b2 = 8237718856693m / 13685301971492m;

    private static readonly Dictionary<IntegrationType, (decimal[][] A, decimal[] b)> Tableaus = new()
    {
        // Dormand–Prince 5(4), advanced with its 5th-order weights
        [IntegrationType.DormandPrince56] = (new decimal[][]
        {
            new decimal[] { },
            new decimal[] { 1m / 5 },
            new decimal[] { 3m / 40, 9m / 40 },
            new decimal[] { 44m / 45, -56m / 15, 32m / 9 },
            new decimal[] { 19372m / 6561, -25360m / 2187, 64448m / 6561, -212m / 729 },
            new decimal[] { 9017m / 3168, -355m / 33, 46732m / 5247, 49m / 176, -5103m / 18656 }
        }, new decimal[] { 35m / 384, 0, 500m / 1113, 125m / 192, -2187m / 6784, 11m / 84 }),

        // Cash–Karp, advanced with its 5th-order weights
        [IntegrationType.CashKarp45] = (new decimal[][]
        {
            new decimal[] { },
            new decimal[] { 1m / 5 },
            new decimal[] { 3m / 40, 9m / 40 },
            new decimal[] { 3m / 10, -9m / 10, 6m / 5 },
            new decimal[] { -11m / 54, 5m / 2, -70m / 27, 35m / 27 },
            new decimal[] { 1631m / 55296, 175m / 512, 575m / 13824, 44275m / 110592, 253m / 4096 }
        }, new decimal[] { 37m / 378, 0, 250m / 621, 125m / 594, 0, 512m / 1771 }),

        // Carpenter & Kennedy (1994), five stages, fourth order, given in its 2N-storage form
        [IntegrationType.LSERK54] = FromLowStorage(
            new decimal[] { 0, -567301805773m / 1357537059087, -2404267990393m / 2016746695238, -3550918686646m / 2091501179385, -1275806237668m / 842570457699 },
            new decimal[] { 1432997174477m / 9575080441755, 5161836677717m / 13612068292357, 1720146321549m / 2090206949498, 3134564353537m / 4481467310338, 2277821191437m / 14882151754819 }),

        [IntegrationType.LRK_3_2] = (new decimal[][]
        {
            new decimal[] { },
            new decimal[] { 11847461282814m / 36547543011857 },
            new decimal[] { LRK_b1, 3943225443063m / 7078155732230 },
            new decimal[] { LRK_b1, LRK_b2, -346793006927m / 4029903576067 }
        }, new decimal[] { LRK_b1, LRK_b2, 57731312506979m / 19404895981398, -101169746363290m / 37734290219643 })
    };

    /// <summary>
    /// The Butcher tableau of a 2N-storage method (k = A_i·k + dt·ydot(u); u = u + B_i·k): stage i weighs the rate of
    /// stage j by the sum over m from j to i - 1 of B_m·A_(j+1)·…·A_m; the weights b are the row of the stage after the last.
    /// </summary>
    private static (decimal[][] A, decimal[] b) FromLowStorage(decimal[] A, decimal[] B)
    {
        decimal[][] rows = new decimal[B.Length + 1][];
        for (int i = 0; i <= B.Length; i++)
        {
            rows[i] = new decimal[i];
            for (int j = 0; j < i; j++)
            {
                decimal product = 1;
                for (int m = j; m < i; m++)
                {
                    product *= m > j ? A[m] : 1;
                    rows[i][j] += B[m] * product;
                }
            }
        }
        return (rows[..B.Length], rows[B.Length]);
    }

    /// <summary>
    /// One step of the chosen method from t to t + dt; y is left as it was.
    /// </summary>
    /// <param name="ydot">The rate of the state y at time t.</param>
    /// <returns>The state at t + dt.</returns>
    public decimal[] CalculateStep(Func<decimal[], decimal, decimal[]> ydot, decimal[] y, decimal t, decimal dt)
    {
        (decimal[][] A, decimal[] b) = Tableaus[StoredIntegrationTypes];
        decimal[][] k = new decimal[b.Length][];
        for (int i = 0; i < b.Length; i++)
        {
            k[i] = ydot(Advance(y, A[i], k, dt), t + A[i].Sum() * dt);
        }
        return Advance(y, b, k, dt);
    }

    /// <summary>
    /// One step of the chosen method for a state of rows and columns; y is left as it was.
    /// </summary>
    public decimal[,] CalculateStep(Func<decimal[,], decimal, decimal[,]> ydot, decimal[,] y, decimal t, decimal dt)
    {
        int columns = y.GetLength(1);
        return Shape(CalculateStep((state, time) => Flatten(ydot(Shape(state, columns), time)), Flatten(y), t, dt), columns);
    }

    /// <summary>
    /// y + dt·(weights_0·k_0 + weights_1·k_1 + …)
    /// </summary>
    private static decimal[] Advance(decimal[] y, decimal[] weights, decimal[][] k, decimal dt)
    {
        decimal[] result = (decimal[])y.Clone();
        for (int j = 0; j < weights.Length; j++)
        {
            decimal weight = dt * weights[j];
            for (int n = 0; weight != 0 && n < y.Length; n++)
            {
                result[n] += weight * k[j][n];
            }
        }
        return result;
    }

    private static decimal[] Flatten(decimal[,] y) => y.Cast<decimal>().ToArray();

    private static decimal[,] Shape(decimal[] state, int columns)
    {
        decimal[,] y = new decimal[state.Length / columns, columns];
        for (int n = 0; n < state.Length; n++)
        {
            y[n / columns, n % columns] = state[n];
        }
        return y;
    }
}
