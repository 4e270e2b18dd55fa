/*
 * Draws the high score table as a menu entry that cannot be selected. Two headings sit 55 pixels
 * above Position: player names with scores on the left, and player names with their words from 475
 * pixels right. Each entry in GameData's lists gets one row 30 pixels lower, so the table is as
 * long as the lists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DinosaurVocabularySlaughter.Data;
using GameGlobals;

namespace DinosaurVocabularySlaughter.Menus
{
	public class HighscoresMenuOption : MenuOption
	{
		Color nameColor;
		Color scoreColor;

		public HighscoresMenuOption(string tag, Vector2 position)
			: base(tag, position)
		{
			this.nameColor = new Color(193, 36, 0);
			this.scoreColor = new Color(218, 160, 0);
			this.Selectable = false;
		}

		public override void Draw(SpriteBatch spriteBatch, MenuOption selectedOption)
		{
			spriteBatch.DrawString(Globals.Instance.Fonts["HighscoresBig"], "High Scores", this.Position + new Vector2(0, -55), Color.DarkRed, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1);
			spriteBatch.DrawString(Globals.Instance.Fonts["HighscoresBig"], "Top Words", this.Position + new Vector2(475, -55), Color.DarkRed, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1);

			for (int i = 0; i < GameData.Instance.Highscores.Count; ++i)
			{
				Highscore h = GameData.Instance.Highscores[i];
				spriteBatch.DrawString(Globals.Instance.Fonts["Highscores"], h.PlayerName, this.Position + new Vector2(0, i * 30), this.nameColor, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1);
				// Scores and words are drawn at 0.8 scale and 5 pixels lower so they line up with
				// the larger names.
				spriteBatch.DrawString(Globals.Instance.Fonts["Highscores"], h.Score.ToString(), this.Position + new Vector2(315, i * 30 + 5), this.scoreColor, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 1);
			}

			for (int i = 0; i < GameData.Instance.BigWords.Count; ++i)
			{
				BigWord w = GameData.Instance.BigWords[i];
				spriteBatch.DrawString(Globals.Instance.Fonts["Highscores"], w.PlayerName, this.Position + new Vector2(475, i * 30), this.nameColor, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1);
				spriteBatch.DrawString(Globals.Instance.Fonts["Highscores"], w.Word, this.Position + new Vector2(790, i * 30 + 5), this.scoreColor, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 1);
			}
		}
	}
}
