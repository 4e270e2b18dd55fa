using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Design;
using ProjectMercury;


namespace ProjectMercury.Modifiers
{
	public sealed class ScreenOffsetModifier : Modifier
    {
        private DinosaurVocabularySlaughter.LevelObjects.Level level;
        private Vector2 previousScreenOffset;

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
            if (Level.ScreenOffset != PreviousScreenOffset)
            {
                particle->Position.X -= Level.ScreenOffset.X - PreviousScreenOffset.X;
                particle->Position.Y -= Level.ScreenOffset.Y - PreviousScreenOffset.Y;
                PreviousScreenOffset = Level.ScreenOffset;
            }
        }
	}
}
