// Stand-in for Project Mercury's Modifier, written from the game's call sites (ScreenOffsetModifier).
namespace ProjectMercury.Modifiers
{
    /// <summary>
    /// Changes each live particle of an emitter on every update.
    /// </summary>
    public abstract class Modifier
    {
        /// <summary>
        /// Returns an independent copy of the modifier.
        /// </summary>
        public abstract Modifier DeepCopy();

        /// <summary>
        /// Changes one particle; tag is the emitter that owns it.
        /// </summary>
        public abstract unsafe void Process(float dt, Particle* particle, object tag);
    }
}
