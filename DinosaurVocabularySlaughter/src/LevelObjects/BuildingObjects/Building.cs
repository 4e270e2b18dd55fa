/*
 * Represents one destructible building in a level as a row of physics-backed columns made of
 * blocks, plus the bubbles attached to it. On creation it picks a tint and splits a requested
 * block count into columns 48 units apart, each added to the level right away. Each frame it
 * updates and draws only while its left edge is left of the screen's right side. It drops columns
 * whose bodies fall below Y 1440 and marks itself Destroyed once no column remains Normal.
 * GetGeometryOwner maps a collision geometry back to the bubble or column that owns it.
 */
using DinosaurVocabularySlaughter.Data;
using FarseerGames.FarseerPhysics.Collisions;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DinosaurVocabularySlaughter.LevelObjects.BuildingObjects
{
    public class Building : LevelObject
    {
        public enum State
        {
            Normal, 
            Destroyed,

        }
        /// <summary>
        /// The row is chosen by BuildingType and the column at random, so BuildingType must be 0 to
        /// 3; rows 1 and 2 hold the same four colours.
        /// </summary>
        private static Color[,] colors = new Color[4, 4] 
        { 
            { new Color(166, 163, 158), new Color(166, 143, 158), new Color(166, 163, 138), new Color(146, 163, 158) }, 
            { new Color(154, 118, 75), new Color(154, 118, 75), new Color(157, 126, 101), new Color(177, 105, 67) }, 
            { new Color(154, 118, 75), new Color(154, 118, 75), new Color(157, 126, 101), new Color(177, 105, 67) }, 
            { new Color(188, 175, 157), new Color(188, 165, 157), new Color(178, 175, 157), new Color(188, 175, 147) }, 
        };
        private List<Column> columns;
        private List<Bubble> bubbles;
        private State currentState;
        private int buildingType;
        private float positionX;
        public List<Column> Columns
        {
            get { return columns; }
            set { columns = value; }
        }
        public List<Bubble> AttachedBubbles
        {
            get { return bubbles; }
            set { bubbles = value; }
        }
        public State CurrentState
        {
            get { return currentState; }
            set { currentState = value; }
        }
        public int BuildingType
        {
            get { return buildingType; }
            set { buildingType = value; }
        }
        public float PositionX
        {
            get { return positionX; }
            set { positionX = value; }
        }
        public Building(Level level, int buildingType, float positionX, int blockCount)
            : base(level)
        {
            BuildingType = buildingType;
            PositionX = positionX;
            Columns = new List<Column>();
            AttachedBubbles = new List<Bubble>();
            GenerateRandomBlocks(blockCount);
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            // The 48 margin, one column width, lets Draw start one column earlier than DrawOnTop
            // and Update. There is no left-edge check, so buildings scrolled off the left side are
            // still drawn.
            if (PositionX - level.ScreenOffset.X - 48 < Globals.SCREEN_RESOLUTION_X)
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    // Neighbours are passed so each column can draw relative to its sides; the
                    // outermost columns get null.
                    Column leftColumn = i > 0 ? Columns[i - 1] : null;
                    Column rightColumn = i < Columns.Count - 1 ? Columns[i + 1] : null;
                    Columns[i].Draw(spriteBatch, leftColumn, rightColumn);
                }
                foreach (Bubble attachment in AttachedBubbles)
                {
                    attachment.Draw(spriteBatch);

                }
            }
        }
        public void DrawOnTop(SpriteBatch spriteBatch)
        {
            if (PositionX - level.ScreenOffset.X < Globals.SCREEN_RESOLUTION_X)
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    Column leftColumn = i > 0 ? Columns[i - 1] : null;
                    Column rightColumn = i < Columns.Count - 1 ? Columns[i + 1] : null;
                    Columns[i].DrawOnTop(spriteBatch, leftColumn, rightColumn);
                }
            }

        }
        public override void Update(GameTime gameTime)
        {
            if (PositionX - level.ScreenOffset.X < Globals.SCREEN_RESOLUTION_X)
            {
                foreach (Bubble attachment in AttachedBubbles)
                {
                    attachment.Update(gameTime);

                }
                bool atLeastOneColumnNotDestroyed = false;
                for (int i = 0; i < Columns.Count; i++)
                {
                    Column column = Columns[i];

                    column.Update(gameTime);
                    // A column below Y 1440 is taken out of play. Its blocks are queued in the
                    // level's BlockCache in Endless mode and destroyed otherwise, and its body is
                    // removed from the physics simulator.
                    if (column.Body.Position.Y > 1440)
                    {
                        foreach (Block block in column.Blocks)
                        {
                            if (level.CurrentGameMode == Level.GameMode.Endless)
                            {
                                level.BlockCache.Enqueue(block);
                            }
                            else
                            {
                                block.Destroy();
                            }
                        }
                        level.PhysicsSimulator.Remove(column.Body);
                        Columns.RemoveAt(i);
                        // Stepping back keeps the next column from being skipped after RemoveAt.
                        i--;
                    }
                    if (column.CurrentState == Column.State.Normal)
                    {
                        atLeastOneColumnNotDestroyed = true;
                    }
                }
                // An empty column list also counts as destroyed; this only ever moves the state
                // forward to Destroyed.
                if (!atLeastOneColumnNotDestroyed && CurrentState != State.Destroyed)
                {
                    CurrentState = State.Destroyed;
                }
            }
        }
        /// <summary>
        /// Compares only the first geometry of each body, checking bubbles before columns; returns
        /// null when the geom belongs to neither.
        /// </summary>
        public Connector GetGeometryOwner(Geom geom)
        {
            foreach (Bubble attachment in AttachedBubbles)
            {
                if (attachment.Body.Geoms[0] == geom)
                {
                    return attachment;
                }
            }
            foreach (Column column in Columns)
            {
                if (column.Body.Geoms[0] == geom)
                {
                    return column;
                }
            }
            return null;
        }
        #region Generation Methods
        private void GenerateRandomBlocks(int totalBlockCount)
        {
            Color blockTint = colors[BuildingType, Globals.Instance.Random.Next(colors.GetLength(1))];
            int columnCount;
            // The column count is 3 in the tutorial. With a current player it is the larger of
            // blocks/10 and a level-based count of at least 2; otherwise it is 2 to 4 at random.
            if (level.CurrentState == Level.State.Tutorial)
            {
                columnCount = 3;
            }
            else if (GameData.CurrentPlayer != null)
            {
                columnCount = (int)MathHelper.Max(totalBlockCount / 10, (float)(GameData.CurrentPlayer.CurrentLevel / 16 + Globals.Instance.Random.Next(2)) + 2);
            }
            else
            {
                columnCount = Globals.Instance.Random.Next(3) + 2; 
            }
            // Adds columns until none needs more than 11 blocks. Example: 45 blocks with 4 columns
            // gives 44 < 45, so 5 columns. The normal height is (int)(9 + 0.5) = 9 and the edge
            // height is 9 or 8, giving 45 or 43 blocks, so the built total can differ from the
            // request.
            while (columnCount * 11 < totalBlockCount)
            {
                columnCount++;
            }
            int specialColumnIndex = Globals.Instance.Random.Next(columnCount);
            // Adding 0.5 before truncating rounds to the nearest whole number; Max keeps every
            // column at least one block high.
            int normalColumnHeight = (int)MathHelper.Max(1, ((float)totalBlockCount / (float)columnCount) + 0.5f);
            int fixedColumnHeight = (int)MathHelper.Max(1, (float)normalColumnHeight - Globals.Instance.Random.Next(2));
            for (int i = 0; i < columnCount; i++)
            {
                // The first and last columns take the fixed height, which may be one shorter, and
                // one random column is flagged special.
                Columns.Add(
                    new Column(
                        level, 
                        BuildingType, 
                        i == 0 || i == columnCount - 1 ? fixedColumnHeight : normalColumnHeight, 
                        i == specialColumnIndex, 
                        blockTint, 
                        PositionX + i * 48)
                    );
                Columns[i].AddToLevel();
            }
        }
        #endregion
        /// <summary>
        /// After this runs, Columns is null, so the building must not be drawn or updated again.
        /// </summary>
        public void Dispose()
        {
            foreach (Column column in Columns)
            {
                column.Dispose();
            }
            foreach (Bubble bubble in AttachedBubbles)
            {
                bubble.Dispose();
            }
            Columns = null;
        }
    }
}
