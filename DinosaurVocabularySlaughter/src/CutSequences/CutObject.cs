/*
 * Times one element of a scripted cut sequence through a fixed state machine and moves it across
 * the screen while it is visible. Update starts the clock on the first call, waits StartDelay
 * milliseconds, raises the tint alpha toward MaxAlpha, holds for Duration milliseconds, lowers the
 * alpha and ends in Dead, which Update never leaves. Objects can be chained through the previous
 * object, so a later one stays Inactive until its predecessor begins fading out. Subclasses supply
 * Draw and read the protected tint, position and start time that Update maintains.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DinosaurVocabularySlaughter.CutSequences
{
    public abstract class CutObject
    {
        /// <summary>
        /// Stages in the order Update walks them; FadingIn is skipped when FadeIn is false and
        /// FadingOut when FadeOut is false.
        /// </summary>
        public enum State
        {
            Inactive,
            Waiting,
            FadingIn,
            Displaying,
            FadingOut,
            Dead
        }

        private State currentState;

        private float startDelay;
        private float duration;
        private float fadeInSpeed;
        private float fadeOutSpeed;

        protected CutObject previousCutObject;

        /// <summary>
        /// Reset on entering Waiting and again on entering Displaying, so StartDelay and Duration
        /// are each measured from the start of their own stage.
        /// </summary>
        protected System.DateTime startTime;

        /// <summary>
        /// Starts fully transparent; the fade stages change only its alpha channel.
        /// </summary>
        protected Color tintColor;

        private bool fadeIn;
        private bool fadeOut;

        protected Vector2 position;
        private Vector2 speed;

        private byte maxAlpha;

        public State CurrentState
        {
            get { return currentState; }
            set { currentState = value; }
        }

        public float StartDelay
        {
            get { return startDelay; }
            set { startDelay = value; }
        }

        public float Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public float FadeInSpeed
        {
            get { return fadeInSpeed; }
            set { fadeInSpeed = value; }
        }

        public float FadeOutSpeed
        {
            get { return fadeOutSpeed; }
            set { fadeOutSpeed = value; }
        }

        public Color TintColor
        {
            get { return tintColor; }
            set { tintColor = value; }
        }

        public bool FadeIn
        {
            get { return fadeIn; }
            set { fadeIn = value; }
        }

        public bool FadeOut
        {
            get { return fadeOut; }
            set { fadeOut = value; }
        }

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Vector2 Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public byte MaxAlpha
        {
            get { return maxAlpha; }
            set { maxAlpha = value; }
        }

        #region  Initialization

        public CutObject(Vector2 position, CutObject previousCutObject, float startDelay, float duration)
        {
            this.previousCutObject = previousCutObject;

            StartDelay = startDelay;
            Duration = duration;

            this.position = position;

            FadeIn = true;
            FadeOut = true;

            FadeInSpeed = 1.5f;
            FadeOutSpeed = 1.5f;

            tintColor = Color.White;
            tintColor.A = 0;

            MaxAlpha = 255;

            CurrentState = State.Inactive;
        }

        #endregion

        public virtual void Update(GameTime gameTime)
        {
            // A chained object does nothing until its predecessor is fading out or dead, so with
            // no start delay the next one begins as the previous one fades away.
            if (previousCutObject != null && previousCutObject.CurrentState != State.Dead && previousCutObject.CurrentState != State.FadingOut)
            {
                return;
            }

            // Inactive falls straight into the switch below as Waiting, so a zero StartDelay can
            // move on to FadingIn in the same call.
            if (CurrentState == State.Inactive)
            {
                startTime = System.DateTime.Now;
                CurrentState = State.Waiting;
            }

            switch (CurrentState)
            {
                case State.Waiting:
                    if ((System.DateTime.Now - startTime).TotalMilliseconds >= StartDelay)
                    {
                        if (FadeIn)
                        {
                            CurrentState = State.FadingIn;
                        }
                        else
                        {
                            startTime = System.DateTime.Now;
                            CurrentState = State.Displaying;
                        }
                    }
                    break;

                case State.FadingIn:
                    // The sum is a float and the byte cast truncates it: with the default speed
                    // 1.5 the alpha goes 0 to 1.5 (1), 2.5 (2), 3.5 (3), one step per update, so
                    // reaching 255 takes 255 updates.
                    tintColor.A = (byte)MathHelper.Min(MaxAlpha, tintColor.A + FadeInSpeed);

                    // Equality works because the Min above clamps the alpha to exactly MaxAlpha.
                    if (tintColor.A == MaxAlpha)
                    {
                        startTime = System.DateTime.Now;
                        CurrentState = State.Displaying;
                    }
                    break;

                case State.Displaying:
                    if ((System.DateTime.Now - startTime).TotalMilliseconds >= Duration)
                    {
                        if (FadeOut)
                        {
                            CurrentState = State.FadingOut;
                        }
                        else
                        {
                            CurrentState = State.Dead;
                        }
                    }
                    break;

                case State.FadingOut:
                    if (tintColor.A > 0)
                    {
                        // Truncation cuts the other way here: from 255 with speed 1.5 the values
                        // are 253.5 (253), 251.5 (251), so alpha drops by 2 per update, and the
                        // last step from 1 gives -0.5, clamped to 0.
                        tintColor.A = (byte)MathHelper.Max(0, tintColor.A - FadeOutSpeed);
                    }

                    if (tintColor.A == 0)
                    {
                        CurrentState = State.Dead;
                    }
                    break;
            }

            if (CurrentState == State.FadingIn || CurrentState == State.Displaying || CurrentState == State.FadingOut)
            {
                // Movement is applied once per update, not scaled by elapsed time, and only while
                // the object is visible.
                position += Speed;
            }
        }

        public virtual void Skip() { }

        public abstract void Draw(SpriteBatch spriteBatch);
    }
}
