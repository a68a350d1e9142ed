namespace ExplicitRungeKuttaSolver
{
    public partial class App : System.Windows.Application
    {
    }
}
