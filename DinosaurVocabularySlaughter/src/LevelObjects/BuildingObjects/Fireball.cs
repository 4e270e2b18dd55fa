using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using DinosaurVocabularySlaughter.LevelObjects.BonusObjects;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

using ProjectMercury;

namespace DinosaurVocabularySlaughter.LevelObjects.BuildingObjects
{
  /// <summary>
  /// Fireball class.
  /// </summary>
  public class Fireball : LevelObject
  {
    /// <summary>
    /// Available states.
    /// </summary>
    public enum State
    {
      Flying,
      Exploding,
      Resting
    }

    #region Attributes
    public const float RADIUS = 12.5f;

    Body body;

    ParticleEffect particleEffect;

    DateTime collisionTime;
    #endregion

    #region Properties
    /// <summary>
    /// Gets the physics body.
    /// </summary>
    public Body Body { get { return body; } }

    /// <summary>
    /// Gets and sets the current state.
    /// </summary>
    public State CurrentState { get; set; }
    #endregion
    
    /// <summary>
    /// Constructor for Fireball.
    /// </summary>
    /// <param name="level">Current level.</param>
    public Fireball(Level level) : base(level)
    {
      // Physics objects are created once here and relaunched by adding the body again. The
      // fireball starts Resting and outside the simulator.
      body = BodyFactory.Instance.CreateCircleBody(RADIUS, 10);
      Geom geom = GeomFactory.Instance.CreateCircleGeom(body, RADIUS, 32, 10);
      // Category 3 registers collisions with chopper (1), columns (2) and other fireballs (3).
      geom.CollisionCategories = CollisionCategory.Cat3;
      geom.CollidesWith = CollisionCategory.Cat1 | CollisionCategory.Cat2 | CollisionCategory.Cat3;

      particleEffect = GameGlobals.Globals.Instance.ContentManager.Load<ParticleEffect>("ParticleEffects\\Fireball");
      particleEffect.LoadContent(GameGlobals.Globals.Instance.ContentManager);
      particleEffect.Initialise();

      CurrentState = State.Resting;

      body.Geoms[0].OnCollision += OnGeometryCollision;
    }

    /// <summary>
    /// Draws the particle effects.
    /// </summary>
    public void DrawParticles()
    {
      // Nothing is rendered while resting.
      if (CurrentState == State.Resting) { return; }

      GameGlobals.Globals.Instance.ParticleRenderer.RenderEffect(particleEffect);
    }

    /// <summary>
    /// Updates the LevelObject.
    /// </summary>
    /// <param name="gameTime">Current game time.</param>
    public override void Update(GameTime gameTime)
    {
      // check if the particle effect is done.
      if (CurrentState == State.Flying || CurrentState == State.Exploding)
      {
        if(CurrentState == State.Flying)
        {
          // New particles are emitted only while flying. While exploding, existing particles keep
          // updating until the timer ends.
          particleEffect.Trigger(body.Position - level.ScreenOffset);
        }
        else
        {
          // the particle effect is done.
          if ((System.DateTime.Now - collisionTime).TotalMilliseconds > 1000)
          {
            CurrentState = State.Resting;
          }
        }
      }

      if (level.CurrentGameMode == Level.GameMode.BonusRound && CurrentState == State.Flying && level.PlaneMissiles != null)
      {
        foreach (PlaneMissile planeMissile in level.PlaneMissiles)
        {
          // In the bonus round, coming within 40 px of a dropping or flying missile explodes both.
          if ((planeMissile.CurrentState == PlaneMissile.State.Dropping || planeMissile.CurrentState == PlaneMissile.State.Flying) && (planeMissile.Position - body.Position).Length() < 40)
          {
            Explode();
            planeMissile.CurrentState = PlaneMissile.State.Exploding;
          }
        }
      }
      
      particleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
    }
    
    /// <summary>
    /// Event that handles a collision with another geometry.
    /// </summary>
    /// <param name="geometry1">First geometry.</param>
    /// <param name="geometry2">Second geometry.</param>
    /// <param name="contactList">Contact list.</param>
    /// <returns>Boolean indicating if the collision was handled.</returns>
    private bool OnGeometryCollision(Geom geometry1, Geom geometry2, ContactList contactList)
    {
      // With Fire Eater active, every hit explodes through the level. Otherwise the level explodes
      // only on hitting one of the level's word bubbles, and the search stops at the first
      // building that owns the geometry.
      if(level.ActivePower == Bubble.Power.FireEater)
      {
        level.Explode(null, this, false, Vector2.Zero);
      }
      else
      {
        // figure out what kind of geom we've hit.
        foreach(Building building in level.Buildings)
        {
          Connector connector;

          if((connector = building.GetGeometryOwner(geometry2)) != null)
          {
            if(connector is Bubble)
            {
              Bubble bubble = (Bubble)connector;

              if(level.WordBubbles.Contains(bubble))
              {
                level.Explode(null, null, false, Vector2.Zero);
              }
            }

            break;
          }
        }
      }

      foreach (ExplodingWord explodingWord in level.ExplodingWords)
      {
        foreach (Bubble bubble in explodingWord.Bubbles)
        {
          // Returning false makes Farseer ignore the contact, so the fireball passes through
          // bubbles of an exploding word that are not yet exploding. The level calls above have
          // already run by then.
          if (bubble.Body.Geoms[0] == geometry2 && bubble.CurrentState != Bubble.State.WaitingForExplosion && bubble.CurrentState != Bubble.State.Exploding)
          {
            // we're colliding with an exploding words bubble, so ignore this
            return false;
          }
        }
      }

      Explode();

      return true;
    }

    /// <summary>
    /// Explodes the fireball.
    /// </summary>
    public void Explode()
    {
      // Leaves the simulator and starts the one-second explosion. It must be added back to the
      // simulator to fly again.
      Body.ResetDynamics();
      level.PhysicsSimulator.Remove(Body);

      collisionTime = System.DateTime.Now;
      CurrentState = State.Exploding;
    }
  }
}
