/*
 * A text menu option that also draws a slider bar, with a pointer marking SliderValue. The bar and
 * the pointer are placed at sliderPosition relative to the option's position, both at layer depth
 * 0.5.
 */
#region USING DIRECTIVES

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DinosaurVocabularySlaughter.Data;
using GameGlobals;

#endregion

namespace DinosaurVocabularySlaughter.Menus
{
    public class SliderMenuOption : TextMenuOption
    {
        float sliderValue;
        public float SliderValue { get { return sliderValue; } set { sliderValue = value; } }
        Vector2 sliderPosition;

        public SliderMenuOption(string tag, Vector2 position, string text, Vector2 sliderPosition, float sliderValue)
            : base(tag, position, text)
        {
            this.sliderPosition = sliderPosition;

            SliderValue = sliderValue;
        }

        #region DRAW

        public override void Draw(SpriteBatch spriteBatch, MenuOption selectedOption)
        {
            base.Draw(spriteBatch, selectedOption);

            spriteBatch.Draw(Globals.Instance.Textures["Slider"].texture, Position + sliderPosition, null, Color.White, 0f, Globals.Instance.Textures["Slider"].origin, 1f, SpriteEffects.None, 0.5f);
            // SliderValue 0 to 1 maps to −51 to +52 pixels from the bar's origin; for example, 0.5
            // gives +0.5. Values outside 0–1 draw the pointer past the bar's ends.
            spriteBatch.Draw(Globals.Instance.Textures["SliderPointer"].texture, Position + sliderPosition + new Vector2(SliderValue * 103.0f - 51f, 0f), null, Color.White, 0f, Globals.Instance.Textures["SliderPointer"].origin, 1f, SpriteEffects.None, 0.5f);
        }

        #endregion

    }
}
