using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DinosaurVocabularySlaughter.LevelObjects.PlayerObjects
{
  /// <summary>
  /// BellyLetter class
  /// </summary>
  public class BellyLetter : LevelObject
  {
    #region Attributes

    Color color;

    Bubble bubble;

    Vector2 basePosition, currentPosition;
    Vector2 direction;
    Vector2 letterOrigin;

    int index;

    bool movingAway;

    #endregion

    #region Properties

    /// <summary>
    /// Gets and sets if the letter is a consonant.
    /// </summary>
    public bool Consonant { get; set; }

    /// <summary>
    /// Gets and sets the current position.
    /// </summary>
    public Vector2 Position
    {
      get { return currentPosition; }
      set
      {
        basePosition = value;
        currentPosition = value;

        movingAway = true;
        ResetDirection();
      }
    }
    
    /// <summary>
    /// Gets or sets the bubble.
    /// </summary>
    public Bubble Bubble 
    { 
      get { return bubble; } 
      set 
      { 
        bubble = value;
        // The value must not be null, because its letter is measured here and Draw also reads it.
        letterOrigin = GameGlobals.Globals.Instance.Fonts["TahomaBig"].MeasureString(Bubble.Letter.ToString()) / 2;
      }
    }

    #endregion

    /// <summary>
    /// Constructor for BellyLetter.
    /// </summary>
    /// <param name="level">Current level.</param>
    public BellyLetter(Level level, bool consonant, int index) : base(level)
    {
      this.level = level;

      Consonant = consonant;
      this.index = index;

      if (consonant)
      {
        color = new Color(179, 104, 16);
      }
      else
      {
        color = new Color(169, 144, 6);
      }
    }

    private void ResetDirection()
    {
      float angle = (float)GameGlobals.Globals.Instance.Random.NextDouble() * MathHelper.TwoPi;
      // Scaling the unit vector sets the drift speed at 0.04 per update.
      direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * 0.04f;
    }

    /// <summary>
    /// Draws this belly letter.
    /// </summary>
    /// <param name="spriteBatch">SpriteBatch to draw this object.</param>
    /// <param name="dinosaurPosition">Dinosaur's position.</param>
    public void Draw(SpriteBatch spriteBatch, Vector2 dinosaurPosition)
    {
      // Rotation is 0, 0.1 or 0.2 radians by index; any index above 1 gets 0.2.
      spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["BellyLetter"].texture, dinosaurPosition - new Vector2(3, 1) - currentPosition - level.ScreenOffset, null, Color.White, (index == 0 ? 0 : (index == 1 ? 0.1f : 0.2f)),
              GameGlobals.Globals.Instance.Textures["BellyLetter"].origin - letterOrigin, 1, SpriteEffects.None, 0);


      // Text shrinks as the letter drifts: at distance 0 the scale is 0.65 + 4/15 ≈ 0.92, and at
      // distance 4 it is 0.65.
      spriteBatch.DrawString(GameGlobals.Globals.Instance.Fonts["TahomaBig"], Bubble.Letter.ToString(), dinosaurPosition - currentPosition - level.ScreenOffset, color, 0, Vector2.Zero, 0.65f + (4 - (currentPosition - basePosition).Length()) / 15, SpriteEffects.None, 0.2f);
    }

    /// <summary>
    /// Updates the belly letter.
    /// </summary>
    /// <param name="gameTime">Current game time.</param>
    public override void Update(GameTime gameTime)
    {
      currentPosition += direction;

      // The letter drifts out until it is more than 4 units from its base, then retraces the same
      // line back to within 0.5 units, then picks a new random heading. At 0.04 per update, a
      // return from 4.02 to below 0.5 takes about 88 updates.
      if (movingAway && (currentPosition - basePosition).Length() > 4 || !movingAway && (currentPosition - basePosition).Length() < 0.5f)
      {
        movingAway = !movingAway;

        if (movingAway)
        {
          ResetDirection();
        }
        else
        {
          // Reversing the exact direction, rather than choosing a new one, keeps the return on a
          // path back toward the base.
          direction = -direction;
        }
      }
    }
  }
}
