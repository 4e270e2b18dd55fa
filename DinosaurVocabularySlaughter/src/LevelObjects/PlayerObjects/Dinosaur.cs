#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects;
using DinosaurVocabularySlaughter.Data;
using DinosaurVocabularySlaughter.LevelObjects.BuildingObjects;
#endregion

namespace DinosaurVocabularySlaughter.LevelObjects.PlayerObjects
{
    /// <summary>
    /// Dinosaur class. This is the player controlled dinosaur class.
    /// </summary>
    public class Dinosaur : LevelObject
    {
        /// <summary>
        /// The pointer's rotation change, of the mouse wheel
        /// moves 1 step.
        /// </summary>
        public const float ROTATION_CHANGE = 0.02f;
        /// <summary>
        /// The pointer's rotation change for the bonus round mode, of the mouse wheel
        /// moves 1 step.
        /// </summary>
        public const float BONUS_ROUND_ROTATION_CHANGE = 0.03f;
        /// <summary>
        /// The speed at which a shot bubble will travel.
        /// </summary>
        public const float SHOOTING_FORCE = 550000;
        /// <summary>
        /// Resting position of the front leg.
        /// </summary>
        public const float FRONT_LEG_RESTING_POSITION = 6;
        /// <summary>
        /// Resting position of the back leg.
        /// </summary>
        public const float BACK_LEG_RESTING_POSITION = 16;
        /// <summary>
        /// The amount of the cool off time penalty, for shooting
        /// bubbles too fast.
        /// </summary>
        public const float COOL_OFF_TIME = 5000;
        /// <summary>
        /// Distance between the dinosaur and the building in the easy and tutorial modes.
        /// </summary>
        public const float DINOSAUR_BUILDING_DISTANCE_EASY = 500;
        /// <summary>
        /// Distance between the dinosaur and the building in the normal mode.
        /// </summary>
        public const float DINOSAUR_BUILDING_DISTANCE_NORMAL = 596;
        /// <summary>
        /// Distance between the dinosaur and the building in the hard mode.
        /// </summary>
        public const float DINOSAUR_BUILDING_DISTANCE_HARD = 596;
        /// <summary>
        /// The minimum periods for showing the eyelid graphics.
        /// </summary>
        public const float MIN_EYELID_SHOW_INTERVAL = 12000;
        /// <summary>
        /// The period of showing the eye lid.
        /// </summary>
        public const float EYELID_SHOW_TIME = 4000;
        /// <summary>
        /// The number of bubbles of each type.
        /// </summary>
        public const int BUBBLE_COUNT = 1000;
        /// <summary>
        /// Number of letters.
        /// </summary>
        public const int LETTER_COUNT = 8;
        /// <summary>
        /// Number of letters in the dinosaurs belly.
        /// </summary>
        public const int BELLY_LETTER_COUNT = 3;
        
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public Vector2 Position { get; set; }
        /// <summary>
        /// Gets or sets the shot bubbles.
        /// </summary>
        /// <value>The shot bubbles.</value>
        public List<Bubble> ShotBubbles { get; set; }

        /// <summary>
        /// Gets or sets the letter slots.
        /// </summary>
        /// <value>The letter slots.</value>
        public LetterSlot[] LetterSlots { get; set; }

        /// <summary>
        /// Gets or sets the belly letters.
        /// </summary>
        /// <value>The belly letters.</value>
        public BellyLetter[] BellyLetters { get; set; }

        /// <summary>
        /// Gets or sets the index of the selected.
        /// </summary>
        /// <value>The index of the selected.</value>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// Gets or sets the current state.
        /// </summary>
        /// <value>The current state.</value>
        public State CurrentState { get; set; }

        /// <summary>
        /// Gets the mouth rotation.
        /// </summary>
        /// <value>The mouth rotation.</value>
        public float MouthRotation
        {
            get { return mouthRotation; }
        }

        /// <summary>
        /// Gets the distance the dinosaur is away from the most
        /// forward building based on difficulty.
        /// </summary>
        /// <value>The distance dinosaur to building.</value>
        public float DistanceDinosaurToBuilding
        {
            get 
            {
                // Endless mode ignores difficulty. Normal and Hard currently give the same 596.
                if (level.CurrentGameMode == Level.GameMode.Endless) 
                {
                    return DINOSAUR_BUILDING_DISTANCE_NORMAL;
                }
                else if (level.CurrentState == Level.State.Tutorial) 
                {
                    return DINOSAUR_BUILDING_DISTANCE_EASY;
                }
                else
                {
                    switch (GameData.CurrentPlayer.CurrentDifficulty) 
                    {
                        case DinosaurVocabularySlaughter.Data.Difficulty.Easy:
                            return DINOSAUR_BUILDING_DISTANCE_EASY;
                        case DinosaurVocabularySlaughter.Data.Difficulty.Normal:
                            return DINOSAUR_BUILDING_DISTANCE_NORMAL;
                        case DinosaurVocabularySlaughter.Data.Difficulty.Hard:
                            return DINOSAUR_BUILDING_DISTANCE_HARD;
                    }
                }

                // Fallback for a difficulty not listed above.
                return DINOSAUR_BUILDING_DISTANCE_HARD;
            }
        }

        /// <summary>
        /// Gets the fireball.
        /// </summary>
        /// <value>The fireball.</value>
        public Fireball Fireball
        {
            get { return fireball; }
        }

        /// <summary>
        /// The bubble queue containing consonant bubbles for the current level.
        /// </summary>
        private Queue<Bubble> consonantBubbleCache;
        /// <summary>
        /// The bubble queue containing vowel bubbles for the current level.
        /// </summary>
        private Queue<Bubble> vowelBubbleCache;
        /// <summary>
        /// The dinosaurs fireball.
        /// </summary>
        private Fireball fireball;
        /// <summary>
        /// The ball trajectory that's shown when the player is aiming his shot.
        /// </summary>
        private BallTrajectory ballTrajectory;
        /// <summary>
        /// The position of the dinosaurs mouth.
        /// </summary>
        private Vector2 mouthPosition = new Vector2(200, -130);
        /// <summary>
        /// The rotation of the dinosaurs mouth.
        /// </summary>
        private float mouthRotation = MathHelper.ToRadians(5);
        /// <summary>
        /// The position the letter slots; dependent on rendered dinosaurs position.
        /// </summary>
        private static Vector2[] letterSlotPositions = new Vector2[LETTER_COUNT] {
                                                                    new Vector2(15, 28),
                                                                    new Vector2(-9, 15),
                                                                    new Vector2(-32, -4),
                                                                    new Vector2(-68, 2),
                                                                    new Vector2(-73, 33),
                                                                    new Vector2(-68, 64),
                                                                    new Vector2(-74, 95),
                                                                    new Vector2(-101, 120) };
        /// <summary>
        /// The position of the belly letters; dependent on rendered dinosaurs position.
        /// </summary>
        private static Vector2[] bellyLetterPositions = new Vector2[BELLY_LETTER_COUNT] {
                                                                    new Vector2(-158, 62),
                                                                    new Vector2(-171, 43),
                                                                    new Vector2(-165, 22) };
        /// <summary>
        /// The torso position of the dinosaur.
        /// </summary>
        private Vector2 torsoPosition = new Vector2(-40, -135);
        /// <summary>
        /// The head position of the dinosaur.
        /// </summary>
        private Vector2 headPosition = new Vector2(137, -129);
        /// <summary>
        /// The front leg position (dynamic).
        /// </summary>
        private Vector2 frontLegPosition = new Vector2(-79, FRONT_LEG_RESTING_POSITION);
        /// <summary>
        /// The back leg position (dynamic).
        /// </summary>
        private Vector2 backLegPosition = new Vector2(-97, BACK_LEG_RESTING_POSITION);
        /// <summary>
        /// The front arm rotation (dynamic).
        /// </summary>
        private float frontArmRotation = 0;
        /// <summary>
        /// The back arm rotation (dynamic).
        /// </summary>
        private float backArmRotation = 0;
        /// <summary>
        /// Indicates whether the dinosaurs front leg is down.
        /// </summary>
        private bool frontLegDown;
        /// <summary>
        /// Indicates whether the dinosaurs back leg is down.
        /// </summary>
        private bool backLegDown;
        /// <summary>
        /// Indicates whether the dinosaurs front arm is down.
        /// </summary>
        private bool frontArmDown;
        /// <summary>
        /// Indicates whether the dinosaurs back arm is down.
        /// </summary>
        private bool backArmDown;
        /// <summary>
        /// Indicates whether the dinosaurs head is down.
        /// </summary>
        private bool headDown;
        /// <summary>
        /// The times a bubble has recently been shot.
        /// </summary>
        private List<DateTime> shotTimes;
        /// <summary>
        /// The time the dinosaur has started to cool off after shooting too fast.
        /// </summary>
        private DateTime coolOffStartTime;
        /// <summary>
        /// The time of the last eyelid show for the dinosaur.
        /// </summary>
        private DateTime lastEyelidShowTime;
        /// <summary>
        /// The interval of the next eyelid show.
        /// </summary>
        private float nextEyelidShowInterval;
        /// <summary>
        /// Indicates whether the eyelid is being shown.
        /// </summary>
        private bool showEyelid;
        /// <summary>
        /// The time at which the dinosaurs tickle response started playing.
        /// </summary>
        private DateTime tickleStartTime;
        /// <summary>
        /// The initial mouth rotation, when the dinosaur was tickled.
        /// </summary>
        private float initialMouthRotation;
        /// <summary>
        /// Indicates whether the dinosaur is entering the game for the first time.
        /// </summary>
        private bool enteringLevel;
        /// <summary>
        /// The effect instance used for the fireball launch sound.
        /// </summary>
        private SoundEffectInstance fireballLaunchFxInstance;
        /// <summary>
        /// Initializes a new instance of the <see cref="Dinosaur"/> class.
        /// </summary>
        /// <param name="level">The level.</param>
        public Dinosaur(Level level)
            : base(level)
        {
            // Initialize the dinosaur position (it's actually the position of the dinosaurs foot)
            // and in AddToLevel the position is properly set to account for the foot initial position.
            Position = new Vector2(-200, 620);

            consonantBubbleCache = new Queue<Bubble>(BUBBLE_COUNT);
            vowelBubbleCache = new Queue<Bubble>(BUBBLE_COUNT);

            Bubble bubble;
            string chars;

            // The tutorial uses a fixed letter order. After the slots and the belly take theirs,
            // the consonant slots 1,2,4,5,7 hold v,h,l,r,r, the vowel slots 0,3,6 hold w,a,e, and
            // the belly holds r,a,r.
            if (level.CurrentState == Level.State.Tutorial)
            {
                chars = "vhl";

                for (int i = 0; i < chars.Length; ++i)
                {
                    bubble = new Bubble(level, chars[i]);
                    consonantBubbleCache.Enqueue(bubble);
                }

                chars = "waeaj";

                for (int i = 0; i < chars.Length; ++i)
                {
                    bubble = new Bubble(level, chars[i]);
                    vowelBubbleCache.Enqueue(bubble);
                }

                // fill rest of cache with r's
                for (int i = 0; i < 100; ++i)
                    consonantBubbleCache.Enqueue(new Bubble(level, 'r'));
            }
            else 
            {
                for (int i = 0; i < BUBBLE_COUNT; ++i)
                {
                    bubble = new Bubble(level, Dictionary.Instance.GenerateLetter(true));
                    consonantBubbleCache.Enqueue(bubble);
                }
            }

            // Runs in both modes, so in the tutorial the generated vowels queue up behind the
            // fixed ones.
            for (int i = 0; i < BUBBLE_COUNT; ++i)
            {
                bubble = new Bubble(level, Dictionary.Instance.GenerateLetter(false));
                vowelBubbleCache.Enqueue(bubble);
            }

            LetterSlots = new LetterSlot[LETTER_COUNT];

            for (int i = 0; i < LetterSlots.Length; ++i)
            {
                // Slots 0, 3 and 6 are vowel slots and the rest are consonant slots. The flag must
                // match the cache the bubble is dequeued from, because ShootBubble refills the
                // slot by the same flag.
                LetterSlots[i] = new LetterSlot(level, i % 3 != 0);
                // this position is relative to the torso, so we add torsoPosition to it when it's rendered.
                LetterSlots[i].Position = letterSlotPositions[i];
                LetterSlots[i].CurrentBubble = i % 3 != 0 ? consonantBubbleCache.Dequeue() : vowelBubbleCache.Dequeue();
                LetterSlots[i].CurrentState = LetterSlot.State.Enabled;
            }

            SelectedIndex = 0;

            BellyLetters = new BellyLetter[BELLY_LETTER_COUNT];

            for (int i = 0; i < BellyLetters.Length; ++i)
            {
                // Belly letters 0 and 2 are consonants and 1 is the vowel. ShootBubble relies on
                // this layout when it shifts letters.
                BellyLetters[i] = new BellyLetter(level, i != 1, i);
                // this position is relative to the torso, so we add torsoPosition to it when it's rendered.
                BellyLetters[i].Position = bellyLetterPositions[i];
                BellyLetters[i].Bubble = i != 1 ? consonantBubbleCache.Dequeue() : vowelBubbleCache.Dequeue();
            }

            ShotBubbles = new List<Bubble>();

            fireball = new Fireball(level);

            // Each Dequeue throws once its cache is empty. Bubbles only come back to a cache
            // through ResetBubble.
            ResetPartPositions();

            ballTrajectory = new BallTrajectory(level);

            frontArmDown = true;
            frontLegDown = true;

            shotTimes = new List<DateTime>();

            fireballLaunchFxInstance = GameGlobals.Globals.Instance.CreateFxInstance("FireballLaunch");

            CurrentState = Dinosaur.State.Advancing;
            enteringLevel = true;
        }

        /// <summary>
        /// Resets the dynamic body parts positions.
        /// </summary>
        private void ResetPartPositions()
        {
            frontLegPosition = new Vector2(-79, FRONT_LEG_RESTING_POSITION);
            backLegPosition = new Vector2(-97, BACK_LEG_RESTING_POSITION);
            frontArmRotation = 0;
            backArmRotation = 0;
        }

        /// <summary>
        /// Draws the specified sprite batch.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Every part uses depth 0.5, so whether a part lands in front of or behind another
            // hinges on the batch's sort mode. The draw order here runs back to front: bubbles,
            // back limbs, torso, head, front limbs.
            foreach (Bubble b in ShotBubbles)
            {
                b.Draw(spriteBatch);
            }

            // Draw the back arm
            spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["DinosaurBackArm"].texture,
                Position - new Vector2(-127, 95) - level.ScreenOffset, null, Color.White,
                backArmRotation, new Vector2(0, 0), 1f, SpriteEffects.None, 0.5f);

            // Draw the back leg
            spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["DinosaurBackLeg"].texture,
                Position - backLegPosition - level.ScreenOffset, null, Color.White,
                0, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
            // Draw the torso
            spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["DinosaurTorso"].texture,
                Position + torsoPosition - level.ScreenOffset, null, Color.White,
                0, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);

            // Draw the head
            spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["DinosaurHead" +
                (CurrentState != State.Dying ?
                    ((level.ActivePower == Bubble.Power.FireEater || level.CurrentGameMode == Level.GameMode.BonusRound) ? (CurrentState == State.Tickled ? "Tickled" : "FireEater") : (showEyelid ? "Eyelid" : ""))
                    : "Dead")].texture,
                    Position + headPosition - level.ScreenOffset, null, Color.White,
                    mouthRotation,
                    CurrentState != State.Dying ? new Vector2(20, 46) : new Vector2(50, 46),
                    1f, SpriteEffects.None, 0.5f);

            // Draw the front arm
            spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["DinosaurFrontArm"].texture,
                Position - new Vector2(-107, 85) - level.ScreenOffset, null, Color.White,
                frontArmRotation, new Vector2(0, 0), 1f, SpriteEffects.None, 0.5f);

            // Draw the front leg
            spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["DinosaurFrontLeg"].texture,
                Position - frontLegPosition - level.ScreenOffset, null, Color.White,
                0, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);

            // (40, 135) cancels the starting torsoPosition of (-40, -135), so the slots sit at
            // Position. They still move down with the torso while dying.
            if (level.CurrentState != Level.State.Paused && level.CurrentGameMode != Level.GameMode.BonusRound)
            {
                for (int i = 0; i < LetterSlots.Length; ++i)
                    LetterSlots[i].Draw(spriteBatch, Position + torsoPosition + new Vector2(40, 135), SelectedIndex == i);

                foreach (BellyLetter bl in BellyLetters)
                    bl.Draw(spriteBatch, Position + torsoPosition + new Vector2(40, 135));
            }

            // The aiming arc appears only in the Normal state and never on Hard.
            if (CurrentState == State.Normal && Data.GameData.CurrentPlayer.CurrentDifficulty != Difficulty.Hard &&
                level.CurrentState != Level.State.EndSequence && level.CurrentGameMode != Level.GameMode.BonusRound)
                ballTrajectory.Draw(spriteBatch);
        }

        /// <summary>
        /// Draws the particle effects.
        /// </summary>
        public void DrawParticles()
        {
            fireball.DrawParticles();
        }

        /// <summary>
        /// Goes to next letter in the sequence.
        /// </summary>
        private void GotoNextLetter()
        {
            if (SelectedIndex < LetterSlots.Length - 1)
                ++SelectedIndex;
            else
                SelectedIndex = 0;
        }

        /// <summary>
        /// Selects the next letter in the sequence.
        /// </summary>
        public void SelectNextLetter()
        {
            // Stops when it gets back to the starting index. If no slot is enabled, the selection
            // ends where it began after one full loop.
            int selectedId = SelectedIndex;

            GotoNextLetter();

            while (selectedId != SelectedIndex && LetterSlots[SelectedIndex].CurrentState != LetterSlot.State.Enabled)
                GotoNextLetter();
        }

        /// <summary>
        /// Goes to previous letter in the sequence.
        /// </summary>
        private void GotoPreviousLetter()
        {
            if (SelectedIndex > 0)
                --SelectedIndex;
            else
                SelectedIndex = LetterSlots.Length - 1;
        }

        /// <summary>
        /// Selects the previous letter in the sequence.
        /// </summary>
        public void SelectPreviousLetter()
        {
            int selectedId = SelectedIndex;

            GotoPreviousLetter();

            while (selectedId != SelectedIndex && LetterSlots[SelectedIndex].CurrentState != LetterSlot.State.Enabled)
                GotoPreviousLetter();
        }
        /// <summary>
        /// Changes the pointer's position.
        /// </summary>
        /// <param name="force">The force value which effects the rotation change.</param>
        /// <param name="moveUp">Move up if set to <c>true</c>.</param>
        public void MovePointer(float force, bool moveUp)
        {
            if (moveUp)
            {
                // Screen Y points down, so lowering the rotation aims higher. One wheel step at
                // force 1 turns about 1.15°, or about 1.7° in the bonus round.
                mouthRotation -= force * (level.CurrentGameMode == Level.GameMode.BonusRound ? BONUS_ROUND_ROTATION_CHANGE : ROTATION_CHANGE);

                // The rotation is held within [-75°, 55°].
                if (mouthRotation < -MathHelper.PiOver2 + MathHelper.ToRadians(15))
                    mouthRotation = -MathHelper.PiOver2 + MathHelper.ToRadians(15);
            }
            else
            {
                mouthRotation += force * (level.CurrentGameMode == Level.GameMode.BonusRound ? BONUS_ROUND_ROTATION_CHANGE : ROTATION_CHANGE);

                if (mouthRotation > MathHelper.ToRadians(55))
                    mouthRotation = MathHelper.ToRadians(55);
            }
        }

        /// <summary>
        /// Gets the mouth position.
        /// </summary>
        /// <returns></returns>
        public Vector2 GetMouthPosition()
        {
            // The rotation here is fixed and ignores mouthRotation. (10, 62) turned by 275° is
            // about (62.6, -4.6), which puts the mouth at about Position + (137.4, -125.4), next
            // to the head pivot.
            return Position + mouthPosition -
                Vector2.Transform(new Vector2(10, 62), Matrix.CreateRotationZ(MathHelper.ToRadians(275)));
        }

        /// <summary>
        /// Gets the mouth direction.
        /// </summary>
        /// <returns></returns>
        private Vector2 GetMouthDirection()
        {
            // Points 15° above the head rotation. At the default 5° a shot leaves at -10°; the
            // clamps give -90° (straight up) to 40° downward.
            return new Vector2(
                (float)Math.Cos(mouthRotation - MathHelper.ToRadians(15)),
                (float)Math.Sin(mouthRotation - MathHelper.ToRadians(15)));
        }
        /// <summary>
        /// Shoots the bubble at the selected position.
        /// </summary>
        public void ShootBubble()
        {
            LetterSlot ls = LetterSlots[SelectedIndex];

            // Disabled and cooling-off slots ignore the shot.
            if (ls.CurrentState != LetterSlot.State.Enabled)
                return;

            ls.CurrentState = LetterSlot.State.Disabled;

            Bubble b = ls.CurrentBubble;

            if (ls.Consonant)
            {
                // Consonants move through the belly in a queue: belly 2 moves up to belly 0, and a
                // fresh consonant fills belly 2. Vowels use only belly 1.
                ls.NextBubble = BellyLetters[0].Bubble;
                BellyLetters[0].Bubble = BellyLetters[2].Bubble;
                BellyLetters[2].Bubble = consonantBubbleCache.Dequeue();
            }
            else
            {
                ls.NextBubble = BellyLetters[1].Bubble;
                BellyLetters[1].Bubble = vowelBubbleCache.Dequeue();
            }

            // The body is enabled and placed before AddToLevel, and the force is applied after it.
            b.Body.Enabled = true;
            b.Body.Position = GetMouthPosition();

            b.AddToLevel();
            b.Body.ApplyForce(SHOOTING_FORCE * GetMouthDirection());

            ShotBubbles.Add(b);

            shotTimes.Add(DateTime.Now);

            // From the 7th shot on, only the last 6 times are kept, and the sum of their 5 gaps
            // equals newest minus oldest. For example, a shot every 500 ms spans 2500 ms, which
            // cools off; every 600 ms spans exactly 3000, which does not.
            if (shotTimes.Count == 7)
            {
                shotTimes.RemoveAt(0);

                float time = 0;

                for (int i = 0; i < shotTimes.Count - 1; ++i)
                    time += (float)(shotTimes[i + 1] - shotTimes[i]).TotalMilliseconds;

                if (time < 3000)
                {
                    // Every slot cools off, including ones whose bubble is still flying. Update
                    // later puts each slot back to Disabled or Enabled.
                    foreach (LetterSlot l in LetterSlots)
                        l.CurrentState = LetterSlot.State.CoolingOff;

                    coolOffStartTime = DateTime.Now;
                }
            }

            GameGlobals.Globals.Instance.PlayFX("BubbleSpit" + (GameGlobals.Globals.Instance.Random.Next(2) + 1), 1f);
        }
        /// <summary>
        /// Shoots the fireball.
        /// </summary>
        public void ShootFireball()
        {
            // In the bonus round a flying fireball cannot be replaced. In other modes a new shot
            // restarts it from the mouth.
            if (fireball.CurrentState == Fireball.State.Flying && level.CurrentGameMode == Level.GameMode.BonusRound)
                return;

            fireball.Body.ResetDynamics();
            fireball.Body.Position = GetMouthPosition();
            level.PhysicsSimulator.Add(fireball.Body);
            fireball.Body.ApplyForce(SHOOTING_FORCE * GetMouthDirection());

            fireball.CurrentState = Fireball.State.Flying;

            // Stopping the sound first makes every launch play from the start.
            if (fireballLaunchFxInstance.State == SoundState.Playing)
                fireballLaunchFxInstance.Stop();

            fireballLaunchFxInstance.Play();
        }
        /// <summary>
        /// Updates the level object's state.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            fireball.Update(gameTime);

            if(enteringLevel)
                // move the level towards dinosaur
                level.ScreenOffset = new Vector2(Math.Max(0, level.ScreenOffset.X - 2f),
                    level.ScreenOffset.Y);
            else if (CurrentState != State.Advancing)
            {
                // Level shaking
                level.ScreenOffset = new Vector2(level.ScreenOffset.X, level.ScreenOffset.Y +
                    (level.ScreenOffset.Y == 0 ? 0 :
                        (level.ScreenOffset.Y > 0 ? -0.5f : 0.5f)));
                     
                if (level.Buildings.Count > 0 && level.Buildings[0].PositionX - Position.X != DistanceDinosaurToBuilding)
                {
                    if (level.Buildings[0].PositionX - Position.X > DistanceDinosaurToBuilding)
                        level.ScreenOffset += new Vector2(0.5f, 0);
                    else
                        level.ScreenOffset -= new Vector2(0.5f, 0);
                }
            }

            int i;

            switch (CurrentState)
            {
                #region Normal state
                case State.Normal:

                    for (i = 0; i < ShotBubbles.Count; ++i)
                    {
                        // A bubble that becomes Connected must remove itself from ShotBubbles
                        // during Update. The index steps back so the bubble that shifts into this
                        // place is not skipped. If a connected bubble stays in the list, this loop
                        // never ends.
                        ShotBubbles[i].Update(gameTime);

                        if (ShotBubbles[i].Connected)
                            --i;
                    }

                    if (CurrentState == State.Normal &&
                        Data.GameData.CurrentPlayer != null && Data.GameData.CurrentPlayer.CurrentDifficulty != Difficulty.Hard)
                        ballTrajectory.Update(GetMouthPosition(), SHOOTING_FORCE * GetMouthDirection());

                    #region Legs and arms back in the down position

                    // Legs move in 0.5 steps and arms in 0.015 steps back to rest after walking,
                    // dancing or tickling.
                    if (frontLegPosition.Y != FRONT_LEG_RESTING_POSITION)
                        frontLegPosition.Y += frontLegPosition.Y < FRONT_LEG_RESTING_POSITION ? 0.5f : -0.5f;

                    if (backLegPosition.Y != BACK_LEG_RESTING_POSITION)
                        backLegPosition.Y += backLegPosition.Y < BACK_LEG_RESTING_POSITION ? 0.5f : -0.5f;

                    if (frontArmRotation != 0)
                        frontArmRotation +=
                            frontArmRotation < 0 ? 0.015f : -0.015f;

                    if (backArmRotation != 0)
                        backArmRotation +=
                            backArmRotation < 0 ? 0.015f : -0.015f;

                    #endregion

                    // go through letter slots
                    foreach (LetterSlot ls in LetterSlots)
                    {
                        // if it's cooling off then check the time and reset if needed
                        if (ls.CurrentState == LetterSlot.State.CoolingOff && (DateTime.Now - coolOffStartTime).TotalMilliseconds >= COOL_OFF_TIME)
                        {
                            // A slot whose bubble is still in the air stays Disabled until that
                            // bubble is dealt with.
                            if (ls.CurrentBubble.CurrentState == Bubble.State.Flying)
                                ls.CurrentState = LetterSlot.State.Disabled;
                            else
                                ls.CurrentState = LetterSlot.State.Enabled;
                        }
                    }

                    if (showEyelid)
                    {
                        if ((DateTime.Now - lastEyelidShowTime).TotalMilliseconds >= EYELID_SHOW_TIME)
                            showEyelid = false;
                    }
                    else
                    {
                        // Both fields start at their defaults, so the eyelid shows on the first
                        // Normal update. The interval is counted from when the last show began, so
                        // the eyelid stays shut for 4 s and then open for 8–20 s.
                        if ((DateTime.Now - lastEyelidShowTime).TotalMilliseconds >= nextEyelidShowInterval)
                        {
                            lastEyelidShowTime = DateTime.Now;
                            nextEyelidShowInterval = MIN_EYELID_SHOW_INTERVAL + GameGlobals.Globals.Instance.Random.Next(12000);
                            showEyelid = true;
                        }
                    }

                    break;
                #endregion
                #region Advancing state
                case State.Advancing:
                    // Advancing shakes the view. X jitters by -1..1, except while entering. Y
                    // wanders by -1..1 and is pushed back by 1 once it goes past ±5.
                    level.ScreenOffset += new Vector2(enteringLevel ? 0 : GameGlobals.Globals.Instance.Random.Next(3) - 1,
                        (level.ScreenOffset.Y > 5f ? -1 : (level.ScreenOffset.Y < -5f ? 1 : GameGlobals.Globals.Instance.Random.Next(3) - 1)));

                    // When entering, it stops at building 0. Later it stops at building 1, and
                    // building 0, the one just passed, is removed. This needs at least two
                    // buildings when not entering. The bonus round instead stops at X ≥ 80.
                    if ((level.Buildings.Count > 0 && Math.Abs(level.Buildings[enteringLevel ? 0 : 1].PositionX - Position.X) <= DistanceDinosaurToBuilding) ||
                        (level.CurrentGameMode == Level.GameMode.BonusRound && Position.X >= 80))
                    {
                        CurrentState = Dinosaur.State.Normal;

                        if (level.CurrentState != Level.State.Tutorial && level.CurrentState != Level.State.EndSequence)
                            level.CurrentState = Level.State.Normal;

                        if (!enteringLevel)
                            level.Buildings.RemoveAt(0);
                        else
                            enteringLevel = false;
                    }
                    else
                    {
                        // Position and view move together, so the dinosaur stays put on screen
                        // while the world scrolls.
                        Position = Position + new Vector2(2, 0);
                        level.ScreenOffset += new Vector2(2, 0);

                        // Walk cycle: the front leg moves between 2 and 10 and the back leg
                        // between 12 and 20, in 0.5 steps. Each landing thumps and vibrates the
                        // gamepad. The arms swing ±0.25 rad, about 17 updates per half swing.
                        if (frontLegDown)
                        {
                            if (frontLegPosition.Y < 2)
                                frontLegDown = !frontLegDown;
                            else
                                frontLegPosition.Y -= 0.5f;
                        }
                        else
                        {
                            if (frontLegPosition.Y > 10)
                            {
                                frontLegDown = !frontLegDown;
                                GameGlobals.Globals.Instance.PlayFX("Thump1", 0.5f);
                                level.VibrateGamepad(200, 0.2f, 0);
                            }
                            else
                                frontLegPosition.Y += 0.5f;
                        }

                        if (backLegDown)
                        {
                            if (backLegPosition.Y < 12)
                                backLegDown = !backLegDown;
                            else
                                backLegPosition.Y -= 0.5f;
                        }
                        else
                        {
                            if (backLegPosition.Y > 20)
                            {
                                backLegDown = !backLegDown;
                                GameGlobals.Globals.Instance.PlayFX("Thump1", 0.5f);
                                level.VibrateGamepad(200, 0.2f, 0);
                            }
                            else
                                backLegPosition.Y += 0.5f;
                        }

                        if (frontArmDown)
                        {
                            if (frontArmRotation <= -0.25)
                                frontArmDown = !frontArmDown;
                            else
                                frontArmRotation -= 0.015f;
                        }
                        else
                        {
                            if (frontArmRotation >= 0.25)
                                frontArmDown = !frontArmDown;
                            else
                                frontArmRotation += 0.015f;
                        }

                        if (backArmDown)
                        {
                            if (backArmRotation <= -0.25)
                                backArmDown = !backArmDown;
                            else
                                backArmRotation -= 0.015f;
                        }
                        else
                        {
                            if (backArmRotation >= 0.25)
                                backArmDown = !backArmDown;
                            else
                                backArmRotation += 0.015f;
                        }
                    }

                    // Advancing into a flying chopper crashes it.
                    if(level.Chopper != null && level.Chopper.CurrentState == Chopper.State.Flying)
                        level.Chopper.Crash(true);

                    break;
                #endregion
                #region Dying state
                case State.Dying:
                    // The body sinks 20 pixels at the torso and 19 at the head. The head and arms
                    // turn toward 70° at 0.02 rad per update. Nothing here leaves the Dying state.
                    if (torsoPosition.Y < -115) torsoPosition.Y += 1;
                    if (headPosition.Y < -110) headPosition.Y += 1;

                    if (MathHelper.ToDegrees(mouthRotation) < 70)
                        mouthRotation += ROTATION_CHANGE;

                    if (MathHelper.ToDegrees(frontArmRotation) < 70)
                        frontArmRotation += ROTATION_CHANGE;

                    if (MathHelper.ToDegrees(backArmRotation) < 70)
                        backArmRotation += ROTATION_CHANGE;
                    break;
                #endregion
                #region Dancing state
                case State.Dancing:
                    if (frontLegDown)
                    {
                        if (frontLegPosition.Y < 4)
                            frontLegDown = !frontLegDown;
                        else
                            frontLegPosition.Y -= 0.5f;
                    }
                    else
                    {
                        if (frontLegPosition.Y > 8)
                            frontLegDown = !frontLegDown;
                        else
                            frontLegPosition.Y += 0.5f;
                    }

                    // The front arm is raised to about -0.9 rad and held there. The head nods ±0.4
                    // rad at 0.05 per update, about 16 updates per sweep.
                    if (frontArmRotation >= -0.9)
                        frontArmRotation -= 0.015f;

                    if (headDown)
                    {
                        if (mouthRotation <= -0.4)
                            headDown = !headDown;
                        else
                            mouthRotation -= 0.05f;
                    }
                    else
                    {
                        if (mouthRotation >= 0.4)
                            headDown = !headDown;
                        else
                            mouthRotation += 0.05f;
                    }

                    break;
                #endregion
                #region Tickled state
                case State.Tickled:
                    if (headDown)
                    {
                        // The head wobbles ±0.05 rad around the rotation it had when tickled.
                        if (mouthRotation <= initialMouthRotation - 0.05)
                            headDown = !headDown;
                        else
                            mouthRotation -= 0.01f;
                    }
                    else
                    {
                        if (mouthRotation >= initialMouthRotation + 0.05)
                            headDown = !headDown;
                        else
                            mouthRotation += 0.01f;
                    }

                    if (frontLegDown)
                    {
                        if (frontLegPosition.Y < 4)
                            frontLegDown = !frontLegDown;
                        else
                            frontLegPosition.Y -= 0.4f;
                    }
                    else
                    {
                        if (frontLegPosition.Y > 8)
                        {
                            frontLegDown = !frontLegDown;
                            GameGlobals.Globals.Instance.PlayFX("Thump1", 0.5f);
                            level.VibrateGamepad(200, 0.2f, 0);
                        }
                        else
                            frontLegPosition.Y += 0.4f;
                    }

                    if (backLegDown)
                    {
                        if (backLegPosition.Y < 14)
                            backLegDown = !backLegDown;
                        else
                            backLegPosition.Y -= 0.4f;
                    }
                    else
                    {
                        if (backLegPosition.Y > 18)
                        {
                            backLegDown = !backLegDown;
                            GameGlobals.Globals.Instance.PlayFX("Thump1", 0.5f);
                            level.VibrateGamepad(200, 0.2f, 0);
                        }
                        else
                            backLegPosition.Y += 0.4f;
                    }

                    if (frontArmDown)
                    {
                        if (frontArmRotation <= -0.1)
                            frontArmDown = !frontArmDown;
                        else
                            frontArmRotation -= ROTATION_CHANGE;
                    }
                    else
                    {
                        if (frontArmRotation >= 0.1)
                            frontArmDown = !frontArmDown;
                        else
                            frontArmRotation += ROTATION_CHANGE;
                    }

                    if (backArmDown)
                    {
                        if (backArmRotation <= -0.1)
                            backArmDown = !backArmDown;
                        else
                            backArmRotation -= ROTATION_CHANGE;
                    }
                    else
                    {
                        if (backArmRotation >= 0.1)
                            backArmDown = !backArmDown;
                        else
                            backArmRotation += ROTATION_CHANGE;
                    }

                    // Tickle resets the start time, so repeated tickles keep the dinosaur
                    // giggling.
                    if ((DateTime.Now - tickleStartTime).TotalMilliseconds >= 1500)
                        CurrentState = State.Normal;
                    break;
                #endregion
            }

            foreach (LetterSlot ls in LetterSlots)
                ls.Update(gameTime);

            foreach (BellyLetter bl in BellyLetters)
                bl.Update(gameTime);
        }
        /// <summary>
        /// Returns the bubble to cache.
        /// </summary>
        /// <param name="bubble">The bubble.</param>
        public void ReturnBubble(Bubble bubble)
        {
            foreach (Connector c in bubble.Connections)
            {
                // The neighbour loses its link before the search, so the search cannot walk back
                // through the returned bubble.
                c.Connections.Remove(bubble);

                Bubble b;

                if (c is Bubble)
                {
                    b = (Bubble)c;

                    // Bubbles that are part of a word are left alone. Otherwise, if the
                    // neighbour's whole cluster no longer reaches a building, every bubble in it
                    // goes back to the caches.
                    if (!level.WordBubbles.Contains(b))
                    {
                        List<Bubble> affectedBubbles = new List<Bubble>();
                        bool isAttachedToBuilding = false;
                        level.SearchForBuildingConnection(b, affectedBubbles, ref isAttachedToBuilding);

                        if (!isAttachedToBuilding)
                        {
                            foreach (Bubble ab in affectedBubbles)
                            {
                                ResetBubble(ab);
                            }
                        }
                    }
                }
            }

            ResetBubble(bubble);
        }
        /// <summary>
        /// Resets the loose bubble.
        /// </summary>
        /// <param name="bubble">The bubble.</param>
        private void ResetBubble(Bubble bubble)
        {
            // A bubble must be reset only once; each call enqueues it into a cache again.
            foreach (Building building in level.Buildings)
            {
                if (building.AttachedBubbles.Contains(bubble))
                    building.AttachedBubbles.Remove(bubble);
            }

            if (ShotBubbles.Contains(bubble))
                ShotBubbles.Remove(bubble);

            bubble.Connections.Clear();
            bubble.CurrentState = Bubble.State.Inactive;
            bubble.Body.Enabled = false;
            bubble.Body.IsStatic = false;
            bubble.Reset();
            // Restores the collision filter a fresh bubble starts with: category 1, colliding with
            // categories 1 and 3.
            bubble.Body.Geoms[0].CollisionCategories = FarseerGames.FarseerPhysics.CollisionCategory.Cat1;
            bubble.Body.Geoms[0].CollidesWith = FarseerGames.FarseerPhysics.CollisionCategory.Cat1 |
                                                FarseerGames.FarseerPhysics.CollisionCategory.Cat3;

            // The cache is chosen by the letter, so a bubble may end up in a different cache than
            // the one it came from.
            if (Dictionary.Instance.IsVowel(bubble.Letter))
                vowelBubbleCache.Enqueue(bubble);
            else
                consonantBubbleCache.Enqueue(bubble);

            if (bubble.ExplosionParticleEffect != null)
            {
                // Hands the explosion effect back to the shared cache so another bubble can reuse
                // it.
                Level.ExplosionParticleEffectCache.Enqueue(bubble.ExplosionParticleEffect);
                bubble.ExplosionParticleEffect = null;
            }
        }
        /// <summary>
        /// Tickles the specified dinosaur.
        /// </summary>
        public void Tickle()
        {
            // Stored on every call, so the head wobble centres on the latest rotation. The giggle
            // plays only when the tickle begins.
            initialMouthRotation = mouthRotation;

            if (CurrentState != State.Tickled)
            {
                GameGlobals.Globals.Instance.PlayFX("Giggle" + (GameGlobals.Globals.Instance.Random.Next(3) + 1), 0.95f);
                CurrentState = State.Tickled;
            }

            tickleStartTime = DateTime.Now;
        }
        /// <summary>
        /// Disposes all instances.
        /// </summary>
        public void Dispose()
        {
            foreach (Bubble b in ShotBubbles)
            {
                b.Dispose();
            }
            ShotBubbles = null;

            Bubble bubble;

            while (consonantBubbleCache.Count > 0)
            {
                bubble = consonantBubbleCache.Dequeue();
                bubble.Dispose();
            }
            consonantBubbleCache = null;

            while (vowelBubbleCache.Count > 0)
            {
                bubble = vowelBubbleCache.Dequeue();
                bubble.Dispose();
            }
            vowelBubbleCache = null;

            LetterSlots = null;
            BellyLetters = null;
            fireball = null;
            fireballLaunchFxInstance.Dispose();
        }
        /// <summary>
        /// The dinosaurs state.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Normal state - when the player plays and shoots bubbles.
            /// </summary>
            Normal,
            /// <summary>
            /// The state when the dinosaur is advancing forward.
            /// </summary>
            Advancing,
            /// <summary>
            /// State when the dinosaur is dying.
            /// </summary>
            Dying,
            /// <summary>
            /// State when the dinosaur is dancing in celebrations.
            /// </summary>
            Dancing,
            /// <summary>
            /// State when the dinosaur is tickled.
            /// </summary>
            Tickled
        }
    }
}
