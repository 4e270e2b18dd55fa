/*
 * Keeps the in-level score, bonus time and top-word notices, and draws the level's info panel.
 * Points, time and words each go into their own queue. Update runs a separate fade state machine
 * for each queue: the head item is shown as a label that fades in and out, and only then is it
 * applied, points into Points and seconds into level.BonusTime. Draw picks which panel lines
 * appear from the level's game mode and state. Fade speed is counted per Update call, so its
 * duration depends on the frame rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DinosaurVocabularySlaughter;
using DinosaurVocabularySlaughter.Data;
using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects.PlayerObjects
{
    public class LevelInfoManager : LevelObject
    {
        /// <summary>
        /// This holds points earned in this level only. Draw adds the player's stored CurrentPoints
        /// to get the total shown.
        /// </summary>
        private long points; public long Points { get { return points; } set { points = value; } }

        /// <summary>
        /// Queued amounts are applied one at a time, each after its label has faded in and out.
        /// </summary>
        private List<int> pointsToAdd;
        private Color addPointsTextColor;
        private State pointsState; public State PointsState { get { return pointsState; } set { pointsState = value; } }

        /// <summary>
        /// Holds whole seconds, as truncated by AddTime.
        /// </summary>
        private List<float> timeToAdd;
        private Color addTimeTextColor;
        /// <summary>
        /// TimeState and WordState start at the enum default, Inactive. PointsState is also set
        /// explicitly in the constructor.
        /// </summary>
        private State timeState; public State TimeState { get { return timeState; } set { timeState = value; } }

        private List<string> wordsToAdd;
        private Color addWordTextColor;
        private State wordState; public State WordState { get { return wordState; } set { wordState = value; } }

        private Color textColor;

        private string timeToDisplay;
        private int minutes;

        public float ADD_TIME = 3000;

        /// <summary>
        /// Captured once so Draw can compare it with the shrinking level.Buildings.Count to show
        /// progress.
        /// </summary>
        private int totalBuildingCount;

        private int planesDestroyed; public int PlanesDestroyed { get { return planesDestroyed; } set { planesDestroyed = value; } }
        private int planesSurvived; public int PlanesSurvived { get { return planesSurvived; } set { planesSurvived = value; } }

        public LevelInfoManager(Level level) : base(level)
        {
            this.Points = 0;

            pointsToAdd = new List<int>();
            // Alpha starts at 0, so the labels stay invisible until a fade begins.
            addPointsTextColor = new Color(255, 168, 116, 0);

            timeToAdd = new List<float>();
            addTimeTextColor = new Color(255, 168, 116, 0);

            wordsToAdd = new List<string>();
            addWordTextColor = new Color(255, 116, 116, 0);

            textColor = new Color(214, 168, 116);

            totalBuildingCount = level.Buildings.Count;

            PointsState = State.Inactive;
        }

        // This is called at the plane has been destroyed
        public void AddPoints(int points)
        {
            // In Endless mode the points are dropped rather than queued.
            if (level.CurrentGameMode != Level.GameMode.Endless)
                pointsToAdd.Add(points);
        }

        // Time is added if a minute power up was acquired
        public void AddTime(float time)
        {
            // Milliseconds are truncated to whole seconds. For example, 1500 becomes 1, and the
            // extra 500 ms is lost when Update multiplies back by 1000.
            timeToAdd.Add((int)(time / 1000));
        }

        // Words are added if you got a new top word
        public void AddWord(string word)
        {
            wordsToAdd.Add(word);
        }

        public void AddPlane(bool destroyed)
        {
            if (destroyed)
                PlanesDestroyed++;
            else
                PlanesSurvived++;
        }

        /// <summary>
        /// Each state machine handles one item at a time. Inactive moves to FadingIn once its queue
        /// is non-empty. Alpha then rises 4 per update and reaches 255 after 64 updates (63 × 4 =
        /// 252, then clamped). It falls 5 per update to 0 after 51 more, and only then is the head
        /// item applied and removed. One item takes about 116 updates, and queued items follow one
        /// after another.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            switch (PointsState)
            {
                case State.Inactive:
                    if (pointsToAdd.Count > 0)
                        PointsState = State.FadingIn;
                    break;

                case State.FadingIn:
                    addPointsTextColor.A = (byte)MathHelper.Min(addPointsTextColor.A + 4, 255);
                    if (addPointsTextColor.A == 255)
                        PointsState = State.FadingOut;
                    break;

                case State.FadingOut:
                    addPointsTextColor.A = (byte)MathHelper.Max(addPointsTextColor.A - 5, 0);
                    if (addPointsTextColor.A == 0)
                    {
                        // Points count only at the end of the fade. GetTotalPoints includes the
                        // ones still queued.
                        Points += pointsToAdd[0];
                        pointsToAdd.RemoveAt(0);
                        PointsState = State.Inactive;
                    }
                    break;
            }
            switch (TimeState)
            {
                case State.Inactive:
                    if (timeToAdd.Count > 0)
                        TimeState = State.FadingIn;
                    break;

                case State.FadingIn:
                    addTimeTextColor.A = (byte)MathHelper.Min(addTimeTextColor.A + 4, 255);
                    if (addTimeTextColor.A == 255)
                        TimeState = State.FadingOut;
                    break;

                case State.FadingOut:
                    addTimeTextColor.A = (byte)MathHelper.Max(addTimeTextColor.A - 5, 0);
                    if (addTimeTextColor.A == 0)
                    {
                        level.BonusTime += timeToAdd[0] * 1000;
                        timeToAdd.RemoveAt(0);
                        TimeState = State.Inactive;
                    }
                    break;
            }
            switch (WordState)
            {
                case State.Inactive:
                    if (wordsToAdd.Count > 0)
                        WordState = State.FadingIn;
                    break;

                case State.FadingIn:
                    addWordTextColor.A = (byte)MathHelper.Min(addWordTextColor.A + 4, 255);
                    if (addWordTextColor.A == 255)
                        WordState = State.FadingOut;
                    break;

                case State.FadingOut:
                    addWordTextColor.A = (byte)MathHelper.Max(addWordTextColor.A - 5, 0);
                    if (addWordTextColor.A == 0)
                    {
                        wordsToAdd.RemoveAt(0);
                        WordState = State.Inactive;
                    }
                    break;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Nothing is drawn during the bonus round intro.
            if (level.CurrentState == Level.State.Normal && level.CurrentGameMode == Level.GameMode.BonusRound
                && (DateTime.Now - level.StartTime).TotalMilliseconds < Level.BONUS_ROUND_INTRO_TIME)
            { } // Don't display anything
            else
            {
                switch (level.CurrentGameMode)
                {
                    case Level.GameMode.Normal:
                        spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], "Progress", new Vector2(130, 230), textColor, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 1);
                        for (int i = 0; i < totalBuildingCount; i++)
                            spriteBatch.Draw(Globals.Instance.Textures["ProgressMarkerBase"].texture, new Vector2(131+3 + i * 7, 295), null, Color.White, 0, Globals.Instance.Textures["ProgressMarkerBase"].origin, 1, SpriteEffects.None, 0);
                        // The dinosaur marker moves one 7-pixel step along the row of base markers
                        // for each building removed from level.Buildings since construction.
                        spriteBatch.Draw(Globals.Instance.Textures["ProgressMarkerDinosaur"].texture, new Vector2(131-3 + (totalBuildingCount - level.Buildings.Count) * 7, 279), null, Color.White, 0, Globals.Instance.Textures["ProgressMarkerDinosaur"].origin, 1, SpriteEffects.None, 0);
                        break;
                    case Level.GameMode.Endless:
                        spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], "Miles walked", new Vector2(130, 150), textColor, 0, Vector2.Zero, 0.35f, SpriteEffects.None, 1);
                        // Distance is the horizontal scroll divided by 800. For example, an offset
                        // of 2000 shows "2.5".
                        string distance = (level.ScreenOffset.X / 800).ToString("#0.0");
                        spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], distance, new Vector2(130, 180), textColor, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 1);
                        break;
                }
                if (level.CurrentGameMode == Level.GameMode.Normal || level.CurrentGameMode == Level.GameMode.BonusRound)
                {
                    spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], "Level", new Vector2(130, 70), textColor, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 1);
                    spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], GameData.CurrentPlayer.CurrentLevel + "/" + Globals.LEVEL_COUNT, new Vector2(130, 100), textColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1);

                    spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], "Points", new Vector2(130, 150), textColor, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 1);
                    // "##,0" groups thousands, so 12345 shows as "12,345".
                    string pointsString = (GameData.CurrentPlayer.CurrentPoints + this.Points).ToString("##,0");
                    spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], pointsString, new Vector2(130, 180), textColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1);
                    // The pending "+N" label is placed after the total at roughly 16 pixels per
                    // character.
                    if (pointsToAdd.Count > 0)
                        spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], "+" + pointsToAdd[0],
                            new Vector2(135 + pointsString.Length * 16, 185), addPointsTextColor, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 1);
                }
                if (level.CurrentGameMode == Level.GameMode.BonusRound)
                {
                    spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], "Planes Destroyed", new Vector2(130, 230), textColor, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 1);
                    spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], PlanesDestroyed + "/" + PlanesSurvived, new Vector2(130, 260), textColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1);
                }

                if (level.CurrentGameMode != Level.GameMode.Endless)
                {
                    // The text is recomputed only while the level runs, so pausing, winning or
                    // losing freezes the last value. Until the first computation it stays null and
                    // the time block is skipped.
                    if (level.CurrentState != Level.State.Paused && level.CurrentState != Level.State.LevelLost && level.CurrentState != Level.State.LevelWon)
                    {
                        timeToDisplay = "";
                        minutes = 0;

                        // For example, 125000 ms gives 125 s, which splits into 2 minutes and 5 s
                        // and shows as "2m 5s". At 60 s or less no minute part is shown and
                        // minutes stays 0.
                        float time = level.TimeLeft / 1000;
                        if (time > 60)
                        {
                            minutes = (int)(time / 60);
                            time = time % 60;
                            timeToDisplay = minutes + "m ";
                        }

                        timeToDisplay += (int)time + "s";
                    }
                    if (timeToDisplay != null)
                    {
                        // Under a minute the time is drawn larger and in red, except in the bonus
                        // round.
                        bool displayInRed = minutes == 0 && level.CurrentGameMode != Level.GameMode.BonusRound;
                        spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], "Time Left", new Vector2(130, displayInRed ? 300 : 310), displayInRed ? Color.Red : textColor, 0, Vector2.Zero, displayInRed ? 0.65f : 0.45f, SpriteEffects.None, 1);
                        spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], timeToDisplay, new Vector2(130, 340), displayInRed ? Color.Red : textColor, 0, Vector2.Zero, displayInRed ? 0.65f : 0.5f, SpriteEffects.None, 1);
                        // The "+Ns" label position depends on whether a minute part is shown.
                        if (timeToAdd.Count > 0)
                            spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], "+" + timeToAdd[0] + "s",
                                minutes == 0 ? new Vector2(150 + timeToDisplay.Length * 15, 345) : new Vector2(141 + timeToDisplay.Length * 15, 340),
                                addTimeTextColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1);
                    }
                }

                // The top-word notice is shown in every mode, Endless included.
                if (wordsToAdd.Count > 0)
                    spriteBatch.DrawString(Globals.Instance.Fonts["LevelInfo"], "New Top Word: " + wordsToAdd[0] + "!", new Vector2(130, 385), addWordTextColor, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 1);
            }
        }

        /// <summary>
        /// Includes queued points not yet applied, so the result does not depend on how far the
        /// fade animation has run.
        /// </summary>
        public long GetTotalPoints()
        {
            long total = Points;
            foreach (int val in pointsToAdd)
            {
                total += val;
            }
            
            return total;
        }

        /// <summary>
        /// Shared by the points, time and word label state machines.
        /// </summary>
        public enum State
        {
            Inactive,
            FadingIn,
            FadingOut
        }
    }
}
