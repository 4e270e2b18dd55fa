// Stand-in for Project Mercury's ConeEmitter, written from the game's call sites.
namespace ProjectMercury.Emitters
{
    /// <summary>
    /// Releases particles within a cone around a direction.
    /// </summary>
    public class ConeEmitter : Emitter
    {
        /// <summary>Direction of the cone's axis in radians.</summary>
        public float Direction { get; set; }

        /// <summary>Full width of the cone in radians.</summary>
        public float ConeAngle { get; set; }

        protected override float NextDirection()
        {
            return Direction + (NextRandom() - 0.5f) * ConeAngle;
        }
    }
}
