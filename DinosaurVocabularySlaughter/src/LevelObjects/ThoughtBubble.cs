/*
 * Shows a sentence as a cloud-shaped thought bubble that is also a static physics obstacle for
 * bubbles, and plays a short "POP!" sprite when popped. The constructor wraps the text into up to
 * three lines of similar width and sizes a rectangular body to fit them. Initialize and Finalize
 * attach and detach that body and a collision handler, and are meant to be called with the same
 * handler. Draw moves the body to follow the given position on every call, so the obstacle tracks
 * the drawn bubble. Pop switches drawing to the pop sprite, and Update reports false once that
 * sprite has shown for its full duration.
 */
using System;
using System.Collections.Generic;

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
  public class ThoughtBubble
  {
    /// <summary>
    /// Milliseconds the pop sprite stays up, measured on the wall clock through DateTime.Now rather
    /// than on game time.
    /// </summary>
    public const float POPPING_DURATION = 600;

    /// <summary>
    /// Source rectangle of one cloud puff in the shared "All" texture; the same puff is tiled to
    /// form the bubble and drawn scaled down for the trailing dots.
    /// </summary>
    private static Rectangle textureRect = new Rectangle(432, 194, 48, 46);
    public static Vector2 textureOrigin = new Vector2(24, 24);

    private static Rectangle popTextureRect = new Rectangle(480, 194, 111, 57);
    public static Vector2 popTextureOrigin = new Vector2(55, 30);

    /// <summary>
    /// One entry per wrapped line; dimensions holds each line's measured size at the same index.
    /// </summary>
    private string[] textLines;
    private Vector2[] dimensions;

    private Body body;
    private DateTime startTime;

    private Vector2 poppingPosition;
    private DateTime poppingStartTime;
    private bool isPopping;

    /// <summary>
    /// Creates a thought bubble saying the text in at most 3 lines, with a static body
    /// that collides with bubbles but not with the building.
    /// </summary>
    /// <param name="text">The sentence.</param>
    public ThoughtBubble(string text)
    {
      const float maxLineWidth = 200;

      SpriteFont font = GameGlobals.Globals.Instance.Fonts["PeopleSpeak"];

      // A null separator splits on any whitespace; empty or blank text becomes one empty word so
      // there is always at least one line.
      string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      if (words.Length == 0)
      {
        words = new string[] { "" };
      }

      // Split the words into lines of about the same width
      float textWidth = font.MeasureString(string.Join(" ", words)).X;
      // Lines are capped at three and at the word count, and otherwise one per 200 px of text.
      // Example: 450 px over five words gives ceil(2.25) = 3 lines with a target of 150 px each.
      int lineCount = Math.Min(Math.Min(3, words.Length), Math.Max(1, (int)Math.Ceiling(textWidth / maxLineWidth)));
      float targetWidth = textWidth / lineCount;

      List<string> lines = new List<string>();
      string line = "";
      foreach (string word in words)
      {
        float width = font.MeasureString(line).X;
        float widthWithWord = font.MeasureString(line + " " + word).X;

        if (line.Length > 0 && lines.Count < lineCount - 1 && widthWithWord - targetWidth > targetWidth - width)
        {
          lines.Add(line);
          line = word;
        }
        else
        {
          line = line.Length == 0 ? word : line + " " + word;
        }
      }
      lines.Add(line);

      textLines = lines.ToArray();
      dimensions = new Vector2[textLines.Length];

      float bodyWidth = 0;
      float bodyHeight = 0;
      for (int i = 0; i < textLines.Length; i++)
      {
        dimensions[i] = font.MeasureString(textLines[i]);
        bodyWidth = Math.Max(bodyWidth, dimensions[i].X);
        // Each line adds its height minus 8 px, the same spacing Draw uses between lines; 16 px of
        // padding is then added on each axis.
        bodyHeight += dimensions[i].Y - 8;
      }
      bodyWidth += 16;
      bodyHeight += 16;

      // Categorised as the building's columns (which only collide with bubbles), and colliding with bubbles
      body = BodyFactory.Instance.CreateRectangleBody(bodyWidth, bodyHeight, 1);
      body.IsStatic = true;

      Geom geom = GeomFactory.Instance.CreateRectangleGeom(body, bodyWidth, bodyHeight);
      geom.CollisionCategories = CollisionCategory.Cat2;
      geom.CollidesWith = CollisionCategory.Cat1;
    }

    /// <summary>
    /// Registers the handler, puts the body into the simulation, and starts the 100 ms delay that
    /// Draw waits out.
    /// </summary>
    public void Initialize(Level level, CollisionEventHandler collisionEventHandler)
    {
      body.Geoms[0].OnCollision += collisionEventHandler;

      level.PhysicsSimulator.Add(body);

      startTime = System.DateTime.Now;
    }

    public void Finalize(Level level, CollisionEventHandler collisionEventHandler)
    {
      body.Geoms[0].OnCollision -= collisionEventHandler;

      level.PhysicsSimulator.Remove(body);    
    }

    public void Draw(SpriteBatch spriteBatch, Vector2 position, Vector2 screenOffset)
    {
      // The body centre sits 30 px above the given position for one line, else 15 px per line, so
      // taller bubbles rise higher.
      body.Position = position - new Vector2(0, textLines.Length == 1 ? 30 : textLines.Length * 15);

      // Nothing is drawn for the first 100 ms after Initialize, though the body has already been
      // moved.
      if ((System.DateTime.Now - startTime).TotalMilliseconds < 100)
      {
        return;
      }

      if (isPopping == true)
      {
        spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["All"].texture, poppingPosition + popTextureOrigin / 2 - screenOffset, popTextureRect, Color.White,
            0, popTextureOrigin, 1, SpriteEffects.None, 0.0f);

        spriteBatch.DrawString(GameGlobals.Globals.Instance.Fonts["PeopleSpeak"], "POP!", poppingPosition + new Vector2(6, 4) - screenOffset, Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
      }
      else
      {
        // Top edge of the body's bounding box in screen space; the puffs and text lines are laid
        // out downward from here.
        Vector2 finalPosition = body.Position - new Vector2(0, body.Geoms[0].AABB.Height / 2) - screenOffset;

        for (int i = 0; i < textLines.Length; i++)
        {
          // About one puff per 23 px of line width, spaced 24 px apart and alternating 2 px up and
          // down to give a wavy edge.
          for (int j = 0; j < dimensions[i].X / 23; j++)
          {
            spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["All"].texture, finalPosition + new Vector2(j * 24 + 2 - dimensions[i].X / 2, 
              11 + (j % 2 == 0 ? -2 : 2) + i * (dimensions[i].Y - 8)), textureRect, Color.White,
              0, textureOrigin, 1, SpriteEffects.None, 0.0f);
          }
        }

        for (int i = 0; i < textLines.Length; i++)
        {
          spriteBatch.DrawString(GameGlobals.Globals.Instance.Fonts["PeopleSpeak"], textLines[i], finalPosition + new Vector2(-dimensions[i].X / 2, i * (dimensions[i].Y - 8) - 2),
            Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
        }

        // Two shrinking puffs under the bubble form the thought trail; they move up 5 px for each
        // line fewer than three.
        spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["All"].texture, body.Position + new Vector2(-20, 25 - (3 - textLines.Length) * 5) - screenOffset, textureRect, Color.White,
              0, textureOrigin, 0.4f, SpriteEffects.None, 0.0f);

        spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["All"].texture, body.Position + new Vector2(-14, 36 - (3 - textLines.Length) * 5) - screenOffset, textureRect, Color.White,
              0, textureOrigin, 0.2f, SpriteEffects.None, 0.0f);
      }
    }

    /// <summary>
    /// Returns false only on the first call after the pop has lasted POPPING_DURATION, clearing the
    /// popping flag; in every other case it returns true.
    /// </summary>
    public bool Update(GameTime gameTime)
    {
      if (isPopping == true)
      {
        if ((System.DateTime.Now - poppingStartTime).TotalMilliseconds >= POPPING_DURATION)
        {
          isPopping = false;

          return false;
        }
      }

      return true;
    }

    public void Pop(Vector2 screenOffset)
    {
      // Stored in world coordinates at the top of the body; Draw subtracts the screen offset when
      // rendering.
      poppingPosition = body.Position - new Vector2(0, body.Geoms[0].AABB.Height / 2);
      poppingStartTime = System.DateTime.Now;
      isPopping = true;
    }

    public void Dispose()
    {
      // Assigning null drops every handler on the geometry, not just the one passed to Initialize.
      body.Geoms[0].OnCollision = null;
    }
  }
}
