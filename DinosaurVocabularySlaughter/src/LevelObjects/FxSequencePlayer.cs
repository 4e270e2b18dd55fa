using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DinosaurVocabularySlaughter.LevelObjects
{
    /// <summary>
    /// Plays sound effects after their delays, such as the conga beat of a formed word.
    /// </summary>
    public class FxSequencePlayer
    {
        private List<FxInstance> fxInstances;

        public List<FxInstance> FxInstances
        {
            get { return fxInstances; }
        }

        public FxSequencePlayer()
        {
            fxInstances = new List<FxInstance>();
        }

        /// <summary>
        /// Plays and drops every sound effect whose delay has passed.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Every queued effect counts down by the same elapsed time this frame.
            float elapsedMilliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            for (int i = 0; i < fxInstances.Count; i++)
            {
                if (fxInstances[i].Update(elapsedMilliseconds))
                {
                    // Step back so the item that moves into slot i is not skipped.
                    fxInstances.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
