using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DinosaurVocabularySlaughter.Data;
using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects
{
    /// <summary>
    /// The sky behind the level and the ground in front of the buildings' feet.
    /// </summary>
    public class Background : LevelObject
    {
        /// <summary>
        /// The top of the ground.
        /// </summary>
        public const float GROUND_Y = 672;

        private string textureName;

        public Background(Level level)
            : base(level)
        {
            // The backgrounds follow the player's progress; the start screen and menus pick one at random
            int index = GameData.CurrentPlayer == null ?
                Globals.Instance.Random.Next(4) :
                Math.Min(3, GameData.CurrentPlayer.CurrentLevel * 4 / (Globals.LEVEL_COUNT + 2));

            // index is always 0 to 3: Random.Next(4) stays below 4 and Math.Min caps progress at
            // 3, giving Background1 to Background4. Integer division splits levels into quarters
            // of LEVEL_COUNT + 2; with a divisor of 32, level 16 gives 64 / 32 = 2, so
            // Background3.
            textureName = "Background" + (index + 1);
        }

        /// <summary>
        /// Draws the background behind everything.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            DrawTiled(spriteBatch, textureName, 0);
        }

        /// <summary>
        /// Draws the ground along the bottom of the screen.
        /// </summary>
        public void DrawOnTop(SpriteBatch spriteBatch)
        {
            DrawTiled(spriteBatch, "Ground", GROUND_Y);
        }

        /// <summary>
        /// Draws a texture repeated across the screen, following the screen offset.
        /// </summary>
        private void DrawTiled(SpriteBatch spriteBatch, string name, float positionY)
        {
            Texture2D texture = Globals.Instance.Textures[name].texture;
            // % keeps the sign of ScreenOffset.X, so a negative offset gives a positive x, and the
            // step below moves it back one tile to cover the left edge. With width 1024, offset
            // 1500 gives -476; offset -100 gives 100, then -924.
            float x = -(level.ScreenOffset.X % texture.Width);

            if (x > 0)
            {
                x -= texture.Width;
            }

            for (; x < Globals.SCREEN_RESOLUTION_X; x += texture.Width)
            {
                spriteBatch.Draw(texture, new Vector2(x, positionY - level.ScreenOffset.Y), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }
        }
    }
}
