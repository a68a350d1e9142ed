/*
 * Builds a closed sphere mesh with y as the polar axis. It places 2n+1 latitude rings of 4n+4
 * points each, plus two pole points. It then joins neighbouring rings with two triangles per quad
 * and fans the outermost rings to the poles.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ExplicitRungeKuttaSolver
{
    public class SphereGeometry3D : RoundMesh3D
    {
        protected override void CalculateGeometry()
        {
            // The same step serves latitude and longitude. Latitudes ±n·Angle stay short of ±π/2,
            // so the poles are added separately.
            double Angle = (Math.PI / 2) / (n + 1);
            points = new Point3DCollection();
            triangleIndices = new Int32Collection();

            int i;
            // Ring i+n holds latitude i, so ring 0 is the lowest. For n = 10 there are 21 rings of
            // 44 points, 924 in total.
            for(i = -n; i <= n; i++)
            {
                double xy = r * Math.Cos(Angle * i);
                double yPos = r * Math.Sin(Angle * i);
                
                for(int k = 0; k <= 4*n+4-1;k++)
                {
                    double xPos = xy * Math.Sin(Angle * k)*-1; //need to multiple with -1 to get a counter-clockwise 3d-meshgeometry
                    double zPos = xy * Math.Cos(Angle * k);
                    points.Add(new Point3D(zPos, yPos, xPos));
                }
            }

            points.Add(new Point3D(0, r, 0)); //the upper pole which has no respective startIndex position
            points.Add(new Point3D(0, -1*r, 0)); //the lower respective startIndex position

            // Quads between ring i and ring i+1; the modulo wraps the last column back to column
            // 0.
            for(i = 0; i < (2 * n); i++)
            {
                for (int k = 0; k < 4*n + 4; k++)
                {
                    triangleIndices.Add(i * (4 * n + 4) + k);
                    triangleIndices.Add(i * (4 * n + 4) + k + (4 * n + 4));
                    triangleIndices.Add(i * (4 * n + 4 )+ (k + 1) % (4 * n + 4) + (4 * n + 4));
                    
                    triangleIndices.Add(i * (4 * n + 4) + (k + 1) % (4 * n + 4) + (4 * n + 4));
                    triangleIndices.Add(i * (4 * n + 4) + (k + 1) % (4 * n + 4));
                    triangleIndices.Add(i * (4 * n + 4) + k);
                }
            }

            // After the loop i equals 2n, the top ring, which fans to the upper pole at index
            // (4n+4)(2n+1); for n = 10 that index is 924.
            for (int k = 0; k < 4 * n + 4; k++)
            {
                triangleIndices.Add(i * (4 * n + 4) + k);
                triangleIndices.Add(i * (4 * n + 4) + (k + 1) % (4 * n + 4));
                triangleIndices.Add((4 * n + 4) * (2 * n + 1));
            }

            // Ring 0 fans to the lower pole, stored at the next index.
            for (int k = 0; k < 4 * n + 4; k++)
            {
                triangleIndices.Add(k);
                triangleIndices.Add((k + 1) % (4 * n + 4));
                triangleIndices.Add((4 * n + 4) * (2 * n + 1) + 1);
            }
        }
    }
}
