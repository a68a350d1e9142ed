using System.Numerics;

using Prism.Commands;
using Prism.Mvvm;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;

namespace ExplicitRungeKuttaSolver;
/// <summary>
/// Class describing the differential equation:
/// \frac{ \mathrm{d} x_1}{\mathrm{d} t} = \sigma (x_2  - x_1)\\ 
/// \frac{ \mathrm{d} x_2}{\mathrm{d} t} = x_1 (\rho - x_3) - x_2 \\ 
/// \frac{ \mathrm{d} x_3}{\mathrm{d} t} = x_1 x_2 - \beta x_3
/// </summary>
public class LorenzEquations: BindableBase
{
    private DelegateCommand pCalculateCommand;
    #region Porterties
    public string Formula
    {
        get => pFormula;
        set => SetProperty(ref pFormula, value);
    }
    private string pFormula = @"x' = -s \cdot x + s \cdot y \\ y' = -x \cdot z + r \cdot x - y \\ z' = x \cdot y - b \cdot z";
    decimal px = 1M;
    public decimal X
    {
        get => px;
        set => SetProperty(ref px, value);
    }
    decimal py = 1M;
    public decimal Y
    {
        get => py;
        set => SetProperty(ref py, value);
    }
    decimal pz = 1M;
    public decimal Z
    {
        get => pz;
        set => SetProperty(ref pz, value);
    }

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

    /// <summary>
    /// Plot of the equations
    /// </summary>
    private PlotModel pBifurcationPlot  = new PlotModel();
    public PlotModel BifurcationPlot
    {
        get => pBifurcationPlot;
        set => SetProperty(ref pBifurcationPlot, value);
    }
    /// <summary>
    /// Command that starts the integration.
    /// </summary>
    public DelegateCommand CalculateCommand => this.pCalculateCommand;
    #endregion
    
    public ExplicitIntegrator Integrator { get; set; } = new();
    public LineSeries BifurcationSeries { get; set; } = new LineSeries();
    
    public LorenzEquations()
    {
        pCalculateCommand = new DelegateCommand(ExecuteCalculateCommand, CanExecuteCalculateCommand);
        
        Integrator.StoredIntegrationTypes = ExplicitIntegrator.IntegrationType.DormandPrince56;
        

        List<decimal[]> List0 = new List<decimal[]>();

        this.PlotArray(List0.ToArray());
    }
    /// <summary>
    /// Executes when <see cref="CalculateCommand"/> is invoked. It integrates the 
    /// equations with the <see cref="ExplicitIntegrator"/> for <see cref="NumberOfSteps"/> 
    /// steps and updates the plot and the current values while running.
    /// </summary>
    private async void ExecuteCalculateCommand()
    {
        // X, Y and Z seed the run and are overwritten every tenth step. A second run therefore
        // starts from the last state written back, not from (1, 1, 1).
        decimal[] CurrentValues     = new decimal[] { this.X, this.Y, this.Z };

        LineSeries BifurcationSeries        = new LineSeries();
        BifurcationSeries.Title             = "Posision";
        BifurcationSeries.MarkerType        = MarkerType.None;
        BifurcationSeries.Color             = OxyColor.FromArgb(255, 255, 0, 0);
        // A series must already exist at index 0; PlotArray adds it from the constructor.
        this.BifurcationPlot.Series[0]      = BifurcationSeries;

        for (int i = 0; i < NumberOfSteps; i++)
        {
            t      = dt * i;

            // The step runs on a pool thread, and the await returns to the calling context before
            // the series and properties are updated.
            var CurrentValuesFromAnotherThread    = await Task.Run( ()=>Integrator.CalculateStep(ydot, CurrentValues, t, dt) );
            CurrentValues = CurrentValuesFromAnotherThread;


            // Plots x against z, the projection named in the plot title.
            BifurcationSeries.Points.Add(new DataPoint((double)CurrentValues[0], (double)CurrentValues[2]));

            if (i % 10 == 0)
            {
                this.BifurcationPlot.InvalidatePlot(true);
                // The bound properties change only with the redraws, so notifications are raised
                // every tenth step rather than every step.
                this.X = CurrentValues[0];
                this.Y = CurrentValues[1];
                this.Z = CurrentValues[2];
            }
        }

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
    /// Rows are read as (horizontal, vertical) pairs from indices 0 and 1. The constructor passes
    /// an empty array to create the single empty series that the run replaces.
    /// </summary>
    public void PlotArray(decimal[][] array)
    {
        PlotModel BifurcationForPendulum    = new PlotModel();
        BifurcationForPendulum.Title        = "Lorenz equation projected to XZ-plane";
        LinearAxis XAxisForBifurcation      = new LinearAxis() { Position = OxyPlot.Axes.AxisPosition.Left, Title = "z" };
        LinearAxis YAxisForBifurcation      = new LinearAxis() { Position = OxyPlot.Axes.AxisPosition.Bottom, Title = "x" };
        BifurcationForPendulum.Axes.Add(XAxisForBifurcation);
        BifurcationForPendulum.Axes.Add(YAxisForBifurcation);

        LineSeries BifurcationPlotSeries    = new LineSeries();
        BifurcationPlotSeries.Title         = "Posision";
        BifurcationPlotSeries.MarkerType    = MarkerType.None;
        BifurcationPlotSeries.Color         = OxyColor.FromArgb(255, 255, 0, 0);


        foreach (var data in array)
        { 
            BifurcationPlotSeries.Points.Add(new DataPoint((double)data[0], (double)data[1]));
        }

        BifurcationForPendulum.Series.Add(BifurcationPlotSeries);
        this.BifurcationPlot = BifurcationForPendulum;
    }

    /// <summary>
    /// dx/dt with the Lorenz equations
    /// \frac{ \mathrm{d} x_1}{\mathrm{d} t} = \sigma (x_2  - x_1)\\ 
    /// \frac{ \mathrm{d} x_2}{\mathrm{d} t} = x_1 (\rho - x_3) - x_2 \\ 
    /// \frac{ \mathrm{d} x_3}{\mathrm{d} t} = x_1 x_2 - \beta x_3
    /// </summary>
    public decimal[] ydot(decimal[] y, decimal t)
    {
        // Sigma, rho and beta are fixed here; only the state comes from the caller, and t is not
        // used. 8/3 is stored as a rounded decimal. For y = (1, 1, 1) the result is (0, 26, about
        // −1.6667).
        decimal SIGMA   = 10M;
        decimal RHO     = 28M;
        decimal BETA    = 8M / 3M;
        decimal[] result1 = new decimal[3] {
            -SIGMA*y[0] + SIGMA*y[1], 
            (-y[0]* y[2] + RHO*y[0] - y[1]), 
            y[0] * y[1] - BETA * y[2] 
        };
        return result1;
    }
}
