/*
 * Groups the bubbles of one word while they explode, then fades the word out and hands the bubbles
 * back. Each frame, Update passes the time to every bubble until all of them report Destroyed,
 * then switches to Disappearing. In that state both tint alphas drop by 3 per frame. Once the
 * front alpha is 0, bubbles not in the chopper are returned to the level's dinosaur and Destroyed
 * is set.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using DinosaurVocabularySlaughter.Data;
using DinosaurVocabularySlaughter.Input;
using DinosaurVocabularySlaughter.Menus;
using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects
{
    public class ExplodingWord : LevelObject
    {
        private enum State { Exploding, Disappearing }

        private List<Bubble> bubbles;

        private Color frontTintColor;
        private Color backTintColor;

        /// <summary>
        /// Starts as Exploding, the enum's default value, because the constructor never sets it.
        /// </summary>
        private State CurrentState { get; set; }

        public List<Bubble> Bubbles { get { return bubbles; } }

        public bool Destroyed { get; set; }

        public ExplodingWord(Level level, List<Bubble> bubbles) : base(level)
        {
            this.bubbles = bubbles;
            frontTintColor = Color.DarkRed;
            backTintColor = Color.Black;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            foreach (Bubble bubble in bubbles)
                bubble.Draw(spriteBatch);
        }

        public void DrawParticles()
        {
            foreach (Bubble bubble in bubbles)
                bubble.DrawParticles();
        }

        public override void Update(GameTime gameTime)
        {
            if (CurrentState == State.Disappearing)
            {
                if (frontTintColor.A == 0)
                {
                    foreach (Bubble bubble in bubbles)
                        if (!bubble.InChopper)
                            level.Dinosaur.ReturnBubble(bubble);

                    Destroyed = true;
                }
                else
                {
                    // DarkRed starts at full alpha 255, so at 3 per frame the front alpha reaches
                    // 0 after 85 frames.
                    frontTintColor.A = (byte)MathHelper.Max(0f, frontTintColor.A - 3f);
                    backTintColor.A = (byte)MathHelper.Max(0f, backTintColor.A - 3f);
                }
            }
            else
            {
                foreach (Bubble bubble in bubbles)
                    bubble.Update(gameTime);

                // An empty bubble list counts as all destroyed, so such a word goes straight to
                // Disappearing.
                bool allDestroyed = true;
                foreach (Bubble bubble in bubbles)
                {
                    if (bubble.CurrentState != Bubble.State.Destroyed)
                    {
                        allDestroyed = false;
                        break;
                    }
                }

                if (allDestroyed)
                    CurrentState = State.Disappearing;
            }
        }

        public void Dispose()
        {
            foreach (Bubble bubble in bubbles)
                bubble.Dispose();

            // After this the list is null, so Draw, DrawParticles and Update must not be called on
            // this word again.
            bubbles = null;
        }
    }
}
