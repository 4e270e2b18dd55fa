/*
 * A level object holding a Farseer physics body and a list of linked connectors, which registers
 * its body with the level's simulator when asked.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Dynamics;

namespace DinosaurVocabularySlaughter.LevelObjects {
	public class Connector : LevelObject {
		protected Body body;
		public Body Body { get { return body; } }

		private List<Connector> connections;
		public List<Connector> Connections { get { return connections; } set { connections = value; }}

        public Connector(Level level) : base(level) {
			// Starts empty; the public setter can replace the whole list.
			Connections = new List<Connector>();
        }

		public virtual void AddToLevel() {
            level.PhysicsSimulator.Add(body);
		}
	}
}
