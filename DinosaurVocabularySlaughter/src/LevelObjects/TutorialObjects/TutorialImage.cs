/*
 * Holds a texture name and a fixed screen position for a tutorial picture, and draws it anchored
 * at the texture's stored origin at layer depth 0.5, without any level scroll offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects.TutorialObjects
{
	public class TutorialImage
	{
		#region Fields

		String name;
		Vector2 position;

		#endregion

		#region Properties

		public String Name { get { return name; } }
		public Vector2 Position { get { return position; } }

		#endregion

		#region Initialization Methods

		public TutorialImage(string name, Vector2 position)
		{
			this.name = name;
			this.position = position;
		}

		#endregion

		#region Public Methods

		public void Draw(SpriteBatch spriteBatch)
		{ spriteBatch.Draw(Globals.Instance.Textures[name].texture, position, null, Color.White, 0, Globals.Instance.Textures[name].origin, 1, SpriteEffects.None, 0.5f); }

		#endregion
	}
}
