// Stand-in for Farseer Physics 2's Body, RevoluteJoint and FixedLinearSpring, written from the game's call sites.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>
    /// A rigid body; units are pixels, seconds and radians.
    /// </summary>
    public class Body
    {
        /// <summary>Velocity in pixels per second (a field: callers change its components).</summary>
        public Vector2 LinearVelocity;

        internal float AngularVelocity, Mass, Torque, InverseMass, InverseInertia;
        internal Vector2 Force;
        internal Vector2 position;
        internal float rotation;
        private bool isStatic;
        private bool enabled = true;

        internal Body(float mass, float momentOfInertia)
        {
            Mass = mass;
            MomentOfInertia = momentOfInertia;
            Geoms = new List<Geom>();
        }

        /// <summary>Centre of the body; setting it teleports the body.</summary>
        public Vector2 Position { get { return position; } set { position = value; } }
        public float Rotation { get { return rotation; } }
        public float MomentOfInertia { get; set; }
        public bool IgnoreGravity { get; set; }
        public List<Geom> Geoms { get; private set; }

        /// <summary>A static body does not move and weighs infinitely; switching either way starts from rest.</summary>
        public bool IsStatic
        {
            get { return isStatic; }
            set
            {
                if (isStatic != value)
                {
                    LinearVelocity = Vector2.Zero;
                    AngularVelocity = 0;
                }
                isStatic = value;
            }
        }

        /// <summary>A disabled body neither moves nor collides; enabling it also re-enables its geoms.</summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                foreach (Geom geom in Geoms)
                    geom.CollisionEnabled = value;
            }
        }

        /// <summary>Zeroes the velocities and the accumulated force and torque.</summary>
        public void ResetDynamics()
        {
            LinearVelocity = Force = Vector2.Zero;
            AngularVelocity = Torque = 0;
        }

        /// <summary>Adds a force (applied at the centre) until the next simulator update.</summary>
        public void ApplyForce(Vector2 force)
        {
            Force += force;
        }

        /// <summary>Adds a torque until the next simulator update.</summary>
        public void ApplyTorque(float torque)
        {
            Torque += torque;
        }

        /// <summary>Caches the inverse mass and inertia for a step; zero if the body cannot move.</summary>
        internal void UpdateMass(bool moves)
        {
            InverseMass = moves && Mass > 0 ? 1 / Mass : 0;
            InverseInertia = moves && MomentOfInertia > 0 ? 1 / MomentOfInertia : 0;
        }

        internal void ApplyImpulse(Vector2 impulse, Vector2 r)
        {
            LinearVelocity += impulse * InverseMass;
            AngularVelocity += InverseInertia * Cross(r, impulse);
        }

        /// <summary>Velocity of the point at offset r from the centre.</summary>
        internal Vector2 VelocityAt(Vector2 r)
        {
            return LinearVelocity + new Vector2(-AngularVelocity * r.Y, AngularVelocity * r.X);
        }

        internal static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        internal static Vector2 Rotate(Vector2 v, float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// A constraint between two bodies.
    /// </summary>
    public abstract class Joint
    {
        internal abstract void PreStep(float dt);
        internal abstract void Solve();

        public Body Body1 { get; protected set; }
        public Body Body2 { get; protected set; }
    }

    /// <summary>
    /// Pins two bodies together at a point, leaving them free to turn about it.
    /// </summary>
    public class RevoluteJoint : Joint
    {
        private const float BiasFactor = 0.2f;
        private Vector2 localAnchor1, localAnchor2, r1, r2, bias;
        private float k11, k12, k22;

        public RevoluteJoint(Body body1, Body body2, Vector2 worldAnchor)
        {
            Body1 = body1;
            Body2 = body2;
            localAnchor1 = Body.Rotate(worldAnchor - body1.Position, -body1.Rotation);
            localAnchor2 = Body.Rotate(worldAnchor - body2.Position, -body2.Rotation);
        }

        internal override void PreStep(float dt)
        {
            float im1 = Body1.InverseMass, ii1 = Body1.InverseInertia, im2 = Body2.InverseMass, ii2 = Body2.InverseInertia;
            r1 = Body.Rotate(localAnchor1, Body1.Rotation);
            r2 = Body.Rotate(localAnchor2, Body2.Rotation);

            // Effective mass matrix K, stored inverted
            float a = im1 + im2 + ii1 * r1.Y * r1.Y + ii2 * r2.Y * r2.Y;
            float b = -ii1 * r1.X * r1.Y - ii2 * r2.X * r2.Y;
            float d = im1 + im2 + ii1 * r1.X * r1.X + ii2 * r2.X * r2.X;
            float det = a * d - b * b;
            det = det != 0 ? 1 / det : 0;
            k11 = d * det; k12 = -b * det; k22 = a * det;

            bias = (Body2.Position + r2 - Body1.Position - r1) * (BiasFactor / dt);
        }

        internal override void Solve()
        {
            Vector2 c = Body2.VelocityAt(r2) - Body1.VelocityAt(r1) + bias;
            Vector2 impulse = -new Vector2(k11 * c.X + k12 * c.Y, k12 * c.X + k22 * c.Y);
            Body1.ApplyImpulse(-impulse, r1);
            Body2.ApplyImpulse(impulse, r2);
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics.Springs
{
    /// <summary>
    /// A damped spring pulling a point of a body towards a fixed world point.
    /// </summary>
    public class FixedLinearSpring
    {
        private readonly Body body;
        private readonly Vector2 bodyAttachPoint, worldAttachPoint;
        private readonly float springConstant, dampingConstant;

        public FixedLinearSpring(Body body, Vector2 bodyAttachPoint, Vector2 worldAttachPoint, float springConstant, float dampingConstant)
        {
            this.body = body;
            this.bodyAttachPoint = bodyAttachPoint;
            this.worldAttachPoint = worldAttachPoint;
            this.springConstant = springConstant;
            this.dampingConstant = dampingConstant;
            RestLength = (body.Position + Body.Rotate(bodyAttachPoint, body.Rotation) - worldAttachPoint).Length();
        }

        public float RestLength { get; set; }
        internal Body Body { get { return body; } }

        /// <summary>Adds the spring force -k(|d| - rest)·dir - c·v to the body.</summary>
        internal void ApplyForce()
        {
            Vector2 r = Body.Rotate(bodyAttachPoint, body.Rotation);
            Vector2 d = body.Position + r - worldAttachPoint;
            float length = d.Length();
            Vector2 direction = length > 1e-4f ? d / length : Vector2.Zero;
            Vector2 force = -springConstant * (length - RestLength) * direction - dampingConstant * body.VelocityAt(r);
            body.Force += force;
            body.Torque += Body.Cross(r, force);
        }
    }
}
