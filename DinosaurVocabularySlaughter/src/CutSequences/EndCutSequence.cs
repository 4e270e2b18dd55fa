/*
 * Scripts the ending scene as a state machine on top of the base cut sequence. The constructor
 * seeds six objects: two character images with long lifetimes and four text or sound objects. Each
 * Update first lets the base class drop dead objects. The current state then checks the list count
 * or a wall-clock timer, and when its condition holds it adds the next batch of objects and
 * advances. A count of two means only the two long-lived images remain, so every batch added since
 * has died. The level's dinosaur is driven directly for the firing and talking part, and Finished
 * is reached ten seconds after the closing text is added.
 */
using DinosaurVocabularySlaughter.CutSequences;
using DinosaurVocabularySlaughter.Input;
using DinosaurVocabularySlaughter.LevelObjects;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace DinosaurVocabularySlaughter.CutSequences
{
    public class EndCutSequence : CutSequence
    {
        public enum EndSequenceState
        {
            GirlAndMayorTalking,
            GirlWalking,
            GirlTalking,
            DinosaurFiring,
            GirlDying,
            DinosaurTalking,
            TheEnd,
            Finished
        }
        /// <summary>
        /// Level whose dinosaur is moved and made to fire during the scene.
        /// </summary>
        private Level level;
        /// <summary>
        /// Kept as a field because later states flip, move and rename this image after it is
        /// already in the list.
        /// </summary>
        private ImageCutObject girlImageCutObject;
        private TextCutObject endTextCutObject;
        /// <summary>
        /// Wall-clock stamp set on entering DinosaurFiring and TheEnd; these timings use
        /// DateTime.Now, not gameTime.
        /// </summary>
        private DateTime eventStartTime;
        private EndSequenceState currentEndSequenceState;
        public EndSequenceState CurrentEndSequenceState
        {
            get { return currentEndSequenceState; }
            set { currentEndSequenceState = value; }
        }

        public EndCutSequence(GraphicsDeviceManager graphicsDeviceManager, GamepadInputComponent gamepadInputComponent, Level level)
            : base(graphicsDeviceManager, gamepadInputComponent)
        {
            this.level = level;
            // The girl and mayor images get a duration of 100000 so that they outlive every other
            // object; the count-of-two checks below rely on both still being in the list.
            girlImageCutObject = new ImageCutObject(
                "Girl",
                new Vector2(886,666),
                null,
                0,
                100000);
            girlImageCutObject.TintColor = Color.White;
            cutObjects.Add(girlImageCutObject);
            ImageCutObject mayorImageCutObject = new ImageCutObject(
                "Mayor",
                new Vector2(1050, 658),
                null,
                0,
                100000);
            mayorImageCutObject.TintColor = Color.White;
            cutObjects.Add(mayorImageCutObject);
            TextCutObject girlAndMayorTextObject = new TextCutObject(
                new string[] 
                { 
                    "Lil' girl, yu r the winnar of",
                    "     the speling bee contestz.",
                    "            Yu r our onli hope."
                },
                "PeopleSpeak",
                new Vector2(850, 585),
                null,
                0,
                8000
                );
            girlAndMayorTextObject.TintColor = Color.White;
            girlAndMayorTextObject.DrawShade = false;
            girlAndMayorTextObject.VerticalTextSpacing = 18;
            girlAndMayorTextObject.FadeOutSpeed = 20;
            cutObjects.Add(girlAndMayorTextObject);
            cutObjects.Add(new FxCutObject(
                "End1",
                null,
                1000));
            // Starts fully transparent (alpha 0) and depends on FadeInSpeed to appear; it is
            // passed the mayor's line as its third argument.
            TextCutObject girlTalking1 = new TextCutObject(
                new string[] 
                { 
                    "Yes, mister mayor.",
                    "I will do my best",
                    "to end this altercation."
                },
                "PeopleSpeak",
                new Vector2(850, 585),
                girlAndMayorTextObject,
                500,
                5000
                );
            girlTalking1.TintColor = new Color(255, 255, 255, 0);
            girlTalking1.DrawShade = false;
            girlTalking1.VerticalTextSpacing = 18;
            girlTalking1.FadeInSpeed = 20;
            girlTalking1.FadeOutSpeed = 20;
            cutObjects.Add(girlTalking1);
            cutObjects.Add(new FxCutObject(
                "End2",
                girlAndMayorTextObject,
                500));
            CurrentEndSequenceState = EndSequenceState.GirlAndMayorTalking;
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The base CurrentState and this end-sequence state are separate, so a skip press sets
            // Skip but does not change CurrentEndSequenceState.
            switch(CurrentEndSequenceState)
            {
                case EndSequenceState.GirlAndMayorTalking:
                    // The list starts with six objects, so this waits until base.Update has
                    // removed all four text and sound objects.
                    if (cutObjects.Count == 2)
                    {
                        girlImageCutObject.SpriteEffects = SpriteEffects.FlipHorizontally;
                        CurrentEndSequenceState = EndSequenceState.GirlWalking;
                    }
                    break;
                case EndSequenceState.GirlWalking:
                    // Moves 1.5 units left per Update rather than per elapsed time. Going from X
                    // 886 to the 480 stop takes about 271 updates, so the walking speed follows
                    // the frame rate.
                    if (girlImageCutObject.Position.X > 480)
                    {
                        girlImageCutObject.Position = new Vector2(girlImageCutObject.Position.X - 1.5f, girlImageCutObject.Position.Y);
                    }
                    else
                    {
                        TextCutObject girlTalking2 = new TextCutObject(
                            new string[] 
                            { 
                                "Dear mr. Dinosaur, please forgive my people.",
                                "Although they can't spell to save their lives,",
                                "they are good men and women.",
                                "We'll do as best as we can to change."
                            },
                            "PeopleSpeak",
                            new Vector2(420, 575),
                            null,
                            0,
                            10000
                            );
                        girlTalking2.TintColor = Color.White;
                        girlTalking2.DrawShade = false;
                        girlTalking2.VerticalTextSpacing = 18;
                        girlTalking2.FadeInSpeed = 20;
                        girlTalking2.FadeOutSpeed = 20;
                        cutObjects.Add(girlTalking2);
                        cutObjects.Add(new FxCutObject(
                            "End3",
                            null,
                            0));
                        CurrentEndSequenceState = EndSequenceState.GirlTalking;
                    }
                    break;
                case EndSequenceState.GirlTalking:
                    // Called on every Update while the girl's speech lasts, not just once.
                    level.Dinosaur.MovePointer(1, false);
                    // The speech and its sound were just added, which makes four; a count back at
                    // two means both have finished.
                    if (cutObjects.Count == 2)
                    {
                        level.Dinosaur.ShootFireball();
                        // The timer starts here, so the girl's image is renamed 100 ms after the
                        // fireball is shot.
                        eventStartTime = DateTime.Now;
                        CurrentEndSequenceState = EndSequenceState.DinosaurFiring;
                    }
                    break;
                case EndSequenceState.DinosaurFiring:
                    if ((DateTime.Now - eventStartTime).TotalMilliseconds >= 100)
                    {
                        // Only the name changes; the position and flip set during the walk are
                        // kept.
                        girlImageCutObject.Name = "DeadGirl";
                        TextCutObject dinosaurTalking = new TextCutObject(
                            new string[] 
                            { 
                                "It's \"the best we can\",",
                                "not \"as best as we can\"."
                            },
                            "PeopleSpeak",
                            new Vector2(370, 450),
                            null,
                            2000,
                            5000
                            );
                        dinosaurTalking.TintColor = new Color(255, 255, 255, 0);
                        dinosaurTalking.DrawShade = false;
                        dinosaurTalking.VerticalTextSpacing = 18;
                        dinosaurTalking.FadeInSpeed = 20;
                        dinosaurTalking.FadeOutSpeed = 20;
                        cutObjects.Add(dinosaurTalking);
                        cutObjects.Add(new FxCutObject(
                            "End4",
                            null,
                            2500));
                        CurrentEndSequenceState = EndSequenceState.DinosaurTalking;
                    }
                    break;
                case EndSequenceState.DinosaurTalking:
                    // Waits for the dinosaur's line and its sound to end. It then adds a centred
                    // black image and the closing text, which is added after it and so draws on
                    // top.
                    if (cutObjects.Count == 2)
                    {
                        cutObjects.Add(new ImageCutObject(
                            "BlackScreen",
                            new Vector2(Globals.SCREEN_RESOLUTION_X, Globals.SCREEN_RESOLUTION_Y) / 2,
                            null,
                            0,
                            10000)
                            );
                        endTextCutObject = new TextCutObject(
                            new string[]
                            {
                                "And so, the dinosaur destroyed",
                                "   The rest of the city",
                                "    And returned home.",
                                "",
                                "        THE END",
                            },
                            "Intro",
                            new Vector2(190, 110),
                            null,
                            1000,
                            20000
                            );
                        endTextCutObject.TintColor = new Color(128, 128, 128, 0);
                        endTextCutObject.ShadeColor = new Color(255, 255, 255, 0);
                        cutObjects.Add(endTextCutObject);
                        eventStartTime = DateTime.Now;
                        CurrentEndSequenceState = EndSequenceState.TheEnd;
                    }
                    break;
                case EndSequenceState.TheEnd:
                    // Ten seconds of wall-clock time after the closing text was queued, whether or
                    // not those objects are still in the list.
                    if ((DateTime.Now - eventStartTime).TotalMilliseconds >= 10000)
                    {
                        CurrentEndSequenceState = EndSequenceState.Finished;
                    }
                    break;
            }
        }
    }
}
