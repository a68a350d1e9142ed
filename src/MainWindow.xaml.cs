/*
 * Hosts the main WPF window and provides a helper that renders a two-dimensional double array as
 * tab-separated text with a labelled header row.
 */
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;

namespace ExplicitRungeKuttaSolver
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Writes one "S^i" label per column, then one line per row with each value formatted by
        /// N10: ten decimals, with the current culture's group separators.
        /// </summary>
        public static string ArrayToString(double[,] A)
        {
            int am = A.GetLength(0);
            int an = A.GetLength(1);
            StringBuilder strBuilder = new StringBuilder();
            for (int i = 0; i < an; ++i)
            {
                strBuilder.Append("S^" + i.ToString()); strBuilder.Append("\t\t\t");
            }
            strBuilder.AppendLine();

            for (int m = 0; m < am; ++m)
            {
                for (int n = 0; n < an; ++n)
                {
                    strBuilder.Append(A[m, n].ToString("N10")); strBuilder.Append("\t\t");
                }
                strBuilder.AppendLine();
            }
            return strBuilder.ToString();
        }
    }
}
