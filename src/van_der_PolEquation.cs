using Prism.Commands;
using Prism.Mvvm;

using OxyPlot;
using OxyPlot.Series;
using System.Numerics;


namespace ExplicitRungeKuttaSolver
{
    /// <summary>
    /// Class describing the differential equation:
    /// y'' + \mu  \cdot (y^2 - 1) \cdot y' + y = 0
    /// </summary>
    public class van_der_PolEquation : BindableBase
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
        private string pFormula = @"y'' + \mu (y^2 - 1) \cdot y' + y = 0";
        decimal pMu = 10M;

        /// <summary>
        /// The parameter of the equation
        /// </summary>
        public decimal Mu
        {
            get => pMu;
            set => SetProperty(ref pMu, value);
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
       /// Initial value of the variable
       /// </summary>
        decimal pInitialValue = 2M;
        public decimal InitialValue
        {
            get => pInitialValue;
            set => SetProperty(ref pInitialValue, value);
        }
        /// <summary>
        /// Intitial Velocity of the variable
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
        /// Executes when <see cref="CalculateCommand"/> is invoked. It integrates the 
        /// equation with the <see cref="ExplicitIntegrator"/> for <see cref="NumberOfSteps"/> 
        /// steps and updates the plot while running.
        /// </summary>
        private async void ExecuteCalculateCommand()
        {
            // The plot needs a series at index 0; PlotArray adds one from the constructor.
            decimal[] CurrentValues     = new decimal[] { this.InitialValue, this.InitialVelocity };

            LineSeries IntegrationSeries        = new LineSeries();
            IntegrationSeries.Title             = "Magnitude";
            IntegrationSeries.MarkerType        = MarkerType.None;

            this.PlotModel.Series[0]            = IntegrationSeries;

            for (int i = 0; i < NumberOfSteps; i++)
            {
                // Time comes from the step index, e.g. i = 500 with dt = 0.001 gives t = 0.5.
                t      = dt * i;

                // The step runs on a pool thread; the await resumes on the calling context before
                // the series is touched.
                var CurrentValuesFromAnotherThread    = await Task.Run( ()=>Integrator.CalculateStep(ydot, CurrentValues, t, dt) );
                CurrentValues = CurrentValuesFromAnotherThread;
                // Only the position is plotted; the velocity stays in CurrentValues as input to
                // the next step.
                IntegrationSeries.Points.Add(new DataPoint((double)t, (double)CurrentValues[0]));

                if (i % 10 == 0)
                {
                    this.PlotModel.InvalidatePlot(true);
                }
            }

            // Draws the points added after the last multiple of ten.
            this.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Defines wheter <see cref="CalculateCommand"/> can be executed
        /// </summary>
        /// <returns> Whether CalculateCommand can be executed.</returns>
        private bool CanExecuteCalculateCommand()
        {
            return true;
        }

        public ExplicitIntegrator Integrator { get; set; } = new();
        public LineSeries IntegrationSeries { get; set; } = new LineSeries();
        public van_der_PolEquation()
        {
            // The empty PlotArray call below is what creates the series at index 0 that each run
            // replaces.
            _CalculateCommand = new DelegateCommand(ExecuteCalculateCommand, CanExecuteCalculateCommand);
            Integrator.StoredIntegrationTypes = ExplicitIntegrator.IntegrationType.DormandPrince56;

            List<decimal[]> List0 = new List<decimal[]>();

            PlotArray(List0.ToArray());
        }
        /// <summary>
        /// Each row needs at least three elements: index 0 is plotted against index 2 as time, and
        /// index 1 is not read.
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

            LineSeries GraphSeries      = new LineSeries();
            GraphSeries.Title           = "Amplitude";
            GraphSeries.MarkerType      = MarkerType.None;



            double t = 0;
            foreach (var data in array)
            {
                t  = (double)data[2];
                GraphSeries.Points.Add(new DataPoint(t, (double)data[0]));
            }

            PlotForY.Series.Add(GraphSeries);
            this.PlotModel = PlotForY;
        }
        /// <summary>
        /// Solves the equation
        /// y'' + \mu  \cdot (y^2 - 1) \cdot y' + y = 0
        /// using the substitution mechanism
        /// y' = y1',
        /// y  = y2'
        /// </summary>
        public decimal[] ydot(decimal[] y, decimal t)
        {
            // Returns [y', y''] with y'' = −Mu·(y² − 1)·y' − y. With Mu = 10, y = 2 and y' = 0
            // gives −2, while y = 2 and y' = 1 gives −32. For |y| > 1 the Mu term opposes the
            // velocity; for |y| < 1 it pushes along it.
            decimal[] result1 = new decimal[2] {
                y[1], 
                -Mu*(y[0]*y[0]- 1)* y[1] - y[0]
                
            };
            return result1;
        }
    }
}
