// Stand-in for Project Mercury's PointSpriteRenderer, written from the game's call sites.
// MonoGame has no point sprites: particles are drawn with a SpriteBatch and no shader.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury.Renderers
{
    /// <summary>
    /// Draws the live particles of an effect in screen pixels.
    /// </summary>
    public class PointSpriteRenderer
    {
        private SpriteBatch spriteBatch;

        /// <summary>Kept for the game's setup; no shader is loaded.</summary>
        public string ShaderContentPath { get; set; }

        /// <summary>Supplies the graphics device.</summary>
        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        /// <summary>
        /// Creates the sprite batch.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            spriteBatch = new SpriteBatch(GraphicsDeviceService.GraphicsDevice);
        }

        /// <summary>
        /// Draws every live particle, sized and faded by its age.
        /// </summary>
        public void RenderEffect(ParticleEffect effect)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (Emitter emitter in effect)
            {
                Texture2D texture = emitter.ParticleTexture;
                if (texture == null)
                    continue;

                Vector2 origin = new Vector2(texture.Width, texture.Height) / 2;
                Color colour = emitter.ReleaseColour;
                for (int i = 0; i < emitter.ActiveParticlesCount; i++)
                {
                    Particle particle = emitter.Particles[i];
                    float scale = MathHelper.Lerp(emitter.StartSize, emitter.EndSize, particle.Age) / texture.Width;
                    colour.A = (byte)(emitter.ReleaseColour.A * (1 - particle.Age));
                    spriteBatch.Draw(texture, particle.Position, null, colour, 0, origin, scale, SpriteEffects.None, 0);
                }
            }
            spriteBatch.End();
        }
    }
}
