/*
 * A view model that integrates a forced cubic oscillator on decimal state and draws two OxyPlot
 * charts: position against forcing periods, and velocity against position. The constructor picks
 * the integrator scheme and calls PlotArray with no rows, so each chart model gets axes and
 * exactly one series slot. ExecuteCalculateCommand then replaces slot 0 in each model and advances
 * the state through Integrator.CalculateStep with ydot on a worker task, redrawing as points
 * arrive. ydot reads the bindable parameters on every evaluation, so a change made during a run
 * affects the steps that follow.
 */
using System.Numerics;

using Prism.Commands;
using Prism.Mvvm;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace ExplicitRungeKuttaSolver;

/// <summary>
/// Class describing the differential equation:
/// y'' + \delta y' + \alpha y + \beta y^3 = \gamma \cos(\omega y)
/// </summary>
public class DuffingsDifferentialEquation : BindableBase
{
    private DelegateCommand _CalculateCommand;

    #region Porterties
    public string Formula
    {
        get => pFormula;
        set => SetProperty(ref pFormula, value);
    }
    private string pFormula = @"y'' + \delta y' + \alpha y + \beta y^3 = \gamma \cos(\omega y)";
    /// <summary>
    /// Coefficient of the velocity term in ydot.
    /// </summary>
    decimal pDamping = 0.3M;
    public decimal Damping
    {
        get => pDamping;
        set => SetProperty(ref pDamping, value);
    }
    /// <summary>
    /// Linear stifness constant
    /// </summary>
    decimal pAlpha = 0.31M;
    public decimal Alpha
    {
        get => pAlpha;
        set => SetProperty(ref pAlpha, value);
    }
    /// <summary>
    /// Non-Linear stiffness constant
    /// </summary>
    decimal pBeta = 0.21M;
    public decimal Beta
    {
        get => pBeta;
        set => SetProperty(ref pBeta, value);
    }
  
    /// <summary>
    /// Forcing angular frequency; ydot uses it inside the cosine, and both plots use it to turn
    /// time into forcing periods.
    /// </summary>
    decimal pOmega = 0.8M;
    public decimal Omega
    {
        get => pOmega;
        set => SetProperty(ref pOmega, value);
    }

    /// <summary>
    /// Forcing amplitude, the factor on the cosine in ydot.
    /// </summary>
    decimal _Amplitude = 1M;
    public decimal Amplitude
    {
        get => _Amplitude;
        set => SetProperty(ref _Amplitude, value);
    }

    /// <summary>
    /// With the default dt of 0.001, a run covers 30000 × 0.001 = 30 time units.
    /// </summary>
    int pNumberOfSteps = 30000;
    public int NumberOfSteps
    {
        get => pNumberOfSteps;
        set => SetProperty(ref pNumberOfSteps, value);
    }
    decimal pdt = 0.001M;
    public decimal dt
    {
        get => pdt;
        set => SetProperty(ref pdt, value);
    }
    decimal pt = 0M;
    public decimal t
    {
        get => pt;
        set => SetProperty(ref pt, value);
    }
    decimal pInitialPosition = 0M;
    public decimal InitialPosition
    {
        get => pInitialPosition;
        set => SetProperty(ref pInitialPosition, value);
    }
    decimal pInitialVelocity = 0M;
    public decimal InitialVelocity
    {
        get => pInitialVelocity;
        set => SetProperty(ref pInitialVelocity, value);
    }

    private PlotModel pPlotModel   = new PlotModel();
    public PlotModel PlotModel
    {
        get => pPlotModel;
        set => SetProperty(ref pPlotModel, value);
    }
    private PlotModel pBifurcationPlot = new PlotModel();
    public PlotModel BifurcationPlot
    {
        get => pBifurcationPlot;
        set => SetProperty(ref pBifurcationPlot, value);
    }
    public DelegateCommand CalculateCommand => this._CalculateCommand;
    #endregion

    public ExplicitIntegrator Integrator { get; set; } = new();
    public LineSeries IntegrationSeries { get; set; } = new LineSeries();
    public LineSeries BifurcationSeries { get; set; } = new LineSeries();

    /// <summary>
    /// PlotArray must run here, because ExecuteCalculateCommand writes Series[0] of both models and
    /// relies on that slot already existing.
    /// </summary>
    public DuffingsDifferentialEquation()
    {
        _CalculateCommand = new DelegateCommand(ExecuteCalculateCommand, CanExecuteCalculateCommand);
        Integrator.StoredIntegrationTypes = ExplicitIntegrator.IntegrationType.DormandPrince56;

        List<decimal[]> List0 = new List<decimal[]>();

        PlotArray(List0.ToArray());
    }
    /// <summary>
    /// Executes when <see cref="CalculateCommand"/> is invoked. It integrates the 
    /// equation with the <see cref="ExplicitIntegrator"/> for <see cref="NumberOfSteps"/> 
    /// steps and updates the plots while running.
    /// </summary>
    private async void ExecuteCalculateCommand()
    {
        // The state vector is [position, velocity], matching the order ydot reads and returns.
        decimal[] CurrentValues     = new decimal[] { this.InitialPosition, this.InitialVelocity };

        LineSeries IntegrationSeries        = new LineSeries();
        LineSeries BifurcationSeries        = new LineSeries();

        IntegrationSeries.Title             = "Posision";
        BifurcationSeries.Title             = "Posision";

        IntegrationSeries.MarkerType        = MarkerType.None;
        BifurcationSeries.MarkerType        = MarkerType.None;

        IntegrationSeries.Color             = OxyColor.FromArgb(255, 0, 0, 255);
        BifurcationSeries.Color             = OxyColor.FromArgb(255, 255, 0, 0);

        // Only the series are swapped, so the axes and titles built by PlotArray stay in place.
        this.PlotModel.Series[0]            = IntegrationSeries;
        this.BifurcationPlot.Series[0]      = BifurcationSeries;

        for (int i = 0; i < NumberOfSteps; i++)
        {
            // Time is computed as dt × i rather than summed, so no rounding builds up; for
            // example, i = 1000 gives t = 1.000.
            t      = dt * i;

            // The lambda reads CurrentValues and t when it runs. Because each await finishes
            // before the next iteration begins, every step starts from the previous step's result.
            var CurrentValuesFromAnotherThread    = await Task.Run( ()=>Integrator.CalculateStep(ydot, CurrentValues, t, dt) );
            CurrentValues = CurrentValuesFromAnotherThread;
            // The x value t × Omega / 2π counts forcing periods. With Omega = 0.8, t ≈ 7.854 gives
            // 1.0.
            IntegrationSeries.Points.Add(new DataPoint((double)t * (double)Omega / Math.PI / 2, (double)CurrentValues[0]));
            // Phase-portrait point: position on x, velocity on y.
            BifurcationSeries.Points.Add(new DataPoint((double)CurrentValues[0], (double)CurrentValues[1]));

            // Redraws happen only when i is a multiple of ten, which gives 3000 redraws over 30000
            // steps.
            if (i % 10 == 0)
            {
                this.PlotModel.InvalidatePlot(true);
                this.BifurcationPlot.InvalidatePlot(true);
            }
        }

        // This final redraw shows any points added after the last multiple of ten.
        this.PlotModel.InvalidatePlot(true);
        this.BifurcationPlot.InvalidatePlot(true);
    }
    /// <summary>
    /// Defines whether <see cref="ExecuteCalculateCommand"/> can be executed.
    /// </summary>
    private bool CanExecuteCalculateCommand()
    {
        return true;
    }

    /// <summary>
    /// Each row is read as [position, velocity, time], so every row needs at least three entries.
    /// </summary>
    public void PlotArray(decimal[][] array)
    {
        PlotModel PlotForY                  = new PlotModel();
        PlotForY.Title                      = "Duffington's equation";

        PlotModel BifurcationForPendulum    = new PlotModel();
        BifurcationForPendulum.Title        = "Bifurcation diagram";

        LinearAxis XAxisForY                = new LinearAxis() { Position = OxyPlot.Axes.AxisPosition.Left, Title = "y'"  };
        LinearAxis YAxisForY                = new LinearAxis() { Position = OxyPlot.Axes.AxisPosition.Bottom, Title = "y" };
        LinearAxis XAxisForBifurcation      = new LinearAxis() { Position = OxyPlot.Axes.AxisPosition.Left, Title = "Amplitude" };
        LinearAxis YAxisForBifurcation      = new LinearAxis() { Position = OxyPlot.Axes.AxisPosition.Bottom, Title = "t/T - Periods" };

        // The axes titled for amplitude and periods go to the position chart, and those titled y
        // and y′ go to the phase chart, which matches the points each one receives.
        PlotForY.Axes.Add(XAxisForBifurcation);
        PlotForY.Axes.Add(YAxisForBifurcation);
        BifurcationForPendulum.Axes.Add(XAxisForY);
        BifurcationForPendulum.Axes.Add(YAxisForY);

        LineSeries YPlotSeries              = new LineSeries();
        LineSeries BifurcationPlotSeries    = new LineSeries();
        YPlotSeries.Title                   = "Posision";
        BifurcationPlotSeries.Title         = "Posision";
        YPlotSeries.MarkerType              = MarkerType.None;
        BifurcationPlotSeries.MarkerType    = MarkerType.None;
        YPlotSeries.Color                   = OxyColor.FromArgb(255, 0, 0, 255);
        BifurcationPlotSeries.Color         = OxyColor.FromArgb(255, 255, 0, 0);

        
        double t = 0;
        foreach (var data in array)
        { 
            t  = (double)data[2];
            YPlotSeries.Points.Add(new DataPoint(t * (double)Omega / Math.PI / 2, (double)data[0]));
            BifurcationPlotSeries.Points.Add(new DataPoint((double)data[0], (double)data[1]));
        }

        PlotForY.Series.Add(YPlotSeries);
        BifurcationForPendulum.Series.Add(BifurcationPlotSeries);
        // Assigning through the properties raises change notifications, so bound views pick up the
        // new models.
        this.PlotModel = PlotForY;
        this.BifurcationPlot = BifurcationForPendulum;
    }

    /// <summary>
    /// Solves the equation
    /// y'' + \delta y' + \alpha y + \beta y^3 = \gamma \cos(\omega y) 
    /// using the substitution mechanism
    /// y' = y1',
    /// y  = y2'
    /// </summary>
    public decimal[] ydot(decimal[] y, decimal t)
    {
        // Returns [y′, y″], where y″ = Amplitude·cos(Omega·t) − Damping·y′ − Alpha·y − Beta·y³.
        // With the defaults, y = [1, 0] and t = 0 give [0, 1 − 0 − 0.31 − 0.21] = [0, 0.48]. The
        // cosine is computed in double and then cast back to decimal.
        decimal[] result1 = new decimal[2] {
            y[1], 
            Amplitude * (decimal)Math.Cos((double)Omega * (double)t) - Damping * y[1] - Alpha * y[0] - Beta * y[0] * y[0] * y[0] 
        };
        return result1;
    }
}
