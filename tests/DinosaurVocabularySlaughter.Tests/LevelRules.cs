/*
 * Drives the one shared game through Play to check that a level number and difficulty choose the
 * level's state, mode and time limit, that an empty clock loses a normal level but ends the bonus
 * round won, that paused time goes back to the level clock and the chopper, and that menu moves
 * skip options that cannot be selected. Each test reaches its screen from the start screen, so it
 * does not depend on where the previous test left the game. Running out of time is forced by
 * moving StartTime back rather than by waiting in real time.
 */
using System;
using DinosaurVocabularySlaughter.Data;
using DinosaurVocabularySlaughter.LevelObjects;
using DinosaurVocabularySlaughter.LevelObjects.PlayerObjects;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DinosaurVocabularySlaughter.Tests
{
    /// <summary>
    /// The level rules: which level a number makes, losing, the bonus round's end, pausing the clock, menus.
    /// </summary>
    public class LevelRules
    {
        /// <summary>
        /// Play.Game is one instance for the whole run, so every test drives the same DinosaurGame
        /// and its state carries over.
        /// </summary>
        private readonly Play play = Play.Game;

        /// <summary>
        /// Each row is one case: level 4 on Easy, for instance, must be a Normal-state bonus round
        /// with 33000 ms to complete.
        /// </summary>
        [Theory]
        [InlineData(0, Difficulty.Normal, Level.State.Tutorial, Level.GameMode.Normal, 120000)]
        [InlineData(3, Difficulty.Hard, Level.State.Normal, Level.GameMode.Normal, 75000)]
        [InlineData(4, Difficulty.Easy, Level.State.Normal, Level.GameMode.BonusRound, 33000)]
        [InlineData(31, Difficulty.Easy, Level.State.EndSequence, Level.GameMode.Normal, 705000)]
        public void LevelNumberChoosesStateModeAndTime(int number, Difficulty difficulty, Level.State state, Level.GameMode mode, float time)
        {
            Level level = play.StartLevel(number, difficulty);

            // Compared as one tuple, so a failure shows all three values together.
            Assert.Equal((state, mode, time), (level.CurrentState, level.CurrentGameMode, level.TimeToComplete));
        }

        [Fact]
        public void RunningOutOfTimeLosesAndRestartPlaysTheLevelAgain()
        {
            Level level = play.StartLevel(2);
            // Waits for Normal so the clock is running before it is moved.
            play.Until(() => level.CurrentState == Level.State.Normal);

            // Moving StartTime back by the whole TimeToComplete counts the full time as spent
            // without waiting for it.
            level.StartTime -= TimeSpan.FromMilliseconds(level.TimeToComplete);
            // Eight frames for the level to see the empty clock and reach its end state.
            play.Frames(8);

            Assert.Equal((Level.State.LevelLost, "You ran out of time.", Dinosaur.State.Dying), (level.CurrentState, level.EndMessage,
                level.Dinosaur.CurrentState));
            // The lost menu starts on RestartLevel, so one A press chooses it.
            Assert.Equal("RestartLevel", level.ActiveMenu.SelectedOption.Tag);
            play.Press(Buttons.A);
            play.Settle();
            // Restarting builds a new Level object; the player's CurrentLevel stays 2.
            Assert.NotSame(level, play.Level);
            Assert.Equal((2, Level.State.Normal), (GameData.CurrentPlayer.CurrentLevel, play.Level.CurrentState));
        }

        [Theory]
        [InlineData(false, "I'm sure you excel at grammar...")]
        [InlineData(true, "Perfect!")]
        public void BonusRoundEndsWonRatedByThePlanesDowned(bool allDowned, string message)
        {
            Level level = play.StartLevel(8);
            play.Until(() => level.CurrentState == Level.State.Normal);
            // Setting PlanesDestroyed equal to PlanesSurvived is the all-downed case; otherwise
            // the counts stay as they were when the level started.
            if (allDowned)
                level.LevelInfoManager.PlanesDestroyed = level.LevelInfoManager.PlanesSurvived;

            level.StartTime -= TimeSpan.FromMilliseconds(level.TimeToComplete);
            play.Frames(8);

            // Both cases end as LevelWon; only the message depends on the planes downed.
            Assert.Equal((Level.State.LevelWon, message), (level.CurrentState, level.EndMessage));
        }

        [Fact]
        public void PausedTimeIsGivenBackToTheLevelClock()
        {
            Level level = play.StartLevel(1);
            play.Until(() => level.CurrentState == Level.State.Normal);

            play.Press(Buttons.Back);
            // Read once the Back press has paused the level.
            float timeLeft = level.TimeLeft;
            play.Frames(90);
            play.Press(Buttons.B);

            Assert.Equal(Level.State.Normal, level.CurrentState);
            Assert.True(level.TimePaused >= 1500);
            // Across the pause, the time left may move by at most 500 ms either way, because the
            // paused time is added back.
            Assert.InRange(timeLeft - level.TimeLeft, -500, 500);

            // The chopper's wait is given the paused time once: after its next flight it waits its interval, no more
            Chopper chopper = level.Chopper;
            chopper.Crash(false);
            // Dates the crash 8 seconds back so the chopper can return to Waiting within the frame
            // limit of Until.
            Play.Set(chopper, "crashTime", DateTime.Now.AddSeconds(-8));
            play.Until(() => chopper.CurrentState == Chopper.State.Waiting);
            // Dates the last appearance just over one interval back; if the paused time were added
            // again, the chopper would still be Waiting after the next frame.
            Play.Set(chopper, "lastAppearanceTime", DateTime.Now.AddMilliseconds(-(float)Play.Get(chopper, "nextAppearanceInterval") - 100));
            play.Frames(1);
            Assert.NotEqual(Chopper.State.Waiting, chopper.CurrentState);
        }

        [Fact]
        public void MenuSelectionSkipsOptionsThatCannotBeSelected()
        {
            play.ToMainMenu();
            play.Choose("Highscores");
            // A opens the highscores screen; the down and up presses must both leave
            // BackToMainMenu selected.
            play.Press(Buttons.A, Buttons.DPadDown);
            Assert.Equal("BackToMainMenu", play.Level.ActiveMenu.SelectedOption.Tag);
            play.Press(Buttons.DPadUp);
            Assert.Equal("BackToMainMenu", play.Level.ActiveMenu.SelectedOption.Tag);
        }
    }
}
