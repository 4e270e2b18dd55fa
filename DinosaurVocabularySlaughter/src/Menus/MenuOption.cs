/*
 * Base class for menu entries, holding a tag, a screen position and a selectable flag that
 * defaults to true. Update does nothing by default. Draw receives the currently selected option so
 * subclasses can change their look when chosen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DinosaurVocabularySlaughter.Menus
{
	public abstract class MenuOption
	{
		private string tag;

		public string Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		private Vector2 position;

		public Vector2 Position
		{
			get { return position; }
			set { position = value; }
		}

		private bool selectable;

		public bool Selectable
		{
			get { return selectable; }
			set { selectable = value; }
		}

		public MenuOption(string tag, Vector2 position)
		{
			this.Tag = tag;
			this.Position = position;
			this.Selectable = true;
		}

		public virtual void Update(GameTime gameTime, MenuOption selectedOption)
		{
		}

		public abstract void Draw(SpriteBatch spriteBatch, MenuOption selectedOption);
	}
}
