// Stand-in for Farseer Physics 2's PhysicsSimulator and CollisionCategory, written from the game's call sites.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;

namespace FarseerGames.FarseerPhysics
{
    /// <summary>
    /// Collision category bits.
    /// </summary>
    [Flags]
    public enum CollisionCategory
    {
        /// <summary>
        /// This stub defines only three numbered categories besides All, unlike Farseer Physics 2,
        /// which also defines None and numbered categories up to Cat31.
        /// </summary>
        Cat1 = 1,
        Cat2 = 2,
        Cat3 = 4,
        All = int.MaxValue
    }

    /// <summary>
    /// Steps bodies, contacts, joints and springs. Keeps no global state, so several may run side by side.
    /// </summary>
    public class PhysicsSimulator : IDisposable
    {
        private const int SolverIterations = 10;
        /// <summary>
        /// Every contact uses this one fixed friction coefficient and has no restitution, unlike
        /// Farseer Physics 2, where each geom has its own friction and restitution coefficients.
        /// </summary>
        private const float Friction = 0.2f;
        private const float Slop = 0.5f;
        private const float PositionCorrection = 0.8f;

        private Vector2 gravity;
        private readonly List<Body> bodies = new List<Body>();
        private readonly HashSet<Body> bodySet = new HashSet<Body>();
        private readonly List<Joint> jointRemoveList = new List<Joint>();
        private readonly List<FixedLinearSpring> springs = new List<FixedLinearSpring>();
        private readonly List<Contact> contacts = new List<Contact>();

        public PhysicsSimulator(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        /// <summary>Active joints; joints added or removed show here at the next Update.</summary>
        public List<Joint> JointList { get; } = new List<Joint>();
        /// <summary>Joints added since the last Update.</summary>
        public List<Joint> JointAddList { get; } = new List<Joint>();

        /// <summary>Kept for the callers; the solver uses its own constants.</summary>
        public float AllowedPenetration { get; set; }
        public float BiasFactor { get; set; }
        public int Iterations { get; set; }

        public void Add(Body body)
        {
            if (bodySet.Add(body))
                bodies.Add(body);
        }

        public void Remove(Body body)
        {
            if (bodySet.Remove(body))
                bodies.Remove(body);
        }

        public void Add(Joint joint)
        {
            jointRemoveList.Remove(joint);
            if (!JointList.Contains(joint) && !JointAddList.Contains(joint))
                JointAddList.Add(joint);
        }

        /// <summary>Removal from JointList is deferred, so it is safe inside a foreach over JointList.</summary>
        public void Remove(Joint joint)
        {
            if (!JointAddList.Remove(joint) && JointList.Contains(joint) && !jointRemoveList.Contains(joint))
                jointRemoveList.Add(joint);
        }

        public void Add(FixedLinearSpring spring)
        {
            if (!springs.Contains(spring))
                springs.Add(spring);
        }

        public void Remove(FixedLinearSpring spring)
        {
            springs.Remove(spring);
        }

        /// <summary>Advances the simulation by dt seconds (0 only applies pending list changes).</summary>
        public void Update(float dt)
        {
            FlushJoints();
            if (dt <= 0)
                return;

            Body[] stepBodies = bodies.ToArray();
            foreach (FixedLinearSpring spring in springs)
                if (Moves(spring.Body))
                    spring.ApplyForce();

            foreach (Body body in stepBodies)
            {
                body.UpdateMass(Moves(body));
                if (!Moves(body))
                    continue;
                Vector2 acceleration = body.Force * body.InverseMass + (body.IgnoreGravity ? Vector2.Zero : gravity);
                body.LinearVelocity += acceleration * dt;
                body.AngularVelocity += body.Torque * body.InverseInertia * dt;
                body.Force = Vector2.Zero;
                body.Torque = 0;
            }

            FindContacts(stepBodies);
            FlushJoints();

            // Velocity solver: contacts and joints, a few rounds (callbacks may have changed the bodies)
            foreach (Body body in bodies)
                body.UpdateMass(Moves(body));
            contacts.RemoveAll(c => !Active(c.Body1) || !Active(c.Body2));
            List<Joint> joints = new List<Joint>();
            foreach (Joint joint in JointList)
                if (Active(joint.Body1) && Active(joint.Body2) && (Moves(joint.Body1) || Moves(joint.Body2)))
                {
                    joint.PreStep(dt);
                    joints.Add(joint);
                }
            foreach (Contact contact in contacts)
                PrepareContact(contact);
            for (int i = 0; i < SolverIterations; i++)
            {
                foreach (Contact contact in contacts)
                    SolveContact(contact);
                foreach (Joint joint in joints)
                    joint.Solve();
            }

            foreach (Body body in stepBodies)
                if (Moves(body))
                {
                    body.position += body.LinearVelocity * dt;
                    body.rotation += body.AngularVelocity * dt;
                }

            // Push overlapping bodies apart
            foreach (Contact contact in contacts)
            {
                float im1 = contact.Body1.InverseMass, im2 = contact.Body2.InverseMass, depth = -contact.Separation - Slop;
                if (depth <= 0 || im1 + im2 == 0)
                    continue;
                Vector2 correction = contact.Normal * (depth * PositionCorrection / (im1 + im2));
                contact.Body1.position -= correction * im1;
                contact.Body2.position += correction * im2;
            }
        }

        public void Dispose()
        {
            bodies.Clear();
            bodySet.Clear();
            JointList.Clear();
            JointAddList.Clear();
            jointRemoveList.Clear();
            springs.Clear();
            contacts.Clear();
        }

        private void FlushJoints()
        {
            foreach (Joint joint in jointRemoveList)
                JointList.Remove(joint);
            jointRemoveList.Clear();
            JointList.AddRange(JointAddList);
            JointAddList.Clear();
        }

        private bool Active(Body body)
        {
            return body.Enabled && bodySet.Contains(body);
        }

        private bool Moves(Body body)
        {
            return !body.IsStatic && Active(body);
        }

        /// <summary>
        /// Finds touching geom pairs, calls both handlers and keeps the pairs both accepted.
        /// </summary>
        private void FindContacts(Body[] stepBodies)
        {
            contacts.Clear();
            List<Geom> geoms = new List<Geom>();
            foreach (Body body in stepBodies)
                if (Active(body))
                    geoms.AddRange(body.Geoms);
            int count = geoms.Count;
            bool[] moves = new bool[count];
            Vector2[] min = new Vector2[count], max = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                moves[i] = Moves(geoms[i].Body);
                min[i] = geoms[i].Body.Position - geoms[i].HalfSize;
                max[i] = geoms[i].Body.Position + geoms[i].HalfSize;
            }

            for (int i = 0; i < count; i++)
                for (int j = i + 1; j < count; j++)
                {
                    if ((!moves[i] && !moves[j]) || min[i].X >= max[j].X || min[j].X >= max[i].X || min[i].Y >= max[j].Y || min[j].Y >= max[i].Y)
                        continue;
                    // State may have changed in an earlier callback of this step
                    Geom a = geoms[i], b = geoms[j];
                    if (a.Body == b.Body || !a.CollisionEnabled || !b.CollisionEnabled ||
                        !Active(a.Body) || !Active(b.Body) || (!Moves(a.Body) && !Moves(b.Body)))
                        continue;
                    if ((a.CollisionCategories & b.CollidesWith) == 0 && (b.CollisionCategories & a.CollidesWith) == 0)
                        continue;
                    ContactList list = ContactList.Collide(a, b);
                    if (list == null)
                        continue;

                    foreach (Contact contact in list)
                    {
                        contact.Body1 = a.Body;
                        contact.Body2 = b.Body;
                    }
                    bool accept = true;
                    if (a.OnCollision != null)
                        accept &= a.OnCollision(a, b, list);
                    if (b.OnCollision != null)
                        accept &= b.OnCollision(b, a, list);
                    if (accept)
                        contacts.AddRange(list);
                }
        }

        private void PrepareContact(Contact contact)
        {
            Body body1 = contact.Body1, body2 = contact.Body2;
            float im = body1.InverseMass + body2.InverseMass, ii1 = body1.InverseInertia, ii2 = body2.InverseInertia;
            contact.R1 = contact.Position - body1.Position;
            contact.R2 = contact.Position - body2.Position;
            Vector2 tangent = new Vector2(-contact.Normal.Y, contact.Normal.X);
            float rn1 = Body.Cross(contact.R1, contact.Normal), rn2 = Body.Cross(contact.R2, contact.Normal);
            float rt1 = Body.Cross(contact.R1, tangent), rt2 = Body.Cross(contact.R2, tangent);
            float kn = im + ii1 * rn1 * rn1 + ii2 * rn2 * rn2, kt = im + ii1 * rt1 * rt1 + ii2 * rt2 * rt2;
            contact.NormalMass = kn > 0 ? 1 / kn : 0;
            contact.TangentMass = kt > 0 ? 1 / kt : 0;
            contact.NormalImpulse = contact.TangentImpulse = 0;
        }

        /// <summary>
        /// One round of inelastic contact impulses with friction (accumulated and clamped).
        /// </summary>
        private void SolveContact(Contact contact)
        {
            Body body1 = contact.Body1, body2 = contact.Body2;
            Vector2 n = contact.Normal, tangent = new Vector2(-n.Y, n.X);
            Vector2 relative = body2.VelocityAt(contact.R2) - body1.VelocityAt(contact.R1);
            float old = contact.NormalImpulse;
            contact.NormalImpulse = Math.Max(old - Vector2.Dot(relative, n) * contact.NormalMass, 0);
            Vector2 impulse = n * (contact.NormalImpulse - old);
            body1.ApplyImpulse(-impulse, contact.R1);
            body2.ApplyImpulse(impulse, contact.R2);

            relative = body2.VelocityAt(contact.R2) - body1.VelocityAt(contact.R1);
            float limit = Friction * contact.NormalImpulse;
            old = contact.TangentImpulse;
            contact.TangentImpulse = MathHelper.Clamp(old - Vector2.Dot(relative, tangent) * contact.TangentMass, -limit, limit);
            impulse = tangent * (contact.TangentImpulse - old);
            body1.ApplyImpulse(-impulse, contact.R1);
            body2.ApplyImpulse(impulse, contact.R2);
        }
    }
}
