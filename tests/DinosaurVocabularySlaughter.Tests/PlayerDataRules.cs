/*
 * Checks the player data's rules: where the current player's score and a new word enter the ranked
 * lists, that saved data reads back unchanged under a German culture, and that a level whose save
 * fails sends the game to the start screen. ForTester sets the current player before a fresh
 * GameData is built. The storage tests switch off trial mode and select a storage device through
 * Guide, then undo both in finally blocks, because Globals and the game are shared by every test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DinosaurVocabularySlaughter.Data;
using DinosaurVocabularySlaughter.LevelObjects;
using DinosaurVocabularySlaughter.LevelObjects.BuildingObjects;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DinosaurVocabularySlaughter.Tests
{
    /// <summary>
    /// The player data's rules: the high-score and top-word rankings, saving and reading back, a failed save.
    /// </summary>
    public class PlayerDataRules
    {
        /// <summary>
        /// The shared game; only the last test here uses it.
        /// </summary>
        private readonly Play play = Play.Game;

        /// <summary>
        /// The Player arguments are name, difficulty, level, points, effects volume, music volume
        /// and vibration, as the tuple in the save test reads them back.
        /// </summary>
        private static GameData ForTester(long points)
        {
            GameData.CurrentPlayer = new Player("Tester", Difficulty.Normal, 0, points, 0.8f, 0.8f, true);
            return new GameData();
        }

        /// <summary>
        /// 30000 ties Dino and must enter at index 1, above the equal score, pushing Dino to index
        /// 2; 999 is below Tiny's 1000, so it is not listed and Tiny stays third.
        /// </summary>
        [Theory]
        [InlineData(30000, 1)]
        [InlineData(999, -1)]
        public void HighScoreTakesItsRankAboveEqualScores(long points, int rank)
        {
            GameData data = ForTester(points);
            data.Highscores = new List<Highscore> { new Highscore("Rex", 50000), new Highscore("Dino", 30000), new Highscore("Tiny", 1000) };

            data.CheckHighscore();

            Assert.Equal(rank, data.Highscores.FindIndex(highscore => highscore.PlayerName == "Tester"));
            Assert.Equal(rank < 0 ? "Tiny" : "Dino", data.Highscores[2].PlayerName);
        }

        /// <summary>
        /// "wave" must enter at index 1, between explosion and giant, pushing giant to index 2;
        /// "cat" enters nowhere and city stays third.
        /// </summary>
        [Theory]
        [InlineData("wave", 1)]
        [InlineData("cat", -1)]
        public void TopWordTakesItsRankByWordPower(string word, int rank)
        {
            GameData data = ForTester(0);
            data.BigWords = new List<BigWord> { new BigWord("Rex", "explosion"), new BigWord("Dino", "giant"), new BigWord("Tiny", "city") };

            // The first call reports whether the word entered the list.
            Assert.Equal(rank >= 0, data.CheckBigWord(word, data.GetWordPower(word)));
            // The same word again is rejected, so the list never holds it twice.
            Assert.False(data.CheckBigWord(word, data.GetWordPower(word)));

            Assert.Equal(rank, data.BigWords.FindIndex(bigWord => bigWord.Word == word));
            Assert.Equal(rank < 0 ? "city" : "giant", data.BigWords[2].Word);
        }

        [Fact]
        public void SavedDataReadsBackInTheFullVersion()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            Guide.IsTrialMode = false;
            // Begin and End are called back to back to get the device at once; in this run it
            // stores under the temporary XDG_DATA_HOME folder Play created.
            Globals.Instance.StorageDevice = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null));
            try
            {
                // German writes decimals with a comma, so 0.3f and 0.7f reading back equal shows
                // the saved numbers do not depend on the culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                GameData data = ForTester(0);
                data.Players.Add(new Player("Tester", Difficulty.Hard, 17, 123456, 0.3f, 0.7f, false));
                data.Highscores[0] = new Highscore("Tester", 99999);
                data.BigWords[0] = new BigWord("Tester", "jazz");
                Assert.True(data.Save());

                // A new GameData reads what was just saved.
                GameData back = new GameData();

                Player player = back.Players.Single();
                Assert.Equal(("Tester", Difficulty.Hard, 17, 123456L, 0.3f, 0.7f, false), (player.Name, player.CurrentDifficulty,
                    player.CurrentLevel, player.CurrentPoints, player.FxVolume, player.MusicVolume, player.GamepadVibration));
                Assert.Equal(("Tester", 99999L, "jazz"), (back.Highscores[0].PlayerName, back.Highscores[0].Score, back.BigWords[0].Word));
                // Both lists must come back with ten entries, not only the replaced first ones.
                Assert.Equal((10, 10), (back.Highscores.Count, back.BigWords.Count));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                Guide.IsTrialMode = true;
                Globals.Instance.StorageDevice = null;
                // Removes the saved Dinosaur folder so later tests start without saved data.
                Directory.Delete(Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Dinosaur"), true);
            }
        }

        [Fact]
        public void NextLevelThatCannotSaveReturnsToTheStartScreen()
        {
            Level level = play.StartLevel(1);
            play.Until(() => level.CurrentState == Level.State.Normal);
            // Marking every building destroyed ends the level; eight frames later the A press
            // below acts on its end menu.
            foreach (Building building in level.Buildings)
                building.CurrentState = Building.State.Destroyed;
            play.Frames(8);
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Guide.IsTrialMode = false;
            Globals.Instance.StorageDevice = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null));
            // The assembly's location is a file, not a folder, so the save cannot create its data
            // there and fails.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", typeof(Level).Assembly.Location);
            try
            {
                play.Press(Buttons.A);
                play.Settle();

                Assert.Equal(Level.State.ShowingStartScreen, play.Level.CurrentState);
                Assert.StartsWith("You have been returned to the start screen", Globals.Instance.StartScreenMessage[0]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                Guide.IsTrialMode = true;
                Globals.Instance.StorageDevice = null;
                // Cleared so later tests do not see this message on the start screen.
                Globals.Instance.StartScreenMessage = null;
            }
        }
    }
}
