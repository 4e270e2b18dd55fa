/*
 * Cut-sequence element that draws one texture from the global texture table, with the fade and
 * motion handled by the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameGlobals;

namespace DinosaurVocabularySlaughter.CutSequences
{
    public class ImageCutObject : CutObject
    {
        private string name;
        private SpriteEffects spriteEffects;

        public SpriteEffects SpriteEffects
        {
            get { return spriteEffects; }
            set { spriteEffects = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        #region  Initialization

        public ImageCutObject(string name, Vector2 position, CutObject previousCutObject, float startDelay, float duration)
            : base(position, previousCutObject, startDelay, duration) 
        {
            this.name = name;

            SpriteEffects = SpriteEffects.None;
        }

        #endregion

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Texture and origin are looked up by name on every draw; the tint carries the faded
            // alpha and SpriteEffects can mirror the image.
            spriteBatch.Draw(Globals.Instance.Textures[name].texture, position, null, tintColor, 0, Globals.Instance.Textures[name].origin, 1, SpriteEffects, 0);
        }
    }
}
