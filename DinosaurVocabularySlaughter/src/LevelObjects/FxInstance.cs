using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects
{
    /// <summary>
    /// A sound effect waiting to be played by the FxSequencePlayer.
    /// </summary>
    public class FxInstance
    {
        private string fxName;
        private float volume;
        private float delay;

        /// <summary>
        /// Raised when the sound effect is played.
        /// </summary>
        public event NoArgsEvent OnPlay;

        /// <param name="fxName">Name of the sound effect.</param>
        /// <param name="volume">The volume, between 0 and 1.</param>
        /// <param name="delay">Milliseconds to wait before playing.</param>
        public FxInstance(string fxName, float volume, float delay)
        {
            this.fxName = fxName;
            this.volume = volume;
            this.delay = delay;
        }

        /// <summary>
        /// Counts down the delay and plays the sound effect once it has passed.
        /// </summary>
        /// <param name="elapsedMilliseconds">Milliseconds since the last update.</param>
        /// <returns>True when the sound effect has been played.</returns>
        public bool Update(float elapsedMilliseconds)
        {
            // At 16 ms per update, a 1000 ms delay plays on the 63rd update (63 × 16 = 1008). A
            // delay of zero or less plays on the first update.
            delay -= elapsedMilliseconds;

            if (delay > 0)
            {
                return false;
            }

            Globals.Instance.PlayFX(fxName, volume);

            // OnPlay fires after the sound has started.
            if (OnPlay != null)
            {
                OnPlay();
            }

            return true;
        }
    }
}
