/*
 * A bonus missile that rides on a fighter plane, drops, then flies left until it passes x 260,
 * where it tickles the level's dinosaur and explodes. The State setter performs each transition's
 * entry actions: it sets the drop start and speeds, plays sounds, borrows an explosion effect from
 * the level's shared cache on Exploding, and hands it back on Destroyed. The cache gets its effect
 * back only once an exploding missile reaches Destroyed. Update moves the missile and decides each
 * transition, while Draw and DrawParticles only read the state.
 */
#region USING DIRECTIVES

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameGlobals;
using ProjectMercury;
using ProjectMercury.Renderers;
using DinosaurVocabularySlaughter.Data;

#endregion

namespace DinosaurVocabularySlaughter.LevelObjects.BonusObjects
{
    public class PlaneMissile : LevelObject
    {
        public enum State
        {
            InPlane,
            Dropping,
            Flying,
            Exploding,
            Destroyed
        }

        State currentState;
        public State CurrentState
        {
            get { return currentState; }
            // Entry actions run on every assignment, even of the current state, so each state
            // should be assigned once per transition.
            set
            {
                currentState = value;

                switch (currentState)
                {
                    case State.Dropping:
                        position = PositionInPlane;
                        speedX = -1.0f;
                        speedY = 3.0f;
                        break;
                    case State.Flying:
                        Globals.Instance.PlayFX("Missile" + (Globals.Instance.Random.Next(2) + 1), 0.3f);
                        break;
                    case State.Exploding:
                        explosionParticleEffect = Level.ExplosionParticleEffectCache.Dequeue();
                        Globals.Instance.PlayFX("Crash", 0.5f);
                        explosionDateTime = DateTime.Now;
                        break;
                    case State.Destroyed:
                        Level.ExplosionParticleEffectCache.Enqueue(explosionParticleEffect);
                        break;
                }
            }
        }

        ParticleEffect explosionParticleEffect;

        FighterPlane plane;
        Vector2 position;
        public Vector2 Position
        {
            get
            {
                if (CurrentState == State.InPlane)
                {
                    // Until dropped, the missile follows the plane at an offset of (18, 9) from
                    // the plane's body.
                    return PositionInPlane;
                }
                else
                {
                    return position;
                }
            }
            set
            {
                position = value;
            }
        }

        DateTime explosionDateTime;

        Vector2 PositionInPlane { get { return plane.Body.Position + new Vector2(18, 9); } }

        /// <summary>
        /// Height at which the drop ends and flight begins, chosen per missile between 400 and 449.
        /// </summary>
        float flyingPositionY;
        float FlyingSpeed
        {
            get
            {
                switch (GameData.CurrentPlayer.CurrentDifficulty)
                {
                    case Difficulty.Easy:
                        return -3.0f;

                    case Difficulty.Normal:
                        return -5.0f;

                    default:
                        return -7.0f;
                }
            }
        }

        float speedX;
        float speedY;

        public PlaneMissile(Level level, FighterPlane plane)
            : base(level)
        {
            this.plane = plane;
            flyingPositionY = 400.0f + Globals.Instance.Random.Next(50);
            CurrentState = State.InPlane;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Hidden while still attached to a crashing plane, and while exploding, when only the
            // particles are shown.
            if (CurrentState == State.InPlane && plane.CurrentState == FighterPlane.State.Crashing
                    || CurrentState == State.Exploding)
                return;

            // Uses the MissileFlying texture while flying and the plain Missile texture otherwise.
            spriteBatch.Draw(
                Globals.Instance.Textures["Missile" + (CurrentState == State.Flying ? "Flying" : "")].texture,
                Position - level.ScreenOffset,
                null,
                Color.White,
                0,
                Globals.Instance.Textures["Missile" + (CurrentState == State.Flying ? "Flying" : "")].origin,
                1,
                SpriteEffects.None,
                0);
        }

        public void DrawParticles()
        {
            if (CurrentState == State.Exploding)
            {
                Globals.Instance.ParticleRenderer.RenderEffect(explosionParticleEffect);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (CurrentState == State.Dropping || CurrentState == State.Flying)
            {
                position += new Vector2(speedX, speedY);
            }

            switch (CurrentState)
            {
                case State.Dropping:
                    if (position.Y >= flyingPositionY)
                    {
                        CurrentState = State.Flying;
                    }
                    break;

                case State.Flying:
                    // The missile levels off and speeds up during flight. Vertical speed falls by
                    // 0.025 per frame from 3 until it passes -1, which takes about 160 frames.
                    // Horizontal speed falls by 0.15 per frame from -1 until it passes -5, which
                    // takes about 27 frames.
                    if (speedY > -1) speedY -= 0.025f;
                    if (speedX > -5) speedX -= 0.15f;

                    if (position.X <= 260.0f)
                    {
                        // The state leaves Flying in the same step, so the dinosaur is tickled
                        // only once.
                        CurrentState = State.Exploding;

                        level.Dinosaur.Tickle();
                    }
                    break;

                case State.Exploding:
                    // The effect is re-triggered at the missile's screen position every frame
                    // during the first 50 ms, measured by the system clock rather than game time.
                    // After that it is only updated so its particles play out, and after one
                    // second the missile is destroyed.
                    if ((DateTime.Now - explosionDateTime).TotalMilliseconds < 50)
                    {
                        explosionParticleEffect.Trigger(Position - level.ScreenOffset);
                    }

                    explosionParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                    if ((DateTime.Now - explosionDateTime).TotalMilliseconds > 1000)
                    {
                        CurrentState = State.Destroyed;
                    }
                    break;
            }
        }
    }
}
