using Prism.Commands;
using Prism.Mvvm;

using OxyPlot;
using OxyPlot.Series;

namespace ExplicitRungeKuttaSolver;

/// <summary>
/// Class describing the differential equation:
/// \frac{d^2 y}{dt^2} + \frac{g}{L} \cdot \sin(y)  + \delta \cdot y' - A \cdot \sin(t) = 0
/// </summary>
public class PendulumDifferentialEquation : BindableBase
{
    private DelegateCommand _CalculateCommand;
    #region Porterties
    /// <summary>
    /// Equation of motion in string expression
    /// </summary>
    public string Formula
    {
        get => pFormula;
        set => SetProperty(ref pFormula, value);
    }
    private string pFormula = @"\frac{d^2 y}{dt^2} + \frac{g}{L} \cdot \sin(y)  + \delta \cdot y' - A \cdot \sin(t) = 0";
    /// <summary>
    /// X-Position of pendulum in plot
    /// </summary>
    double pPendulumX = 0;
    public double PendulumX
    {
        get => pPendulumX;
        set => SetProperty(ref pPendulumX, value);
    }
    /// <summary>
    /// Y-Position of pendulum in plot
    /// </summary>
    double pPendulumY = 0;
    public double PendulumY
    {
        get => pPendulumY;
        set => SetProperty(ref pPendulumY, value);
    }

    /// <summary>
    /// Gravitational acceleration
    /// </summary>
    public decimal g { get; set; } = 9.81M;
    /// <summary>
    /// Length of the string of the pendulum
    /// </summary>
    decimal pPendulumStringLength = 150;
    public decimal PendulumStringLength
    {
        get => pPendulumStringLength;
        set
        {
            // Recomputes the drawn bob position from the stored initial angle so the view follows
            // edits made before a run.
            SetProperty(ref pPendulumStringLength, value);
            PendulumY = (double)PendulumStringLength * Math.Cos((double)pInitialAngle);
            PendulumX = (double)PendulumStringLength * Math.Sin((double)pInitialAngle);
        }
    }
    /// <summary>
    /// Damping constant
    /// </summary>
    decimal _damping = 0M;
    public decimal Damping
    {
        get => _damping;
        set => SetProperty(ref _damping, value);
    }
    /// <summary>
    /// Amplitude constant
    /// </summary>
    decimal _Amplitude = 0M;
    public decimal Amplitude
    {
        get => _Amplitude;
        set => SetProperty(ref _Amplitude, value);
    }
    /// <summary>
    /// Number of steps.
    /// </summary>
    int pNumberOfSteps = 15_000;
    public int NumberOfSteps
    {
        get => pNumberOfSteps;
        set => SetProperty(ref pNumberOfSteps, value);
    }
    decimal pdt = 0.001M;
    /// <summary>
    /// Step size
    /// </summary>
    public decimal dt
    {
        get => pdt;
        set => SetProperty(ref pdt, value);
    }
    decimal pt = 0M;
    /// <summary>
    /// time
    /// </summary>
    public decimal t
    {
        get => pt;
        set => SetProperty(ref pt, value);
    }
    /// <summary>
    /// Initial angle
    /// </summary>
    decimal pInitialAngle = 1.5M;
    public decimal InitialAngle
    {
        get => pInitialAngle;
        set
        {
            // The angle is measured from the vertical: X = L·sin(angle), Y = L·cos(angle). With L
            // = 150 and angle 1.5, X is about 149.6 and Y about 10.6.
            SetProperty(ref pInitialAngle, value);
            PendulumY = (double)PendulumStringLength * Math.Cos((double)pInitialAngle);
            PendulumX = (double)PendulumStringLength * Math.Sin((double)pInitialAngle);
        }
    }
    /// <summary>
    /// Intitial Angular Velocity
    /// </summary>
    decimal pInitialVelocity = 0M;
    public decimal InitialVelocity
    {
        get => pInitialVelocity;
        set => SetProperty(ref pInitialVelocity, value);
    }
    /// <summary>
    /// Plot of the equations
    /// </summary>
    private PlotModel pPlotModel = new PlotModel();
    public PlotModel PlotModel
    {
        get => pPlotModel;
        set => SetProperty(ref pPlotModel, value);
    }
    /// <summary>
    /// Command that starts the integration.
    /// </summary>
    public DelegateCommand CalculateCommand => this._CalculateCommand;

    #endregion

    /// <summary>
    /// Only the angle at index 0 is used; the velocity has no effect on the drawing.
    /// </summary>
    private void SetPendulumPosition(decimal[] Pos)
    {
        PendulumY = (double)PendulumStringLength * Math.Cos((double)Pos[0]);
        PendulumX = (double)PendulumStringLength * Math.Sin((double)Pos[0]);
    }
    /// <summary>
    /// Executes when <see cref="CalculateCommand"/> is invoked. It integrates the 
    /// equation with the <see cref="ExplicitIntegrator"/> for <see cref="NumberOfSteps"/> 
    /// steps and updates the plot and the pendulum position while running.
    /// </summary>
    private async void ExecuteCalculateCommand()
    {
        // The plot needs series at indices 0 and 1; PlotArray adds exactly two, angle first and
        // velocity second.
        decimal[] CurrentValues     = new decimal[] { this.InitialAngle, this.InitialVelocity };
        

        LineSeries IntegrationSeries        = new LineSeries();
        LineSeries ExactSolutioinSeries     = new LineSeries();
        IntegrationSeries.Title             = "Angle";
        ExactSolutioinSeries.Title          = "Velocity";
        IntegrationSeries.MarkerType        = MarkerType.None;
        ExactSolutioinSeries.MarkerType     = MarkerType.None;

        this.PlotModel.Series[0]            = IntegrationSeries;
        this.PlotModel.Series[1]            = ExactSolutioinSeries;

        for (int i = 0; i < NumberOfSteps; i++)
        {
            // Time comes from the step index, e.g. i = 1000 with dt = 0.001 gives t = 1.
            t      = dt * i;

            // The step runs on a pool thread; the await resumes on the calling context, where the
            // series and pendulum position are updated.
            var CurrentValuesFromAnotherThread    = await Task.Run( ()=>Integrator.CalculateStep(ydot, CurrentValues, t, dt) );
            CurrentValues = CurrentValuesFromAnotherThread;
            IntegrationSeries.Points.Add(new DataPoint((double)t, (double)CurrentValues[0]));
            ExactSolutioinSeries.Points.Add(new DataPoint((double)t, (double)CurrentValues[1]));

            if (i % 10 == 0)
            {
                this.PlotModel.InvalidatePlot(true);
                // The pendulum drawing moves together with the plot redraw, every tenth step.
                this.SetPendulumPosition(CurrentValues);
            }
        }

        // Draws the points added after the last multiple of ten.
        this.PlotModel.InvalidatePlot(true);
    }
    /// <summary>
    /// Defines whether <see cref="ExecuteCalculateCommand"/> can be executed.
    /// </summary>
    private bool CanExecuteCalculateCommand()
    {
        return true;
    }
    public ExplicitIntegrator Integrator { get; set; } = new();
    public LineSeries IntegrationSeries { get; set; } = new LineSeries();
    public LineSeries ExactSolutioinSeries { get; set; } = new LineSeries();


    /// <summary>
    /// Integrator is set by its initializer before this body runs, so it is not null here. This
    /// equation uses CashKarp45, unlike the others.
    /// </summary>
    public PendulumDifferentialEquation()
    {
        _CalculateCommand = new DelegateCommand(ExecuteCalculateCommand, CanExecuteCalculateCommand);
        Integrator.StoredIntegrationTypes = ExplicitIntegrator.IntegrationType.CashKarp45;

        // Field initializers skip the property setters, so the initial bob position has to be set
        // explicitly.
        decimal[] Values0     = { this.InitialAngle, this.InitialVelocity };
        this.SetPendulumPosition(Values0);

        List<decimal[]> List0 = new List<decimal[]>();

        PlotArray(List0.ToArray());
    }
    /// <summary>
    /// Rows are read as [angle, velocity, time] and need three elements. The empty array from the
    /// constructor yields the two empty series that the run replaces.
    /// </summary>
    public void PlotArray(decimal[][] array)
    {
        PlotModel PlotForY                  = new PlotModel();

       
        PlotForY.Legends.Add(new OxyPlot.Legends.Legend
        {
            LegendTitle                     = "Legend",
            LegendPosition                  = OxyPlot.Legends.LegendPosition.BottomRight,
            LegendBackground                = OxyColor.FromRgb(255, 255, 255),
            LegendBorder                    = OxyColor.FromRgb(0, 0, 0),
            LegendBorderThickness           = 1
        });

        LineSeries IntegrationSeries          = new LineSeries();
        LineSeries ExactSolutioinSeries       = new LineSeries();
        IntegrationSeries.Title               = "Angle";
        ExactSolutioinSeries.Title            = "Velocity";
        IntegrationSeries.MarkerType          = MarkerType.None;
        ExactSolutioinSeries.MarkerType       = MarkerType.None;

        double t = 0;
        foreach (var data in array)
        { 
            t  = (double)data[2];
            IntegrationSeries.Points.Add(new DataPoint(t, (double)data[0]));
            ExactSolutioinSeries.Points.Add(new DataPoint(t, (double)data[1]));
        }

        PlotForY.Series.Add(IntegrationSeries);
        PlotForY.Series.Add(ExactSolutioinSeries);
        this.PlotModel = PlotForY;
    }

    /// <summary>
    /// Solves the equation
    /// \frac{d^2 y}{dt^2} + \frac{g}{L} \cdot \sin(y)  + \delta \cdot y' - A \cdot \sin(t) = 0
    /// using the substitution mechanism
    /// y' = y1',
    /// y  = y2'
    /// </summary>
    public decimal[] ydot(decimal[] y, decimal t)
    {
        // Returns [y', y'']. With the defaults g/L = 9.81/150 = 0.0654, so at angle 1.5 with zero
        // velocity and zero amplitude y'' is about −0.0652. A string length of 0 throws
        // DivideByZeroException from the decimal division. The forcing is sin(t) at unit
        // frequency, independent of g and L.
        decimal[] result1 = new decimal[2] {
            y[1], 
            -(this.g / this.PendulumStringLength) * (decimal)Math.Sin((double)y[0]) - Damping * y[1] + Amplitude*(decimal)Math.Sin((double)t) 
        };
        return result1;
    }
}
