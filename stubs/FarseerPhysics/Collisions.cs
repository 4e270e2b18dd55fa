// Stand-in for Farseer Physics 2's collision types (Geom, AABB, Contact, ContactList), written from the game's call sites.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// Called when two geoms touch; geometry1 is the geom the handler sits on. Returning false skips the response.
    /// </summary>
    public delegate bool CollisionEventHandler(Geom geometry1, Geom geometry2, ContactList contactList);

    /// <summary>
    /// A collision shape attached to a body: a circle or an axis-aligned rectangle centred on the body.
    /// </summary>
    public class Geom
    {
        /// <summary>Collision callback (a field, so callers may assign null).</summary>
        public CollisionEventHandler OnCollision;

        internal readonly Body Body;
        internal readonly float Radius, Width, Height;
        internal bool IsCircle { get { return Radius > 0; } }

        internal Geom(Body body, float radius, float width, float height)
        {
            Body = body;
            Radius = radius;
            Width = width;
            Height = height;
            body.Geoms.Add(this);
        }

        public CollisionCategory CollisionCategories { get; set; } = CollisionCategory.All;
        public CollisionCategory CollidesWith { get; set; } = CollisionCategory.All;
        public bool CollisionEnabled { get; set; } = true;

        /// <summary>Half the size of the world-space bounding box.</summary>
        internal Vector2 HalfSize { get { return IsCircle ? new Vector2(Radius) : new Vector2(Width / 2, Height / 2); } }

        /// <summary>The world-space bounding box.</summary>
        public AABB AABB { get { return new AABB(Body.Position - HalfSize, Body.Position + HalfSize); } }
    }

    /// <summary>
    /// Axis-aligned bounding box.
    /// </summary>
    public class AABB
    {
        public Vector2 Min, Max;

        public AABB(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }

        public float Width { get { return Max.X - Min.X; } }
        public float Height { get { return Max.Y - Min.Y; } }
    }

    /// <summary>
    /// A contact point; Separation is negative when the shapes overlap.
    /// </summary>
    public class Contact
    {
        public Vector2 Position;
        public float Separation;

        /// <summary>The bodies, the unit normal from the first to the second, and solver state.</summary>
        internal Body Body1, Body2;
        internal Vector2 Normal, R1, R2;
        internal float NormalMass, TangentMass, NormalImpulse, TangentImpulse;
    }

    /// <summary>
    /// The contacts between two geoms.
    /// </summary>
    public class ContactList : List<Contact>
    {
        /// <summary>
        /// Finds the contacts between two geoms (normal from a to b), or returns null if they do not touch.
        /// </summary>
        internal static ContactList Collide(Geom a, Geom b)
        {
            Vector2 pa = a.Body.Position, pb = b.Body.Position;
            if (a.IsCircle && b.IsCircle)
            {
                Vector2 d = pb - pa;
                float dist = d.Length();
                if (dist >= a.Radius + b.Radius)
                    return null;
                Vector2 n = dist > 1e-4f ? d / dist : Vector2.UnitY;
                float separation = dist - a.Radius - b.Radius;
                return Make(pa + n * (a.Radius + separation / 2), n, separation);
            }
            if (a.IsCircle)
                return CircleBox(a, b, -1);
            if (b.IsCircle)
                return CircleBox(b, a, 1);

            Vector2 delta = pb - pa, ha = a.HalfSize, hb = b.HalfSize;
            float ox = ha.X + hb.X - Math.Abs(delta.X), oy = ha.Y + hb.Y - Math.Abs(delta.Y);
            if (ox <= 0 || oy <= 0)
                return null;
            Vector2 min = Vector2.Max(pa - ha, pb - hb), max = Vector2.Min(pa + ha, pb + hb);
            if (ox < oy)
                return Make((min + max) / 2, new Vector2(Sign(delta.X), 0), -ox);
            return Make((min + max) / 2, new Vector2(0, Sign(delta.Y)), -oy);
        }

        /// <summary>
        /// Circle against box; the normal points from the box to the circle, times sign.
        /// </summary>
        static ContactList CircleBox(Geom circle, Geom box, float sign)
        {
            Vector2 half = box.HalfSize, local = circle.Body.Position - box.Body.Position;
            Vector2 q = Vector2.Clamp(local, -half, half), d = local - q;
            float dist = d.Length();
            if (dist >= circle.Radius)
                return null;
            Vector2 n;
            float separation;
            if (dist > 1e-4f)
            {
                n = d / dist;
                separation = dist - circle.Radius;
            }
            else
            {
                // Centre inside the box: push out through the nearest face
                float dx = half.X - Math.Abs(local.X), dy = half.Y - Math.Abs(local.Y);
                if (dx < dy)
                {
                    n = new Vector2(Sign(local.X), 0);
                    q.X = n.X * half.X;
                    separation = -dx - circle.Radius;
                }
                else
                {
                    n = new Vector2(0, Sign(local.Y));
                    q.Y = n.Y * half.Y;
                    separation = -dy - circle.Radius;
                }
            }
            return Make(box.Body.Position + q, n * sign, separation);
        }

        static float Sign(float value)
        {
            return value < 0 ? -1 : 1;
        }

        static ContactList Make(Vector2 position, Vector2 normal, float separation)
        {
            ContactList list = new ContactList();
            list.Add(new Contact { Position = position, Normal = normal, Separation = separation });
            return list;
        }
    }
}
