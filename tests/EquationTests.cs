/*
 * Runs each equation's CalculateCommand under a counting synchronization context and compares the
 * final plot points or position properties with closed-form answers for parameters that make the
 * motion simple. CountingContext.Run installs the context only while the commands execute,
 * restores the previous one, then waits up to two minutes for every async void method started
 * under it to finish. The wave test also holds the plot's SyncRoot from another thread, the way a
 * draw does, while the calculation runs.
 */
using OxyPlot;
using OxyPlot.Series;
using Prism.Commands;

namespace ExplicitRungeKuttaSolver.Tests;

/// <summary>
/// Each equation as the main window creates it, run through its CalculateCommand with few steps.
/// </summary>
public class EquationTests
{
    /// <summary>
    /// Counts the async void methods started under it, so that a test can wait until the command has finished.
    /// </summary>
    sealed class CountingContext : SynchronizationContext
    {
        /// <summary>
        /// Counts operations that have started and not yet completed; the test thread reads it with
        /// Volatile.Read because the decrements can happen on other threads.
        /// </summary>
        int pRunning;

        public override void OperationStarted() => Interlocked.Increment(ref pRunning);

        public override void OperationCompleted() => Interlocked.Decrement(ref pRunning);

        /// <summary>
        /// An async void method calls OperationStarted on the context that is current when it
        /// starts, and OperationCompleted when it ends, so the count returns to 0 only when all the
        /// executed commands have finished.
        /// </summary>
        public static void Run(params DelegateCommand[] commands)
        {
            var context = new CountingContext();
            SynchronizationContext? previous = Current;
            SetSynchronizationContext(context);
            foreach (DelegateCommand command in commands)
            {
                command.Execute();
            }
            // The context is restored before the wait: the count lives in the captured context
            // object and still drops after this line.
            SetSynchronizationContext(previous);
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref context.pRunning) == 0, TimeSpan.FromMinutes(2)));
        }
    }

    /// <summary>
    /// Takes the last point of a series, which must be a LineSeries or the cast throws.
    /// </summary>
    static DataPoint Last(PlotModel plot, int series = 0) => ((LineSeries)plot.Series[series]).Points[^1];

    [Fact]
    public void PendulumWithSmallAngleSwingsHarmonically()
    {
        var pendulum = new PendulumDifferentialEquation { InitialAngle = 0.01m, NumberOfSteps = 101, dt = 0.01m };
        CountingContext.Run(pendulum.CalculateCommand);

        // Small-angle solution θ0·cos(√(g/L)·t) with g = 9.81 and L = 150, at t = 101 steps × 0.01
        // = 1.01.
        double angle = 0.01 * Math.Cos(Math.Sqrt(9.81 / 150) * 1.01);
        Assert.Equal(angle, Last(pendulum.PlotModel).Y, 1e-7);
        // The bob sits at (L·sin θ, L·cos θ) for L = 150.
        Assert.Equal(150 * Math.Sin(angle), pendulum.PendulumX, 1e-5);
        Assert.Equal(150 * Math.Cos(angle), pendulum.PendulumY, 1e-5);
    }

    [Fact]
    public void DoublePendulumWithLightLowerBallSwingsAsSimplePendulum()
    {
        // A lower ball of mass 0.000001 barely pulls on the upper one, which then swings like a
        // simple pendulum of length 100; t = 31 × 0.05 = 1.55.
        var pendulum = new DoublePendulumEquation { M_2 = 0.000001m, InitialAngle_1 = 0.01m, InitialAngle_2 = 0.01m, NumberOfSteps = 31, dt = 0.05m };
        CountingContext.Run(pendulum.CalculateCommand);

        double angle = 0.01 * Math.Cos(Math.Sqrt(9.81 / 100) * 1.55);
        Assert.Equal(100 * Math.Sin(angle), pendulum.PendulumX_1, 1e-5);
        Assert.Equal(100 * Math.Cos(angle), pendulum.PendulumY_1, 1e-5);
        Assert.Equal(31, ((LineSeries)pendulum.PlotModel.Series[1]).Points.Count);
    }

    [Fact]
    public void DoublePendulumRatesKeepItsEnergy()
    {
        var pendulum = new DoublePendulumEquation();
        // E = T + V of the two balls at the defaults (M_1 = M_2 = 1, L_1 = 100, L_2 = 150, g = 9.81), along the rates
        double[] y = { 1.5, 0.3, 1.0, -0.2 };
        decimal[] rate = pendulum.ydot(y.Select(v => (decimal)v).ToArray(), 0);

        double Energy(double e)
        {
            double[] q = y.Select((v, i) => v + e * (double)rate[i]).ToArray();
            return 0.5 * 2 * 100 * 100 * q[1] * q[1] + 0.5 * 150 * 150 * q[3] * q[3] + 100 * 150 * q[1] * q[3] * Math.Cos(q[0] - q[2])
                - 2 * 9.81 * 100 * Math.Cos(q[0]) - 9.81 * 150 * Math.Cos(q[2]);
        }
        // A central difference with e = ±1e-6 gives the rate of change of E along ydot; a value
        // near 0 means the rates keep the energy to first order.
        Assert.Equal(0, (Energy(1e-6) - Energy(-1e-6)) / 2e-6, 1e-3);
    }

    [Fact]
    public void DuffingWithLinearSpringOnlyOscillatesAsCosine()
    {
        // With these values the test expects the linear oscillator x = cos t: position cos 1 after
        // 100 steps of 0.01, and −sin 1 as the Y of the last bifurcation point.
        var duffing = new DuffingsDifferentialEquation { Alpha = 1, Beta = 0, Damping = 0, Amplitude = 0, InitialPosition = 1, NumberOfSteps = 100, dt = 0.01m };
        CountingContext.Run(duffing.CalculateCommand);

        Assert.Equal(Math.Cos(1), Last(duffing.PlotModel).Y, 1e-9);
        Assert.Equal(0.99 * 0.8 / Math.PI / 2, Last(duffing.PlotModel).X, 1e-12);
        Assert.Equal(-Math.Sin(1), Last(duffing.BifurcationPlot).Y, 1e-9);
    }

    [Fact]
    public void LorenzFollowsItsTaylorExpansionFromOneOneOne()
    {
        var lorenz = new LorenzEquations { NumberOfSteps = 11, dt = 0.0001m };
        CountingContext.Run(lorenz.CalculateCommand);

        // From (1, 1, 1): x' = 0, y' = 26, z' = -5/3; x'' = 260, y'' = -73/3, z'' = 274/9; x''' = -2843.3.., y''' = 7013.8.., z''' = 154.4..
        double t = 0.0011;
        Assert.Equal(1 + 130 * t * t - 4265.0 / 9 * t * t * t, (double)lorenz.X, 1e-8);
        Assert.Equal(1 + 26 * t - 73.0 / 6 * t * t + 63125.0 / 54 * t * t * t, (double)lorenz.Y, 1e-8);
        Assert.Equal(1 - 5.0 / 3 * t + 137.0 / 9 * t * t + 4171.0 / 162 * t * t * t, (double)lorenz.Z, 1e-8);
        // The last bifurcation point carries Z exactly, so no tolerance is given.
        Assert.Equal((double)lorenz.Z, Last(lorenz.BifurcationPlot).Y);
    }

    [Fact]
    public void VanDerPolWithoutMuOscillatesAsCosine()
    {
        var oscillator = new van_der_PolEquation { Mu = 0, NumberOfSteps = 100, dt = 0.01m };
        CountingContext.Run(oscillator.CalculateCommand);

        Assert.Equal(2 * Math.Cos(1), Last(oscillator.PlotModel).Y, 1e-9);
    }

    [Fact]
    public void WavePulseSplitsInTwoAndASecondCalculateStopsIt()
    {
        var wave = new WaveEquation { TimeSteps = 1000 };
        // A draw of the first plot, as the window's PlotView makes it under the model's lock: the worker's update waits for it.
        Series? drawn = null, first = null;
        Task draw = Task.CompletedTask;
        wave.PropertyChanged += (sender, e) =>
        {
            // The handler runs on each PropertyChanged: first records the series at that moment
            // and drawn the series still there after the 300 ms under the lock, so Assert.Same
            // fails if the series was replaced while the lock was held.
            PlotModel plot = wave.PlotModel;
            first = plot.Series[0];
            var locked = new ManualResetEventSlim();
            draw = Task.Run(() =>
            {
                lock (plot.SyncRoot)
                {
                    locked.Set();
                    Thread.Sleep(300);
                    drawn = plot.Series[0];
                }
            });
            // Blocks the raising thread until the task owns the lock, so the calculation's next
            // update meets a held lock.
            locked.Wait();
        };
        CountingContext.Run(wave.CalculateCommand);
        draw.Wait();
        Assert.Same(first, drawn);

        // d'Alembert: half the pulse travels SpeedOfSound = 10 points each way in t = 1.
        double Pulse(int i) => Math.Exp(-Math.Pow((i / 101.0 - 0.5) * 10, 2));
        foreach (int i in new[] { 40, 50, 60 })
        {
            Assert.Equal((Pulse(i - 10) + Pulse(i + 10)) / 2, ((LineSeries)wave.PlotModel.Series[0]).Points[i].Y, 0.02);
        }

        // Two executions of a million steps each must both finish within Run's two-minute wait,
        // which per the test's name happens because the second execution stops the first.
        wave.TimeSteps = 1_000_000;
        CountingContext.Run(wave.CalculateCommand, wave.CalculateCommand);
    }

    [Theory]
    [InlineData(1, false, -0.5)]
    [InlineData(0, false, 0)]
    [InlineData(1, true, 0.5)]
    public void WaveEndsReflectInvertedAbsorbOrReflectUpright(double leftReflection, bool waterWave, double reflected)
    {
        // After 800 steps of 0.01, point 30 shows the returned half pulse: −0.5 when inverted, 0
        // when absorbed with LeftReflection 0, and 0.5 upright with WaterWave.
        var wave = new WaveEquation { LeftReflection = (decimal)leftReflection, WaterWave = waterWave, TimeSteps = 800, dt = 0.01m };
        CountingContext.Run(wave.CalculateCommand);

        // The half that left point 50 to the left at t = 0 meets the left end at t = 5 and is back at point 30 at t = 8.
        Assert.Equal(reflected, ((LineSeries)wave.PlotModel.Series[0]).Points[30].Y, 0.05);
    }
}
