/*
 * Shows a tutorial step. Text lines are drawn 32 pixels apart from (150, 100), followed by any
 * images, a Start-button "Skip Tutorial" prompt, a "Next" prompt only while AllowSkip is true, and
 * an optional arrow. Update makes the arrow bob back and forth along the direction it points,
 * around its default position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameGlobals;
using Microsoft.Xna.Framework.Input;

namespace DinosaurVocabularySlaughter.LevelObjects.TutorialObjects
{
	public class TutorialTip : TutorialObject
	{
		private string[] textLines;
		private Vector2 textPosition;

		private Vector2 startButtonPosition;
		private Vector2 aButtonPosition;

		private Color textColor;

		private bool displayArrow;

		public bool DisplayArrow
		{
			get { return displayArrow; }
			set { displayArrow = value; }
		}

		/// <summary>
		/// defaultArrowPosition is the center of the bobbing motion, and currentArrowPosition is
		/// where the arrow is drawn.
		/// </summary>
		protected Vector2 defaultArrowPosition;
		protected Vector2 currentArrowPosition;

		public Vector2 ArrowPosition
		{
			get { return defaultArrowPosition; }
			set 
			{
				// Setting the position resets both fields, restarting the motion at the center.
				this.defaultArrowPosition = value;
				this.currentArrowPosition = value;
			}
		}

		
		private float arrowRotation;

		public float ArrowRotation
		{
			get { return arrowRotation; }
			set { arrowRotation = value; }
		}


		protected bool arrowGoingForward = false;


		private List<TutorialImage> images;


		public TutorialTip(Level level, string id, string[] textLines, List<TutorialImage> images)
			: base(level, id)
		{
			this.textLines = textLines;
			this.images = images;
			this.textPosition = new Vector2(150, 100);
			this.startButtonPosition = new Vector2(600, 595);
			
			this.aButtonPosition = new Vector2(990, 600);
			this.textColor = new Color(214, 148, 96);
			this.AllowSkip = true;
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			for (int i = 0; i < this.textLines.Length; ++i)
			{
				spriteBatch.DrawString(Globals.Instance.Fonts["TutorialText"], this.textLines[i], this.textPosition + new Vector2(0, i * 32), this.textColor, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1);
			}
			if (this.images != null)
			{
				foreach (TutorialImage img in this.images)
				{
					img.Draw(spriteBatch);
				}
			}

			spriteBatch.Draw(Globals.Instance.Textures["xboxControllerStart"].texture, this.startButtonPosition, null, Color.White, 0, Globals.Instance.Textures["xboxControllerStart"].origin, 1.0f, SpriteEffects.None, 0.5f);
			spriteBatch.DrawString(Globals.Instance.Fonts["TutorialButtons"], "Skip Tutorial", this.startButtonPosition + new Vector2(50, -15), this.textColor, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1);
			if (this.AllowSkip)
			{
				spriteBatch.Draw(Globals.Instance.Textures["xboxControllerButtonA"].texture, this.aButtonPosition, null, Color.White, 0, Globals.Instance.Textures["xboxControllerButtonA"].origin, 1.0f, SpriteEffects.None, 0.5f);
				spriteBatch.DrawString(Globals.Instance.Fonts["TutorialButtons"], "Next", this.aButtonPosition + new Vector2(50, -20), this.textColor, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1);
			}

			if (this.DisplayArrow)
			{
                spriteBatch.Draw(Globals.Instance.Textures["Arrow"].texture, this.currentArrowPosition, null, Color.White, this.ArrowRotation, Globals.Instance.Textures["Arrow"].origin, 1.0f, SpriteEffects.None, 0.5f);
			}
		}



		public override void Update(GameTime gameTime)
		{
			if (!this.DisplayArrow)
			{
				return;
			}

			// Reverses once the arrow is more than 3 pixels from its center. At 0.35 per update,
			// the ninth step reaches 3.15 and flips, so the arrow swings about 3.15 pixels each
			// way. Because arrowGoingForward starts false, the first swing is backward.
			if ((this.currentArrowPosition - this.defaultArrowPosition).Length() > 3.0f)
			{
				this.arrowGoingForward = !this.arrowGoingForward;
			}

			// Unit vector along ArrowRotation, scaled to 0.35 pixels per update.
			Vector2 offset = new Vector2((float)Math.Cos(this.ArrowRotation), (float)Math.Sin(this.ArrowRotation)) * 0.35f;
			if (!this.arrowGoingForward)
			{
				offset = -offset;
			}

			this.currentArrowPosition += offset;
		}
	}
}
