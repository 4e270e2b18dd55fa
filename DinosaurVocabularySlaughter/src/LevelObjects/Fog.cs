/*
 * Draws a faint fog texture across the screen and shifts it by ScrollSpeed on every update. Two
 * screen-sized rectangles sit side by side so the texture tiles horizontally. The second trails
 * one width to the left of the first, and both jump back once the first has moved a full width.
 */
using Microsoft.Xna.Framework;
using GameGlobals;
using Microsoft.Xna.Framework.Graphics;

namespace DinosaurVocabularySlaughter.LevelObjects {
    public class Fog : LevelObject {
        protected string texturePath;
        protected Rectangle destinationRect;
        protected Rectangle destinationRect2;
        protected Vector2 textureOrigin;
        protected Vector2 scrollOffset;
        protected Vector2 scrollSpeed;
        protected Color tintColor;
        protected bool fitLevel;

        public Color TintColor { get { return tintColor; } set { tintColor = value; } }
        public Vector2 ScrollSpeed { get { return scrollSpeed; } set { scrollSpeed = value; } }

        public Fog(Level level)
            : base(level) {
            scrollSpeed = new Vector2(1, 0);
            // An alpha of 64 out of 255 keeps the fog translucent.
            tintColor = new Color(255, 255, 255, 64);
            destinationRect = new Rectangle(0, 0, Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y);
            destinationRect2 = new Rectangle(0, 0, destinationRect.Width, destinationRect.Height);
            scrollOffset = Vector2.Zero;
        }

        public override void Update(GameTime gameTime) {
            scrollOffset += scrollSpeed;
            destinationRect.X = (int)scrollOffset.X;
            destinationRect.Y = (int)scrollOffset.Y;
            destinationRect2.X = destinationRect.X - destinationRect.Width;
            // With speed (1,0) and width W, this fires when the first rectangle reaches X = W.
            // That rectangle is reset to 0 and the trailing copy to -W, continuing the loop
            // without a visible jump. Only an exact match triggers it.
            if (destinationRect2.X == 0) {
                destinationRect2.X = -destinationRect.Width;
                destinationRect.X = 0;
                scrollOffset = Vector2.Zero;
            }
        }

        public override void Draw(SpriteBatch spriteBatch) {
            spriteBatch.Draw(Globals.Instance.Textures["Fog"].texture, destinationRect, null, tintColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.8f);
            // The trailing copy is drawn only while the fog moves.
            if (scrollSpeed != Vector2.Zero) {
                spriteBatch.Draw(Globals.Instance.Textures["Fog"].texture, destinationRect2, null, tintColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.8f);
            }
        }
    }
}
