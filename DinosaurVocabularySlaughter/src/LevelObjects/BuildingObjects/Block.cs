/*
 * A building block tracks damage from 4 down to 0 and shows each health value as a frame of the
 * shared "All" texture. As it is damaged it makes its occupant panic or ejects it, turns its
 * window dark, and sometimes takes a smoke effect from the level's shared cache. Reset reuses one
 * preallocated Person and returns the smoke effect to the cache, so blocks can be recycled. The
 * owner passes the world position into Update and the Draw methods each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using GameGlobals;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;

namespace DinosaurVocabularySlaughter.LevelObjects.BuildingObjects
{
    public class Block : LevelObject
    {
        public static Vector2 textureOrigin = new Vector2(48, 48) / 2;
        public static Vector2 backTextureOrigin = new Vector2(46, 46) / 2;
        /// <summary>
        /// These strips give the block depth. Draw uses the taller bottom strip when a block sits
        /// above and the shorter top strip otherwise.
        /// </summary>
        public static Rectangle bottom3dRect = new Rectangle(0, 192, 13, 57);
        public static Rectangle top3dRect = new Rectangle(13, 193, 13, 47);
        public static Rectangle backDarkRect = new Rectangle(26, 192, 46, 46);
        public static Rectangle backLightRect = new Rectangle(72, 192, 46, 46);

        public const float SIDE = 48f;

        private Rectangle sourceRect;
        private Rectangle backRect;
        /// <summary>
        /// The effects run on every assignment, not only on change, so setting 3 or 2 plays the
        /// glass sound each time. Below 4 a calm occupant panics. Below 2 the lights go out, the
        /// occupant is launched and dropped, and on a one-in-three roll a cached smoke effect is
        /// taken if none is held yet.
        /// </summary>
        private int health; public int Health { get { return health; } set
            { health = value;
            if (health < 4)
            {
                if (Person != null && Person.CurrentEmotionalState == Person.EmotionalState.Calm)
                    Person.CurrentEmotionalState = Person.EmotionalState.Panic;
                if (health < 2)
                {
                    LightsOn = false;
                    backRect = backDarkRect;
                    // When the cache is empty nothing is taken. Destroy puts the effect back.
                    if (smokeParticleEffect == null && Level.SmokeParticleEffectCache.Count > 0 && Globals.Instance.Random.Next(3) == 2)
                    {
                        smokeParticleEffect = Level.SmokeParticleEffectCache.Dequeue();
                        (smokeParticleEffect[0] as ConeEmitter).Direction = -MathHelper.PiOver2;
                    }
                    if (Person != null)
                    {
                        Person.StartFlying();
                        Person = null;
                    }
                }
                else
                    Globals.Instance.PlayFX("GlassBreaking", 0.1f);
            }
            // The frames for one block type sit in a row of five 48-pixel cells, one per health
            // level, and building type picks the row. For example, block type 1 at health 3 gives
            // X = 240 + 48 = 288.
            sourceRect.X = blockType * 48 * 5 + (4 - health) * 48;
            sourceRect.Y = buildingType * 48;
            }
        } // 4 to 0
        private int buildingType; public int BuildingType { get { return buildingType; } set { buildingType = value; } } // 0 to 1
        private int blockType; public int BlockType { get { return blockType; } set { blockType = value; } } // 0 to 4

        private bool lightsOn; public bool LightsOn { get { return lightsOn; } set { lightsOn = value; } } // true or false
        private Color tintColor; public Color TintColor { get { return tintColor; } set { tintColor = value; } } // Any color
        private Person person; public Person Person { get { return person; } set { person = value; } } // null or ref

        private Person waitingPerson;

        private ParticleEffect smokeParticleEffect;

        /// <summary>
        /// This Person is allocated once and handed out again by every Reset.
        /// </summary>
        public Block(Level level, int buildingType, int blockType, Color tintColor)
            : base(level)
        {
            waitingPerson = new Person(level);

            // Width and height are set only here, because the Health setter updates just X and Y.
            sourceRect = new Rectangle();
            sourceRect.Width = (int)SIDE;
            sourceRect.Height = (int)SIDE;
            Reset(level, buildingType, blockType, tintColor);
        }

        /// <summary>
        /// Destroy runs first to release the old smoke and occupant. Person is cleared before
        /// Health = 4, and backRect is set afterwards because the setter changes it only below 2.
        /// Lights are on half the time and then a one-in-four roll adds an occupant, so about one
        /// block in eight starts occupied.
        /// </summary>
        public void Reset(Level level, int buildingType, int blockType, Color tintColor)
        {
            Destroy();
            this.Person = null;
            this.BuildingType = buildingType;
            this.BlockType = blockType;
            this.TintColor = tintColor;
            this.LightsOn = Globals.Instance.Random.Next(2) == 1;

            this.Health = 4;
            this.backRect = this.LightsOn ? backLightRect : backDarkRect;
            if (this.LightsOn)
            {
                if (Globals.Instance.Random.Next(4) == 0)
                {
                    waitingPerson.Reset();
                    this.Person = waitingPerson;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, bool hasLeftBlock, bool hasTopBlock, bool hasRightBlock)
        {
            // The occupant is drawn between the back panel and the tinted front.
            spriteBatch.Draw(Globals.Instance.Textures["All"].texture, position - level.ScreenOffset, backRect, Color.White, 0, backTextureOrigin, 1, SpriteEffects.None, 0.6f);
            if (Person != null)
                Person.Draw(spriteBatch, position, hasLeftBlock, hasTopBlock, hasRightBlock);
            spriteBatch.Draw(Globals.Instance.Textures["All"].texture, position - level.ScreenOffset, sourceRect, TintColor, 0, textureOrigin, 1, SpriteEffects.None, 0.5f);
            // Only a block with no right neighbour draws its side. The strip starts 24 pixels
            // right of centre and is raised 4 + 57/2 = 32.5 pixels with a block above, or 47/2 - 1
            // = 22.5 without.
            if (!hasRightBlock)
                spriteBatch.Draw(Globals.Instance.Textures["All"].texture, position + new Vector2(SIDE/2, hasTopBlock ? -4 - bottom3dRect.Height/2f : 1 - top3dRect.Height/2f) - level.ScreenOffset, hasTopBlock ? bottom3dRect : top3dRect, TintColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
        }

        public void DrawOnTop(SpriteBatch spriteBatch, Vector2 position, bool hasLeftBlock, bool hasTopBlock, bool hasRightBlock)
        {
            if (Person != null)
                Person.DrawOnTop(spriteBatch, position, hasLeftBlock, hasTopBlock, hasRightBlock);
        }

        public void DrawParticles()
        {
            if (smokeParticleEffect != null)
                Globals.Instance.ParticleRenderer.RenderEffect(smokeParticleEffect);
            if (Person != null)
                Person.DrawParticles();
        }

        public void Update(GameTime gameTime, Vector2 position)
        {
            if (smokeParticleEffect != null)
            {
                // The emitter fires at the block's screen position every frame for as long as the
                // effect is held.
                smokeParticleEffect.Trigger(position - level.ScreenOffset);
                smokeParticleEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            }

            if (Person != null)
                Person.Update(gameTime);
        }

        /// <summary>
        /// Releases the smoke effect and destroys the occupant, but keeps both Person objects
        /// allocated for Reset.
        /// </summary>
        public void Destroy()
        {
            if (smokeParticleEffect != null)
            {
                Level.SmokeParticleEffectCache.Enqueue(smokeParticleEffect);
                smokeParticleEffect = null;
            }
            if (Person != null)
                Person.Destroy();
        }

        /// <summary>
        /// Unlike Destroy, this also disposes the Person objects and clears their references.
        /// </summary>
        public void Dispose()
        {
            Destroy();
            if (Person != null)
            {
                Person.Dispose();
                Person = null;
            }
            if (waitingPerson != null)
            {
                waitingPerson.Dispose();
                waitingPerson = null;
            }
        }

    }
}
