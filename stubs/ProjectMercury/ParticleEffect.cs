// Stand-in for Project Mercury's ParticleEffect, written from the game's call sites.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using ProjectMercury.Emitters;

namespace ProjectMercury
{
    /// <summary>
    /// A list of emitters triggered and updated together; loaded as content.
    /// </summary>
    public class ParticleEffect : List<Emitter>
    {
        /// <summary>
        /// The first emitter with the name, or null.
        /// </summary>
        public Emitter this[string name]
        {
            get
            {
                foreach (Emitter emitter in this)
                    if (emitter.Name == name)
                        return emitter;
                return null;
            }
        }

        /// <summary>
        /// Loads every emitter's particle texture.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            foreach (Emitter emitter in this)
                emitter.LoadContent(content);
        }

        /// <summary>
        /// Readies every emitter, removing live particles.
        /// </summary>
        public void Initialise()
        {
            foreach (Emitter emitter in this)
                emitter.Initialise();
        }

        /// <summary>
        /// Returns an effect holding copies of the emitters.
        /// </summary>
        public ParticleEffect DeepCopy()
        {
            ParticleEffect copy = new ParticleEffect();
            foreach (Emitter emitter in this)
                copy.Add(emitter.DeepCopy());
            return copy;
        }

        /// <summary>
        /// Triggers every emitter at the position.
        /// </summary>
        public void Trigger(Vector2 position)
        {
            foreach (Emitter emitter in this)
                emitter.Trigger(position);
        }

        /// <summary>
        /// Updates every emitter by the elapsed seconds.
        /// </summary>
        public void Update(float seconds)
        {
            foreach (Emitter emitter in this)
                emitter.Update(seconds);
        }
    }
}
