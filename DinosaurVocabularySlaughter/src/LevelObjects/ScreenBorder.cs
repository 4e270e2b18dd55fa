/*
 * Adds one static 64000-wide, 40-thick physics rectangle to the level's simulator as a floor, in
 * collision category Cat3.
 */
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics;

namespace DinosaurVocabularySlaughter.LevelObjects
{
	public class ScreenBorder : LevelObject
	{
		int thickness = 40;
		public Body[] BorderBodies { get; set; }

		public ScreenBorder(Level level)
			: base(level)
		{
			this.CreateBodies();
		}

		public void CreateBodies()
		{
			this.BorderBodies = new Body[1];

			this.BorderBodies[0] = BodyFactory.Instance.CreateRectangleBody(64000, thickness, 1f);
			this.BorderBodies[0].IsStatic = true;
			// The center is at y = 720 + 20 - 48 = 692, so the top edge is at 672, centered
			// horizontally at 640.
			this.BorderBodies[0].Position = new Vector2(640, 720 + thickness / 2 - 48);
			var geom = GeomFactory.Instance.CreateRectangleGeom(this.BorderBodies[0], 64000, thickness);
			geom.CollisionCategories = CollisionCategory.Cat3;

			foreach (Body body in this.BorderBodies)
			{
                level.PhysicsSimulator.Add(body);
			}
		}
	}
}
