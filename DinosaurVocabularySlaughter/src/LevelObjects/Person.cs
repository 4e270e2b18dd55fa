/*
 * Models one pedestrian that paces back and forth beside a building block, shows thought bubbles,
 * and can be launched into the physics world as a tumbling, bleeding body. The caller passes the
 * block position into Draw each frame, and Draw stores it as lastBlockPosition. StartFlying and
 * the delayed OhTehNos explosion both add that stored value to the walking offset to find the
 * person's place on screen, so Draw must have run at least once before either happens. Update
 * moves the bubble, the walk and the timers forward. StartFlying takes a blood effect from a
 * shared cache, and Destroy returns it. Reset re-randomizes the person so it can be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Renderers;
using ProjectMercury;
using GameGlobals;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics;
using DinosaurVocabularySlaughter.LevelObjects.BuildingObjects;

namespace DinosaurVocabularySlaughter.LevelObjects
{
    public class Person : LevelObject
    {
        /// <summary>
        /// Physics body used only while flying; it joins the simulator in StartFlying.
        /// </summary>
        Body body;

        /// <summary>
        /// Walking states move the offset in Update, and Flying hands movement over to the physics
        /// body.
        /// </summary>
        public enum State
        {
            WalkingRight,
            WalkingLeft,
            Flying
        }

        public State CurrentState { get; set; }

        /// <summary>
        /// Calm walks at the random speed; Panic and OhTehNos walk at PANIC_SPEED. OhTehNos also
        /// runs a countdown that ends in an explosion.
        /// </summary>
        public enum EmotionalState
        {
            Calm,
            Panic,
            OhTehNos
        }

        public EmotionalState CurrentEmotionalState { get; set; }

        /// <summary>
        /// Horizontal offset of the person from its block's position while walking. Reset does not
        /// clear it, so a reused person starts at its old offset.
        /// </summary>
        Vector2 position;
        Vector2 lastBlockPosition;
        Rectangle textureRect;
        /// <summary>
        /// Center of the 48x48 sprite frame, used as the pivot when drawing and rotating.
        /// </summary>
        public static Vector2 textureOrigin = new Vector2(24, 24);

        float speed;
        public const float PANIC_SPEED = 0.8f;
        float range;
        float scale;
        float scaleChange;

        int typeIndex;

        DateTime speakingStartTime;
        public const float SPEAKING_DURATION = 7000.0f; // in milliseconds

        Color sentenceColor;

        DateTime ohTehNosStartTime;
        /// <summary>
        /// Chosen in StartOhNoState and kept between 1000 and MAX_OH_TEH_NOS_DURATION.
        /// </summary>
        float ohTehNosDuration; // in milliseconds
        public const float MAX_OH_TEH_NOS_DURATION = 5000.0f;

        /// <summary>
        /// Taken from Level.BloodParticleEffectCache when flying starts; null if the cache was
        /// empty.
        /// </summary>
        ParticleEffect bloodParticleEffect;
        public const float POPPING_DURATION = 600.0f; // in milliseconds

        ThoughtBubble thoughtBubble;

        public bool Destroyed { get; set; }

        public ThoughtBubble ThoughtBubble { get; set;}


        public Person(Level level)
            : base(level)
        {
            // The body is created here but only added to the simulator in StartFlying.
            this.body = BodyFactory.Instance.CreateRectangleBody(5.0f, 5.0f, 0.1f);
            FarseerGames.FarseerPhysics.Collisions.Geom geom = GeomFactory.Instance.CreateRectangleGeom(this.body, 5, 5, 10.0f);
            // With collision turned off, the person's geometry does not collide with anything.
            geom.CollisionEnabled = false;

            this.sentenceColor = Color.Black;

            this.textureRect = new Rectangle();
            this.textureRect.Width = 48;
            this.textureRect.Height = 48;

            this.Reset();
        }

        /// <summary>
        /// Re-initializes the state so the Person can be re-used.
        /// </summary>
        public void Reset()
        {
            // typeIndex is 1 to 3, so the frame X is 144, 192 or 240. For example, typeIndex 2
            // gives 96 + 96 = 192.
            this.typeIndex = Globals.Instance.Random.Next(3) + 1;
            this.textureRect.X = 96 + 48 * this.typeIndex;
            this.textureRect.Y = 192;

            if (Globals.Instance.Random.Next(2) == 0)
            {
                this.CurrentState = State.WalkingLeft;
            }
            else
            {
                this.CurrentState = State.WalkingRight;
            }
            this.CurrentEmotionalState = EmotionalState.Calm;

            // Gives 0, 0.1 or 0.2 pixels per update, so a calm person with speed 0 stands still
            // until it panics.
            this.speed = Globals.Instance.Random.Next(3) / 10.0f;
            // The walk turns around at plus or minus 5 to 12 pixels from the block position.
            this.range = 5 + Globals.Instance.Random.Next(8);

            this.scale = 1.0f;
            // Growth per update while flying: 0 to 4 divided by 200, which is 0 to 0.02.
            this.scaleChange = Globals.Instance.Random.Next(5) / 200.0f;

            this.sentenceColor.A = 220;

            // Drops the reference without calling Finalize. RemoveThoughtBubble is the method that
            // unregisters the collision callback.
            this.thoughtBubble = null;
        }

        /// <summary>
        /// Gets a random thought bubble for the current emotional state.
        /// </summary>
        /// <returns>A random thought bubble.</returns>
        private ThoughtBubble GetRandomThoughtBubble()
        {
            // The level keeps one list per emotional state. The list must not be empty: Next(0)
            // returns 0, and indexing an empty list throws.
            List<ThoughtBubble> bubbles = this.level.ThoughtBubbles[this.CurrentEmotionalState];
            return bubbles[Globals.Instance.Random.Next(bubbles.Count)];
        }

        /// <summary>
        /// Sets up the person so he can say a sentence.
        /// </summary>
        public void Speak()
        {
            // Update measures SPEAKING_DURATION from this time.
            this.speakingStartTime = DateTime.Now;
            this.thoughtBubble = this.GetRandomThoughtBubble();
            // Registers OnThoughtBubbleCollision on the bubble. RemoveThoughtBubble and
            // StartOhNoState unregister it with Finalize.
            this.thoughtBubble.Initialize(level, OnThoughtBubbleCollision);
        }

        /// <summary>
        /// If the other geometry belongs to a Bubble connector of any building, the bubble is
        /// removed quietly. Any other contact pops it, except in OhTehNos. Returning false tells
        /// Farseer not to resolve the contact physically.
        /// </summary>
        private bool OnThoughtBubbleCollision(FarseerGames.FarseerPhysics.Collisions.Geom geometry1, FarseerGames.FarseerPhysics.Collisions.Geom geometry2, FarseerGames.FarseerPhysics.Collisions.ContactList contactList)
        {
            foreach (Building building in this.level.Buildings)
            {
                Connector connector = building.GetGeometryOwner(geometry2);
                if (connector != null)
                {
                    if (connector is Bubble)
                    {
                        this.RemoveThoughtBubble(false);
                        return false;
                    }
                }
            }

            this.RemoveThoughtBubble(this.CurrentEmotionalState != EmotionalState.OhTehNos);
            return false;
        }

        /// <summary>
        /// When pop is true, the reference is kept so the bubble can play its pop. Update clears it
        /// once the bubble's own Update returns false. When pop is false, the bubble disappears at
        /// once.
        /// </summary>
        public void RemoveThoughtBubble(bool pop)
        {
            if (this.thoughtBubble != null)
            {
                this.thoughtBubble.Finalize(level, OnThoughtBubbleCollision);
                if (pop)
                {
                    this.thoughtBubble.Pop(this.level.ScreenOffset);
                }
                else
                {
                    this.thoughtBubble = null;
                }
            }
        }

        /// <summary>
        /// Switches to the fixed first OhTehNos bubble and starts the countdown to an explosion.
        /// This bubble is not given the collision callback.
        /// </summary>
        public void StartOhNoState()
        {
            this.CurrentEmotionalState = EmotionalState.OhTehNos;

            if (this.thoughtBubble != null)
            {
                this.thoughtBubble.Finalize(level, OnThoughtBubbleCollision);
            }
            this.thoughtBubble = this.level.ThoughtBubbles[EmotionalState.OhTehNos][0];
            this.ohTehNosStartTime = DateTime.Now;
            // A random 0 to 5000 ms duration with a floor of 1000. For example, NextDouble 0.1
            // gives 500, which becomes 1000.
            this.ohTehNosDuration = MathHelper.Max(1000.0f, (float)Globals.Instance.Random.NextDouble() * Person.MAX_OH_TEH_NOS_DURATION);
            // A tighter walk. If the offset is already beyond 2, the next move in Update turns the
            // person around.
            this.range = 2.0f;
        }

        /// <summary>
        /// Walking persons are drawn relative to the given block and flipped when heading left.
        /// Flying persons are drawn black at the body's position, with its rotation and the growing
        /// scale.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 blockPosition, bool hasLeftBlock, bool hasTopBlock, bool hasRightBlock)
        {
            switch (this.CurrentState)
            {
                case State.WalkingLeft:
                case State.WalkingRight:
                {
                    spriteBatch.Draw(
                        Globals.Instance.Textures["All"].texture,
                        blockPosition + this.position - this.level.ScreenOffset,
                        this.textureRect,
                        Color.White,
                        0,
                        textureOrigin,
                        1.0f,
                        this.CurrentState == State.WalkingRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally,
                        0.6f);
                    // Only updated while walking, so after takeoff it still holds the block the
                    // person left.
                    this.lastBlockPosition = blockPosition;
                    break;
                }

                case State.Flying:
                {
                    spriteBatch.Draw(
                        Globals.Instance.Textures["All"].texture,
                        this.body.Position - this.level.ScreenOffset,
                        this.textureRect,
                        Color.Black,
                        this.body.Rotation,
                        textureOrigin,
                        this.scale,
                        SpriteEffects.None,
                        0.6f);
                    break;
                }
            }
        }

        public void DrawOnTop(SpriteBatch spriteBatch, Vector2 blockPosition, bool hasLeftBlock, bool hasTopBlock, bool hasRightBlock)
        {
            // The bubble shows while walking, or while flying in OhTehNos, but never during the
            // level's end sequence.
            if (this.thoughtBubble != null && (this.CurrentState != State.Flying || this.CurrentEmotionalState == EmotionalState.OhTehNos) && this.level.CurrentState != Level.State.EndSequence)
            {
                this.thoughtBubble.Draw(spriteBatch, blockPosition + this.position, this.level.ScreenOffset);
            }
        }

        public void DrawParticles()
        {
            if (this.bloodParticleEffect != null)
            {
                Globals.Instance.ParticleRenderer.RenderEffect(this.bloodParticleEffect);
            }
        }

        private float GetCurrentSpeed()
        {
            // Panic and OhTehNos share PANIC_SPEED. Only Calm uses the random speed.
            return (this.CurrentEmotionalState == EmotionalState.Calm) ? this.speed : Person.PANIC_SPEED;
        }

        public override void Update(GameTime gameTime)
        {
            if (this.thoughtBubble != null)
            {
                // The bubble's Update returning false means it has finished, for example after a
                // pop, so the reference is dropped.
                if (!this.thoughtBubble.Update(gameTime))
                {
                    this.thoughtBubble = null;
                }
            }

            switch (this.CurrentState)
            {
                case State.WalkingLeft:
                {
                    // Turns around only after moving, so the offset can overshoot by one step. For
                    // example, with range 5 at speed 0.8, the offset goes from -4.8 to -5.6 and
                    // then reverses.
                    this.position.X -= this.GetCurrentSpeed();
                    if (this.position.X < -this.range)
                    {
                        this.CurrentState = State.WalkingRight;
                    }
                    break;
                }

                case State.WalkingRight:
                {
                    this.position.X += this.GetCurrentSpeed();
                    if (this.position.X > this.range) 
                    {
                        this.CurrentState = State.WalkingLeft;
                    }
                    break;
                }

                case State.Flying:
                {
                    // Grows every update while flying, so the sprite swells as it falls.
                    this.scale += this.scaleChange;

                    if (this.bloodParticleEffect != null)
                    {
                        // Emits at the body's screen position each update, leaving a trail behind
                        // the moving person.
                        this.bloodParticleEffect.Trigger(this.body.Position - this.level.ScreenOffset);
                        this.bloodParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                    }

                    // Once the body falls below twice the screen height, Destroyed is set. Destroy
                    // still has to be called to return the blood effect to the cache.
                    if (this.body.Position.Y > Globals.SCREEN_RESOLUTION_Y + Globals.SCREEN_RESOLUTION_Y)
                    {
                        this.Destroyed = true;
                    }
                    break;
                }
            }

            if (this.CurrentEmotionalState == EmotionalState.OhTehNos)
            {
                if ((DateTime.Now - this.ohTehNosStartTime).TotalMilliseconds >= this.ohTehNosDuration)
                {
                    // Explodes at the walking spot, made from the last block plus the offset, then
                    // drops to Panic so the explosion happens only once.
                    this.level.Explode(null, null, true, this.lastBlockPosition + this.position);
                    this.CurrentEmotionalState = EmotionalState.Panic;
                }
            }
            else
            {
                // The bubble is removed without popping 7000 ms after the last Speak. After an
                // OhTehNos ends, the same check applies to the bubble that remains.
                if (this.thoughtBubble != null && (DateTime.Now - this.speakingStartTime).TotalMilliseconds >= Person.SPEAKING_DURATION)
                {
                    this.RemoveThoughtBubble(false);
                }
            }
            

        }

        public void StartFlying()
        {
            this.RemoveThoughtBubble(false);

            // Starts the body at the walking spot, which is why Draw must have stored
            // lastBlockPosition first.
            this.body.Position = this.lastBlockPosition + this.position;
            // Horizontal force from -200 to 149 and an upward push of 2500.
            this.body.ApplyForce(new Vector2(Globals.Instance.Random.Next(350) - 200, -2500));
            // Next(2) - 0.5 is -0.5 or 0.5, so the torque is 175 in a random direction.
            this.body.ApplyTorque((Globals.Instance.Random.Next(2) - 0.5f) * 350.0f);

            // If the shared cache is empty, this person flies without blood.
            if (Level.BloodParticleEffectCache.Count > 0)
            {
                this.bloodParticleEffect = Level.BloodParticleEffectCache.Dequeue();
            }

            this.level.PhysicsSimulator.Add(this.body);

            this.level.FlyingPersons.Add(this);

            // Picks one of six sounds, Scream1 to Scream6.
            Globals.Instance.PlayFX("Scream" + (Globals.Instance.Random.Next(6) + 1), 0.25f);

            // Moves the source rectangle to the flying frame, 144 pixels to the right. Reset puts
            // X back.
            this.textureRect.X += 144;

            this.CurrentState = State.Flying;
        }

        public void Destroy()
        {
            if (this.bloodParticleEffect != null)
            {
                // Returns the effect to the shared cache and clears the field, so a second call
                // does nothing.
                Level.BloodParticleEffectCache.Enqueue(this.bloodParticleEffect);
                this.bloodParticleEffect = null;
            }
        }

        public void Dispose()
        {
            if (this.thoughtBubble != null)
            {
                this.thoughtBubble.Dispose();
            }
            // Detaches any collision handler from the body's first geometry, the one created in
            // the constructor.
            this.body.Geoms[0].OnCollision = null;
        }
    }
}
