using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects.PlayerObjects
{
    /// <summary>
    /// A slot on the dinosaur's back holding the letter bubble it shoots next.
    /// </summary>
    public class LetterSlot : LevelObject
    {
        /// <summary>
        /// The letter slot's state.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// The slot's bubble can be shot.
            /// </summary>
            Enabled,
            /// <summary>
            /// The slot's bubble is flying.
            /// </summary>
            Disabled,
            /// <summary>
            /// The dinosaur shot too fast and has to wait.
            /// </summary>
            CoolingOff
        }

        private Color letterColor;

        /// <summary>
        /// Gets or sets the current state.
        /// </summary>
        public State CurrentState { get; set; }

        /// <summary>
        /// Gets or sets if the slot holds consonants.
        /// </summary>
        public bool Consonant { get; set; }

        /// <summary>
        /// Gets or sets the position, relative to the dinosaur.
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// Gets or sets the bubble in the slot; while it flies, the bubble that was shot.
        /// </summary>
        public Bubble CurrentBubble { get; set; }

        /// <summary>
        /// Gets or sets the bubble that takes the slot once the shot bubble stops flying.
        /// </summary>
        public Bubble NextBubble { get; set; }

        /// <summary>
        /// Constructor for LetterSlot.
        /// </summary>
        /// <param name="level">Current level.</param>
        /// <param name="consonant">True if the slot holds consonants.</param>
        public LetterSlot(Level level, bool consonant)
            : base(level)
        {
            Consonant = consonant;

            // The letter colour tells consonant slots from vowel slots.
            if (consonant)
            {
                letterColor = new Color(179, 104, 16);
            }
            else
            {
                letterColor = new Color(169, 144, 6);
            }
        }

        /// <summary>
        /// Takes the next bubble once the shot bubble has stopped flying.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The slot swaps only when a bubble is queued, it isn't already the current one, and
            // the shot bubble has landed. CurrentBubble must be non-null whenever NextBubble is
            // set.
            if (NextBubble != null && NextBubble != CurrentBubble && CurrentBubble.CurrentState != Bubble.State.Flying)
            {
                CurrentBubble = NextBubble;

                // Only Disabled goes back to Enabled here; this method never ends CoolingOff.
                if (CurrentState == State.Disabled)
                {
                    CurrentState = State.Enabled;
                }
            }
        }

        /// <summary>
        /// Draws the slot's button, its letter and the pointer when it is selected.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to draw this object.</param>
        /// <param name="dinosaurPosition">Dinosaur's position.</param>
        /// <param name="selected">True if this is the selected slot.</param>
        public void Draw(SpriteBatch spriteBatch, Vector2 dinosaurPosition, bool selected)
        {
            // Position is subtracted from the dinosaur's position, so a positive X places the slot
            // to the left of the dinosaur. The screen offset turns level coordinates into screen
            // coordinates.
            Vector2 position = dinosaurPosition - Position - level.ScreenOffset;
            // White is shootable, red is cooling off, and gray is disabled.
            Color buttonColor = CurrentState == State.Enabled ? Color.White : (CurrentState == State.CoolingOff ? new Color(255, 96, 96) : Color.Gray);

            // Layer depths 0.3, 0.2 and 0.1 order the button, pointer and letter. Which one ends
            // up on top depends on the sort mode the caller's SpriteBatch uses.
            spriteBatch.Draw(Globals.Instance.Textures["LetterButton"].texture, position, null, buttonColor, 0,
                Globals.Instance.Textures["LetterButton"].origin, 1, SpriteEffects.None, 0.3f);

            if (selected)
            {
                spriteBatch.Draw(Globals.Instance.Textures["Pointer"].texture, position, null, Color.White, 0,
                    Globals.Instance.Textures["Pointer"].origin, 1, SpriteEffects.None, 0.2f);
            }

            // The letter is hidden while the bubble flies, so the button shows no letter until
            // Update swaps in NextBubble.
            if (CurrentBubble.CurrentState != Bubble.State.Flying)
            {
                string letter = CurrentBubble.Letter.ToString();

                // An origin of half the measured string centres the letter on the button.
                spriteBatch.DrawString(Globals.Instance.Fonts["TahomaBig"], letter, position, letterColor, 0,
                    Globals.Instance.Fonts["TahomaBig"].MeasureString(letter) / 2, 0.65f, SpriteEffects.None, 0.1f);
            }
        }
    }
}
