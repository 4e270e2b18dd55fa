/*
 * Shows scrolling credits. Reset loads one Credit per line of a text file, stacked 30 pixels
 * apart. Update moves them up half a pixel per call and fades each in or out by its height,
 * removing credits that have fully faded out. Draw prints every credit with a shadow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameGlobals;
using System.IO;

namespace DinosaurVocabularySlaughter.Menus
{
    public class CreditsMenuOption : MenuOption
    {
        private List<Credit> credits;
        private int index;

        public CreditsMenuOption(string tag, Vector2 position)
            : base(tag, position)
        {
            Reset();

            // Cannot be selected; it only displays.
            Selectable = false;
        }

        /// <summary>
        /// Calling this again restarts the scroll from the file. The first line starts at y = 500,
        /// the next at 530, and so on.
        /// </summary>
        public void Reset()
        {
            credits = new List<Credit>();
            StreamReader file = new StreamReader("Content/Words/Credits.txt");
            index = 0;
            string line;
            while ((line = file.ReadLine()) != null)
            {
                credits.Add(new Credit(line, new Vector2(100, 500 + index * 30f)));
                index++;
            }
            file.Close();
        }

        public override void Draw(SpriteBatch spriteBatch, MenuOption selectedOption)
        {
            foreach (Credit credit in credits)
            {
                // A "$B$" prefix selects the big font and is stripped before drawing. The shaded
                // call draws the shadow, then DrawString draws the text again on top.
                Globals.Instance.DrawShadedString(spriteBatch, credit.Text.StartsWith("$B$") ? Globals.Instance.Fonts["CreditsBig"] : Globals.Instance.Fonts["Credits"],
                    credit.Text.StartsWith("$B$") ? credit.Text.Substring(3) : credit.Text, credit.Position, credit.TintColor, credit.BackTintColor,
                    0, Vector2.Zero, 1f, SpriteEffects.None, 1, 3f);
                spriteBatch.DrawString(credit.Text.StartsWith("$B$") ? Globals.Instance.Fonts["CreditsBig"] : Globals.Instance.Fonts["Credits"],
                    credit.Text.StartsWith("$B$") ? credit.Text.Substring(3) : credit.Text, credit.Position, credit.TintColor,
                    0, Vector2.Zero, 1f, SpriteEffects.None, 1);
            }
        }

        /// <summary>
        /// Color is a struct, so the caller must store the returned copy.
        /// </summary>
        private Color CopyColorAlpha(Color inputColor, Color outputColor)
        {
            outputColor.A = inputColor.A;
            return outputColor;
        }

        public override void Update(GameTime gameTime, MenuOption selectedOption)
        {
            Color color;
            for (int index = 0; index < credits.Count; index++)
            {
                // Credit is a class, so its properties change in place in the list. Color must be
                // copied, changed and written back.
                credits[index].Position = new Vector2(credits[index].Position.X, credits[index].Position.Y - 0.5f);

                // Above y = 150 a credit fades out by 2 per update, which takes 128 updates (64
                // pixels) from full alpha. It is removed once alpha reaches 0.
                if (credits[index].Position.Y < 150)
                {
                    if (credits[index].TintColor.A == 0)
                    {
                        credits.RemoveAt(index);
                        // Stepping back stops the loop from skipping the credit that moved into
                        // this slot.
                        index--;
                    }
                    else
                    {
                        color = credits[index].TintColor;
                        color.A = (byte)MathHelper.Max(0, color.A - 2);
                        credits[index].TintColor = color;
                        credits[index].BackTintColor = CopyColorAlpha(credits[index].TintColor, credits[index].BackTintColor);
                    }
                }
                else if (credits[index].Position.Y < 550 && credits[index].TintColor.A < 255)
                {
                    // Between y = 150 and 550 alpha rises 2 per update up to 255. A credit at 550
                    // or more stays invisible, because it starts at alpha 0.
                    color = credits[index].TintColor;
                    color.A = (byte)MathHelper.Min(255, color.A + 2);
                    credits[index].TintColor = color;
                    credits[index].BackTintColor = CopyColorAlpha(credits[index].TintColor, credits[index].BackTintColor);
                }
            }
        }

        private class Credit
        {
            private string text; public string Text { get { return text; } set { text = value; } }
            private Vector2 position; public Vector2 Position { get { return position; } set { position = value; } }
            private Color tintColor; public Color TintColor { get { return tintColor; } set { tintColor = value; } }
            private Color backTintColor; public Color BackTintColor { get { return backTintColor; } set { backTintColor = value; } }
            public Credit(string text, Vector2 position)
            {
                this.Text = text;
                this.Position = position;
                // Both colors start fully transparent. Update keeps the shadow's alpha equal to
                // the text's.
                this.TintColor = new Color(128, 0, 0, 0);
                this.BackTintColor = new Color(64, 0, 0, 0);
            }
        }
    }
}
