using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using DinosaurVocabularySlaughter;
using DinosaurVocabularySlaughter.Data;
using DinosaurVocabularySlaughter.Input;
using DinosaurVocabularySlaughter.Menus;
using DinosaurVocabularySlaughter.Utils;
using DinosaurVocabularySlaughter.LevelObjects;
using DinosaurVocabularySlaughter.CutSequences;

namespace DinosaurVocabularySlaughter
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class DinosaurGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Global rules for this class: it owns the current Level and swaps it only behind a fade
        /// to black. While a swap or the intro is running, the level itself is not updated.
        /// </summary>
        private GraphicsDeviceManager graphics;
        private GamepadInputComponent gamepadInputComponent;

        private SafeArea safeArea;

        private Level level;

        private Dictionary<string, Menu> menus;
        private Dictionary<string, CutSequence> cutSequences;

        private Texture2D blackScreenTexture;
        /// <summary>
        /// Only the alpha of this colour changes: 255 is fully black and 0 is invisible. It starts
        /// at 255 from Color.Black, so the fade out after the intro begins from black.
        /// </summary>
        private Color blackScreenColor;
        private TransitionState transitionState;

        private SpriteBatch blackScreenSpriteBatch;

        /// <summary>
        /// This is the pending storage device selector request. Null means none has been asked for.
        /// It is set back to null once the answer has been taken.
        /// </summary>
        private IAsyncResult result;

        public DinosaurGame()
        {
            result = null;

            #region Graphics

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = GameGlobals.Globals.SCREEN_RESOLUTION_X;
            graphics.PreferredBackBufferHeight = GameGlobals.Globals.SCREEN_RESOLUTION_Y;
            Content.RootDirectory = "Content";

            #endregion

            safeArea = new SafeArea();

            // The first frames play the intro cut sequence instead of the level.
            transitionState = TransitionState.IntroSequence;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            #region Components

            // This is added before base.Initialize so it is initialized with the other components.
            // The Guide calls in Update rely on it.
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

            base.Initialize();

            Window.Title = "Attack of the 50ft Verbose Dinosaur";

            gamepadInputComponent = new GamepadInputComponent(this);
            Components.Add(gamepadInputComponent);

            #endregion

            // Set up the global instance
            GameGlobals.Globals.Instance = new GameGlobals.Globals(Content, graphics);

            // Set up the safe area
            safeArea.LoadGraphicsContent(graphics.GraphicsDevice);

            graphics.IsFullScreen = true;

            blackScreenSpriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            blackScreenTexture = Content.Load<Texture2D>("Textures\\BlackScreen");
            blackScreenColor = Color.Black;

            // Set up the menus
            menus = new Dictionary<string, Menu>();
            // This one dictionary is handed to every Level created in this class.
            menus["StartScreen"] = new StartScreenMenu();
            menus["Main"] = new MainMenu();
            menus["Difficulty"] = new DifficultyMenu();
            menus["Options"] = new OptionsMenu();
            menus["Highscores"] = new HighscoresMenu();
            menus["Credits"] = new CreditsMenu();
            menus["LevelWon"] = new LevelWonMenu();
            menus["LevelLost"] = new LevelLostMenu();
            menus["Pause"] = new PauseMenu();

            #region Cut Sequence

            cutSequences = new Dictionary<string, CutSequence>();
            cutSequences["Intro"] = new IntroCutSequence(graphics, gamepadInputComponent);

            #endregion

            // Start off with a new level
            level = new Level(graphics, gamepadInputComponent, menus, Level.State.ShowingStartScreen);

            GameGlobals.Globals.Instance.PlaySong("MainTheme");
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // base.Update runs first, so the components, gamepad input included, have updated
            // before the logic below reads them.
            base.Update(gameTime);

            // Handle trials
            if (Guide.IsTrialMode)
                if (GameGlobals.Globals.Instance.StorageDeviceState != GameGlobals.StorageDeviceState.DoNotSave)
                {
                    // The state check makes this run once. In trial mode the game never saves, and
                    // GameData starts fresh.
                    GameGlobals.Globals.Instance.StorageDeviceState = GameGlobals.StorageDeviceState.DoNotSave;

                    GameData.Instance = new GameData();
                }

            // Check if we're on the start screen
            if (GameGlobals.Globals.Instance.PlayerIndex != null &&
                level.CurrentState == Level.State.ShowingStartScreen)
            {
                // This is null while no profile is signed in.
                SignedInGamer gamer = GameGlobals.Globals.Instance.GetSignedInGamer();

                // If we haven't automatically signed a player in, then ask for a sign in
                if (Guide.IsVisible == false)
                    if (gamer == null)
                        try
                        {
                            // Any exception from showing the sign-in guide is swallowed. The check
                            // repeats on later frames while the start screen is shown.
                            Guide.ShowSignIn(1, false);
                        }
                        catch { }

                // Check if we need to show the storage device selector
                if (Guide.IsTrialMode == false &&
                    GameGlobals.Globals.Instance.StorageDeviceState == GameGlobals.StorageDeviceState.NoSelection &&
                    gamer != null)
                {
                    // The selector is asynchronous: one frame starts it and later frames poll
                    // IsCompleted.
                    if (result == null)
                    {
                        // We haven't yet asked for the current storage device to show up
                        // Only ask if we're not supposed to display the signn in guide
                        if (Guide.IsVisible == false)
                        {
                            try
                            {
                                // The cast is valid because PlayerIndex was checked for null
                                // above.
                                result = Guide.BeginShowStorageDeviceSelector(
                                    (PlayerIndex)GameGlobals.Globals.Instance.PlayerIndex, null, null);
                            }
                            catch (GuideAlreadyVisibleException)
                            {

                            }
                        }
                    }
                    else
                    {
                        if (result.IsCompleted)
                        {
                            // We've attempted to ask for a storage device
                            StorageDevice storageDevice = Guide.EndShowStorageDeviceSelector(result);

                            // A null device, as when the player backs out of the selector, means
                            // the game runs without saving.
                            if (storageDevice != null)
                            {
                                GameGlobals.Globals.Instance.StorageDevice = storageDevice;
                                GameGlobals.Globals.Instance.StorageDeviceState = GameGlobals.StorageDeviceState.Selected;
                            }
                            else
                            {
                                GameGlobals.Globals.Instance.StorageDeviceState = GameGlobals.StorageDeviceState.DoNotSave;
                            }

                            // GameData is recreated after either outcome, so it starts from the
                            // storage state chosen just above.
                            GameData.Instance = new GameData();


                            // Set the result so that we can ask again later
                            result = null;
                        }
                    }
                }

                // Check if we need to load the game data for the player
                if (GameData.CurrentPlayer == null &&
                    gamer != null &&
                    GameData.Instance != null &&
                    (Guide.IsTrialMode ||
                    GameGlobals.Globals.Instance.StorageDeviceState != GameGlobals.StorageDeviceState.NoSelection))
                {
                    // This runs at most once per sign-in, because CurrentPlayer is non-null
                    // afterwards. In trial mode no storage choice is needed; otherwise the
                    // selector must have finished first.
                    GameData.Instance.SignPlayer(gamer.Gamertag);
                    GameData.CurrentPlayer.SetMasterVolumes();
                    GameData.Instance.Save();

                    GameGlobals.Globals.Instance.StartScreenMessage = null;

                    // This starts the fade to the main menu on the next frame.
                    level.CurrentNextState = Level.NextState.MainMenu;
                }
            }

            // While a next state is pending or a fade is running, the level is frozen.
            // level.Update only runs in the else branch.
            if (level.CurrentNextState != Level.NextState.None ||
                transitionState != TransitionState.None)
            {
                switch (transitionState)
                {
                    case TransitionState.None:
                        // The first frame of a switch only starts the fade; nothing is swapped
                        // yet.
                        transitionState = TransitionState.FadingBlackScreenIn;
                        break;

                    case TransitionState.IntroSequence:
                        cutSequences["Intro"].Update(gameTime);

                        if (cutSequences["Intro"].CurrentState == CutSequence.State.Skip)
                            transitionState = TransitionState.FadingBlackScreenOut;

                        break;

                    case TransitionState.FadingBlackScreenIn:

                        // The value is clamped before the cast so the byte cannot wrap. At 6 per
                        // frame, 0 to 255 takes 43 frames (42 × 6 = 252, then the clamp).
                        blackScreenColor.A = (byte)MathHelper.Min(255f, blackScreenColor.A + 6f);

                        // The new level is built only once the screen is fully black, so the swap
                        // is never seen.
                        if (blackScreenColor.A == 255)
                        {
                            // The screen has gone black, so let's swap it out with the next state
                            switch (level.CurrentNextState)
                            {
                                case Level.NextState.StartScreen:

                                    // The player, controller and storage choice are forgotten, so
                                    // the start screen asks for sign-in and storage again.
                                    level.Dispose();

                                    GameData.CurrentPlayer = null;
                                    GameGlobals.Globals.Instance.PlayerIndex = null;
                                    GameGlobals.Globals.Instance.StorageDeviceState = GameGlobals.StorageDeviceState.NoSelection;

                                    level = new Level(graphics, gamepadInputComponent, menus, Level.State.ShowingStartScreen);
                                    break;

                                case Level.NextState.Level:

                                    level.Dispose();
                                    // Level 0 is the tutorial and level 31 the end sequence. Every
                                    // other multiple of 4 is a bonus round, e.g. 4, 8 and 28; 0
                                    // and 31 are not.
                                    level = new Level(
                                        graphics,
                                        gamepadInputComponent,
                                        menus,
                                        GameData.CurrentPlayer.CurrentLevel == 0 ?
                                            Level.State.Tutorial :
                                            GameData.CurrentPlayer.CurrentLevel == 31 ?
                                                Level.State.EndSequence :
                                                Level.State.Normal,
                                        ((GameData.CurrentPlayer.CurrentLevel == 0) || (GameData.CurrentPlayer.CurrentLevel % 4 != 0)) ?
                                            Level.GameMode.Normal :
                                            Level.GameMode.BonusRound);
                                    break;

                                case Level.NextState.MainMenu:

                                    level.Dispose();
                                    level = new Level(graphics, gamepadInputComponent, menus, Level.State.ShowingMainMenu);
                                    break;

                                case Level.NextState.ExitGame:

                                    // Exit is requested, but the fade out below still starts.
                                    Exit();
                                    break;
                            }

                            transitionState = TransitionState.FadingBlackScreenOut;
                        }
                        break;

                    case TransitionState.FadingBlackScreenOut:

                        blackScreenColor.A = (byte)MathHelper.Max(0f,
                                             blackScreenColor.A - 6f);

                        if (blackScreenColor.A == 0)
                        {
                            // Back at None, the next frame updates the level again unless another
                            // switch is pending.
                            transitionState = TransitionState.None;
                        }
                        break;
                }
            }
            else
            {
                level.Update(gameTime);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clear the screen before anything else
            GraphicsDevice.Clear(Color.Black);

            // The intro draws on its own; the black overlay is not drawn over it.
            switch (transitionState)
            {
                case TransitionState.IntroSequence:
                    cutSequences["Intro"].Draw();
                    break;

                default:

                    level.Draw();

                    // Draw the black screen if we need to
                    blackScreenSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    blackScreenSpriteBatch.Draw(blackScreenTexture, Vector2.Zero, blackScreenColor);
                    blackScreenSpriteBatch.End();
                    break;
            }

            // Drawable components are drawn after the level and the overlay, so they appear on top
            // of both.
            base.Draw(gameTime);
        }
    }
}
