/*
 * End-to-end xUnit tests that play the game through the Play helper: each test steers to a
 * starting screen, feeds pad input frame by frame, and asserts on level state, GameData and the
 * GamerServices stubs. The assembly attributes run the tests one at a time in the order set by
 * JobsFirst, because they all share the play field's game and its global state. Tests that change
 * shared state, such as Guide.IsTrialMode or the saved player file, put it back in finally blocks.
 * This keeps each later job starting from the stub defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DinosaurVocabularySlaughter.CutSequences;
using DinosaurVocabularySlaughter.Data;
using DinosaurVocabularySlaughter.LevelObjects;
using DinosaurVocabularySlaughter.LevelObjects.BonusObjects;
using DinosaurVocabularySlaughter.LevelObjects.BuildingObjects;
using DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects;
using DinosaurVocabularySlaughter.LevelObjects.PlayerObjects;
using DinosaurVocabularySlaughter.LevelObjects.TutorialObjects;
using DinosaurVocabularySlaughter.Menus;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("DinosaurVocabularySlaughter.Tests.JobsFirst", "DinosaurVocabularySlaughter.Tests")]
[assembly: TestCaseOrderer("DinosaurVocabularySlaughter.Tests.JobsFirst", "DinosaurVocabularySlaughter.Tests")]

namespace DinosaurVocabularySlaughter.Tests
{
    /// <summary>
    /// One test a job of JOBS.md, in its order, each played with the pad from the screen the job starts on.
    /// </summary>
    public class Jobs
    {
        /// <summary>
        /// Every test instance reads the same static Play.Game, so game state carries over between
        /// tests. Each job after the first therefore starts by steering to its own screen.
        /// </summary>
        private readonly Play play = Play.Game;

        [Fact]
        public void Job01_StartShowsTheIntroThenTheStartScreen()
        {
            // This test steers nowhere first, so it only passes while the game is still on its
            // opening frames, which is why it has to run first.
            Assert.Equal("Attack of the 50ft Verbose Dinosaur", play.Dino.Window.Title);
            Assert.Equal(new Point(1280, 720), play.Dino.GraphicsDevice.PresentationParameters.Bounds.Size);
            Assert.Equal("MainTheme", MediaPlayer.Queue.ActiveSong.Name);
            play.Frames(30);
            Assert.Equal("IntroSequence", play.Transition);

            // Back is the button that skips the intro here. Settle lets the transition finish
            // before the start screen is checked.
            play.Press(Buttons.Back);
            play.Settle();

            Assert.Equal(Level.State.ShowingStartScreen, play.Level.CurrentState);
            Assert.Equal("Press \"Start\"", ((TextMenuOption)play.Level.ActiveMenu.SelectedOption).Text);
            Assert.Equal(5, play.Level.Buildings.Count);
        }

        [Fact]
        public void Job02_JoinSignsInAndLoadsThePlayer()
        {
            play.ToStartScreen();
            play.Press(Buttons.Start);
            play.Settle();

            // Guide.ShowSignIn names the local profile after Environment.UserName, so the player
            // loaded for pad One carries that name.
            string gamertag = Gamer.SignedInGamers.Single(gamer => gamer.PlayerIndex == PlayerIndex.One).Gamertag;
            Player player = GameData.CurrentPlayer;
            Assert.Equal((Environment.UserName, Difficulty.Normal, 0, 0L, 0.8f, 0.8f, true), (player.Name,
                player.CurrentDifficulty, player.CurrentLevel, player.CurrentPoints, player.FxVolume, player.MusicVolume, player.GamepadVibration));
            Assert.Equal(Environment.UserName, gamertag);
            Assert.Equal(10, GameData.Instance.Highscores.Count);
            Assert.Equal(Level.State.ShowingMainMenu, play.Level.CurrentState);
            // The stub Guide starts in trial and nothing in sign-in changes it.
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void Job03_MenusMoveAndPickAndGoBack()
        {
            play.ToMainMenu();
            // The stick is tilted and then centred, with frames run after each, so the menu sees a
            // single move. The assertion shows where one step lands.
            play.Stick(0, 1);
            play.Frames(3);
            play.Stick(0, 0);
            play.Frames(3);
            Assert.Equal("NewGame", play.Level.ActiveMenu.SelectedOption.Tag);

            foreach (var (tag, state) in new[] { ("NewGame", Level.State.ShowingDifficultyMenu), ("Options", Level.State.ShowingOptionsMenu),
                ("Highscores", Level.State.ShowingHighscores), ("Credits", Level.State.ShowingCredits) })
            {
                play.Choose(tag);
                play.Press(Buttons.A);
                Assert.Equal(state, play.Level.CurrentState);
                play.Press(Buttons.B);
                Assert.Equal(Level.State.ShowingMainMenu, play.Level.CurrentState);
            }
        }

        [Fact]
        public void Job04_NewGameResetsProgressAndStartsTheTutorial()
        {
            play.ToMainMenu();
            // Level 7 and 5000 points are set first, so that the reset to 0 and 0 checked below is
            // visible.
            GameData.CurrentPlayer.CurrentLevel = 7;
            GameData.CurrentPlayer.CurrentPoints = 5000;

            // DPadUp reaches NewGame, A opens the difficulty menu, and two DPadDown presses move
            // onto Hard.
            play.Press(Buttons.DPadUp, Buttons.A, Buttons.DPadDown, Buttons.DPadDown);
            Assert.Equal("HardDifficulty", play.Level.ActiveMenu.SelectedOption.Tag);
            play.Press(Buttons.A);
            play.Settle();

            Assert.Equal(Level.State.Tutorial, play.Level.CurrentState);
            Assert.Equal((0, 0L, Difficulty.Hard), (GameData.CurrentPlayer.CurrentLevel, GameData.CurrentPlayer.CurrentPoints,
                GameData.CurrentPlayer.CurrentDifficulty));
        }

        [Fact]
        public void Job05_TutorialTipsWaitForTheirInputs()
        {
            Level level = play.StartLevel(0);
            Tutorial tutorial = (Tutorial)Play.Get(level, "tutorial");
            play.Until(() => level.Dinosaur.CurrentState == Dinosaur.State.Normal);
            Assert.Equal("Goal", tutorial.CurrentObject.Id);

            play.Press(Buttons.A);
            play.Until(() => tutorial.CurrentObject.Id == "SelectLetter", 1200);
            play.Press(Buttons.A);
            Assert.Equal("SelectLetter", tutorial.CurrentObject.Id);
            // The loop is capped at eight presses, one per letter slot, so it cannot spin forever
            // if slot 6 is never selected.
            for (int i = 0; i < 8 && level.Dinosaur.SelectedIndex != 6; i++)
                play.Press(Buttons.RightShoulder);
            play.Until(() => tutorial.CurrentObject.Id == "DinosaurLetterInfo");
            play.Press(Buttons.A);
            // A slight downward tilt is held until the tutorial moves on to ShootBubble. The stick
            // is then centred so later input starts from rest.
            play.Stick(0, -0.3f);
            play.Until(() => tutorial.CurrentObject.Id == "ShootBubble");
            play.Stick(0, 0);
            play.Press(Buttons.A);
            play.Until(() => tutorial.CurrentObject.Id == "WordInfo");
            Assert.Equal("wave", string.Concat(level.WordBubbles.Select(bubble => bubble.Letter)));
            play.Press(Buttons.A);
            Assert.Equal("DamageInfo", tutorial.CurrentObject.Id);
            // A tutorial word that ranks among the top words (no level HUD to announce it)
            GameData.Instance.BigWords[GameData.Instance.BigWords.Count - 1] = new BigWord("Tiny", "cat");
            play.Press(Buttons.A, Buttons.B);
            play.Until(() => tutorial.CurrentObject.Id == "BuildingHit");
            Assert.Contains(GameData.Instance.BigWords, bigWord => bigWord.Word == "wave");

            // Start leaves the tutorial; the player's level goes from 0 to 1 and normal play
            // begins.
            play.Press(Buttons.Start);
            play.Settle();
            Assert.Equal(1, GameData.CurrentPlayer.CurrentLevel);
            Assert.Equal(Level.State.Normal, play.Level.CurrentState);
        }

        [Fact]
        public void Job06_PlayALevelSpellingAWordAndExplodingIt()
        {
            Level level = play.StartLevel(1, seed: 7);
            Dinosaur dinosaur = level.Dinosaur;
            play.Until(() => dinosaur.CurrentState == Dinosaur.State.Normal);

            // Three letters on the dinosaur's back, shot one onto the other: the last one sticks to the second or
            // to the first, so they spell a word read either way along either chain
            char Letter(int slot) => dinosaur.LetterSlots[slot].CurrentBubble.Letter;
            bool Word(params int[] chain) => Dictionary.Instance.Contains(string.Concat(chain.Select(Letter)));
            // Shots go in slot order a, b, c: b sticks to a, and c sticks either to b (chain
            // a-b-c) or to a (chain c-a-b). Both outcomes must read as a word in one direction.
            // For example, with letters a, c, t in slots a, b, c, the triple would qualify if
            // "act" and "cat" are both words. First throws when no triple qualifies, so the test
            // relies on the letters dealt for level 1 with seed 7.
            int[] slots = (from a in Enumerable.Range(0, 8) from b in Enumerable.Range(0, 8) from c in Enumerable.Range(0, 8)
                           where a != b && b != c && a != c && (Word(a, b, c) || Word(c, b, a)) && (Word(c, a, b) || Word(b, a, c))
                           select new[] { a, b, c }).First();
            // Sorting the letters compares only which letters were used, whichever way the spelled
            // chain reads.
            string letters = string.Concat(slots.Select(Letter).OrderBy(letter => letter));
            foreach (int slot in slots)
            {
                for (int i = 0; i < 8 && dinosaur.SelectedIndex != slot; i++)
                    play.Press(Buttons.RightShoulder);
                play.Press(Buttons.A);
                play.Until(() => dinosaur.ShotBubbles.Count == 0);
                // The extra 40 frames let the shot bubble come to rest before the next slot is
                // chosen.
                play.Frames(40);
            }
            Assert.Equal(3, level.Buildings[0].AttachedBubbles.Count);
            string spelled = string.Concat(level.WordBubbles.Select(bubble => bubble.Letter));
            Assert.True(Dictionary.Instance.Contains(spelled));
            Assert.Equal(letters, string.Concat(spelled.OrderBy(letter => letter)));
            // The building's total block health is taken before the fireball, so the damage can be
            // checked afterwards.
            int health = level.Buildings[0].Columns.Sum(column => column.Blocks.Sum(block => block.Health));

            // The stick aims (up, then back down), B shoots the fireball at the word
            float aim = dinosaur.MouthRotation;
            play.Stick(0, 1);
            play.Frames(3);
            // Up on the stick lowers MouthRotation. Pushing down until it gets back to the old
            // value restores the aim at the word.
            Assert.True(dinosaur.MouthRotation < aim);
            play.Stick(0, -1);
            play.Until(() => dinosaur.MouthRotation >= aim);
            play.Stick(0, 0);
            play.Press(Buttons.B);
            play.Frames(30);

            Assert.Empty(level.Buildings[0].AttachedBubbles);
            Assert.True(level.LevelInfoManager.GetTotalPoints() > 0);
            Assert.True(level.Buildings[0].Columns.Sum(column => column.Blocks.Sum(block => block.Health)) < health);
            Assert.NotEmpty(level.FlyingPersons);
        }

        [Fact]
        public void Job07_WinningCarriesThePointsToTheNextLevel()
        {
            Level level = play.StartLevel(2);
            play.Until(() => level.CurrentState == Level.State.Normal);
            level.LevelInfoManager.AddPoints(1234);
            foreach (Building building in level.Buildings)
                building.CurrentState = Building.State.Destroyed;
            play.Frames(8);

            Assert.Equal(Level.State.LevelWon, level.CurrentState);
            Assert.Equal("NextLevel", level.ActiveMenu.SelectedOption.Tag);
            play.Press(Buttons.A);
            play.Settle();

            Assert.Equal((3, 1234L), (GameData.CurrentPlayer.CurrentLevel, GameData.CurrentPlayer.CurrentPoints));
            Assert.Equal(Level.State.Normal, play.Level.CurrentState);
        }

        [Fact]
        public void Job08_BonusRoundFireballsDownAPlane()
        {
            Level level = play.StartLevel(4, seed: 4);
            Dinosaur dinosaur = level.Dinosaur;
            play.Until(() => dinosaur.CurrentState == Dinosaur.State.Normal);
            Assert.Equal(Level.GameMode.BonusRound, level.CurrentGameMode);
            Assert.Null(level.Chopper);

            // A first fireball, shot high, shows its path (flown at a steady speed across)
            play.Stick(0, 1);
            // Holding up until MouthRotation is below -0.8 gives the steep first shot.
            play.Until(() => dinosaur.MouthRotation < -0.8f);
            play.Stick(0, 0);
            var path = new List<Vector2> { dinosaur.GetMouthPosition() };
            // A is held for one frame and then released, so exactly one fireball launches.
            play.Hold(Buttons.A, true);
            play.Frames(1);
            play.Hold(Buttons.A, false);
            // The launch X velocity is taken as the fireball's steady speed; Miss divides by it to
            // time the flight.
            float speed = dinosaur.Fireball.Body.LinearVelocity.X;
            // One position is recorded per frame while the fireball flies, giving the path that
            // Miss interpolates over.
            while (dinosaur.Fireball.CurrentState == Fireball.State.Flying)
            {
                path.Add(dinosaur.Fireball.Body.Position);
                play.Frames(1);
            }
            Assert.Empty(dinosaur.ShotBubbles);

            // Then one is shot as a plane comes to where the path first crosses its height when the fireball gets there
            float Miss(Vector2 plane, float planeSpeed)
            {
                for (int i = 1; i < path.Count; i++)
                    if ((path[i - 1].Y - plane.Y) * (path[i].Y - plane.Y) <= 0 && path[i - 1].Y != path[i].Y)
                    {
                        float x = MathHelper.Lerp(path[i - 1].X, path[i].X, (plane.Y - path[i - 1].Y) / (path[i].Y - path[i - 1].Y));
                        // Flight time to x is the distance from launch over speed, plus one 1/60 s
                        // frame. The result is where the plane will be then, minus x. Example:
                        // with path[0].X 0, x 400 and speed 600, t = 0.6833 s, so a plane at 100
                        // moving 200 per second reaches 236.7 and Miss is -163.3, far outside the
                        // firing window.
                        return plane.X + planeSpeed * ((x - path[0].X) / speed + 1 / 60f) - x;
                    }
                // NaN means the path never reaches that height. Any comparison with NaN is false,
                // so no shot is fired.
                return float.NaN;
            }
            play.Until(() =>
            {
                // A shot fires only when no fireball is in flight and a flying plane's predicted
                // miss lies between -50 and 20. That window is centred on -15.
                if (dinosaur.Fireball.CurrentState != Fireball.State.Flying && level.FighterPlanes.Any(plane =>
                    plane.CurrentState == FighterPlane.State.Flying && Math.Abs(Miss(plane.Body.Position, plane.Body.LinearVelocity.X) + 15) < 35))
                {
                    play.Hold(Buttons.A, true);
                    play.Frames(1);
                    play.Hold(Buttons.A, false);
                }
                return level.LevelInfoManager.PlanesDestroyed > 0;
            }, 1800);
            Assert.Contains(level.FighterPlanes, plane => plane.CurrentState == FighterPlane.State.Crashing);
        }

        [Fact]
        public void Job09_EndSequenceAfterLevelThirtyRanksTheFinalScore()
        {
            Level level = play.StartLevel(30);
            play.Until(() => level.CurrentState == Level.State.Normal);
            // The 60000 points go in before the buildings are destroyed, so they count in the
            // final score that gets ranked.
            level.LevelInfoManager.AddPoints(60000);
            foreach (Building building in level.Buildings)
                building.CurrentState = Building.State.Destroyed;
            // Eight frames let the won state and its menu appear before A is pressed.
            play.Frames(8);
            play.Press(Buttons.A);

            // The top highscore is checked right after the press and before Settle.
            Assert.Equal((GameData.CurrentPlayer.Name, 60000L), (GameData.Instance.Highscores[0].PlayerName, GameData.Instance.Highscores[0].Score));
            play.Settle();
            Assert.Equal(Level.State.EndSequence, play.Level.CurrentState);
            EndCutSequence end = (EndCutSequence)Play.Get(play.Level, "endCutSequence");
            play.Until(() => end.CurrentEndSequenceState == EndCutSequence.EndSequenceState.DinosaurTalking, 3600);
            play.Until(() => play.Level.CurrentState == Level.State.ShowingMainMenu, 3600);
        }

        [Fact]
        public void Job10_PauseByStartOrAnUnpluggedPad()
        {
            Level level = play.StartLevel(1);
            play.Until(() => level.CurrentState == Level.State.Normal);

            play.Press(Buttons.Start);
            Assert.Equal(Level.State.Paused, level.CurrentState);
            Assert.Equal(new[] { "BuyGame", "ReturnFromPause", "ReturnMainMenu" }, level.ActiveMenu.Options.Select(option => option.Tag));
            play.Choose("ReturnFromPause");
            play.Press(Buttons.A);
            Assert.Equal(Level.State.Normal, level.CurrentState);

            // Unplugging the pad pauses the game without any button press. The pad is plugged back
            // in first so the menu can then be driven.
            play.Unplug();
            Assert.Equal(Level.State.Paused, level.CurrentState);
            play.Plug();
            play.Choose("ReturnMainMenu");
            play.Press(Buttons.A);
            play.Settle();
            Assert.Equal(Level.State.ShowingMainMenu, play.Level.CurrentState);
        }

        [Fact]
        public void Job11_OptionsSetTheVolumesAndVibration()
        {
            play.ToMainMenu();
            play.Choose("Options");
            play.Press(Buttons.A);

            // Sixty frames of DPadRight take the effects volume from its 0.8 default up to 1. The
            // 150 frames of DPadLeft on the next slider take the music from 0.8 down to 0.
            play.Hold(Buttons.DPadRight, true);
            play.Frames(60);
            play.Hold(Buttons.DPadRight, false);
            play.Press(Buttons.DPadDown);
            play.Hold(Buttons.DPadLeft, true);
            play.Frames(150);
            play.Hold(Buttons.DPadLeft, false);
            // A on the third option switches vibration off.
            play.Press(Buttons.DPadDown, Buttons.A);

            Player player = GameData.CurrentPlayer;
            Assert.Equal((1f, 0f, false), (player.FxVolume, player.MusicVolume, player.GamepadVibration));
            // The new volumes are also applied to the audio engine, not only stored on the player.
            Assert.Equal((1f, 0f), (SoundEffect.MasterVolume, MediaPlayer.Volume));
            Assert.Equal("Gamepad Vibration Off", ((TextMenuOption)play.Level.ActiveMenu.SelectedOption).Text);
            play.Press(Buttons.DPadDown, Buttons.A);
            Assert.Equal(Level.State.ShowingMainMenu, play.Level.CurrentState);
            play.Choose("Options");
            play.Press(Buttons.A);
            // Reopening Options shows the slider read back from the player at 1.
            Assert.Equal(1f, ((SliderMenuOption)play.Level.ActiveMenu.Options[0]).SliderValue);
        }

        [Fact]
        public void Job12_HighScoresShowTheTables()
        {
            play.ToMainMenu();
            play.Choose("Highscores");
            play.Press(Buttons.A);
            play.Frames(8);

            Assert.Equal(Level.State.ShowingHighscores, play.Level.CurrentState);
            Assert.IsType<HighscoresMenuOption>(play.Level.ActiveMenu.Options[0]);
            // The relative path resolves from the working directory. The shipped file is the
            // expected source of the tables, entry for entry and in order.
            XElement file = XElement.Load("Content/PlayerData/PlayerData.xml");
            Assert.Equal(file.Descendants("Highscore").Select(entry => (string)entry.Attribute("Score")),
                GameData.Instance.Highscores.Select(highscore => highscore.Score.ToString()));
            Assert.Equal(file.Descendants("BigWord").Select(entry => (string)entry.Attribute("PlayerName") + ":" + (string)entry.Attribute("Word")),
                GameData.Instance.BigWords.Select(bigWord => bigWord.PlayerName + ":" + bigWord.Word));
        }

        [Fact]
        public void Job13_CreditsScrollUpAndFadeIn()
        {
            play.ToMainMenu();
            play.Choose("Credits");
            play.Press(Buttons.A);
            IList credits = (IList)Play.Get(play.Level.ActiveMenu.Options[0], "credits");
            object first = credits[0];
            play.Frames(20);

            Assert.Equal(File.ReadAllLines("Content/Words/Credits.txt").Length, credits.Count);
            // The first credits line is read through reflection. A Y below 495 shows it has
            // scrolled up, and an alpha above zero shows it has started to fade in.
            Assert.True(((Vector2)first.GetType().GetProperty("Position").GetValue(first)).Y < 495);
            Assert.True(((Color)first.GetType().GetProperty("TintColor").GetValue(first)).A > 0);
        }

        [Fact]
        public void Job14_BuyInTrialContinueInTheFullVersion()
        {
            play.ToMainMenu();
            Assert.Equal("BuyGame", play.Level.ActiveMenu.SelectedOption.Tag);
            // Guide.ShowMarketplace only writes to stderr, so buying leaves the game in trial and
            // on the main menu.
            play.Press(Buttons.A);
            Assert.True(Guide.IsTrialMode);
            Assert.Equal(Level.State.ShowingMainMenu, play.Level.CurrentState);

            Guide.IsTrialMode = false;
            try
            {
                play.Frames(2);
                MenuOption continueGame = play.Level.ActiveMenu.Options[1];
                // With the full version on but CurrentLevel still 0, ContinueGame is shown but
                // cannot be selected. The up-then-down round trip ends on Options.
                Assert.Equal(("ContinueGame", false), (continueGame.Tag, continueGame.Selectable));
                play.Press(Buttons.DPadUp, Buttons.DPadDown);
                Assert.Equal("Options", play.Level.ActiveMenu.SelectedOption.Tag);
                // A nonzero level, after two frames, makes ContinueGame selectable.
                GameData.CurrentPlayer.CurrentLevel = 5;
                play.Frames(2);
                play.Press(Buttons.DPadUp);
                Assert.Same(continueGame, play.Level.ActiveMenu.SelectedOption);
                play.Press(Buttons.A);
                play.Settle();
                Assert.Equal((Level.State.Normal, Level.GameMode.Normal), (play.Level.CurrentState, play.Level.CurrentGameMode));
                Assert.Equal(5, GameData.CurrentPlayer.CurrentLevel);
            }
            finally
            {
                // The static Guide flag is put back to its trial default so later jobs start
                // unpaid.
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void Job15_SaveKeepsProgressOnTheStorageDevice()
        {
            // The expected file lies under XDG_DATA_HOME, where StorageDevice.OpenContainer puts
            // title folders on Linux. The variable must be set, because Path.Combine throws on
            // null.
            string file = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Dinosaur/Content/PlayerData/PlayerData.xml");
            play.ToMainMenu();
            // In trial, Save reports success but writes no file to the device.
            Assert.True(GameData.Instance.Save());
            Assert.False(File.Exists(file));

            Guide.IsTrialMode = false;
            try
            {
                play.ToMainMenu();
                Assert.True(File.Exists(file));
                GameData.CurrentPlayer.CurrentLevel = 9;
                play.Choose("Options");
                play.Press(Buttons.A);
                play.Choose("GamepadVibration");
                play.Press(Buttons.A, Buttons.DPadDown, Buttons.A);

                play.ToMainMenu();
                Assert.Equal((9, false), (GameData.CurrentPlayer.CurrentLevel, GameData.CurrentPlayer.GamepadVibration));

                // A copy that can't be read: the shipped player data is read instead
                File.WriteAllText(file, "<Data><Players>");
                play.ToMainMenu();
                Assert.Equal((0, 10), (GameData.CurrentPlayer.CurrentLevel, GameData.Instance.Highscores.Count));
            }
            finally
            {
                Guide.IsTrialMode = true;
                // Clearing the device and deleting the file keeps the next run from picking up
                // this saved copy.
                Globals.Instance.StorageDevice = null;
                File.Delete(file);
            }
        }

        [Fact]
        public void Job16_ExitFadesOutAndCloses()
        {
            play.ToMainMenu();
            play.Choose("ExitGame");
            play.Press(Buttons.A);
            // Exits counts exit requests. The wait is capped at 120 frames for the fade to finish.
            play.Until(() => play.Exits > 0, 120);

            Assert.Equal(255, ((Color)Play.Get(play.Dino, "blackScreenColor")).A);
            play.Exits = 0;
            // The exit is undone and the level is sent back to the main menu, so the shared game
            // stays usable after this last job.
            play.Level.CurrentNextState = Level.NextState.MainMenu;
            play.Settle();
        }
    }
}
