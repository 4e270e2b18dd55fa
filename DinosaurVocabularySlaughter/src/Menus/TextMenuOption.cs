using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameGlobals;

namespace DinosaurVocabularySlaughter.Menus
{
    /// <summary>
    /// A menu option shown as a line of text.
    /// </summary>
    public class TextMenuOption : MenuOption
    {
        private string text;
        private Color textColor;
        private Color selectedColor;
        private Color disabledColor;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public TextMenuOption(string tag, Vector2 position, string text)
            : base(tag, position)
        {
            this.Text = text;
            this.textColor = Color.DarkRed;
            this.selectedColor = new Color(218, 160, 0);
            this.disabledColor = Color.DimGray;
        }

        /// <summary>
        /// Draws the text, marked when selected and dimmed when it can't be selected.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, MenuOption selectedOption)
        {
            // A non-selectable option is drawn gray even when it is the selected one.
            Color color = !Selectable ? disabledColor : (selectedOption == this ? selectedColor : textColor);

            // The black shade is drawn 3 px down and to the right of the text.
            Globals.Instance.DrawShadedString(spriteBatch, Globals.Instance.Fonts["MainMenu"], Text, Position, color, Color.Black,
                0, Vector2.Zero, 1f, SpriteEffects.None, 1, 3f);
        }
    }
}
