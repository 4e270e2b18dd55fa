using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using DinosaurVocabularySlaughter.LevelObjects.BuildingObjects;
using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects.PlayerObjects
{
    /// <summary>
    /// The aiming arc: the path a shot bubble would take, up to where it first hits something.
    /// </summary>
    public class BallTrajectory : LevelObject
    {
        /// <summary>
        /// The time step of the prediction; the level steps its physics by the frame time in whole milliseconds.
        /// </summary>
        public const float STEP_TIME = 0.016f;
        /// <summary>
        /// The most steps predicted.
        /// </summary>
        public const int MAX_STEPS = 120;
        /// <summary>
        /// The number of steps between two drawn points.
        /// </summary>
        public const int STEPS_PER_POINT = 2;

        /// <summary>
        /// A simulator of its own, holding only the predicted bubble.
        /// </summary>
        private PhysicsSimulator physicsSimulator;
        /// <summary>
        /// A bubble body in a simulator of its own, so predicting never touches the level's bodies.
        /// </summary>
        private Body body;
        private List<Vector2> points;

        /// <summary>
        /// Constructor for BallTrajectory.
        /// </summary>
        /// <param name="level">Current level.</param>
        public BallTrajectory(Level level)
            : base(level)
        {
            physicsSimulator = Level.CreatePhysicsSimulator();
            body = Bubble.CreateBody();
            physicsSimulator.Add(body);

            points = new List<Vector2>();
        }

        /// <summary>
        /// Predicts the path of a bubble shot as Dinosaur.ShootBubble does.
        /// </summary>
        /// <param name="start">The position the bubble is shot from.</param>
        /// <param name="force">The force the bubble is shot with.</param>
        public void Update(Vector2 start, Vector2 force)
        {
            points.Clear();

            // Clears the velocity left over from the previous prediction before the force is
            // applied again.
            body.ResetDynamics();
            body.Position = start;
            body.ApplyForce(force);

            // At most 120 steps, about 1.92 s of flight. With a point every 2 steps that makes up
            // to 60 points, plus the hit point.
            for (int step = 1; step <= MAX_STEPS; step++)
            {
                physicsSimulator.Update(STEP_TIME);

                bool hit = Hits(body.Position);

                // The hit position is added even on an odd step, so the arc always ends at the
                // contact.
                if (hit || step % STEPS_PER_POINT == 0)
                {
                    points.Add(body.Position);
                }

                if (hit)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Checks if a bubble at the position touches the ground, a standing column or an attached bubble.
        /// </summary>
        private bool Hits(Vector2 position)
        {
            if (position.Y + Bubble.RADIUS >= Background.GROUND_Y)
            {
                return true;
            }

            foreach (Building building in level.Buildings)
            {
                foreach (Bubble bubble in building.AttachedBubbles)
                {
                    // Two bubbles touch when their centres are within 2·RADIUS of each other.
                    // Comparing squares gives (2R)² = 4R².
                    if ((bubble.Body.Position - position).LengthSquared() <= 4 * Bubble.RADIUS * Bubble.RADIUS)
                    {
                        return true;
                    }
                }

                foreach (Column column in building.Columns)
                {
                    // Only standing columns can stop the prediction.
                    if (column.CurrentState != Column.State.Normal)
                    {
                        continue;
                    }

                    // Each column is treated as a box centred on its body: 48 wide and 48 tall per
                    // block. For example, 3 blocks give a 48×144 box.
                    Vector2 halfSize = new Vector2(24, column.Blocks.Count * 24);
                    // Gives the closest point of the box. If the bubble centre lies inside the
                    // box, the distance is 0 and it counts as a hit.
                    Vector2 closest = Vector2.Clamp(position, column.Body.Position - halfSize, column.Body.Position + halfSize);

                    if ((closest - position).LengthSquared() <= Bubble.RADIUS * Bubble.RADIUS)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Draws the predicted path.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            foreach (Vector2 point in points)
            {
                spriteBatch.Draw(Globals.Instance.Textures["BallTrajectory"].texture, point - level.ScreenOffset, null, Color.White, 0,
                    Globals.Instance.Textures["BallTrajectory"].origin, 1, SpriteEffects.None, 0.5f);
            }
        }
    }
}
