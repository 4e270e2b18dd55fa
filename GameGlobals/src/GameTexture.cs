namespace GameGlobals
{
    /// <summary>
    /// A 2D texture wrapped with an origin
    /// </summary>
    public struct GameTexture
    {
        public Microsoft.Xna.Framework.Graphics.Texture2D texture;
        public Microsoft.Xna.Framework.Vector2 origin;

        /// <summary>
        /// Constructor which also sets the origin to the middle
        /// </summary>
        /// <param name="texture">The wrapped texture</param>
        public GameTexture(Microsoft.Xna.Framework.Graphics.Texture2D texture)
        {
            this.texture = texture;
            // Float division keeps half pixels, so a 65x32 texture gets origin (32.5, 16). A null
            // texture throws here.
            origin = new Microsoft.Xna.Framework.Vector2(texture.Width, texture.Height) / 2;
        }
    }
}
