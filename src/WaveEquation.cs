/*
 * Simulates a one-dimensional wave on a line of points and plots it with OxyPlot. Running the
 * calculate command builds a Gaussian initial displacement and fills DifferentialMatrix with a
 * second-difference stencil scaled by the squared speed. It draws the starting state with
 * PlotArray, then advances the state step by step on a worker task through the integrator, with
 * ydot as the right-hand side. During the run it refreshes the existing series with
 * UpdatePlotArray. Running the command again while a run is active stops it.
 */
using System.Threading.Tasks;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Mvvm;
using Prism.Commands;
using MathNet.Numerics.LinearAlgebra;


namespace ExplicitRungeKuttaSolver
{
    public class WaveEquation : BindableBase
    {
        #region Commands

        private DelegateCommand _CalculateCommand;

        #endregion
        #region Variables

        private string pFormula = @"\frac{d^2 y}{dt^2} = \frac{1}{c^2} \cdot \frac{d^2y}{dx^2}";
        public string Formula 
        {
            get { return pFormula; }
            set
            {
                SetProperty(ref pFormula, value);
            }
        }

        /// <summary>
        /// Number of grid points N. Grid spacing is taken as one, so plotted positions run from 0
        /// to N-1.
        /// </summary>
        public int SimulationPoints { get; set;} = 101;

        #endregion
        #region Time variables

        public decimal dt { get; set; } = 0.001m;

        private decimal pTimeSteps = 3300;
        public decimal TimeSteps 
        {
            get
            {
                return pTimeSteps;
            }
            set
            {
                SetProperty(ref pTimeSteps, value);
            }
        }

        public ExplicitIntegrator Integrator { get; set; } = new ExplicitIntegrator();

        #endregion
        #region Differential equation

        public SparseMatrix DifferentialMatrix { get; set; } = new SparseMatrix(1,1);
        private decimal pSpeedOfSound = 10;
        public decimal SpeedOfSound 
        {
            get { return pSpeedOfSound; }
            set
            {
                SetProperty(ref pSpeedOfSound, value);
            }
        }

        /// <summary>
        /// Only values below 1 add the open-end term in ydot, weighted by one minus this value.
        /// </summary>
        private decimal pLeftReflection = 1m;
        public decimal LeftReflection 
        {
            get { return pLeftReflection; }
            set
            {
                SetProperty(ref pLeftReflection, value);
            }
        }

        private decimal pRightReflection = 1m;
        public decimal RightReflection 
        {
            get { return pRightReflection; }
            set
            {
                SetProperty(ref pRightReflection, value);
            }
        }

        private bool pWaterWave = false;
        public bool WaterWave
        {
            get
            {
                return pWaterWave;
            }
            set
            {
                SetProperty(ref pWaterWave, value);
            }
        }

        #endregion

        #region Plot

        private PlotModel pPlotModel = new PlotModel();

        #endregion

        public WaveEquation()
        {
            _CalculateCommand = new DelegateCommand
            (
                ExecuteCalculateCommand,
                CanExecuteCalculateCommand
            );

            Integrator.StoredIntegrationTypes = ExplicitIntegrator.IntegrationType.LSERK54;
        }

        public DelegateCommand CalculateCommand
        {
            get { return _CalculateCommand; }
        }

        /// <summary>
        /// Shared between command runs: a second run sets it to false, and the loop checks it after
        /// each awaited step.
        /// </summary>
        private bool isRunning = false;

        private async void ExecuteCalculateCommand()
        {
            if (isRunning)
            {
                isRunning = false;
                return;
            }

            isRunning = true;

            int N = SimulationPoints;
            decimal[] position = new decimal[N];
            System.Array.Fill(position, 0m);

            decimal[] u_t0 = new decimal[N];

            int i = 0;
            while (i < N)
            {
                // Gaussian bump centred mid-line. For N = 101 and i = 50, ((50/101 - 0.5)·10)² ≈
                // 0.0025, giving about 0.998; i = 0 gives exp(-25), which is almost zero.
                u_t0[i] = (decimal)System.Math.Exp(-System.Math.Pow((i /(double)N - 0.5) * 10, 2));

                i++;
            }

            // Row 0 holds the displacement and row 1 its time derivative, which starts from the
            // all-zero array named position.
            decimal[,] y = new decimal[2,N];

            i = 0;
            while (i < N)
            {
                y[0,i] = u_t0[i];
                y[1,i] = position[i];

                i++;
            }

            DifferentialMatrix = new SparseMatrix(N,N);

            decimal c2 = SpeedOfSound * SpeedOfSound;
            int end = N-1;

            // Interior rows get c²·(1, -2, 1). Rows 0 and N-1 stay zero unless WaterWave sets
            // them, so by default the matrix gives the end points no acceleration.
            int j = 1;
            while (j < end)
            {
                DifferentialMatrix[j,j-1] = 1m * c2;
                DifferentialMatrix[j,j  ] = -2m * c2;
                DifferentialMatrix[j,j+1] = 1m * c2;

                j++;
            }

            // The water-wave rows use one-sided three-point coefficients that reach two points
            // inward from each end, so N must be at least 3.
            if (WaterWave)
            {
                decimal[] dx = new []{-1.5m, +2m, -0.5m};
                DifferentialMatrix[0,0] = c2 * dx[0];
                DifferentialMatrix[0,1] = c2 * dx[1];
                DifferentialMatrix[0,2] = c2 * dx[2];
                DifferentialMatrix[end,end] = c2 * dx[0];
                DifferentialMatrix[end,end-1] = c2 * dx[1];
                DifferentialMatrix[end,end-2] = c2 * dx[2];
            }

            PlotArray(y);

            for (decimal n = 0m; n < TimeSteps; n++)
            {
                decimal time = n * dt;

                // Each step runs off the UI thread, and awaiting it keeps the steps in order. y is
                // reassigned inside the task, so the next iteration starts from the new state.
                await Task.Run(() =>
                {
                    y = Integrator.CalculateStep(ydot, y, time, dt);

                    // Only steps 0, 10, 20 and so on refresh the plot.
                    if (n % 10 == 0)
                    {
                        double[] array = new double[N];
                        for (int i = 0; i < N; i++)
                            array[i] = (double)y[0,i];

                        UpdatePlotArray(array);
                    }
                });
                
                // A stop request takes effect only after the current step finishes, and the final
                // redraw below is then skipped.
                if (!this.isRunning)
                    break;
            }

            if (this.isRunning)
            {
                double[] array = new double[N];
                for (i = 0; i < N; i++)
                    array[i] = (double)y[0,i];

                UpdatePlotArray(array);
            }

            isRunning = false;
        }

        /// <summary>
        /// Always enabled, so the same command can be invoked again to stop a run.
        /// </summary>
        private bool CanExecuteCalculateCommand()
        {
            return true;
        }

        /// <summary>
        /// Builds the right-hand side for the integrator. The displacement rate is copied from row
        /// 1, and the rate of row 1 is DifferentialMatrix times the displacement row. Each parallel
        /// iteration writes only its own index.
        /// </summary>
        public decimal[,] ydot(decimal[,] y, decimal t)
        {
            decimal[,] result = new decimal[y.GetLength(0),y.GetLength(1)];
            decimal[] y_t = new decimal[y.GetLength(1)];

            Parallel.For(0, y.GetLength(1), i =>
            {
                result[0, i] = y[1, i];
                y_t[i] = y[0, i];
            });

            decimal[] y_new = DifferentialMatrix * y_t;

            Parallel.For(0, y.GetLength(1), i =>
            {
                result[1, i] = y_new[i];
            });

            // For non-water waves with a reflection below 1, a seven-point one-sided stencil over
            // the displacement is added to each end point's displacement rate. Each end's term is
            // scaled by SpeedOfSound and one minus that end's reflection, so a reflection of 1
            // adds nothing and 0.5 adds half. The right end uses indices end down to end-6, so at
            // least seven points are needed.
            if (!WaterWave)
            {
                // Solid mechanics
                if (LeftReflection < 1m || RightReflection < 1m)
                {
                    // Not rigid
                    decimal[] dx = { -2.45m, +6m, -7.5m, 6.6666666666666666666666666667m, -3.75m, +1.2m, -0.1666666666666666666666666667m };

                    int end = y.GetLength(1) - 1;

                    for (int i = 0; i < dx.GetLength(0); i++)
                    {
                        result[0, 0] += (1-LeftReflection) * SpeedOfSound * y_t[i] * dx[i];
                        result[0, end] += (1-RightReflection) * SpeedOfSound * y_t[end-i] * dx[i];
                    }
                }
            }

            return result;
        }

        public PlotModel PlotModel
        {
            get { return pPlotModel; }
            set { SetProperty(ref pPlotModel, value); }
        }

        /// <summary>
        /// Replaces series 0 of the current model, so PlotArray must have created it first. The
        /// lock guards this swap because the method is called from the worker task.
        /// </summary>
        public void UpdatePlotArray(double[] array)
        {
            var series = new LineSeries();

            series.Title = "Wave equation";
            series.MarkerType = OxyPlot.MarkerType.None;

            double pos = 0.0;

            for(int i = 0; i < array.GetLength(0); i++)
            {
                series.Points.Add(new DataPoint(pos, array[i]));
                pos += 1.0;
            }

            lock (PlotModel.SyncRoot)
            {
                PlotModel.Series[0] = series;
            }
            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Builds a fresh model with a fixed amplitude range of -1.2 to 1.2 and plots row 0.
        /// Assigning it through SetProperty raises the change notification for the new instance.
        /// </summary>
        public void PlotArray(decimal[,] array)
        {
            var plotModel = new PlotModel();
            
            plotModel.Title = "Wave equation";

            // The axis held in xAxis sits on the left and carries amplitude, while yAxis is the
            // horizontal position axis.
            var xAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = "Amplitude",
                Minimum = -1.2,
                Maximum = 1.2
            };

            var yAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = "Position"
            };

            plotModel.Axes.Add(xAxis);
            plotModel.Axes.Add(yAxis);
            
            var series = new LineSeries();

            series.Title = "Wave equation";
            series.MarkerType = OxyPlot.MarkerType.None;

            double position = 0.0;

            for(int i = 0; i < array.GetLength(1); i++)
            {
                series.Points.Add(new DataPoint(position, (double)array[0,i]));
                position += 1.0;
            }
            
            plotModel.Series.Add(series);

            PlotModel = plotModel;
            PlotModel.InvalidatePlot(true);
        }
    }
}
