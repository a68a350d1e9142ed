using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ExplicitRungeKuttaSolver
{
    /// <summary>
    /// Points and TriangleIndices stay null until Radius or Separators is first set. Each set
    /// replaces both collections.
    /// </summary>
    public abstract class RoundMesh3D
    {
        protected Point3DCollection points;
        protected Int32Collection triangleIndices;

        /// <summary>
        /// n fixes the angular step (π/2)/(n+1), which gives 4n+4 points per ring.
        /// </summary>
        protected int n = 10;
        protected int r = 20;

        protected abstract void CalculateGeometry();


        /// <summary>Radius of the Create Object</summary>
        public virtual int Radius { get => r; set { r = value; CalculateGeometry(); } }


        /// <summary>Displays how many separators from the Equator to the South/North Pole. Should affect the smoothness of the ball.</summary>
        public virtual int Separators { get => n; set { n = value; CalculateGeometry(); } }


        public Point3DCollection Points { get => points; }
        public Int32Collection TriangleIndices { get => triangleIndices; }
    }
}
