/*
 * Builds a flat, filled circle mesh of radius Radius in the x–z plane as a triangle fan around a
 * centre point at index 0.
 */
using System;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace ExplicitRungeKuttaSolver
{
    public class DiscGeometry3D : RoundMesh3D
    {
        protected override void CalculateGeometry()
        {
            // 4n+4 rim points at steps of (π/2)/(n+1) span exactly 2π; for example, n = 10 gives
            // 44 rim points and 44 triangles.
            int extendet = 4 * n + 4;
            points = new Point3DCollection(extendet + 1);
            triangleIndices = new Int32Collection((extendet + 1) * 3);
            points.Add(new Point3D(0, 0, 0));
            for (int c = 0; c < extendet; c++)
            {
                double t = (Math.PI / 2) / (n + 1) * c;
                points.Add(new Point3D(r * Math.Cos(t), 0, -1 * r * Math.Sin(t)));
                triangleIndices.Add(0);
                triangleIndices.Add(c + 1);
                // The last triangle closes the fan back to rim point 1.
                triangleIndices.Add(c == extendet - 1 ? 1 : c + 2);
            }
        }
    }
}
