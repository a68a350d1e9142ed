/*
 * View model for a damped double pendulum. Bindable parameters feed ydot, which gives the time
 * derivatives of the state [angle 1, angular velocity 1, angle 2, angular velocity 2].
 * CalculateCommand steps that state with ExplicitIntegrator on a background task, records each
 * bob's path in two line series of PlotModel, and refreshes the plot as it goes.
 * SetPendulumPosition turns angles into bob coordinates for display. The constructor builds
 * PlotModel through PlotArray before any run, because a run overwrites its first two series.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Legends;
using System.Windows.Threading;

namespace ExplicitRungeKuttaSolver
{
    public class DoublePendulumEquation : BindableBase
    {
        public string Formula
        {
            get { return pFormula; }
            set { SetProperty(ref pFormula, value); }
        }

        private DelegateCommand _CalculateCommand;

        /// <summary>
        /// Plain auto-property, so changes raise no notification, but ydot reads it on every
        /// evaluation.
        /// </summary>
        public decimal g { get; set; } = 9.81M;



        /// <summary>
        /// Subtracted in ydot as Damping times each angular velocity; a value of 0 leaves the
        /// motion undamped.
        /// </summary>
        private decimal _damping = default;

        /// <summary>
        /// With dt at 0.001, the default 15000 steps reach t = 14.999.
        /// </summary>
        private int pNumberOfSteps = 15000;

        private decimal pdt = 0.001M;

        private decimal pt = default;

        /// <summary>
        /// Bob coordinates bound for display; they are written only by SetPendulumPosition.
        /// </summary>
        private double pPendulumX_1 = 0;
        private double pPendulumY_1 = 0;

        private double pPendulumX_2 = 0;
        private double pPendulumY_2 = 0;


        /// <summary>Position of the upper pendulum along the x-axis</summary>
        public double PendulumX_1 { get => pPendulumX_1; set => SetProperty(ref pPendulumX_1, value); }
        /// <summary>Position of the upper pendulum along the y-axis</summary>
        public double PendulumY_1 { get => pPendulumY_1; set => SetProperty(ref pPendulumY_1, value); }

        /// <summary>Position of the lower pendulum along the x-axis</summary>
        public double PendulumX_2 { get => pPendulumX_2; set => SetProperty(ref pPendulumX_2, value); }
        /// <summary>Position of the lower pendulum along the y-axis</summary>
        public double PendulumY_2 { get => pPendulumY_2; set => SetProperty(ref pPendulumY_2, value); }




        /// <summary>
        /// L_1 and L_2 also set the scale of the plotted bob coordinates.
        /// </summary>
        private decimal pM_1 = 1, pM_2 = 1;
        private decimal pL_1 = 100, pL_2 = 150;
        /// <summary>
        /// Angles are in radians, since they go straight into Math.Sin and Math.Cos.
        /// </summary>
        private decimal pInitialAngle_1 = 1.5M, pInitialVelocity_1 = 0, pInitialAngle_2 = 1.5M, pInitialVelocity_2 = 0;
        public decimal Damping {
            get { return _damping; }
            set
            {
                SetProperty(ref _damping, value);
            }
        }

        public int NumberOfSteps { 
            get { return pNumberOfSteps; }
            set { SetProperty(ref pNumberOfSteps, value); }
        }

        public decimal dt { get => pdt; set => SetProperty(ref pdt, value); }
        public decimal t { get => pt; set => SetProperty(ref pt, value); }

        public decimal M_1 { get => pM_1; set => SetProperty(ref pM_1, value); }
        public decimal M_2 { get => pM_2; set => SetProperty(ref pM_2, value); }
        public decimal L_1 { get => pL_1; set => SetProperty(ref pL_1, value); }
        public decimal L_2 { get => pL_2; set => SetProperty(ref pL_2, value); }
        public decimal InitialAngle_1 {
            get => pInitialAngle_1;
            set
            {
                SetProperty(ref pInitialAngle_1, value);
                // Moves the displayed bobs as soon as a start angle changes. The velocity setters
                // do not, because position depends only on the angles.
                SetPendulumPosition();
            }
        }
        public decimal InitialVelocity_1 {get => pInitialVelocity_1;set => SetProperty(ref pInitialVelocity_1, value);}
        public decimal InitialAngle_2 {
            get => pInitialAngle_2;
            set
            {
                SetProperty(ref pInitialAngle_2, value);
                SetPendulumPosition();
            }
        }
        public decimal InitialVelocity_2 {get => pInitialVelocity_2;set => SetProperty(ref pInitialVelocity_2, value);}

        /// <summary>
        /// Replaced as a whole by PlotArray; ExecuteCalculateCommand then swaps out its first two
        /// series.
        /// </summary>
        OxyPlot.PlotModel pPlotModel = new OxyPlot.PlotModel();

        public OxyPlot.PlotModel PlotModel
        {
            get => pPlotModel;
            set => SetProperty(ref pPlotModel, value);
        }

        public OxyPlot.Series.LineSeries IntegrationSeries { get; set;} = new OxyPlot.Series.LineSeries();
        public OxyPlot.Series.LineSeries ExactSolutioinSeries { get; set; } = new OxyPlot.Series.LineSeries();


        /// <summary>
        /// The constructor sets its StoredIntegrationTypes, and every step is delegated to it.
        /// </summary>
        public ExplicitIntegrator Integrator { get; set; } = new ExplicitIntegrator();

        public DelegateCommand CalculateCommand => _CalculateCommand;


        /// <summary>
        /// Uses x = L·sin θ and y = L·cos θ per rod, with the second bob offset from the first. For
        /// θ1 = θ2 = 1.5, L_1 = 100 and L_2 = 150 this gives about (99.7, 7.1) and (249.4, 17.7).
        /// </summary>
        private void SetPendulumPosition()
        {
            PendulumY_1 = (double)L_1 * Math.Cos((double)InitialAngle_1);
            PendulumX_1 = (double)L_1 * Math.Sin((double)InitialAngle_1);

            PendulumY_2 = PendulumY_1 + (double)L_2 * Math.Cos((double)InitialAngle_2);
            PendulumX_2 = PendulumX_1 + (double)L_2 * Math.Sin((double)InitialAngle_2);
        }
        /// <summary>
        /// Same mapping taken from a state vector; only indices 0 and 2, the angles, are read.
        /// </summary>
        private void SetPendulumPosition(decimal[] Pos)
        {
            PendulumY_1 = (double)L_1 * Math.Cos((double)Pos[0]);
            PendulumX_1 = (double)L_1 * Math.Sin((double)Pos[0]);

            PendulumY_2 = PendulumY_1 + (double)L_2 * Math.Cos((double)Pos[2]);
            PendulumX_2 = PendulumX_1 + (double)L_2 * Math.Sin((double)Pos[2]);
        }

        /// <summary>
        /// async void lets the command handler await. Each step runs on the thread pool, and the
        /// continuation returns to the UI thread, where the series and properties are updated.
        /// </summary>
        private async void ExecuteCalculateCommand()
        {
            // State order matches ydot: angle 1, velocity 1, angle 2, velocity 2.
            decimal[] CurrentValues = new decimal[4] { InitialAngle_1, InitialVelocity_1, InitialAngle_2, InitialVelocity_2 };
                                               
            // These locals shadow the public series properties; only these new series are plotted.
            var IntegrationSeries = new OxyPlot.Series.LineSeries();
            var ExactSolutioinSeries= new OxyPlot.Series.LineSeries();

            IntegrationSeries.Title = "Inner ball";
            ExactSolutioinSeries.Title = "Outer ball";
            IntegrationSeries.MarkerType = OxyPlot.MarkerType.None;
            ExactSolutioinSeries.MarkerType = OxyPlot.MarkerType.None;
            IntegrationSeries.Color = OxyPlot.OxyColor.FromRgb(255, 0, 0);
            ExactSolutioinSeries.Color = OxyPlot.OxyColor.FromRgb(0, 0, 255);

            // Needs PlotModel to hold at least two series, which PlotArray provides.
            PlotModel.Series[0] = IntegrationSeries;
            PlotModel.Series[1] = ExactSolutioinSeries;


            for (int i = 0; i < NumberOfSteps; i++)
            {
                // Setting t raises PropertyChanged on every step. The lambda's own t parameter is
                // separate from this property, and ydot ignores it.
                t = dt * i;

                // The loop waits for each step to finish before starting the next, so steps never
                // overlap.
                var CurrentValuesFromAnotherThread = await Task.Run(() =>
                    Integrator.CalculateStep((x, t) => ydot(x, t), CurrentValues, t, dt));
                
                CurrentValues = CurrentValuesFromAnotherThread;



                // These coordinates are the ones last written by SetPendulumPosition, which the
                // block below calls every 30 steps.
                IntegrationSeries.Points.Add(new DataPoint(PendulumX_1, PendulumY_1));
                ExactSolutioinSeries.Points.Add(new DataPoint(PendulumX_2, PendulumY_2));


                //Plots the udpated LineSeries every 30 steps
                if (i % 30 == 0)
                {
                    SetPendulumPosition(CurrentValues);
                    // InvalidatePlot(true) makes OxyPlot re-read the series points; with 15000
                    // steps this happens 500 times.
                    PlotModel.InvalidatePlot(true);
                }
            }

            // A final refresh picks up points added after the last multiple of 30.
            PlotModel.InvalidatePlot(true);
        }
        private bool CanExecuteCalculateCommand()
        {
            // The command is always enabled.
            return true;
        }
        /// <summary>
        /// LaTeX text shown to the user; ydot does not read it.
        /// </summary>
        private string pFormula = "y_1' = y_0 \\\\ y_2' = \\frac{ -g \\cdot (2 \\cdot M_1+M_2) \\cdot \\sin(y_0) -g \\cdot M_2 \\cdot \\sin(y_0 - 2 \\cdot y_2) -2M \\cdot sin(y_0 - y_2) \\cdot M_2 \\cdot (y_3^2 \\cdot L_2 + y_1^2 \\cdot L_1 \\cdot \\cos(y_0 - y_2))}{L_1 (2 \\cdot M_1+M_2 - M_2 \\cdot \\cos(2 \\cdot y_0 - 2 \\cdot y_2))}  - \\delta \\cdot y_0\\\\ y_3' = y_2 \\\\ y_4 = \\frac{2 * \\sin(y_0 - y_2) \\cdot \\left(y_1^2 \\cdot L_1 \\cdot (M_1 + M_2) g * (M_1 + M_2) \\cdot \\cos(y_0) + y_3^2 \\cdot L_2 \\cdot M_2 \\cdot \\cos(y_0 - y_2) \\right)}{L_2 \\cdot (2*M_1+M_2 - M_2*\\cos(2 * y_0 - 2 * y_2))} - \\delta \\cdot y_2";


        public DoublePendulumEquation()
        {
            _CalculateCommand = new DelegateCommand(ExecuteCalculateCommand, CanExecuteCalculateCommand);

            Integrator.StoredIntegrationTypes = ExplicitIntegrator.IntegrationType.LRK_3_2;

            decimal[] CurrentValues = new decimal[4] {InitialAngle_1, InitialVelocity_1, InitialAngle_2, InitialVelocity_2 };
            SetPendulumPosition(CurrentValues);// set initialposition for plots

            List<decimal[]> lists = new List<decimal[]>();
            // An empty array yields a model with a legend and two empty series, which
            // ExecuteCalculateCommand later replaces.
            PlotArray(lists.ToArray());
        }

        /// <summary>
        /// Creates an OxyPlot for the calculated values
        /// </summary>
        public void PlotArray(decimal[][] array)
        {
            var plotModel = new OxyPlot.PlotModel();
            var plotLegend = new OxyPlot.Legends.Legend()
            {
                LegendTitle = "Legend",
                LegendPosition = OxyPlot.Legends.LegendPosition.BottomRight,
                LegendBackground = OxyColor.FromRgb(255, 255, 255),
                LegendBorder = OxyColor.FromRgb(0, 0, 0),
                LegendBorderThickness = 1,
            };
            plotModel.Legends.Add(plotLegend);

            var lineSeries1 = new OxyPlot.Series.LineSeries();
            var lineSeries2 = new OxyPlot.Series.LineSeries();

            lineSeries1.Title = "Angle_1";
            lineSeries2.Title = "Angle_2";

            lineSeries1.MarkerType = OxyPlot.MarkerType.None;
            lineSeries2.MarkerType = OxyPlot.MarkerType.None;

            double t = 0;

            // Each row needs at least three elements, and index 2 serves as the x value of both
            // series.
            foreach (var item in array)
            {
                t = (double)item[2];
                lineSeries1.Points.Add(new DataPoint(t, (double)item[0]));
                lineSeries2.Points.Add(new DataPoint(t, (double)item[2]));
            }

            plotModel.Series.Add(lineSeries1);
            plotModel.Series.Add(lineSeries2);



            // Assigning the property raises PropertyChanged, so the bound view picks up the new
            // model.
            PlotModel = plotModel;
            
        }

        /// <summary>
        /// Returns [ω1, α1, ω2, α2] for the state y = [θ1, ω1, θ2, ω2], and t is unused. Trig runs
        /// in double and is cast back, so precision is that of double. Very large velocities can
        /// overflow decimal and throw OverflowException.
        /// </summary>
        public decimal[] ydot(decimal[] y, decimal t)
        {
            var Zaehler1 = -g * (2 * M_1 + M_2) * (decimal)Math.Sin((double)y[0]);
            var Zaehler2 = -g * M_2 * (decimal)Math.Sin((double)(y[0] - 2 * y[2]));
            var Zaehler3 = -2 * (decimal)Math.Sin((double)(y[0] - y[2])) * M_2 * (y[3] * y[3] * L_2 + y[1] * y[1] * L_1 * (decimal)Math.Cos((double)(y[0] - y[2])));

            // Shared denominator: because cos is at most 1, it is at least 2·M_1, so it is nonzero
            // whenever M_1 is positive.
            var Nenner = 2 * M_1 + M_2 - M_2 * (decimal)Math.Cos((double)(2 * y[0] - 2 * y[2]));

            var Zaehler2_1 = 2 * (decimal)Math.Sin((double)(y[0] - y[2]));
            var Zaehler2_2 = y[1] * y[1] * L_1 * (M_1 + M_2);
            var Zaehler2_3 = g * (M_1 + M_2) * (decimal)Math.Cos((double)y[0]);
            var Zaehler2_4 = y[3] * y[3] * L_2 * M_2 * (decimal)Math.Cos((double)(y[0] - y[2]));


            // Each velocity passes through as the derivative of its angle, and each acceleration
            // loses Damping times its own velocity.
            var r = new decimal[]
            {
                y[1],
                (Zaehler1 + Zaehler2 + Zaehler3) / (L_1 * Nenner) - Damping * y[1],
                y[3],
                (Zaehler2_1 * (Zaehler2_2 + Zaehler2_3 + Zaehler2_4)) / (L_2 * Nenner) - Damping * y[3]
            };
            return r;
        }
    }
}
