/*
 * A building column: one static physics rectangle standing on the ground, with a stack of blocks
 * drawn along it. The constructor sizes the body to the block count, limits its collisions to one
 * category pair, and builds the block list bottom to top, taking pooled blocks from the level in
 * endless mode. Each block's position is derived from how far the body has moved from its starting
 * height, so the blocks follow any vertical movement of the body. While imploding, the column
 * pushes its body down with a large force on every update.
 */
#region USING DIRECTIVES

using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameGlobals;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics;
using DinosaurVocabularySlaughter.Data;
using System;

#endregion

namespace DinosaurVocabularySlaughter.LevelObjects.BuildingObjects
{
    public class Column : Connector
    {
        public enum State
        {
            Normal,
            Imploding
        }

        List<Block> blocks;
        public List<Block> Blocks { get { return blocks; } set { blocks = value; } }

        State currentState;
        public State CurrentState { get { return currentState; } set { currentState = value; } }

        float positionX;
        public float PositionX { get { return positionX; } set { positionX = value; } }

        float originalPositionY;
        public float OriginalPositionY { get { return originalPositionY; } set { originalPositionY = value; } }

        public Column(Level level, int buildingType, int blockCount, bool hasDoor, Color color, float positionX)
            : base(level)
        {
            PositionX = positionX;
            // Centre of the body: the ground line at 720, raised by half the stack height and one
            // more block; for example, 4 blocks give 720 − 96 − 48 = 576.
            OriginalPositionY = 720.0f - blockCount * 48.0f / 2.0f - 48.0f;

            // Initial state
            CurrentState = State.Normal;

            // Create a collision geometry
            body = BodyFactory.Instance.CreateRectangleBody(48.0f, blockCount * 48.0f, 50000);
            body.Position = new Vector2(PositionX, OriginalPositionY);
            body.IgnoreGravity = true;
            body.IsStatic = true;

            Geom geom = GeomFactory.Instance.CreateRectangleGeom(body, 48.0f, blockCount * 48.0f, 10);

            // Category 2 geometry that only reacts to geometry in category 1.
            geom.CollisionCategories = CollisionCategory.Cat2;
            geom.CollidesWith = CollisionCategory.Cat1;

            // Create blocks
            Blocks = new List<Block>();

            Block block;

            int type;

            for (int index = 0; index < blockCount; index++)
            {
                // Determine the type for this block
                if (index == 0 && hasDoor)
                    type = 2;
                else if (index == blockCount - 1)
                    type = 3;
                else
                    type = Globals.Instance.Random.Next(2);

                // Endless mode reuses cached blocks, resetting each one to this column's building
                // type, block type and colour.
                if (level.CurrentGameMode == Level.GameMode.Endless)
                {
                    block = level.BlockCache.Dequeue();

                    block.Reset(level, buildingType, type, color);
                }
                else
                    block = new Block(level, buildingType, type, color);

                Blocks.Add(block);
            }
        }

        public Vector2 GetBlockPosition(int index)
        {
            // Block 0 is placed at y 648 (696 − 48), and each later block sits 48 higher, all
            // shifted by the body's drop from OriginalPositionY. For example, block 2 of an
            // unmoved column is at 696 − 96 − 48 = 552.
            return new Vector2(PositionX, 696.0f - 48 * index - 48.0f + body.Position.Y - OriginalPositionY);
        }

        public void Draw(SpriteBatch spriteBatch, Column previousColumn, Column nextColumn)
        {
            for (int index = 0; index < Blocks.Count; index++)
            {
                // The flags are: a Normal left neighbour has a block at this height, a block
                // exists above this one, and a Normal right neighbour has a block at this height.
                Blocks[index].Draw(spriteBatch, GetBlockPosition(index), previousColumn != null && previousColumn.CurrentState == Column.State.Normal && previousColumn.Blocks.Count - 1 >= index, index < Blocks.Count - 1, nextColumn != null && nextColumn.CurrentState == Column.State.Normal && nextColumn.Blocks.Count - 1 >= index);
            }
        }

        public void DrawOnTop(SpriteBatch spriteBatch, Column previousColumn, Column nextColumn)
        {
            for (int index = 0; index < Blocks.Count; index++)
            {
                Blocks[index].DrawOnTop(spriteBatch, GetBlockPosition(index), previousColumn != null && previousColumn.CurrentState == State.Normal && previousColumn.Blocks.Count - 1 >= index, index < Blocks.Count - 1, nextColumn != null && nextColumn.CurrentState == Column.State.Normal && nextColumn.Blocks.Count - 1 >= index);
            }
        }

        public void DrawParticles()
        {
            for (int index = 0; index < Blocks.Count; index++)
            {
                Blocks[index].DrawParticles();
            }
        }

        public override void Update(GameTime gameTime)
        {
            for (int index = 0; index < Blocks.Count; index++)
            {
                Blocks[index].Update(gameTime, GetBlockPosition(index));
            }

            if (CurrentState == State.Imploding)
            {
                body.ApplyForce(new Vector2(0.0f, 10000000.0f));
            }
        }

        public void Dispose()
        {
            foreach (Block block in Blocks)
            {
                block.Dispose();
            }

            // Blocks becomes null, so drawing or updating the column after Dispose throws.
            Blocks = null;
        }
    }
}
