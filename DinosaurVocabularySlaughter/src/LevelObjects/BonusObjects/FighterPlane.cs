/*
 * A bonus enemy plane that crosses the screen from right to left as a physics body, drops one
 * missile and can be shot down by the dinosaur's fireball for 1000 points. The constructor builds
 * the body and picks a random height, a difficulty-based speed and a missile launch point. The
 * body joins the physics simulation, and the particle effects are taken from the level's shared
 * caches, only when the state is set to Flying. Update keeps the plane within a vertical band,
 * releases the missile and animates the crash; once off screen it hands the effects back, leaves
 * the simulation and becomes Destroyed.
 */
using System.Collections.Generic;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;

using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects.BonusObjects
{
    public class FighterPlane : LevelObject
    {
        public enum State
        {
            Inactive,
            Flying,
            Crashing,
            Destroyed
        }

        private FarseerGames.FarseerPhysics.Dynamics.Body body;

        private int width;
        private int height;

        /// <summary>
        /// Time of the fireball hit; explosion particles are emitted for the first 100 ms after it.
        /// </summary>
        private System.DateTime collisionDateTime;

        private State currentState;

        private float rotation;

        /// <summary>
        /// X position at or below which the plane drops its missile, chosen once between 650 and
        /// 799.
        /// </summary>
        private float missileLaunchX;
        private PlaneMissile missile;

        private ParticleEffect smokeParticleEffect;
        private ParticleEffect explosionParticleEffect;

        private float startTime;

        public FarseerGames.FarseerPhysics.Dynamics.Body Body
        {
            get { return body; }
        }

        public State CurrentState
        {
            get { return currentState; }
            // Setting Flying is the only place the effects are taken and the body is added, so
            // Update and DrawParticles need it to have happened first; each such set dequeues
            // another pair from the caches.
            set
            {
                currentState = value;

                if (currentState == State.Flying)
                {
                    smokeParticleEffect = Level.SmokeParticleEffectCache.Dequeue();
                    explosionParticleEffect = Level.ExplosionParticleEffectCache.Dequeue();

                    ((ConeEmitter)smokeParticleEffect[0]).Direction = 0;

                    level.PhysicsSimulator.Add(body);
                }
            }
        }

        public float StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        #region  Initialization

        public FighterPlane(Level level, float startTime) : base(level)
        {
            StartTime = startTime;
            
            width = Globals.Instance.Textures["F16"].texture.Width;
            height = Globals.Instance.Textures["F16"].texture.Height;

            body = BodyFactory.Instance.CreateRectangleBody(width, height, 10);

            // The geometry is in category 2 and collides only with category 1, and its collision
            // callback is the hit handler below.
            FarseerGames.FarseerPhysics.Collisions.Geom geom = GeomFactory.Instance.CreateRectangleGeom(body, width, height);
            geom.OnCollision += OnGeometryCollision;
            geom.CollisionCategories = FarseerGames.FarseerPhysics.CollisionCategory.Cat2;
            geom.CollidesWith = FarseerGames.FarseerPhysics.CollisionCategory.Cat1;

            body.ResetDynamics();
            body.IgnoreGravity = true;
            body.Geoms[0].CollisionEnabled = true;
            // Starts at x 1330 with y between 50 and 449.
            body.Position = new Vector2(1330, 50 + Globals.Instance.Random.Next(400));
            // Horizontal speed is -150, -250 or -350 for Easy, Normal and any other difficulty,
            // minus a random 0 to 49; e.g. Normal with a draw of 20 gives -270.
            body.LinearVelocity = new Vector2((Data.GameData.CurrentPlayer.CurrentDifficulty == Data.Difficulty.Easy ? -150 : (Data.GameData.CurrentPlayer.CurrentDifficulty == Data.Difficulty.Normal ? -250 : -350)) - Globals.Instance.Random.Next(50), 0);

            level.LevelInfoManager.AddPlane(false);

            rotation = 0;

            missile = new PlaneMissile(level, this);
            level.PlaneMissiles.Add(missile);
            missileLaunchX = 650 + Globals.Instance.Random.Next(150);

            CurrentState = State.Inactive;
        }

        #endregion

        private bool OnGeometryCollision(FarseerGames.FarseerPhysics.Collisions.Geom geometry1, FarseerGames.FarseerPhysics.Collisions.Geom geometry2, FarseerGames.FarseerPhysics.Collisions.ContactList contactList)
        {
            // Only a hit by the dinosaur's fireball counts; turning off the geometry's collisions
            // stops the same plane from scoring twice.
            if (geometry2 == level.Dinosaur.Fireball.Body.Geoms[0])
            {
                body.Geoms[0].CollisionEnabled = false;
                collisionDateTime = System.DateTime.Now;

                level.LevelInfoManager.AddPlane(true);
                level.LevelInfoManager.AddPoints(1000);

                Globals.Instance.PlayFX("Crash", 0.5f);

                CurrentState = State.Crashing;
            }

            return true;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Uses the F16Crash texture while crashing and subtracts the level's screen offset to
            // draw in screen space.
            spriteBatch.Draw(Globals.Instance.Textures["F16" + (CurrentState == State.Crashing ? "Crash" : "")].texture, body.Position - level.ScreenOffset, null, Color.White, rotation, Globals.Instance.Textures["F16" + (CurrentState == State.Crashing ? "Crash" : "")].origin, 1, SpriteEffects.None, 0);
        }

        public void DrawParticles()
        {
            Globals.Instance.ParticleRenderer.RenderEffect(smokeParticleEffect);

            if (CurrentState == State.Crashing)
            {
                Globals.Instance.ParticleRenderer.RenderEffect(explosionParticleEffect);
            }
        }

        /// <summary>
        /// Updates the plane
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // While flying, smoke comes from half a width right of the centre, the trailing side
            // for a plane moving left; while crashing it comes from the centre.
            smokeParticleEffect.Trigger(body.Position + (CurrentState == State.Crashing ? Vector2.Zero : new Vector2(width / 2.0f, 0)) - level.ScreenOffset);
            smokeParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

            if (CurrentState == State.Flying || CurrentState == State.Crashing)
            {
                // Outside y 80 to 600 the vertical velocity is pushed back by 12 per update;
                // inside, it drifts randomly by up to ±2 on Easy, ±3 on Normal and ±12 otherwise.
                if (body.Position.Y < 80)
                {
                    body.LinearVelocity.Y += 12;
                }
                else if (body.Position.Y > 600)
                {
                    body.LinearVelocity.Y -= 12;
                }
                else
                {
                    switch (Data.GameData.CurrentPlayer.CurrentDifficulty)
                    {
                        case Data.Difficulty.Easy:
                            body.LinearVelocity.Y += 2 - Globals.Instance.Random.Next(5);
                            break;
                        case Data.Difficulty.Normal:
                            body.LinearVelocity.Y += 3 - Globals.Instance.Random.Next(7);
                            break;
                        default:
                            body.LinearVelocity.Y += 12 - Globals.Instance.Random.Next(25);
                            break;
                    }
                }

                // Past x -400, or below the screen bottom by half its height, the plane returns
                // both effects to the caches for reuse and leaves the simulation.
                if (body.Position.X < -400 || body.Position.Y > Globals.SCREEN_RESOLUTION_Y + height / 2.0f)
                {
                    Level.SmokeParticleEffectCache.Enqueue(smokeParticleEffect);
                    Level.ExplosionParticleEffectCache.Enqueue(explosionParticleEffect);

                    level.PhysicsSimulator.Remove(body);

                    CurrentState = State.Destroyed;
                }
            }

            switch (CurrentState)
            {
                case State.Flying:
                    // Checking the missile's InPlane state makes the drop happen only once.
                    if (body.Position.X <= missileLaunchX && missile.CurrentState == PlaneMissile.State.InPlane)
                    {
                        missile.CurrentState = PlaneMissile.State.Dropping;
                    }
                    break;
                case State.Crashing:
                    // A steady downward force plus a small rotation change each update produces
                    // the falling crash.
                    body.ApplyForce(new Vector2(0, 4000));
                    
                    rotation -= 0.005f;
                    
                    // New explosion particles are emitted only in the first 100 ms, but the effect
                    // keeps updating so existing particles play out.
                    if ((System.DateTime.Now - collisionDateTime).TotalMilliseconds < 100)
                    {
                        explosionParticleEffect.Trigger(body.Position - level.ScreenOffset);
                    }

                    explosionParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                    break;
            }
        }

        /// <summary>
        /// Unhooks the collision handler so the geometry no longer calls back into this plane.
        /// </summary>
        public void Dispose()
        {
            missile = null;
            body.Geoms[0].OnCollision -= OnGeometryCollision;
        }
    }
}
