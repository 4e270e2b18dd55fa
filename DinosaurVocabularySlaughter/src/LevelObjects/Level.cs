/*
 * Runs one screen of the game. Depending on the state and game mode given to the constructor, that
 * screen is a menu backdrop, the tutorial, a normal level, an endless level, a bonus round or the
 * end sequence. The constructor builds the world objects and subscribes to gamepad events; the
 * host then calls Update and Draw every frame and finally Dispose, which unsubscribes and releases
 * them. Gamepad callbacks turn presses into menu actions or dinosaur actions, and most flows go
 * through the CurrentState setter, which swaps the active menu, the music and the pause
 * bookkeeping. Leaving the screen is only signalled through CurrentNextState. Explosions damage
 * props and blocks by distance, collapse weakened columns and launch bubbles that no longer reach
 * a standing column.
 */
using System;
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
using DinosaurVocabularySlaughter.LevelObjects.PlayerObjects;
using DinosaurVocabularySlaughter.LevelObjects.BuildingObjects;
using DinosaurVocabularySlaughter.LevelObjects;
using DinosaurVocabularySlaughter.LevelObjects.TutorialObjects;
using DinosaurVocabularySlaughter.Menus;
using DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;
using DinosaurVocabularySlaughter.Data;
using GameGlobals;
using DinosaurVocabularySlaughter.Input;
using DinosaurVocabularySlaughter.LevelObjects.BonusObjects;
using DinosaurVocabularySlaughter.CutSequences;

namespace DinosaurVocabularySlaughter.LevelObjects
{
    /// <summary>
    /// The three particle-effect queues are static and live longer than any one Level. Everything
    /// else belongs to the instance and is released in Dispose.
    /// </summary>
    public class Level
    {
        /// <summary>
        /// Created in the constructor from the graphics device and shared by every sprite drawn in
        /// Draw. Dispose disposes it as its last step.
        /// </summary>
        private SpriteBatch spriteBatch;
        /// <summary>
        /// The constructor subscribes OnGamepadStateChange and OnConnectionStateChange to this
        /// component. Dispose must remove both handlers, because the subscriptions keep this Level
        /// reachable and its handlers would go on running.
        /// </summary>
        private GamepadInputComponent gamepadInputComponent;
        private PhysicsSimulator physicsSimulator;

        //Stop Vibration logic
        private DateTime vibrationStart;
        /// <summary>
        /// Rumble length in milliseconds. StopVibration sets it to -1 to mark that no timed rumble
        /// is running, and Update then skips its timeout check.
        /// </summary>
        private float vibrationDuration;
        /// <summary>
        /// While true, VibrateGamepad ignores new requests, so the first rumble keeps its own
        /// motors and duration until StopVibration clears the flag.
        /// </summary>
        private bool isVibrating;

        /// <summary>
        /// Drawn first and again through DrawOnTop, so some of its layers appear in front of the
        /// buildings and flying bubbles.
        /// </summary>
        private Background background;
        /// <summary>
        /// Ordered front to back. Update treats index 0 as the building the dinosaur faces, and
        /// Props are laid out one per entry.
        /// </summary>
        private List<Building> buildings;
        private List<Prop> props;
        /// <summary>
        /// Only created for the Tutorial, Normal and EndSequence states. Menu backdrops leave it
        /// null, so every use outside those states is null-checked.
        /// </summary>
        private Dinosaur dinosaur;

        //Speak the ez logic
        private DateTime lastSpeakTime;
        /// <summary>
        /// Milliseconds between two people speaking. It starts at BONUS_ROUND_INTRO_TIME (3000),
        /// and CheckPeopleSpeaking replaces it with 8000 to 11000 after each speech.
        /// </summary>
        private float speakInterval;

        //Menu logic
        private Dictionary<string, Menu> menus;
        /// <summary>
        /// Menu shown in the menu states, or null in the gameplay states. Draw, Update, MenuClick,
        /// MenuLeft and MenuRight dereference it without a null check whenever a menu state is
        /// active.
        /// </summary>
        private Menu activeMenu;
        public Menu ActiveMenu
        {
            get { return activeMenu; }
            // Show is called on every assignment of a non-null menu, even when the same menu is
            // assigned again, so re-entering a state re-runs the menu's show logic.
            set
            {
                activeMenu = value;
                if (activeMenu != null)
                {
                    activeMenu.Show();
                }
            }
        }

        /// <summary>
        /// Set on every CurrentState assignment. Menu A and B presses within 100 ms of it are
        /// ignored, so a press that has just changed the screen cannot also activate an option on
        /// the new menu.
        /// </summary>
        private DateTime lastChangeStartTime;

        private State currentState;
        public State CurrentState
        {
            get { return currentState; }
            // The switch runs before currentState is overwritten, so each case can still read the
            // state being left; the Normal case uses this to tell a resume from a fresh start.
            // Assigning the current state again repeats its side effects. The menus dictionary
            // must contain every key looked up here.
            set
            {
                switch (value)
                {
                    case State.ShowingStartScreen:
                        ActiveMenu = menus["StartScreen"];
                        break;
                    case State.ShowingMainMenu:
                        ActiveMenu = menus["Main"];
                        // MainTheme is only started when it is not already the active song, so
                        // moving between the main menu and its submenus does not restart the
                        // music.
                        if (MediaPlayer.Queue.ActiveSong == null ||
                            MediaPlayer.Queue.ActiveSong.Name != "MainTheme")
                        {
                            Globals.Instance.PlaySong("MainTheme");
                        }
                        break;
                    case State.ShowingDifficultyMenu:
                        ActiveMenu = menus["Difficulty"];
                        break;
                    case State.ShowingOptionsMenu:
                        // The cast requires the "Options" entry to be an OptionsMenu. Its values
                        // are refreshed from the current player every time the menu opens.
                        ActiveMenu = menus["Options"];
                        ((OptionsMenu)ActiveMenu).SetOptionValues();
                        break;
                    case State.ShowingHighscores:
                        ActiveMenu = menus["Highscores"];
                        break;
                    case State.ShowingCredits:
                        // The first option of the credits menu must be a CreditsMenuOption. It is
                        // reset on each visit, so the credits start from the beginning.
                        ActiveMenu = menus["Credits"];
                        ((CreditsMenuOption)ActiveMenu.Options[0]).Reset();
                        break;
                    case State.Normal:
                        // Gameplay states have no menu; Draw and Update skip ActiveMenu for
                        // Normal.
                        ActiveMenu = null;
                        // Coming back from Paused: the pause length is added to TimePaused, which
                        // pushes the deadline back. Example: paused at 10:00:00.000 and resumed at
                        // 10:00:04.000 adds 4000 ms to TimeToComplete, so TimeLeft is unchanged by
                        // the pause.
                        if (currentState == State.Paused)
                        {
                            //The game was paused
                            Globals.Instance.ResumeSong();

                            if (Chopper != null)
                            {
                                Chopper.OnResume();
                            }

                            TimePaused += (float)((DateTime.Now - PauseStartTime).TotalMilliseconds);

                            // The power clock only needs the same correction while a power is
                            // active, because SetActivePower zeroes powerTimePaused for each new
                            // power.
                            if (ActivePower != Bubble.Power.None)
                            {
                                powerTimePaused += (float)((DateTime.Now - PauseStartTime).TotalMilliseconds);
                            }
                        }
                        else if (MediaPlayer.Queue.ActiveSong != null &&
                            MediaPlayer.Queue.ActiveSong.Name == "MainTheme")
                        {
                            MediaPlayer.Stop();
                        }
                        break;
                    case State.Paused:
                        // Pausing halts the song, informs the chopper if there is one and stops
                        // any rumble, so the pad does not vibrate under the pause menu.
                        ActiveMenu = menus["Pause"];
                        Globals.Instance.PauseSong();

                        if (Chopper != null)
                        {
                            Chopper.OnPause();
                        }

                        StopVibration();
                        
                        // Read back by the Normal case to work out how long the pause lasted.
                        PauseStartTime = DateTime.Now;

                        break;
                    case State.LevelWon:
                        ActiveMenu = menus["LevelWon"];
                        MediaPlayer.Pause();
                        // The random suffixes pick "LevelWon1" to "LevelWon6" and "WinningRoar1"
                        // to "WinningRoar4", since Next(n) + 1 yields 1..n. Both are queued in the
                        // FxSequencePlayer rather than played directly.
                        FxSequencePlayer.FxInstances.Add(new FxInstance("LevelWon" + (Globals.Instance.Random.Next(6) + 1), 0.8f, 1000));
                        FxSequencePlayer.FxInstances.Add(new FxInstance("WinningRoar" + (Globals.Instance.Random.Next(4) + 1), 0.8f, 1000));
                        
                        // Assumes a Dinosaur exists, which holds only in the states that create
                        // one in the constructor.
                        Dinosaur.CurrentState = Dinosaur.State.Dancing;
                        break;
                    case State.LevelLost:
                        ActiveMenu = menus["LevelLost"];
                        MediaPlayer.Pause();

                        // Unlike the win sounds, the losing roar ("LosingRoar1" or "LosingRoar2")
                        // is played at once through Globals.
                        Globals.Instance.PlayFX("LosingRoar" + (Globals.Instance.Random.Next(2) + 1), 0.8f);

                        break;
                    default:
                        break;
                }

                // Stored only after the side effects, as explained above.
                currentState = value;
                lastChangeStartTime = DateTime.Now;
            }
        }
        private NextState currentNextState;
        /// <summary>
        /// Written by menu clicks, the tutorial skip, losing the active player and the end of the
        /// end sequence. In this class it is only read by the tutorial Start check, which uses None
        /// to act on the first press only.
        /// </summary>
        public NextState CurrentNextState
        {
            get { return currentNextState; }
            set
            {
                currentNextState = value;
            }
        }

        //This screen is used on 3 different modes
        private GameMode currentGameMode;
        public GameMode CurrentGameMode
        {
            get { return currentGameMode; }
            set { currentGameMode = value; }
        }

        //The time when the level or music is first started
        private DateTime startTime;
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        //The time after which the level is lost - negative number means infinite
        private float initialTimeToComplete;
        /// <summary>
        /// Deadline in milliseconds after StartTime. Example: initial 150000, 4000 paused and 10000
        /// bonus gives 164000.
        /// </summary>
        public float TimeToComplete
        {
            get { return initialTimeToComplete + TimePaused + BonusTime; }
        }
        /// <summary>
        /// Remaining milliseconds, which goes negative after the deadline. Example: with
        /// TimeToComplete 164000 and 100000 ms since StartTime, TimeLeft is 64000.
        /// </summary>
        public float TimeLeft
        {
            get
            {
                return (float)(TimeToComplete - (DateTime.Now - StartTime).TotalMilliseconds);
            }
        }

        /// <summary>
        /// Extra deadline time, added straight into TimeToComplete. This class only exposes it
        /// through the property.
        /// </summary>
        private float bonusTime;
        public float BonusTime
        {
            get { return bonusTime; }
            set { bonusTime = value; }
        }

        //The active power
        private Bubble.Power activePower;
        public Bubble.Power ActivePower
        {
            get { return activePower; }
            set { activePower = value; }
        }
        /// <summary>
        /// Together with powerDuration and powerTimePaused, this drives the timeout in Update: the
        /// power ends once the time since activation minus the paused time reaches the duration. At
        /// start all three are defaults, so the check immediately keeps ActivePower at None.
        /// </summary>
        private DateTime powerActivationTime;
        private float powerDuration;
        private float powerTimePaused;

        //Pausing game logic
        private DateTime pauseStartTime;
        public DateTime PauseStartTime
        {
            get { return pauseStartTime; }
            set { pauseStartTime = value; }
        }

        /// <summary>
        /// Sum of all pause lengths in milliseconds since StartTime, kept so pauses do not eat into
        /// TimeToComplete.
        /// </summary>
        private float timePaused;
        public float TimePaused
        {
            get { return timePaused; }
            set { timePaused = value; }
        }

        //Level fog
        private Fog fog;

        /// <summary>
        /// Only created in the Tutorial state. The input and update paths dereference it only after
        /// checking that CurrentState is Tutorial.
        /// </summary>
        private Tutorial tutorial;

        //Screenborder
        private ScreenBorder screenBorder;

        //Helicopter
        private Chopper chopper;

        //The end cutsequence
        private EndCutSequence endCutSequence;

        //End message
        private string endMessage;
        public string EndMessage
        {
            get { return endMessage; }
            set { endMessage = value; }
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first Update already runs the music check.
        /// </summary>
        private DateTime lastMusicCheckTime;

        /// <summary>
        /// Words whose explosion is still playing out. Update drops each one once it reports
        /// Destroyed.
        /// </summary>
        private List<ExplodingWord> explodingWords;
        public List<ExplodingWord> ExplodingWords
        {
            get { return explodingWords; }
            set { explodingWords = value; }
        }

        /// <summary>
        /// Bubbles of the word currently being built. Explode concatenates their letters to score
        /// the word and then starts a fresh list.
        /// </summary>
        private List<Bubble> wordBubbles;
        public List<Bubble> WordBubbles
        {
            get { return wordBubbles; }
            set { wordBubbles = value; }
        }

        /// <summary>
        /// Bubbles launched by LaunchBubble. Update removes each one that falls below twice the
        /// screen height and hands it back to the dinosaur unless it is InChopper.
        /// </summary>
        private List<Bubble> flyingFromExplosionBubbles;
        public List<Bubble> FlyingFromExplosionBubbles
        {
            get { return flyingFromExplosionBubbles; }
            set { flyingFromExplosionBubbles = value; }
        }

        /// <summary>
        /// Persons flying through the air. Update removes each one once it reports Destroyed.
        /// </summary>
        private List<Person> flyingPersons;
        public List<Person> FlyingPersons
        {
            get { return flyingPersons; }
            set { flyingPersons = value; }
        }

        //The elements that are used to display data
        private Dictionary<Person.EmotionalState, List<ThoughtBubble>> thoughtBubbles;
        /// <summary>
        /// Points at the shared table from PeopleSentences, not a copy, so changes through this
        /// property affect that table.
        /// </summary>
        public Dictionary<Person.EmotionalState, List<ThoughtBubble>> ThoughtBubbles
        {
            get { return thoughtBubbles; }
            set { thoughtBubbles = value; }
        }
        /// <summary>
        /// Only created in the Normal state. Explode awards points and time only when it exists,
        /// and Update and Draw skip it when it is null.
        /// </summary>
        private LevelInfoManager levelInfoManager;
        public LevelInfoManager LevelInfoManager
        {
            get { return levelInfoManager; }
            set { levelInfoManager = value; }
        }
        /// <summary>
        /// Created fresh by the constructor and updated every unpaused frame. The LevelWon sounds
        /// are queued here.
        /// </summary>
        private FxSequencePlayer fxSequencePlayer;
        public FxSequencePlayer FxSequencePlayer
        {
            get { return fxSequencePlayer; }
            set { fxSequencePlayer = value; }
        }

        //WORLD SPECIFIC DATA
        public Background Background
        {
            get { return background; }
            set { background = value; }
        }
        public List<Building> Buildings
        {
            get { return buildings; }
            set { buildings = value; }
        }
        /// <summary>
        /// Milliseconds between checks in Update for a finished gameplay song.
        /// </summary>
        public const float MUSIC_CHECK_INTERVAL = 5000;
        /// <summary>
        /// Lower bound of the gap between fighter-plane start times. The constructor adds 0 to 1499
        /// ms of random spread on top of it.
        /// </summary>
        public const float MINIMUM_PLANE_SPAWN_INTERVAL = 1500;
        /// <summary>
        /// Length of the bonus-round title overlay. No plane is scheduled before it, and it is also
        /// the first speakInterval.
        /// </summary>
        public const float BONUS_ROUND_INTRO_TIME = 3000;
        public List<Prop> Props
        {
            get { return props; }
            set { props = value; }
        }
        public Dinosaur Dinosaur
        {
            get { return dinosaur; }
            set { dinosaur = value; }
        }
        public PhysicsSimulator PhysicsSimulator
        {
            get { return physicsSimulator; }
        }
        /// <summary>
        /// Gravity of 650 along positive Y pulls bodies down the screen, since screen Y grows
        /// downward. One solver iteration per step and a small allowed penetration are the tuning
        /// used for every Level.
        /// </summary>
        public static PhysicsSimulator CreatePhysicsSimulator()
        {
            return new PhysicsSimulator(new Vector2(0, 650.0f))
            {
                AllowedPenetration = 0.0001f,
                BiasFactor = 0.7f,
                Iterations = 1
            };
        }
        public ScreenBorder ScreenBorder
        {
            get { return screenBorder; }
            set { screenBorder = value; }
        }
        public Fog Fog
        {
            get { return fog; }
            set { fog = value; }
        }
        public Chopper Chopper
        {
            get { return chopper; }
            set { chopper = value; }
        }

        /// <summary>
        /// Only filled for a bonus round in the Normal state, in increasing StartTime order. Draw
        /// and Update rely on that order by stopping at the first Inactive plane.
        /// </summary>
        private List<FighterPlane> fighterPlanes;
        public List<FighterPlane> FighterPlanes
        {
            get { return fighterPlanes; }
            set { fighterPlanes = value; }
        }

        /// <summary>
        /// Created together with FighterPlanes. Nothing in this class adds to it; it is only
        /// updated, pruned when Destroyed, and drawn.
        /// </summary>
        private List<PlaneMissile> planeMissiles;
        public List<PlaneMissile> PlaneMissiles
        {
            get { return planeMissiles; }
            set { planeMissiles = value; }
        }

        //Framework independant level elements
        private Vector2 screenOffset;
        public Vector2 ScreenOffset
        {
            get { return screenOffset; }
            set { screenOffset = value; }
        }

        /// <summary>
        /// The menu states draw and update ActiveMenu. Tutorial, Normal, DinosaurAdvancing and
        /// EndSequence have no menu and run gameplay input instead.
        /// </summary>
        public enum State
        {
            Tutorial,               //No objects can be destroyed
            Normal,                 //Everything is updated normally
            DinosaurAdvancing,      //Dinosaur is advancing to next building
            Paused,                 //Everything is paused
            LevelWon,               //Level has been won
            LevelLost,
            ShowingStartScreen,     //Waiting for a player to join the game
            ShowingMainMenu,        //Waiting for a player to progress from the main menu
            ShowingDifficultyMenu,  //Waiting for the player to chose a difficulty
            ShowingOptionsMenu,     //WAiting for the player to change some options
            ShowingHighscores,      //Waiting for the player to see the highscores
            ShowingCredits,         //Waiting for the player to see the credits
            EndSequence             //Showing the end CutSequence
        }

        //Extra enum to signal Menu Processor how to progress.
        public enum NextState
        {
            /// <summary>
            /// None keeps this screen running. Each other value asks for a start screen, a level,
            /// the main menu or exit.
            /// </summary>
            None,
            StartScreen,
            Level,
            MainMenu,
            ExitGame
        }

        //All gamemodes in use
        public enum GameMode
        {
            /// <summary>
            /// Normal loses on timeout. Endless keeps regenerating buildings and wins on timeout.
            /// BonusRound has no chopper, schedules fighter planes and also wins on timeout.
            /// </summary>
            Normal,
            Endless,
            BonusRound
        }


        #region Framerate Improvement

        //Creating a reference to ParticleEffects took too long. This in combination with garbage garbage 
        //allocation caused the fps to drop. By filling a queue with a few instances we solved this problem
        private static Queue<ParticleEffect> explosionParticleEffectCache;
        /// <summary>
        /// Because these queues are static, the second and later Levels find them already full, and
        /// FillParticleEffectCache returns without loading anything.
        /// </summary>
        public static Queue<ParticleEffect> ExplosionParticleEffectCache
        {
            get { return explosionParticleEffectCache; }
            set { explosionParticleEffectCache = value; }
        }

        private static Queue<ParticleEffect> smokeParticleEffectCache;
        public static Queue<ParticleEffect> SmokeParticleEffectCache
        {
            get { return smokeParticleEffectCache; }
            set { smokeParticleEffectCache = value; }
        }

        private static Queue<ParticleEffect> bloodParticleEffectCache;
        public static Queue<ParticleEffect> BloodParticleEffectCache
        {
            get { return bloodParticleEffectCache; }
            set { bloodParticleEffectCache = value; }
        }

        /// <summary>
        /// Fills up the chache for a specified Particle effect.
        /// </summary>
        /// <param name="particleEffectName">Name of the particle effect as stored as an xnb</param>
        /// <param name="effectQueue">The cache in which the particle effects will be stored</param>
        /// <param name="instanceCount">How many instances should be in the cache</param>
        /// <returns>Returns the newly added particle effects</returns>
        private Queue<ParticleEffect> FillParticleEffectCache(string particleEffectName, Queue<ParticleEffect> effectQueue, int instanceCount)
        {
            // A null queue is created here. A queue already holding exactly instanceCount effects
            // is returned untouched, which skips the slow load below.
            if (effectQueue == null)
            {
                effectQueue = new Queue<ParticleEffect>();
            }
            else if (effectQueue.Count == instanceCount)
            {
                return effectQueue;
            }

            //Load the original ParticleEffect - this takes a long time
            ParticleEffect originalParticleEffect = Globals.Instance.ContentManager.Load<ParticleEffect>(@"ParticleEffects\" + particleEffectName);
            originalParticleEffect.LoadContent(Globals.Instance.ContentManager);
            originalParticleEffect.Initialise();

            //Store the original in the queue
            effectQueue.Enqueue(originalParticleEffect);

            //Create the copies
            ParticleEffect copiedParticleEffect;

            // Count already includes the original just enqueued, so the loop tops the queue up to
            // exactly instanceCount. Example: an empty queue with instanceCount 30 holds 1 after
            // the original, and i runs from 2 to 30, adding 29 copies.
            for (int i = effectQueue.Count + 1; i <= instanceCount; i++)
            {
                copiedParticleEffect = new ParticleEffect();
                // Each copy receives deep copies of the original's emitters, so its particles run
                // independently of the other queued instances.
                copiedParticleEffect.AddRange(originalParticleEffect.DeepCopy());
                copiedParticleEffect.Initialise();

                // Emitter names are copied by index after the deep copy, so each copied emitter
                // carries the same name as its counterpart in the original.
                for (int j = 0; j < copiedParticleEffect.Count; j++)
                {
                    //Set the name of the emitter (again, some problems occur with copying it)
                    copiedParticleEffect[j].Name = originalParticleEffect[j].Name;
                }

                effectQueue.Enqueue(copiedParticleEffect);
            }

            return effectQueue;
        }

        /// <summary>
        /// Fills the block cache for building construction and usage by the animations.
        /// </summary>
        /// <param name="instanceCount">How many blocks to cache</param>
        private void FillBlockCache(int instanceCount)
        {
            // A new queue is built on every call. Each block is constructed with this Level, so
            // unlike the static particle caches this one belongs to the instance.
            blockCache = new Queue<Block>();
            for (int i = 0; i < instanceCount; i++)
            {
                blockCache.Enqueue(new Block(this, 0, 0, Color.White));
            }
        }

        /// <summary>
        /// Queue for Block components. This improves performance when re-generating buildings.
        /// </summary>
        private Queue<Block> blockCache;
        public Queue<Block> BlockCache
        {
            get { return blockCache; }
            set { blockCache = value; }
        }

        /// <summary>
        /// In this function elements that can be created and reset throughout the game get their initial values.
        /// </summary>
        public void InitializeCaches()
        {
            //Cache the reference to MercuryParticles
            ExplosionParticleEffectCache = FillParticleEffectCache("WordExplosion", ExplosionParticleEffectCache, 30);
            // Each result is written back to the static property, which is how the null cache gets
            // created on the first call. The sizes are 30 word explosions, 20 building smokes and
            // 15 blood effects.
            SmokeParticleEffectCache = FillParticleEffectCache("BuildingSmoke", SmokeParticleEffectCache, 20);
            BloodParticleEffectCache = FillParticleEffectCache("Blood", BloodParticleEffectCache, 15);

            // 1000 Block objects are pre-built every time a Level is constructed.
            FillBlockCache(1000);
        }

        #endregion

        /// <summary>
        /// Gets the biggest force of two joystick axis. 
        /// When the force is 0,0 the force 0.75 is returned because the joystick if neither axis is pressed.
        /// </summary>
        /// <param name="tsX">Force of the joystick's X axis</param>
        /// <param name="tsY">Force of the joystick's Y axis</param>
        /// <returns></returns>
        private float GetBiggestForce(float tsX, float tsY)
        {
            // A d-pad press with the stick centred still moves the pointer, at a fixed strength of
            // 0.75.
            if (tsX == 0 && tsY == 0)
            {
                return 0.75f;
            }
            // The larger absolute axis wins, so diagonals are not weaker. Example: (0.3, -0.6)
            // returns 0.6.
            tsX = Math.Abs(tsX);
            tsY = Math.Abs(tsY);
            if (tsX > tsY)
            {
                return tsX;
            }
            else
            {
                return tsY;
            }
        }

        /// <summary>
        /// Called when the state of a gamepad changes
        /// </summary>
        /// <param name="gamePadState">Current state of GamePad</param>
        /// <param name="playerIndex">Player index that changed</param>
        public void OnGamepadStateChange(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged)
        {
            // On the start screen any pad may press Start or A. The edge test compares against
            // whichever pad reported last, and "PressStart" in MenuClick then claims the pressing
            // pad as the player.
            if (CurrentState == State.ShowingStartScreen)
            {
                //Check for a press on Start or A on ANY gamepad
                if (previousGamePadState.HasValue &&
                    ((gamePadState.Buttons.Start == ButtonState.Pressed && previousGamePadState.Value.Buttons.Start == ButtonState.Released) ||
                    (gamePadState.Buttons.A == ButtonState.Pressed && previousGamePadState.Value.Buttons.A == ButtonState.Released)))
                {
                    MenuClick(gamePadState, playerIndex);
                }
                // Recorded for every pad here. Once a player index is set, only that pad's state
                // is stored.
                previousGamePadState = gamePadState;
                return;
            }

            //Check for interaction with the active player's gamepad during gameplay
            if (GameGlobals.Globals.Instance.PlayerIndex != null &&
                playerIndex == GameGlobals.Globals.Instance.PlayerIndex)
            {
                //Variables
                float tsX = gamePadState.ThumbSticks.Left.X;
                // Stick and trigger values are also saved after the switch, so menu navigation and
                // letter switching can detect when a threshold is crossed instead of repeating
                // while the control is held.
                float tsY = gamePadState.ThumbSticks.Left.Y;
                float leftTrigger = gamePadState.Triggers.Left;
                float rightTrigger = gamePadState.Triggers.Right;

                // Edges are detected against previousGamePadState, which on this path only ever
                // holds the active player's pad. The first event after the start screen compares
                // against the last pad recorded there.
                switch (CurrentState)
                {
                    case State.Tutorial:
                    case State.Normal:
                    case State.DinosaurAdvancing:
                        //Check for inputs during gameplay
                        if (previousGamePadState != null)
                        {
                            //Check if the current tutorial has finished.
                            if (CurrentState == State.Tutorial)
                            {
                                // While the tutorial's finished message is showing, all input is
                                // swallowed and no previous state is stored. Update then calls
                                // SkipTutorial.
                                if (tutorial.IsFinished)
                                {
                                    //Still showing tutorial finished message
                                    return;
                                }   
                                else if (gamePadState.Buttons.Start == ButtonState.Pressed
                                    && previousGamePadState.Value.Buttons.Start == ButtonState.Released
                                    && CurrentNextState == NextState.None)
                                {
                                    // Requiring NextState.None lets only the first Start press
                                    // skip. Because SkipTutorial increments CurrentLevel, a second
                                    // skip before the screen changes would jump a level.
                                    SkipTutorial();
                                }
                                else if (gamePadState.Buttons.A == ButtonState.Pressed
                                    && previousGamePadState.Value.Buttons.A == ButtonState.Released
                                    && tutorial.CurrentObject.AllowSkip
                                    && tutorial.CurrentObject.AllowedInputs != TutorialObject.Inputs.ShootBubble)
                                {
                                    // A only advances steps that allow skipping and are not
                                    // waiting for a bubble shot. Those steps are completed by
                                    // shooting instead.
                                    tutorial.Advance();

                                    if (tutorial.IsFinished)
                                    {
                                        // Advancing onto the finished state ends input processing
                                        // for this event, so the press does not also act on the
                                        // gameplay below.
                                        return;
                                    }
                                }
                                else if (tutorial.CurrentObject.AllowedInputs == TutorialObject.Inputs.None)
                                {
                                    //Make it all work without using the if-structures below.
                                    previousGamePadState = gamePadState;
                                    // A step that accepts no input still records the state, so the
                                    // next press is seen as a fresh edge.
                                    return;
                                }
                            }

                            //When the game is not in tutorial mode or the correct inputs are allowed then continue to check for inputs
                            if (CurrentState != State.Tutorial ||
                                (tutorial.CurrentObject.AllowedInputs & TutorialObject.Inputs.PointHead) == TutorialObject.Inputs.PointHead)
                            {
                                //Move pointer
                                if (gamePadState.DPad.Up == ButtonState.Pressed || tsY > 0)
                                {
                                    //Move pointer forward
                                    Dinosaur.MovePointer(GetBiggestForce(tsX, tsY), true);
                                }
                                else if (gamePadState.DPad.Down == ButtonState.Pressed || tsY < 0)
                                {
                                    //Move pointer backward
                                    Dinosaur.MovePointer(GetBiggestForce(tsX, tsY), false);
                                }
                            }

                            //Check buttons
                            if (gamePadState.Buttons.A == ButtonState.Pressed
                                && previousGamePadState.Value.Buttons.A == ButtonState.Released)
                            {
                                // With the FireEater power, or at any time in a bonus round, A
                                // shoots a fireball instead of a bubble. Otherwise bubbles only
                                // fire in Normal or in a tutorial step that allows ShootBubble, so
                                // DinosaurAdvancing ignores A.
                                if (ActivePower == Bubble.Power.FireEater
                                    || CurrentGameMode == GameMode.BonusRound)
                                {
                                    //Shoot fireball
                                    Dinosaur.ShootFireball();
                                }
                                else if (CurrentState == State.Normal
                                    || (CurrentState == State.Tutorial && (tutorial.CurrentObject.AllowedInputs & TutorialObject.Inputs.ShootBubble) == TutorialObject.Inputs.ShootBubble))
                                {
                                    //Shoot action depends on gamedata
                                    Dinosaur.ShootBubble();
                                }
                            }

                            // B always shoots a fireball outside the tutorial. In the tutorial the
                            // step must include the ShootFireball flag; Inputs is tested as a bit
                            // set.
                            if (gamePadState.Buttons.B == ButtonState.Pressed
                                && previousGamePadState.Value.Buttons.B == ButtonState.Released
                                && (CurrentState != State.Tutorial || (tutorial.CurrentObject.AllowedInputs & TutorialObject.Inputs.ShootFireball) == TutorialObject.Inputs.ShootFireball))
                            {
                                //Shoot fireball
                                Dinosaur.ShootFireball();
                            }

                            //Switch letters
                            if (CurrentGameMode != GameMode.BonusRound &&
                                (CurrentState != State.Tutorial || (tutorial.CurrentObject.AllowedInputs & TutorialObject.Inputs.SelectLetter) == TutorialObject.Inputs.SelectLetter))
                            {
                                // Shoulder, d-pad and trigger all count only on the press edge.
                                // For the trigger, that is the frame it first reaches 0.35: a move
                                // from 0.2 to 0.4 fires once, and holding it at 0.9 does not
                                // repeat. Letters cannot be switched in a bonus round.
                                if ((gamePadState.Buttons.LeftShoulder == ButtonState.Pressed
                                    && previousGamePadState.Value.Buttons.LeftShoulder == ButtonState.Released)
                                    || (gamePadState.DPad.Left == ButtonState.Pressed
                                    && previousGamePadState.Value.DPad.Left == ButtonState.Released)
                                    || (leftTrigger >= 0.35f && previousLeftTrigger < 0.35f))
                                {
                                    //Switch to the previous letter.
                                    Dinosaur.SelectPreviousLetter();
                                }

                                // Mirror of the previous-letter check, with the right-hand
                                // controls and the same 0.35 trigger threshold.
                                if ((gamePadState.Buttons.RightShoulder == ButtonState.Pressed
                                    && previousGamePadState.Value.Buttons.RightShoulder == ButtonState.Released)
                                    || (gamePadState.DPad.Right == ButtonState.Pressed
                                    && previousGamePadState.Value.DPad.Right == ButtonState.Released)
                                    || (rightTrigger >= 0.35f && previousRightTrigger < 0.35f))
                                {
                                    //Switch to the next letter.
                                    Dinosaur.SelectNextLetter();
                                }
                            }

                            //Pause
                            if (CurrentState != State.Tutorial && ((gamePadState.Buttons.Back == ButtonState.Pressed && previousGamePadState.Value.Buttons.Back == ButtonState.Released) || (gamePadState.Buttons.Start == ButtonState.Pressed && previousGamePadState.Value.Buttons.Start == ButtonState.Released)))
                            {
                                // Back or Start pauses, except during the tutorial, where Start
                                // means skip instead.
                                CurrentState = State.Paused;
                            }
                        }
                        break;
                    case State.Paused:
                    case State.LevelWon:
                    case State.LevelLost:
                    case State.ShowingMainMenu:
                    case State.ShowingDifficultyMenu:
                    case State.ShowingOptionsMenu:
                    case State.ShowingHighscores:
                    case State.ShowingCredits:
                        //Check for inputs that change the selected menu option
                        if (GameData.CurrentPlayer != null && previousGamePadState != null)
                        {
                            // The stick acts like a button by firing only on the frame it crosses
                            // 0.4. Going from 0.3 to 0.5 selects once; holding at 0.8 does nothing
                            // more. A null CurrentPlayer disables all menu input.
                            if ((gamePadState.DPad.Up == ButtonState.Pressed && previousGamePadState.Value.DPad.Up != ButtonState.Pressed) ||
                                (tsY > 0.4 && previousTsY < 0.4))
                            {
                                ActiveMenu.SelectPreviousOption();
                            }
                            else if ((gamePadState.DPad.Down == ButtonState.Pressed && previousGamePadState.Value.DPad.Down != ButtonState.Pressed) ||
                                     (tsY < -0.4 && previousTsY > -0.4))
                            {
                                ActiveMenu.SelectNextOption();
                            }
                            else if (gamePadState.Buttons.A == ButtonState.Pressed &&
                                     previousGamePadState.Value.Buttons.A == ButtonState.Released &&
                                     (DateTime.Now - lastChangeStartTime).TotalMilliseconds >= 100)
                            {
                                // A and B wait 100 ms after the last state change. The else-if
                                // chain lets only one action happen per event, with up and down
                                // taking priority.
                                MenuClick(gamePadState, playerIndex);
                            }
                            else if (gamePadState.Buttons.B == ButtonState.Pressed &&
                                     previousGamePadState.Value.Buttons.B == ButtonState.Released &&
                                     (DateTime.Now - lastChangeStartTime).TotalMilliseconds >= 100)
                            {
                                MenuBack(gamePadState, playerIndex);
                            }
                            else if ((gamePadState.DPad.Left == ButtonState.Pressed || tsX < 0) &&
                                     (DateTime.Now - lastLeftPressTime).TotalMilliseconds >= 200)
                            {
                                // Left and right repeat while held, once every 200 ms, and any
                                // non-zero stick X counts as held. This lets a volume slider be
                                // swept by holding the control.
                                MenuLeft(gamePadState, playerIndex);
                                lastLeftPressTime = DateTime.Now;
                            }
                            else if ((gamePadState.DPad.Right == ButtonState.Pressed || tsX > 0) &&
                                     (DateTime.Now - lastRightPressTime).TotalMilliseconds >= 200)
                            {
                                MenuRight(gamePadState, playerIndex);
                                lastRightPressTime = DateTime.Now;
                            }
                        }
                        break;
                    // The start screen is handled before the player check, so nothing is left to
                    // do here.
                    case State.ShowingStartScreen: //goes to final if
                    default:
                        break;
                }

                // Only the active player's pad updates the stored edges and analog values. Its
                // index is also what VibrateGamepad and StopVibration target.
                if (GameGlobals.Globals.Instance.PlayerIndex != null &&
                    GameGlobals.Globals.Instance.PlayerIndex.Value == playerIndex)
                {
                    previousGamePadState = gamePadState;
                    previousPlayerIndex = playerIndex;
                    previousTsX = tsX;
                    previousTsY = tsY;
                    previousLeftTrigger = leftTrigger;
                    previousRightTrigger = rightTrigger;
                }
            }
        }

        /// <summary>
        /// Initialised five seconds in the past, so the first left or right press in a menu acts
        /// immediately instead of waiting out the 200 ms repeat delay.
        /// </summary>
        DateTime lastLeftPressTime = DateTime.Now.AddSeconds(-5);
        DateTime lastRightPressTime = DateTime.Now.AddSeconds(-5);
        /// <summary>
        /// Null until the first gamepad event. The gameplay and menu paths check it before
        /// comparing edges.
        /// </summary>
        private GamePadState? previousGamePadState = null;
        private float previousTsX;
        private float previousTsY;
        private float previousLeftTrigger;
        private float previousRightTrigger;
        /// <summary>
        /// Last index that delivered gameplay or menu input. Rumble is sent to this pad.
        /// </summary>
        private PlayerIndex previousPlayerIndex;

        /// <summary>
        /// Called when state of a gamepad changes (when it is unplugged / plugged in)
        /// </summary>
        /// <param name="gamePadState">Current state of GamePad</param>
        /// <param name="playerIndex">Player index that changed</param>
        public void OnGamepadConnectionStateChange(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            //Unplugging the active gamepad in the game automatically pauses the game
            if (((CurrentState == State.Normal || CurrentState == State.DinosaurAdvancing)
                && (GameGlobals.Globals.Instance.PlayerIndex != null) &&
                (GameGlobals.Globals.Instance.PlayerIndex.Value == playerIndex))
                && !gamePadState.IsConnected)
            {
                // Only the active player's pad matters, and only during live play. A disconnect in
                // menus or in the tutorial changes nothing.
                CurrentState = State.Paused;
            }
        }

        #region Menu Logic

        /// <summary>
        /// When a player clicks Start or A while a menu is showing ("PressStart" screen included)
        /// </summary>
        /// <param name="gamePadState"></param>
        /// <param name="playerIndex"></param>
        public void MenuClick(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            // Dispatches on the Tag of the highlighted option. Tags not listed are ignored, and
            // ActiveMenu must not be null.
            switch (ActiveMenu.SelectedOption.Tag)
            {
                case "PressStart":
                    // Claims the pressing pad. From now on, gameplay and menu input is only taken
                    // from this index.
                    GameGlobals.Globals.Instance.PlayerIndex = playerIndex;
                    break;
                case "NewGame":
                    CurrentState = State.ShowingDifficultyMenu;
                    break;
                case "EasyDifficulty":
                    // Each difficulty choice clears the player's progress before storing the
                    // difficulty, so a new game always starts from scratch.
                    GameData.CurrentPlayer.ResetProgress();
                    GameData.CurrentPlayer.CurrentDifficulty = Difficulty.Easy;
                    // Only a request: the level itself is built by whoever reads CurrentNextState.
                    CurrentNextState = NextState.Level;
                    break;
                case "NormalDifficulty":
                    GameData.CurrentPlayer.ResetProgress();
                    GameData.CurrentPlayer.CurrentDifficulty = Difficulty.Normal;
                    CurrentNextState = NextState.Level;
                    break;
                case "HardDifficulty":
                    GameData.CurrentPlayer.ResetProgress();
                    GameData.CurrentPlayer.CurrentDifficulty = Difficulty.Hard;
                    CurrentNextState = NextState.Level;
                    break;
                case "Options":
                    CurrentState = State.ShowingOptionsMenu;
                    break;
                case "GamepadVibration":
                    // Toggles the setting and then redraws the option values, so the menu shows
                    // the new state at once.
                    GameData.CurrentPlayer.GamepadVibration = !GameData.CurrentPlayer.GamepadVibration;

                    ((OptionsMenu)ActiveMenu).SetOptionValues();
                    break;
                case "ContinueGame":
                    CurrentNextState = NextState.Level;
                    break;
                case "ReturnFromPause":
                    CurrentState = State.Normal;
                    break;
                case "NextLevel":
                    // UpdatePlayerData returns false when saving failed. In that case the player
                    // is sent to the start screen with a four-line message that Draw prints there,
                    // instead of continuing to the next level.
                    if (!UpdatePlayerData())
                    {
                        GameGlobals.Globals.Instance.StartScreenMessage = new String[] {
                            "You have been returned to the start screen",
                            "because your chosen storage device",
                            "can't be detected. Please choose a",
                            "storage device to keep game progress." };
                        CurrentNextState = NextState.StartScreen;
                    }
                    else
                    {
                        CurrentNextState = NextState.Level;
                    }

                    break;
                case "RestartLevel":
                    CurrentNextState = NextState.Level;
                    break;
                case "Highscores":
                    CurrentState = State.ShowingHighscores;
                    break;
                case "Credits":
                    CurrentState = State.ShowingCredits;
                    break;
                case "BackToMainMenu":
                    // Data is saved only when leaving the options menu, so volume and vibration
                    // changes are persisted once rather than on every step.
                    if (CurrentState == State.ShowingOptionsMenu)
                    {
                        GameData.Instance.Save();
                    }

                    CurrentState = State.ShowingMainMenu;
                    break;
                case "ReturnMainMenu":
                    // The save result is ignored here, so a failed save still goes to the main
                    // menu.
                    UpdatePlayerData();
                    CurrentNextState = NextState.MainMenu;
                    break;
                case "ExitGame":
                    CurrentNextState = NextState.ExitGame;
                    break;
                case "BuyGame":
                    try
                    {
                        // Showing the marketplace can throw, for example without a signed-in
                        // profile. The fallback message box is itself wrapped, and its failure is
                        // swallowed so the menu keeps working.
                        Guide.ShowMarketplace(playerIndex);
                    }
                    catch
                    {
                        try
                        {
                            Guide.BeginShowMessageBox("Could not show marketplace", "A signed in gamer profile is required. A Live profile may also be required.", new string[] { "Ok" }, 0, MessageBoxIcon.Error, null, null);
                        }
                        catch
                        {
                            //No Signed in gamer, no Live account. Just don't allow the player to see store page.
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when a player clicks B on a menu
        /// </summary>
        public void MenuBack(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            // B returns the submenus to the main menu and resumes from pause. It does nothing on
            // the win and loss menus or the main menu itself.
            switch (CurrentState)
            {
                case State.ShowingDifficultyMenu:
                case State.ShowingOptionsMenu:
                case State.ShowingHighscores:
                case State.ShowingCredits:
                    //Return to Main Menu
                    CurrentState = State.ShowingMainMenu;
                    break;
                case State.Paused:
                    //Return from Pause Menu
                    CurrentState = State.Normal;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when a player clicks Left while a menu is showing
        /// </summary>
        public void MenuLeft(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            // Left lowers the selected volume by 0.1, clamped at 0. Other tags ignore left.
            string tag = ActiveMenu.SelectedOption.Tag;

            switch (tag)
            {
                case "FxVolume":
                    // Example: 0.05 minus 0.1 is clamped to 0. The options menu is refreshed, and
                    // a quiet "MenuChange" sound is played.
                    GameData.CurrentPlayer.FxVolume = MathHelper.Max(0f, GameData.CurrentPlayer.FxVolume - 0.1f);

                    ((OptionsMenu)ActiveMenu).SetOptionValues();

                    Globals.Instance.PlayFX("MenuChange", 0.3f);
                    break;
                case "MusicVolume":
                    GameData.CurrentPlayer.MusicVolume = MathHelper.Max(0f, GameData.CurrentPlayer.MusicVolume - 0.1f);

                    ((OptionsMenu)ActiveMenu).SetOptionValues();

                    Globals.Instance.PlayFX("MenuChange", 0.3f);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Called when a player clicks Right while a menu is showing
        /// </summary>
        public void MenuRight(GamePadState gamePadState, PlayerIndex playerIndex)
        {
            // Right raises the selected volume by 0.1, clamped at 1, and plays the feedback sound
            // louder (0.8) than the left step (0.3).
            string tag = ActiveMenu.SelectedOption.Tag;

            switch (tag)
            {
                case "FxVolume":
                    // Example: 0.95 plus 0.1 is clamped to 1.0.
                    GameData.CurrentPlayer.FxVolume = MathHelper.Min(1f, GameData.CurrentPlayer.FxVolume + 0.1f);

                    ((OptionsMenu)ActiveMenu).SetOptionValues();

                    Globals.Instance.PlayFX("MenuChange", 0.8f);
                    break;
                case "MusicVolume":
                    GameData.CurrentPlayer.MusicVolume = MathHelper.Min(1f, GameData.CurrentPlayer.MusicVolume + 0.1f);

                    ((OptionsMenu)ActiveMenu).SetOptionValues();

                    Globals.Instance.PlayFX("MenuChange", 0.8f);
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <param name="graphicsDeviceManager">Must have graphicsdevice and graphicsprofile set, is used to construct the spritebatch</param>
        /// <param name="gamepadInputComponent">GamepadInputComponent should be initialized</param>
        public Level(GraphicsDeviceManager graphicsDeviceManager, GamepadInputComponent gamepadInputComponent, Dictionary<string, Menu> menus, State currentState)
            : this(graphicsDeviceManager, gamepadInputComponent, menus, currentState, GameMode.BonusRound)
		{ }

        /// <summary>
        /// The four-argument constructor forwards here with GameMode.BonusRound. The order of steps
        /// matters: the menus must be stored before CurrentState is set, the caches must exist
        /// before buildings are generated, and pending points are folded in before the timers
        /// start.
        /// </summary>
        public Level(GraphicsDeviceManager graphicsDeviceManager, GamepadInputComponent gamepadInputComponent, Dictionary<string, Menu> menus, State currentState, GameMode gameMode)
        {
            //Setup gamepad input hooks
            this.spriteBatch = new SpriteBatch(graphicsDeviceManager.GraphicsDevice);
            this.gamepadInputComponent = gamepadInputComponent;
            // These two handlers are removed again in Dispose.
            this.gamepadInputComponent.OnStateChange += new GamepadStateEventHandler(OnGamepadStateChange);
            this.gamepadInputComponent.OnConnectionStateChange += new GamepadConnectionEventHandler(OnGamepadConnectionStateChange);
            
            // The CurrentState setter on the next line looks up menus in this dictionary.
            this.menus = menus;

            // The backing field still holds the enum's first value, Tutorial, so starting in
            // Normal takes the branch that stops MainTheme, not the resume branch.
            CurrentState = currentState;
            CurrentNextState = NextState.None;
            CurrentGameMode = gameMode;

            // Each Level gets its own simulator, which Dispose disposes.
            physicsSimulator = CreatePhysicsSimulator();

            Background = new Background(this);
            Buildings = new List<Building>();
            Fog = new Fog(this);

            //Prepare caches
            InitializeCaches();

            ThoughtBubbles = DictionaryObjects.PeopleSentences.ThoughtBubbles;
            
            lastSpeakTime = DateTime.Now;
            // The first speech comes 3000 ms after construction, and later ones at the 8 to 11
            // second interval.
            speakInterval = BONUS_ROUND_INTRO_TIME;

            //Update level data in case of a continued game
            //Ending a level is translated to points to add and level +1
            //Doing it this way instead of directly changing the gamedata is to prevent player data loss when the player is exited, causing the gamedata to be different from the loaded data.
            if (GameData.CurrentPlayer != null)
            {
                // Points earned by the last won level are stored as PointsToAdd by
                // UpdatePlayerData and only folded into CurrentPoints here, followed by a save.
                GameData.CurrentPlayer.CurrentPoints += GameData.CurrentPlayer.PointsToAdd;
                GameData.CurrentPlayer.PointsToAdd = 0;
                GameData.Instance.Save();
            }

            // The gameplay objects exist only in these three states. Menu backdrops keep the lists
            // null, which is why Draw, Update and Dispose test them.
            if (CurrentState == State.Tutorial
                || CurrentState == State.Normal
                || CurrentState == State.EndSequence)
            {
                Dinosaur = new Dinosaur(this);
                WordBubbles = new List<Bubble>();
                ExplodingWords = new List<ExplodingWord>();
                FlyingFromExplosionBubbles = new List<Bubble>();

                FlyingPersons = new List<Person>();

                ScreenBorder = new ScreenBorder(this);
                
                //Only add helicopter in regular game
                if (CurrentGameMode != GameMode.BonusRound)
                {
                    // Bonus rounds get no chopper, and every chopper use is guarded by a null
                    // check.
                    Chopper = new Chopper(this);
                }

                if (CurrentState == State.Tutorial)
                {
                    tutorial = new Tutorial(this);
                }
                else if (CurrentState == State.EndSequence)
                {
                    // The end sequence receives the same device manager and input component, and
                    // is updated and drawn by this Level.
                    endCutSequence = new EndCutSequence(graphicsDeviceManager, gamepadInputComponent, this);
                }
            }

            //Add buildings based on gamestate and gamemode
            //In the start screen and mainmenu fill as much of the screen as possible
            if (currentState == State.ShowingStartScreen || currentState == State.ShowingMainMenu)
            {
                // Menu backdrops get five random buildings at x = 600, 900, 1200, 1500 and 1800,
                // each with variation 0 to 3 and 10 to 19 floors.
                int floors;
                int variation;
                for (int i = 0; i < 5; i++)
                {
                    variation = Globals.Instance.Random.Next(4);
                    floors = Globals.Instance.Random.Next(10) + 10;
                    Buildings.Add(new Building(this, variation, 600f + (i * 300f), floors));
                }

                // Only X is changed; Y keeps its current value.
                ScreenOffset = new Vector2(640, ScreenOffset.Y);
            }
            else
            {
                // Endless starts with three generated batches appended. Update later keeps
                // generating more. The tutorial is excluded.
                if (CurrentState != State.Tutorial && CurrentGameMode == GameMode.Endless)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Buildings.AddRange(BuildingFactory.GenerateBuildings(this));
                    }
                }
                else if (CurrentGameMode == GameMode.Normal)
                {
                    // Normal mode replaces the list with one generated batch. A bonus round keeps
                    // the empty list and has no buildings.
                    Buildings = BuildingFactory.GenerateBuildings(this);
                }
            }

            //Add the rest of the level components
            if (currentState == State.Normal)
            {
                // Only the Normal state gets a LevelInfoManager, so the tutorial, menus and end
                // sequence award no points and show no level info.
                LevelInfoManager = new LevelInfoManager(this);
            }

            Props = new List<Prop>();
            // One lamp post per building, at x = 300 + 300·i plus 0 to 24, standing at y = 601 and
            // randomly mirrored. An empty building list gives no props.
            for (int i = 0; i < Buildings.Count; i++)
            {
                Props.Add(new Prop(this, "LampPost", new Vector2(300 + (i * 300) + Globals.Instance.Random.Next(25), 601), Globals.Instance.Random.Next(2) == 0 ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0.6f));
            }

            FxSequencePlayer = new FxSequencePlayer();

            ActivePower = Bubble.Power.None;

            // Forces a full collection after the heavy loading above, before the timers start.
            GC.Collect();

            // The deadline counts from here, after all loading, so construction time is not taken
            // from the player.
            StartTime = DateTime.Now;
            if (GameData.CurrentPlayer != null)
            {
                if (CurrentGameMode != GameMode.BonusRound)
                {
                    if (GameData.CurrentPlayer.CurrentDifficulty == Difficulty.Hard)
                    {
                        // Level-scaled deadlines in milliseconds. At level 4: Hard gives 60000 +
                        // 4·5000 = 80000, Normal gives 120000 + 4·7500 = 150000, Easy gives 240000
                        // + 4·15000 = 300000. Without a current player, or in a bonus round
                        // outside Normal, the deadline stays 0.
                        initialTimeToComplete = 60000 + (GameData.CurrentPlayer.CurrentLevel * 5000);
                    }
                    else if (GameData.CurrentPlayer.CurrentDifficulty == Difficulty.Normal)
                    {
                        initialTimeToComplete = 120000 + (GameData.CurrentPlayer.CurrentLevel * 7500);
                    }
                    else
                    {
                        initialTimeToComplete = 240000 + (GameData.CurrentPlayer.CurrentLevel * 15000);
                    }
                }
                else if (CurrentState == State.Normal)
                {
                    // A bonus round lasts 33 seconds.
                    initialTimeToComplete = 33000;

                    PlaneMissiles = new List<PlaneMissile>();
                    FighterPlanes = new List<FighterPlane>();

                    float timeCounter = 0;
                    // Planes are scheduled from 0 until 28000 ms, in steps of 1500 to 2999 ms.
                    // Only times after the 3000 ms intro become planes. Example: 0, 2200 and 3900
                    // give a first plane at 3900. Because start times only grow, the list ends up
                    // sorted.
                    while (timeCounter < initialTimeToComplete - 5000)
                    {
                        if (timeCounter > BONUS_ROUND_INTRO_TIME)
                        {
                            FighterPlanes.Add(new FighterPlane(this, timeCounter));
                        }

                        timeCounter += MINIMUM_PLANE_SPAWN_INTERVAL + Globals.Instance.Random.Next(1500);
                    }
                }
            }
        }

        /// <param name="activePower">The power to set active</param>
        /// <param name="powerDuration">How long the power should be active</param>
        public void SetActivePower(Bubble.Power activePower, float powerDuration)
        {
            // A new power replaces any active one and restarts the timer, with pause credit reset
            // to zero.
            ActivePower = activePower;
            powerTimePaused = 0;
            powerActivationTime = DateTime.Now;
            this.powerDuration = powerDuration;

            // The OhTehNos power sets every person in the first five buildings (or fewer, if there
            // are fewer) into their oh-no state.
            if (activePower == Bubble.Power.OhTehNos)
            {
                //Let the first 5 buildings panic
                for (int i = 0; i < 5 && i < Buildings.Count; i++)
                {
                    foreach (Column column in Buildings[i].Columns)
                    {
                        foreach (Block block in column.Blocks)
                        {
                            if (block.Person != null)
                            {
                                block.Person.StartOhNoState();
                            }
                        }
                    }
                }        
            }
        }

        /// <summary>
        /// The overloads default to scale 1 and y = 150.
        /// </summary>
        private void DrawText(SpriteBatch spriteBatch, String text)
        {
            DrawText(spriteBatch, text, 1);
        }

        private void DrawText(SpriteBatch spriteBatch, String text, float scale)
        {
            DrawText(spriteBatch, text, scale, 150);
        }

        private void DrawText(SpriteBatch spriteBatch, String text, float scale, float positionY)
        {
            Vector2 position;
            // The text is centred on x = 640 using its scaled width. Example: a 400-pixel string
            // at scale 0.65 is 260 wide, so it starts at x = 510.
            Vector2 measurement = Globals.Instance.Fonts["LevelInfo"].MeasureString(text) * scale;
            position = new Vector2(640 - measurement.X / 2, positionY);

            Globals.Instance.DrawShadedString(spriteBatch, Globals.Instance.Fonts["LevelInfo"], text, position, Color.DarkRed, Color.Black, 0, Vector2.Zero, scale, SpriteEffects.None, 1, 3f);
        }

        public void Draw()
        {
            // Deferred sorting draws in call order, so everything below is layered back to front
            // in the order written.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            background.Draw(spriteBatch);

            foreach (Prop prop in Props)
            {
                prop.Draw(spriteBatch);
            }

            foreach (Building building in Buildings)
            {
                building.Draw(spriteBatch);
            }

            // Flying bubbles are drawn before the background's top layer and the building
            // overlays, so those can cover them.
            if (FlyingFromExplosionBubbles != null)
            {
                foreach (Bubble bubble in FlyingFromExplosionBubbles)
                {
                    bubble.Draw(spriteBatch);
                }
            }
            
            background.DrawOnTop(spriteBatch);

            foreach (Building building in Buildings)
            {
                building.DrawOnTop(spriteBatch);
            }

            Fog.Draw(spriteBatch);
            // The debug text from Globals is drawn at (20, 20) on every screen.
            spriteBatch.DrawString(Globals.Instance.Fonts["Tahoma"], Globals.Instance.DebugString, new Vector2(20, 20), Color.White);

            if (Dinosaur != null)
            {
                Dinosaur.Draw(spriteBatch);
            }

            if (Chopper != null)
            {
                Chopper.Draw(spriteBatch);
            }

            if (ExplodingWords != null)
            {
                foreach (ExplodingWord explodingWord in ExplodingWords)
                {
                    explodingWord.Draw(spriteBatch);
                }
            }

            if (FlyingPersons != null)
            {
                foreach (Person flyingPerson in FlyingPersons)
                {
                    flyingPerson.Draw(spriteBatch, Vector2.Zero, false, false, false);
                }
            }

            // A won bonus round shows the rating text from Update. Other modes show a fixed win
            // line. A loss shows EndMessage when it is set, else a default.
            if (CurrentState == State.LevelWon)
            {
                if (CurrentGameMode == GameMode.BonusRound)
                {
                    DrawText(spriteBatch, EndMessage, 0.65f);
                }
                else
                {
                    DrawText(spriteBatch, "You win!");
                }
            }
            else if (CurrentState == State.LevelLost)
            {
                DrawText(spriteBatch, EndMessage == null ? "You lose." : EndMessage, 0.65f);
            }
            else if (CurrentState == State.ShowingMainMenu)
            {
                // The trial notice is only shown on the main menu.
                if (Guide.IsTrialMode)
                {
                    //Show message about trial mode
                    Globals.Instance.DrawShadedString(spriteBatch, Globals.Instance.Fonts["LevelInfo"], "Trial mode - progress won't be saved.",
                        new Vector2(200, 260), Color.DarkRed, Color.Black, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1, 3);
                }
            }

            if (LevelInfoManager != null)
            {
                LevelInfoManager.Draw(spriteBatch);
            }

            // Menus are drawn only in menu states, after the world, so they sit on top of it.
            if (CurrentState != State.Tutorial && CurrentState != State.Normal &&
                CurrentState != State.DinosaurAdvancing && CurrentState != State.EndSequence)
            {
                ActiveMenu.Draw(spriteBatch);
            }

            //Draw title and additional menu text
            if (CurrentState == State.ShowingStartScreen ||
                CurrentState == State.ShowingMainMenu ||
                CurrentState == State.ShowingDifficultyMenu ||
                CurrentState == State.ShowingOptionsMenu)
            {
                spriteBatch.Draw(Globals.Instance.Textures["Title"].texture, new Vector2(0, 60), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

                //Message when something goes wrong
                if (CurrentState == State.ShowingStartScreen &&
                    GameGlobals.Globals.Instance.StartScreenMessage != null)
                {
                    // Each message line is drawn 40 pixels below the previous one, starting at y =
                    // 290.
                    for (int index = 0; index < GameGlobals.Globals.Instance.StartScreenMessage.Length; index++)
                    {
                        Globals.Instance.DrawShadedString(spriteBatch, Globals.Instance.Fonts["LevelInfo"], GameGlobals.Globals.Instance.StartScreenMessage[index],
                            new Vector2(200, 290 + (index * 40)), Color.DarkRed, Color.Black, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 1, 3);
                    }
                }
            }

            if (tutorial != null)
            {
                tutorial.Draw(spriteBatch);
            }

            // Shown during the first 3000 ms of a bonus round, which is also the window in which
            // no planes are scheduled.
            if (CurrentState == State.Normal && CurrentGameMode == GameMode.BonusRound &&
                (DateTime.Now - StartTime).TotalMilliseconds < BONUS_ROUND_INTRO_TIME)
            {
                DrawText(spriteBatch, "Bonus Round");
                DrawText(spriteBatch, "Destroy the fighter planes!", 0.8f, 250);
            }

            if (FighterPlanes != null)
            {
                // Stops at the first Inactive plane. Since the list is sorted by start time, every
                // later plane is also waiting.
                foreach (FighterPlane fighterPlane in FighterPlanes)
                {
                    if (fighterPlane.CurrentState == FighterPlane.State.Inactive)
                    {
                        break;
                    }

                    fighterPlane.Draw(spriteBatch);
                }
            }

            if (PlaneMissiles != null)
            {
                foreach (PlaneMissile planeMissile in PlaneMissiles)
                {
                    planeMissile.Draw(spriteBatch);
                }
            }

            // The batch is ended before the end sequence and the particles. Those draw outside it
            // and must come after it to appear on top.
            spriteBatch.End();


            //Draw end sequence
            if (endCutSequence != null)
            {
                endCutSequence.Draw();
            }


            //Required by Mercury for drawing the particles
            if (Dinosaur != null)
            {
                // Particle effects are rendered in a separate pass after the sprites.
                Dinosaur.DrawParticles();
            }
            if (ExplodingWords != null)
            {
                foreach (ExplodingWord explodingWord in ExplodingWords)
                {
                    explodingWord.DrawParticles();
                }
            }
            // Building particles are drawn per column.
            foreach (Building building in Buildings)
            {
                foreach (Column column in building.Columns)
                {
                    column.DrawParticles();
                }
            }

            if (FighterPlanes != null)
            {
                // Uses the same early stop at the first Inactive plane as the sprite pass.
                foreach (FighterPlane fighterPlane in FighterPlanes)
                {
                    if (fighterPlane.CurrentState == FighterPlane.State.Inactive)
                    {
                        break;
                    }

                    fighterPlane.DrawParticles();
                }
            }
            if (PlaneMissiles != null)
            {
                foreach (PlaneMissile planeMissile in PlaneMissiles)
                {
                    planeMissile.DrawParticles();
                }
            }
        }

        /// <param name="gameTime">Gametime</param>
        public void Update(GameTime gameTime)
        {
            //Check for guide visibility
            if (Guide.IsVisible)
            {
                // An open system guide pauses live play. Nothing else is updated while it is
                // visible.
                if (CurrentState == State.Normal || CurrentState == State.DinosaurAdvancing)
                {
                    CurrentState = State.Paused;
                }
            }
            else
            {
                //If it's not the start screen, check the active gamepad player state
                bool userFound = false;

                // Checks whether the claimed player index is still signed in. With no claimed
                // index, nothing matches.
                foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == GameGlobals.Globals.Instance.PlayerIndex)
                    {
                        userFound = true;
                        break;
                    }
                }
                
                // Losing the player anywhere but the start screen clears the claim and requests
                // the start screen. This includes menus, where no index means no sign-in match.
                if (!userFound && CurrentState != State.ShowingStartScreen)
                {
                    GameGlobals.Globals.Instance.PlayerIndex = null;
                    CurrentNextState = NextState.StartScreen;
                }

                //Update the active menu
                if (CurrentState != State.Tutorial && CurrentState != State.Normal &&
                    CurrentState != State.DinosaurAdvancing && CurrentState != State.EndSequence)
                {
                    // Menu states update their menu even while the rest of the world runs.
                    ActiveMenu.Update(gameTime);
                }

                //Check if the music should be changed each few seconds
                if ((DateTime.Now - lastMusicCheckTime).TotalMilliseconds > MUSIC_CHECK_INTERVAL)
                {
                    //If the active song is over, replay next one
                    if (CurrentState == State.Normal &&
                        MediaPlayer.State != MediaState.Playing)
                    {
                        // Every 5000 ms, a finished song in Normal play is replaced by a random
                        // one. Other states never change the music here.
                        GameGlobals.Globals.Instance.PlayRandomSong(true);
                    }

                    lastMusicCheckTime = DateTime.Now;
                }

                //Only update the chopper when it should be visible on the screen
                if (CurrentState == State.Paused)
                {
                    // While paused, the world is frozen. Only a chopper in its Waiting state keeps
                    // updating.
                    if (Chopper != null && Chopper.CurrentState == Chopper.State.Waiting)
                    {
                        Chopper.Update(gameTime);
                    }
                }
                else
                {
                    if (CurrentState == State.Tutorial)
                    {
                        // Reaching the end of the tutorial requests the first level.
                        if (tutorial.IsFinished)
                        {
                            SkipTutorial();
                        }
                    }
                    else if (CurrentGameMode == GameMode.Endless)
                    {
                        // Counts every building not in the Destroyed state.
                        int intactBuildingsCount = 0;
                        foreach (Building building in Buildings)
                        {
                            if (building.CurrentState != Building.State.Destroyed)
                            {
                                intactBuildingsCount++;
                            }
                        }

                        // For each missing building below 15 intact, a whole batch is appended, so
                        // the total can exceed 15. Example: 13 intact buildings means two more
                        // batches.
                        for (int i = intactBuildingsCount; i < 15; i++)
                        {
                            Buildings.AddRange(BuildingFactory.GenerateBuildings(this));
                        }
                    }

                    //Decrease power timer if a power is active
                    if ((DateTime.Now - powerActivationTime).TotalMilliseconds - powerTimePaused >= powerDuration)
                    {
                        // Ends the power once its time is up. Pause time is subtracted, so pauses
                        // do not shorten the power.
                        ActivePower = Bubble.Power.None;
                    }

                    //Check if level is lost
                    if ((TimeToComplete != -1) && (CurrentState == State.Normal || (CurrentGameMode == GameMode.Endless && CurrentState != State.LevelWon)) &&
                        (DateTime.Now - StartTime).TotalMilliseconds > TimeToComplete)
                    {
                        //If level is lost because normal game timer has expired, set to lost
                        if (CurrentGameMode == GameMode.Normal)
                        {
                            // Running out of time loses a Normal level and sets the dinosaur
                            // dying. In Endless and bonus rounds the same timeout wins instead.
                            CurrentState = State.LevelLost;
                            EndMessage = "You ran out of time.";
                            dinosaur.CurrentState = Dinosaur.State.Dying;
                        }
                        else //Level is won in Endless or Bonus mode when the timer expires
                        {
                            CurrentState = State.LevelWon;

                            // The rating is planes destroyed divided by planes survived. Example:
                            // 6 and 10 give 0.6, which falls in the 0.50 to 0.75 band, "Not bad!".
                            // A ratio of 1 or more gives "Perfect!".
                            float successPercentage = (float)levelInfoManager.PlanesDestroyed / (float)levelInfoManager.PlanesSurvived;

                            if (successPercentage == 0)
                            {
                                EndMessage = "I'm sure you excel at grammar...";
                            }
                            else if (successPercentage > 0 && successPercentage <= 0.25f)
                            {
                                EndMessage = "Could be worse. But not much.";
                            }
                            else if (successPercentage > 0.25f && successPercentage <= 0.50f)
                            {
                                EndMessage = "Can you spell \"mediocre\"?";
                            }
                            else if (successPercentage > 0.50f && successPercentage <= 0.75f)
                            {
                                EndMessage = "Not bad!";
                            }
                            else if (successPercentage > 0.75f && successPercentage < 1.0f)
                            {
                                EndMessage = "Awesome!";
                            }
                            else
                            {
                                EndMessage = "Perfect!";
                            }
                        }
                    }

                    //Stop vibration if time is over
                    if (GameData.CurrentPlayer != null)
                    {
                        // Stops a timed rumble once its duration has passed. A duration of -1
                        // means nothing is timed.
                        if (GameData.CurrentPlayer.GamepadVibration &&
                            (vibrationDuration != -1) && ((DateTime.Now - vibrationStart).TotalMilliseconds > vibrationDuration))
                        {
                            StopVibration();
                        }
                    }

                    // Uses the Milliseconds component of the frame time converted to seconds.
                    // Example: a 16 ms frame advances the simulation by 0.016 s.
                    physicsSimulator.Update(gameTime.ElapsedGameTime.Milliseconds * 0.001f);

                    foreach (Building building in Buildings)
                    {
                        building.Update(gameTime);
                    }

                    if (Dinosaur != null)
                    {
                        Dinosaur.Update(gameTime);
                    }

                    if (chopper != null && CurrentState != State.EndSequence)
                    {
                        chopper.Update(gameTime);
                    }

                    if (ExplodingWords != null)
                    {
                        // Each update is followed by the removal check. Removing at i and stepping
                        // back keeps the next word from being skipped.
                        for (int i = 0; i < ExplodingWords.Count; i++)
                        {
                            ExplodingWords[i].Update(gameTime);

                            if (ExplodingWords[i].Destroyed)
                            {
                                //Controlled by Particle Engine in this case
                                ExplodingWords.RemoveAt(i);
                                i--;
                            }
                        }
                    }

                    if (FlyingFromExplosionBubbles != null)
                    {
                        for (int i = 0; i < FlyingFromExplosionBubbles.Count; i++)
                        {
                            // Bubbles are pruned once below twice the screen height.
                            if (FlyingFromExplosionBubbles[i].Body.Position.Y > Globals.SCREEN_RESOLUTION_Y * 2)
                            {
                                if (!FlyingFromExplosionBubbles[i].InChopper)
                                {
                                    dinosaur.ReturnBubble(FlyingFromExplosionBubbles[i]);
                                }

                                FlyingFromExplosionBubbles.RemoveAt(i);
                                i--;
                            }
                        }
                    }

                    //When the first building is destroyed, advance to the next one or win the level
                    if (Buildings.Count > 0)
                    {
                        // Only the front building triggers advancing. If any later building is
                        // still Normal, the dinosaur advances; otherwise the level is won, but
                        // only from the Normal state.
                        if (Buildings[0].CurrentState == Building.State.Destroyed)
                        {
                            //Check if all other buildings are destroyed too
                            bool areAllBuildingsDestroyed = true;
                            for (int i = 1; i < Buildings.Count; i++)
                            {
                                if (Buildings[i].CurrentState == Building.State.Normal)
                                {
                                    areAllBuildingsDestroyed = false;
                                    break;
                                }
                            }

                            if (!areAllBuildingsDestroyed)
                            {
                                CurrentState = State.DinosaurAdvancing;
                                Dinosaur.CurrentState = Dinosaur.State.Advancing;
                            }
                            else
                            {
                                // In DinosaurAdvancing, the win is not declared until the state
                                // has returned to Normal.
                                if (CurrentState == State.Normal)
                                {
                                    CurrentState = State.LevelWon;
                                }
                            }
                        }
                    }

                    if (FlyingPersons != null)
                    {
                        for (int i = 0; i < FlyingPersons.Count; i++)
                        {
                            FlyingPersons[i].Update(gameTime);

                            if (FlyingPersons[i].Destroyed)
                            {
                                //Controlled by Mercury
                                FlyingPersons.RemoveAt(i);
                                i--;
                            }
                        }
                    }

                    if (FighterPlanes != null)
                    {
                        for (int i = 0; i < FighterPlanes.Count; i++)
                        {
                            // At most one waiting plane is checked per frame. It starts flying
                            // once elapsed time minus pauses and bonus time reaches its StartTime,
                            // and it is first updated on the next frame.
                            if (FighterPlanes[i].CurrentState == FighterPlane.State.Inactive)
                            {
                                //This skips the fly in stage
                                if (initialTimeToComplete - TimeLeft >= FighterPlanes[i].StartTime)
                                {
                                    FighterPlanes[i].CurrentState = FighterPlane.State.Flying;
                                }

                                break;
                            }

                            // Destroyed planes are removed, and the index is stepped back.
                            FighterPlanes[i].Update(gameTime);

                            if (FighterPlanes[i].CurrentState == FighterPlane.State.Destroyed)
                            {
                                FighterPlanes.RemoveAt(i);
                                i--;
                            }
                        }
                    }

                    if (PlaneMissiles != null)
                    {
                        for (int i = 0; i < PlaneMissiles.Count; i++)
                        {
                            // Missiles are updated and removed once their state is Destroyed.
                            PlaneMissiles[i].Update(gameTime);

                            if (PlaneMissiles[i].CurrentState == PlaneMissile.State.Destroyed)
                            {
                                PlaneMissiles.RemoveAt(i);
                                i--;
                            }
                        }
                    }

                    // The speech timer runs only while not paused.
                    CheckPeopleSpeaking();

                    if (LevelInfoManager != null)
                    {
                        LevelInfoManager.Update(gameTime);
                    }

                    Fog.Update(gameTime);

                    FxSequencePlayer.Update(gameTime);

                    if (tutorial != null)
                    {
                        tutorial.Update(gameTime);
                    }

                    if (endCutSequence != null)
                    {
                        endCutSequence.Update(gameTime);

                        // Requests the main menu when the end sequence reports Finished. The
                        // request is repeated every frame until the screen changes.
                        if (endCutSequence.CurrentEndSequenceState == CutSequences.EndCutSequence.EndSequenceState.Finished)
                        {
                            CurrentNextState = NextState.MainMenu;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes both motors on the last recorded pad and clears the timer and busy flag, so the
        /// next VibrateGamepad call can start a new rumble.
        /// </summary>
        public void StopVibration()
        {
            vibrationDuration = -1;
            GamePad.SetVibration(previousPlayerIndex, 0, 0);
            isVibrating = false;
        }

        /// <summary>
        /// Ends the tutorial and continues with the first level
        /// </summary>
        private void SkipTutorial()
        {
            // Completing or skipping the tutorial counts as finishing a level before the next one
            // is built.
            GameData.CurrentPlayer.CurrentLevel += 1;
            CurrentNextState = NextState.Level;
        }

        /// <summary>
        /// Lets a random person in the first two buildings speak every few seconds
        /// </summary>
        private void CheckPeopleSpeaking()
        {
            // Picks one person at random from the first two buildings. Nothing is said when those
            // buildings are empty, but the timer still resets.
            if ((DateTime.Now - lastSpeakTime).TotalMilliseconds >= speakInterval)
            {
                List<Block> blocksWithPeople = new List<Block>();

                for (int i = 0; i < 2 && i < Buildings.Count; i++)
                {
                    foreach (Column column in Buildings[i].Columns)
                    {
                        for (int j = 0; j < column.Blocks.Count; j++)
                        {
                            if (column.Blocks[j].Person != null)
                            {
                                blocksWithPeople.Add(column.Blocks[j]);
                            }
                        }
                    }
                }

                if (blocksWithPeople.Count > 0)
                {
                    blocksWithPeople[Globals.Instance.Random.Next(blocksWithPeople.Count)].Person.Speak();
                }

                // The next gap is 8000, 9000, 10000 or 11000 ms.
                speakInterval = (8 + Globals.Instance.Random.Next(4)) * 1000f;
                lastSpeakTime = DateTime.Now;
            }
        }

        /// <param name="duration">How long the gamepad should vibrate</param>
        /// <param name="leftMotor">Strength of the left motor</param>
        /// <param name="rightMotor">Strength of the right motor</param>
        public void VibrateGamepad(float duration, float leftMotor, float rightMotor)
        {
            // Requires a current player. Does nothing when the player disabled vibration or a
            // rumble is already running. Otherwise it starts the motors and records when they
            // should stop.
            if (GameData.CurrentPlayer.GamepadVibration && !isVibrating)
            {
                vibrationStart = DateTime.Now;
                vibrationDuration = duration;
                GamePad.SetVibration(previousPlayerIndex, leftMotor, rightMotor);
                isVibrating = true;
            }
        }

        /// <summary>
        /// Explodes the current word, a single bubble, a fireball or a person and damages everything in range
        /// </summary>
        public void Explode(Bubble bubble, Fireball fireball, bool isPerson, Vector2 personPosition)
        {
            // With no bubble, no fireball and no person, the explosion is the current word.
            bool isWordExplosion = bubble == null && fireball == null && !isPerson;

            //Determine the power of the explosion
            float power;
            if (isWordExplosion)
            {
                string word = "";
                foreach (Bubble wordBubble in WordBubbles)
                {
                    word += wordBubble.Letter;
                }

                // A word's power comes from GameData. Words that pass its big-word check are also
                // recorded in the level info.
                power = GameData.Instance.GetWordPower(word);

                if (GameData.Instance.CheckBigWord(word, power) && LevelInfoManager != null)
                {
                    LevelInfoManager.AddWord(word);
                }
            }
            else if (bubble != null)
            {
                // Fixed powers: a single bubble is 20. With a zero personPosition the power is 5
                // (the fireball case), and a person at a real position is 3.
                power = 20;
            }
            else if (personPosition == Vector2.Zero)
            {
                power = 5;
            }
            else
            {
                power = 3;
            }

            if (ActivePower == Bubble.Power.DoubleDamage)
            {
                // DoubleDamage doubles the power and widens the radius by another 30.
                power *= 2;
            }

            // Radius = 30·power + 30. Example: a bubble (power 20) reaches 630. With DoubleDamage
            // it is power 40 and radius 1230 + 30 = 1260. A fireball (power 5) reaches 180.
            float radius = power * 30 + 30;
            if (ActivePower == Bubble.Power.DoubleDamage)
            {
                radius += 30;
            }

            // Starts at float.MaxValue, so nothing is in range until a branch below measures a
            // distance.
            float distance = float.MaxValue;

            if (LevelInfoManager != null)
            {
                float pointsMultiplier;
                // Points are radius times 30, 50 or 100 by difficulty. Example: radius 630 on
                // Normal gives 31500 points.
                if (GameData.CurrentPlayer.CurrentDifficulty == Difficulty.Easy)
                {
                    pointsMultiplier = 30;
                }
                else if (GameData.CurrentPlayer.CurrentDifficulty == Difficulty.Normal)
                {
                    pointsMultiplier = 50;
                }
                else
                {
                    pointsMultiplier = 100;
                }

                LevelInfoManager.AddPoints((int)(radius * pointsMultiplier));

                if (ActivePower != Bubble.Power.FireEater)
                {
                    // Time is 60 per unit of radius, with radius cast to int first. Example: 630
                    // gives 37800. The FireEater power earns no time.
                    LevelInfoManager.AddTime((int)radius * 60);
                }
            }

            // Volume grows with the radius and caps at 1 (radius 400 or more).
            Globals.Instance.PlayFX("Explosion" + (Globals.Instance.Random.Next(2) + 1), MathHelper.Min(1f, radius / 400f));
            // Rumble lasts 50 ms per power unit, on the left motor at power/10, capped at 0.8.
            // Example: a bubble gives 1000 ms at 0.8, and a fireball gives 250 ms at 0.5.
            VibrateGamepad(power * 50f, MathHelper.Min(0.8f, power / 10f), 0f);

            //Damage the props
            foreach (Prop prop in Props)
            {
                if (isWordExplosion)
                {
                    // For a word, each prop's distance is measured to the nearest of its letter
                    // bubbles.
                    distance = float.MaxValue;
                    foreach (Bubble wordBubble in WordBubbles)
                    {
                        float bubbleDistance = (wordBubble.Body.Position - prop.Position).Length();
                        if (bubbleDistance < distance)
                        {
                            distance = bubbleDistance;
                        }
                    }
                }
                else if (bubble != null)
                {
                    distance = (bubble.Body.Position - prop.Position).Length();
                }
                else if (personPosition != Vector2.Zero)
                {
                    distance = (personPosition - prop.Position).Length();
                }
                else if (fireball != null)
                {
                    distance = (fireball.Body.Position - prop.Position).Length();
                }

                if (distance <= radius)
                {
                    // Full power is dealt within 100 units. Beyond that, damage falls as
                    // power·100/distance and is truncated. Example: power 20 at distance 400 deals
                    // 5, and at 630 deals 3.
                    prop.Health -= (int)(distance <= 100 ? power : power * 100 / distance);
                    // Health never drops below 0.
                    prop.Health = (int)MathHelper.Max(prop.Health, 0);
                }
            }

            //Damage the buildings
            foreach (Building building in Buildings)
            {
                foreach (Column column in building.Columns)
                {
                    for (int i = 0; i < column.Blocks.Count; i++)
                    {
                        Block block = column.Blocks[i];

                        if (isWordExplosion)
                        {
                            distance = float.MaxValue;
                            foreach (Bubble wordBubble in WordBubbles)
                            {
                                // Blocks use the same nearest-letter rule, measured from each
                                // block's position in its column.
                                float bubbleDistance = (wordBubble.Body.Position - column.GetBlockPosition(i)).Length();
                                if (bubbleDistance < distance)
                                {
                                    distance = bubbleDistance;
                                }
                            }
                        }
                        else if (bubble != null)
                        {
                            distance = (bubble.Body.Position - column.GetBlockPosition(i)).Length();
                        }
                        else if (personPosition != Vector2.Zero)
                        {
                            distance = (personPosition - column.GetBlockPosition(i)).Length();
                        }
                        else if (fireball != null)
                        {
                            distance = (fireball.Body.Position - column.GetBlockPosition(i)).Length();
                        }

                        if (distance <= radius)
                        {
                            // Same damage formula as for props, with the result clamped at 0 in
                            // one step.
                            block.Health = (int)MathHelper.Max(block.Health - (int)(distance <= 100 ? power : power * 100 / distance), 0);
                        }
                    }

                    //Let the column collapse when it is almost destroyed
                    float totalHealth = 0;
                    foreach (Block block in column.Blocks)
                    {
                        totalHealth += block.Health;
                    }

                    // A column collapses once its average block health is 1 or less. Example: four
                    // blocks with health 2, 1, 1 and 0 average 1.0, so the column goes down.
                    if (totalHealth / column.Blocks.Count <= 1)
                    {
                        // The collapse steps sit inside the block loop, so they and the falling
                        // sound run once per block of the column.
                        foreach (Block block in column.Blocks)
                        {
                            for (int i = 0; i < column.Connections.Count; i++)
                            {
                                // Connected bubbles with WordIndex -1 are launched, and the rest
                                // are only unlinked. Both branches step the index back so the
                                // entry that moves into slot i is not skipped.
                                if (column.Connections[i] is Bubble)
                                {
                                    Bubble connectedBubble = (Bubble)column.Connections[i];

                                    if (connectedBubble.WordIndex == -1)
                                    {
                                        LaunchBubble(connectedBubble);
                                        i--;
                                    }
                                    else
                                    {
                                        column.Connections.Remove(connectedBubble);
                                        i--;
                                    }
                                }
                            }

                            // The collapsing column becomes dynamic with a very large moment of
                            // inertia and no collision, so it drops through the scene.
                            column.CurrentState = Column.State.Imploding;
                            column.Body.MomentOfInertia = 20000000f;
                            column.Body.IsStatic = false;
                            column.Body.Geoms[0].CollisionEnabled = false;

                            Globals.Instance.PlayFX("BuildingFalling" + (Globals.Instance.Random.Next(2) + 1), 0.02f);
                        }
                    }
                }
            }

            if (isWordExplosion)
            {
                for (int i = 0; i < WordBubbles.Count; i++)
                {
                    // Each letter bubble is exploded with the shared radius. The word is then
                    // handed to a new ExplodingWord, and WordBubbles starts over as an empty list.
                    WordBubbles[i].Explode(0, radius);
                }

                ExplodingWords.Add(new ExplodingWord(this, WordBubbles));
                WordBubbles = new List<Bubble>();
            }
            else if (bubble != null)
            {
                // A lone bubble explodes on its own. Fireballs and persons only cause the damage
                // above.
                bubble.ExplodeAlone(0, radius);
            }

            // Afterwards, any attached bubble that lost its path to a standing column is launched.
            SearchForDetachedBubbles();
        }

        /// <summary>
        /// Detaches a bubble and lets it fly away from the explosion
        /// </summary>
        private void LaunchBubble(Bubble bubble)
        {
            // Makes the bubble dynamic and non-colliding and severs its links. It then joins the
            // flying list, which Update prunes below the screen.
            bubble.Body.IsStatic = false;
            bubble.Body.Geoms[0].CollisionEnabled = false;
            bubble.Sever();
            FlyingFromExplosionBubbles.Add(bubble);
            bubble.CurrentState = Bubble.State.FlyingFromExplosion;
        }

        /// <summary>
        /// Launches every attached bubble that is no longer connected to a standing column
        /// </summary>
        public void SearchForDetachedBubbles()
        {
            // Each attached bubble is tested with a fresh visited list.
            foreach (Building building in Buildings)
            {
                for (int i = 0; i < building.AttachedBubbles.Count; i++)
                {
                    Bubble attachedBubble = building.AttachedBubbles[i];
                    bool connectionFound = false;

                    SearchForBuildingConnection(attachedBubble, new List<Bubble>(), ref connectionFound);

                    if (!connectionFound)
                    {
                        LaunchBubble(attachedBubble);
                        // The index steps back as for a removal, so the loop expects launching to
                        // take the bubble out of AttachedBubbles.
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Searches through the connected bubbles for a connection with a standing column
        /// </summary>
        public void SearchForBuildingConnection(Bubble bubble, List<Bubble> searchedBubbles, ref bool connectionFound)
        {
            // Marks the bubble as visited before recursing, so cycles in the bubble graph end.
            searchedBubbles.Add(bubble);

            foreach (Connector connector in bubble.Connections)
            {
                if (connector is Bubble)
                {
                    Bubble connectedBubble = (Bubble)connector;

                    if (!searchedBubbles.Contains(connectedBubble))
                    {
                        SearchForBuildingConnection(connectedBubble, searchedBubbles, ref connectionFound);
                    }
                }
                else if (connector is Column && ((Column)connector).CurrentState == Column.State.Normal)
                {
                    // Only a column in the Normal state counts as an anchor. Imploding columns do
                    // not hold bubbles.
                    connectionFound = true;
                }

                // A connection found anywhere deeper stops every loop on the way back up, through
                // the ref flag.
                if (connectionFound)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Function to gather the highscore
        /// </summary>
        /// <returns>Returns true if the highscore was stored succesfully or no highscore was stored at all: thus if the storage device is ejected; it returns false</returns>
        public bool UpdatePlayerData()
        {
            // Only a won level changes the player data. Every other state returns true without
            // saving.
            if (CurrentState == State.LevelWon)
            {
                GameData.CurrentPlayer.CurrentLevel += 1;
                long points = levelInfoManager.GetTotalPoints();

                // Winning level 30 brings CurrentLevel to 31. The points are then added at once
                // and checked against the highscores, instead of being deferred to the next
                // constructor.
                if (GameData.CurrentPlayer.CurrentLevel == 31)
                {
                    GameData.CurrentPlayer.CurrentPoints += points;
                    GameData.CurrentPlayer.PointsToAdd = 0;

                    GameData.Instance.CheckHighscore();

                    return GameData.Instance.Save();
                }
                else
                {
                    // Otherwise the points are parked in PointsToAdd for the next Level's
                    // constructor to fold in. The return value is the result of the save.
                    GameData.CurrentPlayer.PointsToAdd = points;

                    return GameData.Instance.Save();
                }
            }

            return true;
        }

        //Disposed to stop graphical glitches in Main Menu
        public void Dispose()
        {
            // Removing a freshly created delegate for the same target and method detaches the
            // handler added in the constructor.
            gamepadInputComponent.OnStateChange -= new GamepadStateEventHandler(OnGamepadStateChange);
            gamepadInputComponent.OnConnectionStateChange -= new GamepadConnectionEventHandler(OnGamepadConnectionStateChange);
            gamepadInputComponent = null;

            if (LevelInfoManager != null)
            {
                LevelInfoManager = null;
            }

            // The simulator is disposed and set to null, so this Level must not be updated again
            // after Dispose.
            physicsSimulator.Dispose();
            physicsSimulator = null;

            if (Dinosaur != null)
            {
                Dinosaur.Dispose();
                Dinosaur = null;
            }

            // Buildings, the dinosaur, the chopper, exploding words, fighter planes and flying
            // persons are disposed. The other references are only set to null.
            foreach (Building building in Buildings)
            {
                building.Dispose();
            }

            Buildings = null;

            if (Chopper != null)
            {
                Chopper.Dispose();
                Chopper = null;
            }

            BlockCache = null;

            ScreenBorder = null;

            background = null;


            if (ExplodingWords != null)
            {
                foreach (ExplodingWord explodingWord in ExplodingWords)
                {
                    explodingWord.Dispose();
                }

                ExplodingWords = null;
            }

            Props = null;

            Fog = null;

            if (FighterPlanes != null)
            {
                foreach (FighterPlane fighterPlane in FighterPlanes)
                {
                    fighterPlane.Dispose();
                }

                FighterPlanes = null;
            }

            if (FlyingPersons != null)
            {
                foreach (Person person in FlyingPersons)
                {
                    if (person != null)
                    {
                        person.Dispose();
                    }
                }

                FlyingPersons = null;
            }

            tutorial = null;

            // The sprite batch is disposed last. Draw must not be called after Dispose.
            spriteBatch.Dispose();
        }
    }
}
