/*
 * Fixed-size mesh presets. Each constructor sets Radius and then Separators, and every setter
 * rebuilds the mesh, so the geometry exists once construction finishes.
 */
namespace ExplicitRungeKuttaSolver
{
    public class BigPlanet : SphereGeometry3D
    {
        public BigPlanet()
        {
            this.Radius = 30;
            this.Separators = 5;
        }
    }

    public class PlanetRing : DiscGeometry3D
    {
        public PlanetRing()
        {
            this.Radius = 70;
            this.Separators = 10;
        }
    }

    public class SmallPlanet : SphereGeometry3D
    {
        public SmallPlanet()
        {
            this.Radius = 15;
            this.Separators = 5;
        }
    }

}
