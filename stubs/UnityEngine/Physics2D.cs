// Stand-in for the Unity engine: plain 2D physics (bodies, circle/box colliders, contacts, raycasts).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SimulationMode2D
    {
        FixedUpdate = 0,
        Update = 1,
        Script = 2
    }

    public enum RigidbodySleepMode2D
    {
        NeverSleep = 0,
        StartAwake = 1,
        StartAsleep = 2
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        // Linear drag; there is no gravity in the stand-in.
        public float drag;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        internal bool m_Asleep;
        internal bool m_HasMovePosition;
        internal Vector2 m_MovePosition;
        private RigidbodySleepMode2D m_SleepMode = RigidbodySleepMode2D.StartAwake;

        public RigidbodySleepMode2D sleepMode
        {
            get { return m_SleepMode; }
            set { m_SleepMode = value; }
        }

        /// <summary>
        /// This reads and writes the transform at once. In Unity the body keeps its own position,
        /// which reaches the transform only when transforms are synced with physics.
        /// </summary>
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        internal override void ResetCloneState()
        {
            m_HasMovePosition = false;
            m_Asleep = m_SleepMode == RigidbodySleepMode2D.StartAsleep;
        }

        // Applied at the next physics step.
        public void MovePosition(Vector2 position)
        {
            m_MovePosition = position;
            m_HasMovePosition = true;
            m_Asleep = false;
        }

        // As Unity's default ForceMode2D.Force: velocity changes by force / mass over one fixed step.
        public void AddForce(Vector2 force)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f)
            {
                return;
            }
            velocity += force * (Time.fixedDeltaTime / mass);
            m_Asleep = false;
        }

        public void Sleep() { m_Asleep = true; }
        public void WakeUp() { m_Asleep = false; }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    Rigidbody2D body = (Rigidbody2D)t.m_GameObject.FindComponent(typeof(Rigidbody2D));
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal abstract Physics2D.Shape GetShape();
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Physics2D.Shape GetShape()
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            Physics2D.Shape s = new Physics2D.Shape();
            s.collider = this;
            s.circle = true;
            s.center = t.TransformPoint(offset);
            s.radius = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            s.halfX = s.radius;
            s.halfY = s.radius;
            s.axisX = Vector2.right;
            s.axisY = Vector2.up;
            return s;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Physics2D.Shape GetShape()
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            Quaternion rotation = t.rotation;
            Physics2D.Shape s = new Physics2D.Shape();
            s.collider = this;
            s.center = t.TransformPoint(offset);
            s.halfX = Math.Abs(size.x * scale.x) / 2f;
            s.halfY = Math.Abs(size.y * scale.y) / 2f;
            s.axisX = ((Vector2)(rotation * Vector3.right)).normalized;
            s.axisY = ((Vector2)(rotation * Vector3.up)).normalized;
            s.radius = (float)Math.Sqrt(s.halfX * s.halfX + s.halfY * s.halfY);
            return s;
        }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        public float distance;
        internal Collider2D m_Collider;

        /// <summary>
        /// Unity's RaycastHit2D also converts implicitly to bool, true when something was hit. This
        /// stub has no such conversion, so a miss shows as a null collider.
        /// </summary>
        public Collider2D collider { get { return m_Collider; } }
    }

    public static class Physics2D
    {
        public static SimulationMode2D simulationMode = SimulationMode2D.FixedUpdate;

        internal struct Shape
        {
            public Collider2D collider;
            public bool circle;
            public Vector2 center;
            public float radius;
            public float halfX;
            public float halfY;
            public Vector2 axisX;
            public Vector2 axisY;
        }

        private sealed class Contact
        {
            public Collider2D a;
            public Collider2D b;
            public bool trigger;
            public int seenStep;
            public bool started;
        }

        private static readonly Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();
        private static readonly List<Contact> s_ContactOrder = new List<Contact>();
        private static int s_StepIndex;

        internal static void Reset()
        {
            s_Contacts.Clear();
            s_ContactOrder.Clear();
            simulationMode = SimulationMode2D.FixedUpdate;
        }

        public static bool Simulate(float step)
        {
            s_StepIndex++;
            MoveBodies(step);
            UpdateContacts();
            return true;
        }

        private static void MoveBodies(float step)
        {
            foreach (Rigidbody2D body in Engine.Bodies())
            {
                if (!body.gameObject.activeInHierarchy || body.bodyType == RigidbodyType2D.Static)
                {
                    continue;
                }
                if (body.m_HasMovePosition)
                {
                    body.m_HasMovePosition = false;
                    body.position = body.m_MovePosition;
                }
                else if (!body.m_Asleep && body.velocity != Vector2.zero)
                {
                    // Bodies only move by their velocity and never push each other. Overlapping
                    // solid colliders raise collision messages but are not separated and keep
                    // their velocities, whereas Unity resolves such collisions.
                    body.position = body.position + body.velocity * step;
                }
                if (body.drag > 0f)
                {
                    body.velocity *= 1f / (1f + step * body.drag);
                }
            }
        }

        private static bool IsLive(Collider2D c)
        {
            return !c.m_Destroyed && c.m_Enabled && c.m_GameObject.activeInHierarchy;
        }

        private static void UpdateContacts()
        {
            List<Shape> shapes = new List<Shape>();
            List<Rigidbody2D> owners = new List<Rigidbody2D>();
            foreach (Collider2D c in Engine.Colliders())
            {
                if (IsLive(c))
                {
                    shapes.Add(c.GetShape());
                    owners.Add(c.attachedRigidbody);
                }
            }
            for (int i = 0; i < shapes.Count; i++)
            {
                Shape a = shapes[i];
                for (int j = i + 1; j < shapes.Count; j++)
                {
                    Shape b = shapes[j];
                    // Beyond these two skips, any overlapping pair makes a contact. That includes
                    // two colliders without any Rigidbody2D and colliders on layers set not to
                    // collide. Unity reports neither case.
                    if (a.collider.m_GameObject == b.collider.m_GameObject || (owners[i] != null && owners[i] == owners[j]))
                    {
                        continue;
                    }
                    float reach = a.radius + b.radius;
                    Vector2 d = a.center - b.center;
                    if (d.x * d.x + d.y * d.y >= reach * reach || !Overlaps(a, b))
                    {
                        continue;
                    }
                    Collider2D first = a.collider.m_InstanceID < b.collider.m_InstanceID ? a.collider : b.collider;
                    Collider2D second = first == a.collider ? b.collider : a.collider;
                    long key = ((long)first.m_InstanceID << 32) | (uint)second.m_InstanceID;
                    if (!s_Contacts.TryGetValue(key, out Contact contact))
                    {
                        contact = new Contact { a = first, b = second, trigger = first.isTrigger || second.isTrigger, seenStep = -1 };
                        s_Contacts[key] = contact;
                        s_ContactOrder.Add(contact);
                    }
                    contact.seenStep = s_StepIndex;
                }
            }

            Contact[] contacts = s_ContactOrder.ToArray();
            List<Contact> ended = new List<Contact>();
            foreach (Contact contact in contacts)
            {
                // A pair whose collider an earlier callback of this step deactivated ends here.
                if (contact.seenStep != s_StepIndex || !IsLive(contact.a) || !IsLive(contact.b))
                {
                    ended.Add(contact);
                    continue;
                }
                bool isNew = !contact.started;
                contact.started = true;
                string message = contact.trigger ? (isNew ? "OnTriggerEnter2D" : "OnTriggerStay2D") : (isNew ? "OnCollisionEnter2D" : "OnCollisionStay2D");
                Dispatch(contact, message);
            }
            foreach (Contact contact in ended)
            {
                s_ContactOrder.Remove(contact);
                s_Contacts.Remove(((long)contact.a.m_InstanceID << 32) | (uint)contact.b.m_InstanceID);
                Dispatch(contact, contact.trigger ? "OnTriggerExit2D" : "OnCollisionExit2D");
            }
        }

        // Sends to the behaviours of each collider's object and of its rigidbody's object.
        private static void Dispatch(Contact contact, string message)
        {
            Send(contact.a, contact.b, contact.trigger, message);
            Send(contact.b, contact.a, contact.trigger, message);
        }

        private static void Send(Collider2D self, Collider2D other, bool trigger, string message)
        {
            if (self.m_Destroyed || !self.m_GameObject.activeInHierarchy)
            {
                return;
            }
            object argument = trigger ? (object)other : new Collision2D { collider = other };
            GameObject go = self.m_GameObject;
            Engine.SendToObject(go, message, argument);
            Rigidbody2D ownBody = self.attachedRigidbody;
            if (ownBody != null && ownBody.m_GameObject != go)
            {
                Engine.SendToObject(ownBody.m_GameObject, message, argument);
            }
        }

        private static bool Overlaps(Shape a, Shape b)
        {
            if (a.circle && b.circle)
            {
                return true;
            }
            if (a.circle || b.circle)
            {
                Shape circle = a.circle ? a : b;
                Shape box = a.circle ? b : a;
                Vector2 d = circle.center - box.center;
                float lx = Mathf.Clamp(Vector2.Dot(d, box.axisX), -box.halfX, box.halfX);
                float ly = Mathf.Clamp(Vector2.Dot(d, box.axisY), -box.halfY, box.halfY);
                Vector2 closest = box.center + box.axisX * lx + box.axisY * ly;
                return (circle.center - closest).sqrMagnitude < circle.radius * circle.radius;
            }
            return !Separated(a, b, a.axisX) && !Separated(a, b, a.axisY) && !Separated(a, b, b.axisX) && !Separated(a, b, b.axisY);
        }

        private static bool Separated(Shape a, Shape b, Vector2 axis)
        {
            float ra = a.halfX * Math.Abs(Vector2.Dot(a.axisX, axis)) + a.halfY * Math.Abs(Vector2.Dot(a.axisY, axis));
            float rb = b.halfX * Math.Abs(Vector2.Dot(b.axisX, axis)) + b.halfY * Math.Abs(Vector2.Dot(b.axisY, axis));
            return Math.Abs(Vector2.Dot(b.center - a.center, axis)) >= ra + rb;
        }

        internal static bool Contains(Shape s, Vector2 point)
        {
            Vector2 d = point - s.center;
            if (s.circle)
            {
                return d.sqrMagnitude <= s.radius * s.radius;
            }
            return Math.Abs(Vector2.Dot(d, s.axisX)) <= s.halfX && Math.Abs(Vector2.Dot(d, s.axisY)) <= s.halfY;
        }

        // Closest hit; a ray starting inside a collider hits it at once with normal -direction.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D();
            Vector2 dir = direction.normalized;
            if (dir == Vector2.zero)
            {
                return best;
            }
            float bestDistance = float.PositiveInfinity;
            foreach (Collider2D c in Engine.Colliders())
            {
                if (!IsLive(c) || (layerMask & (1 << c.m_GameObject.layer)) == 0)
                {
                    continue;
                }
                Shape s = c.GetShape();
                if (!RayShape(origin, dir, s, out float t, out Vector2 normal) || t > distance || t >= bestDistance)
                {
                    continue;
                }
                bestDistance = t;
                best.m_Collider = c;
                best.distance = t;
                best.point = origin + dir * t;
                best.normal = normal;
            }
            return best;
        }

        private static bool RayShape(Vector2 origin, Vector2 dir, Shape s, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = -dir;
            if (Contains(s, origin))
            {
                return true;
            }
            Vector2 d = origin - s.center;
            if (s.circle)
            {
                float b = Vector2.Dot(d, dir);
                float c = d.sqrMagnitude - s.radius * s.radius;
                float disc = b * b - c;
                if (disc < 0f)
                {
                    return false;
                }
                t = -b - (float)Math.Sqrt(disc);
                if (t < 0f)
                {
                    return false;
                }
                normal = (origin + dir * t - s.center).normalized;
                return true;
            }
            // Slab test in the box's own axes.
            float ox = Vector2.Dot(d, s.axisX), oy = Vector2.Dot(d, s.axisY);
            float dx = Vector2.Dot(dir, s.axisX), dy = Vector2.Dot(dir, s.axisY);
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector2 hitNormal = Vector2.zero;
            if (!Slab(ox, dx, s.halfX, s.axisX, ref tMin, ref tMax, ref hitNormal) || !Slab(oy, dy, s.halfY, s.axisY, ref tMin, ref tMax, ref hitNormal))
            {
                return false;
            }
            if (tMin < 0f || tMin > tMax)
            {
                return false;
            }
            t = tMin;
            normal = hitNormal;
            return true;
        }

        private static bool Slab(float o, float d, float half, Vector2 axis, ref float tMin, ref float tMax, ref Vector2 normal)
        {
            if (Math.Abs(d) < 1e-8f)
            {
                return Math.Abs(o) <= half;
            }
            float t1 = (-half - o) / d;
            float t2 = (half - o) / d;
            Vector2 n = -axis;
            if (t1 > t2)
            {
                float tmp = t1;
                t1 = t2;
                t2 = tmp;
                n = axis;
            }
            if (t1 > tMin)
            {
                tMin = t1;
                normal = n;
            }
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }
    }
}
