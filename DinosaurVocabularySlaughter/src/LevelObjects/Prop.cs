using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace DinosaurVocabularySlaughter.LevelObjects
{
  /// <summary>
  /// Prop class.
  /// </summary>
  public class Prop : LevelObject
  {
    #region Attributes 

    string name;

    SpriteEffects spriteEffects;
    float layerDepth;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the position of the prop.
    /// </summary>
    public Vector2 Position { get; set; }

    /// <summary>
    /// Gets or sets the health of the prop.
    /// </summary>
    public int Health { get; set; }

    #endregion

    /// <summary>
    /// Constructor for Prop.
    /// </summary>
    /// <param name="level">Current level.</param>
    /// <param name="name">Name of the prop.</param>
    /// <param name="position">Initial position.</param>
    /// <param name="spriteEffects">SpriteEffects</param>
    /// <param name="layerDepth">Layer depth.</param>
    public Prop(Level level, string name, Vector2 position, SpriteEffects spriteEffects, float layerDepth) : base(level)
    {
      this.name = name;
      Position = position;
      this.spriteEffects = spriteEffects;
      this.layerDepth = layerDepth;

      // The texture key is name + (3 - Health): the "0" variant at full health, the "3" variant at
      // zero.
      Health = 3;
    }

    /// <summary>
    /// Draws the LevelObject.
    /// </summary>
    /// <param name="spriteBatch">SpriteBatch to draw this LevelObject.</param>
    public override void Draw(SpriteBatch spriteBatch)
    {
      // Position is in level coordinates; the screen offset turns it into screen coordinates.
      spriteBatch.Draw(GameGlobals.Globals.Instance.Textures[name + (3 - Health)].texture, Position - level.ScreenOffset, null, Color.White, 0,
            GameGlobals.Globals.Instance.Textures[name + (3 - Health)].origin, 1, spriteEffects, layerDepth);
    }
  }
}
