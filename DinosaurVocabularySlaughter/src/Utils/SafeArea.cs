/*
 * Insets the viewport by a twentieth on each side. Area stays an empty rectangle until
 * LoadGraphicsContent runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DinosaurVocabularySlaughter.Utils
{
    /// <summary>
    /// The title-safe area of the screen: the inner 90% of the viewport.
    /// </summary>
    public class SafeArea
    {
        private Rectangle area;

        public Rectangle Area
        {
            get { return area; }
        }

        public void LoadGraphicsContent(GraphicsDevice graphicsDevice)
        {
            Viewport viewport = graphicsDevice.Viewport;
            int marginX = viewport.Width / 20;
            int marginY = viewport.Height / 20;

            // For example, a 1280x720 viewport at the origin gives margins of 64 and 36, and a
            // rectangle of (64, 36, 1152, 648).
            area = new Rectangle(viewport.X + marginX, viewport.Y + marginY, viewport.Width - 2 * marginX, viewport.Height - 2 * marginY);
        }
    }
}
