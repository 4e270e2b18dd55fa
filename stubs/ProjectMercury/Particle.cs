// Stand-in for Project Mercury's Particle, written from the game's call sites (ScreenOffsetModifier).
using Microsoft.Xna.Framework;

namespace ProjectMercury
{
    /// <summary>
    /// One live particle, handed to modifiers by pointer.
    /// </summary>
    public struct Particle
    {
        /// <summary>Position in screen pixels.</summary>
        public Vector2 Position;

        /// <summary>Velocity in pixels per second.</summary>
        public Vector2 Velocity;

        /// <summary>Age as a fraction of the emitter's term, 0 to 1.</summary>
        public float Age;
    }
}
