// Stand-in for Project Mercury's Emitter, written from the game's call sites.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Modifiers;

namespace ProjectMercury.Emitters
{
    /// <summary>
    /// Releases particles from a point in random directions; each moves, lives Term seconds and fades out.
    /// The public settable properties are the emitter's content data.
    /// </summary>
    public class Emitter
    {
        private static readonly Random random = new Random();

        private Particle[] particles = new Particle[0];
        private int activeCount;
        private List<Modifier> modifiers = new List<Modifier>();

        /// <summary>Name used by ParticleEffect's name indexer.</summary>
        public string Name { get; set; }

        /// <summary>Most particles alive at once.</summary>
        public int Budget { get; set; }

        /// <summary>Lifetime of each particle in seconds.</summary>
        public float Term { get; set; }

        /// <summary>Particles released per trigger.</summary>
        public int ReleaseQuantity { get; set; }

        /// <summary>Slowest release speed in pixels per second.</summary>
        public float MinSpeed { get; set; }

        /// <summary>Fastest release speed in pixels per second.</summary>
        public float MaxSpeed { get; set; }

        /// <summary>Constant acceleration in pixels per second squared.</summary>
        public Vector2 Force { get; set; }

        /// <summary>Tint at release; the alpha fades to zero over the term.</summary>
        public Color ReleaseColour { get; set; }

        /// <summary>Particle width in pixels at release.</summary>
        public float StartSize { get; set; }

        /// <summary>Particle width in pixels at the end of its term.</summary>
        public float EndSize { get; set; }

        /// <summary>Content asset name of the particle texture.</summary>
        public string ParticleTextureAssetName { get; set; }

        /// <summary>The particle texture, set by LoadContent.</summary>
        [ContentSerializerIgnore]
        public Texture2D ParticleTexture { get; set; }

        /// <summary>Modifiers applied to every live particle on update.</summary>
        [ContentSerializerIgnore]
        public List<Modifier> Modifiers { get { return modifiers; } }

        /// <summary>Number of live particles.</summary>
        [ContentSerializerIgnore]
        public int ActiveParticlesCount { get { return activeCount; } }

        internal Particle[] Particles { get { return particles; } }

        /// <summary>
        /// Loads the particle texture.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            ParticleTexture = content.Load<Texture2D>(ParticleTextureAssetName);
        }

        /// <summary>
        /// Allocates the particle buffer and removes all live particles.
        /// </summary>
        public void Initialise()
        {
            particles = new Particle[Budget];
            activeCount = 0;
        }

        /// <summary>
        /// Returns a copy with the same settings, texture and modifier copies, and no live particles.
        /// </summary>
        public virtual Emitter DeepCopy()
        {
            Emitter copy = (Emitter)MemberwiseClone();
            copy.modifiers = new List<Modifier>();
            foreach (Modifier modifier in modifiers)
                copy.modifiers.Add(modifier.DeepCopy());
            copy.Initialise();
            return copy;
        }

        /// <summary>
        /// Releases ReleaseQuantity particles at the position, within the budget.
        /// </summary>
        public void Trigger(Vector2 position)
        {
            for (int i = 0; i < ReleaseQuantity && activeCount < particles.Length; i++)
            {
                float angle = NextDirection();
                float speed = MathHelper.Lerp(MinSpeed, MaxSpeed, NextRandom());
                particles[activeCount].Position = position;
                particles[activeCount].Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed;
                particles[activeCount].Age = 0;
                activeCount++;
            }
        }

        /// <summary>
        /// Ages, moves and modifies the live particles, and removes those past their term.
        /// </summary>
        public unsafe void Update(float seconds)
        {
            float ageStep = Term > 0 ? seconds / Term : 1;
            for (int i = activeCount - 1; i >= 0; i--)
            {
                particles[i].Age += ageStep;
                if (particles[i].Age >= 1)
                {
                    particles[i] = particles[--activeCount];
                    continue;
                }
                fixed (Particle* particle = &particles[i])
                {
                    particle->Velocity += Force * seconds;
                    particle->Position += particle->Velocity * seconds;
                    foreach (Modifier modifier in modifiers)
                        modifier.Process(seconds, particle, this);
                }
            }
        }

        /// <summary>
        /// Direction of the next released particle in radians.
        /// </summary>
        protected virtual float NextDirection()
        {
            return NextRandom() * MathHelper.TwoPi;
        }

        /// <summary>
        /// A random number from 0 to 1.
        /// </summary>
        protected static float NextRandom()
        {
            return (float)random.NextDouble();
        }
    }
}
