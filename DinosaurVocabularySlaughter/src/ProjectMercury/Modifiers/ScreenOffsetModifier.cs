/*
 * Particle modifier that keeps particles in place within the level while the screen scrolls, by
 * shifting each particle by how much the level's screen offset has changed since it was last
 * recorded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Design;
using ProjectMercury;


namespace ProjectMercury.Modifiers
{
	public sealed class ScreenOffsetModifier : Modifier
    {
        private DinosaurVocabularySlaughter.LevelObjects.Level level;
        private Vector2 previousScreenOffset;
        private int processedCount;

        /// <summary>
        /// Copies only Level; the copy starts with a zero previous offset and a zero count.
        /// </summary>
        public override Modifier DeepCopy()
		{
            var result = new ScreenOffsetModifier();
            result.Level = Level;
			return result;
		}
		public DinosaurVocabularySlaughter.LevelObjects.Level Level
		{
			get { return level; }
			set { level = value; }
		}
        public Vector2 PreviousScreenOffset
        {
            get { return previousScreenOffset; }
            set { previousScreenOffset = value; }
        }
        public override unsafe void Process(float dt, ProjectMercury.Particle* particle, object tag)
        {
            // tag must be the owning Emitter, because its ActiveParticlesCount is read through a
            // cast.
            if (Level.ScreenOffset != PreviousScreenOffset)
            {
                // Subtracting the change moves particles against the scroll: an X offset going
                // from 100 to 103 moves each particle 3 units left.
                particle->Position.X -= Level.ScreenOffset.X - PreviousScreenOffset.X;
                particle->Position.Y -= Level.ScreenOffset.Y - PreviousScreenOffset.Y;
                //Every live particle of the emitter moves before the offset is taken as seen
                if (++processedCount >= ((ProjectMercury.Emitters.Emitter)tag).ActiveParticlesCount)
                {
                    processedCount = 0;
                    PreviousScreenOffset = Level.ScreenOffset;
                }
            }
        }
	}
}
