using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DinosaurVocabularySlaughter.LevelObjects
{
	/// <summary>
	/// Represents an object that changes the behavior or state
	/// of the level or overrides level behavior or state.
	/// </summary>
	public abstract class LevelObject
	{
		/// <summary>
		/// Link back to the level.
		/// </summary>
		protected Level level;

		/// <summary>
		/// Creates a new instance of LevelObject.
		/// </summary>
		/// <param name="level">A link back to the Level.</param>
		public LevelObject(Level level)
		{
			// Assigned in the base constructor, so it is already set when a subclass constructor
			// runs; ScreenBorder relies on this to reach the physics simulator.
			this.level = level;
		}

		/// <summary>
		/// If overridden, runs a frame of logic for the object.
		/// </summary>
		/// <param name="gameTime">The current game time object.</param>
		public virtual void Update(GameTime gameTime)
		{ }

		/// <summary>
		/// If overridden, draws the level object.
		/// </summary>
		/// <param name="spriteBatch">The spritebatch instance to use.</param>
		public virtual void Draw(SpriteBatch spriteBatch)
		{ }
	}
}
