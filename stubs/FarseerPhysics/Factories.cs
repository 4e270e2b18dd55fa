// Stand-in for Farseer Physics 2's BodyFactory and GeomFactory, written from the game's call sites.
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Factories
{
    /// <summary>
    /// Creates bodies with the mass given and the moment of inertia of their shape.
    /// </summary>
    public class BodyFactory
    {
        private static readonly BodyFactory instance = new BodyFactory();
        public static BodyFactory Instance { get { return instance; } }

        public Body CreateRectangleBody(float width, float height, float mass)
        {
            return new Body(mass, mass * (width * width + height * height) / 12);
        }

        public Body CreateCircleBody(float radius, float mass)
        {
            return new Body(mass, mass * radius * radius / 2);
        }
    }

    /// <summary>
    /// Creates geoms and appends them to their body's Geoms.
    /// </summary>
    public class GeomFactory
    {
        private static readonly GeomFactory instance = new GeomFactory();
        public static GeomFactory Instance { get { return instance; } }

        /// <summary>The last argument (a grid cell size) is not used.</summary>
        public Geom CreateRectangleGeom(Body body, float width, float height, float collisionGridCellSize = 0)
        {
            return new Geom(body, 0, width, height);
        }

        /// <summary>The edge count and the last argument are not used: the circle is exact.</summary>
        public Geom CreateCircleGeom(Body body, float radius, int edgeCount, float collisionGridCellSize)
        {
            return new Geom(body, radius, 0, 0);
        }
    }
}
