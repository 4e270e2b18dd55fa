/*
 * Draws a block of text lines for a cut sequence, stacking them top to bottom from the object's
 * position with an optional drop shadow. The base CutObject supplies the position, timing and
 * tint. The font is looked up by name on each draw, and the shadow's alpha follows the tint.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameGlobals;

namespace DinosaurVocabularySlaughter.CutSequences
{
    public class TextCutObject : CutObject
    {
        /// <summary>
        /// The shadow offset passed to DrawShadedString.
        /// </summary>
        private const float SHADE_DISTANCE = 2f;

        private string[] textLines;
        private string fontName;
        private Color shadeColor;
        private bool drawShade;
        private float verticalTextSpacing;

        public Color ShadeColor
        {
            get { return shadeColor; }
            set { shadeColor = value; }
        }

        public bool DrawShade
        {
            get { return drawShade; }
            set { drawShade = value; }
        }

        /// <summary>
        /// The distance between the tops of two lines.
        /// </summary>
        public float VerticalTextSpacing
        {
            get { return verticalTextSpacing; }
            set { verticalTextSpacing = value; }
        }

        #region  Initialization

        public TextCutObject(string[] textLines, string fontName, Vector2 position, CutObject previousCutObject, float startDelay, float duration)
            : base(position, previousCutObject, startDelay, duration)
        {
            this.textLines = textLines;
            this.fontName = fontName;

            ShadeColor = Color.Black;
            DrawShade = true;
            // Defaults to the font's own line spacing. Set VerticalTextSpacing afterwards to pack
            // the lines closer or spread them apart.
            VerticalTextSpacing = Globals.Instance.Fonts[fontName].LineSpacing;
        }

        #endregion

        public override void Draw(SpriteBatch spriteBatch)
        {
            SpriteFont font = Globals.Instance.Fonts[fontName];
            Color color = shadeColor;
            // The shadow keeps its own colour but takes the tint's alpha, so it fades in and out
            // together with the text.
            color.A = tintColor.A;

            for (int i = 0; i < textLines.Length; i++)
            {
                // For example, with a spacing of 30, the third line (i = 2) is drawn 60 pixels
                // below position.
                Vector2 linePosition = position + new Vector2(0, i * VerticalTextSpacing);

                if (DrawShade)
                {
                    Globals.Instance.DrawShadedString(spriteBatch, font, textLines[i], linePosition, tintColor, color,
                        0, Vector2.Zero, 1f, SpriteEffects.None, 0, SHADE_DISTANCE);
                }
                else
                {
                    spriteBatch.DrawString(font, textLines[i], linePosition, tintColor, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
                }
            }
        }
    }
}
