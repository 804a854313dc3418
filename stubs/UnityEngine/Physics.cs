// Stand-in for the Unity engine's physics: a Rigidbody that integrates gravity, forces and torques
// each fixed step, a raycast against the flat plane of the object named "Terrain", and the
// collision data that the host sends as messages; bodies rest on that plane. Not a physics engine.
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

    public class Collider : Component { }

    public struct ContactPoint {
        public ContactPoint(Vector3 normal) { this.normal = normal; }
        public Vector3 normal { get; }
    }

    public class Collision {
        public Collision(ContactPoint[] contacts, Vector3 relativeVelocity) { this.contacts = contacts; this.relativeVelocity = relativeVelocity; }
        public ContactPoint[] contacts { get; }
        public Vector3 relativeVelocity { get; }
    }

    public struct Ray {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct RaycastHit {
        public float distance { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        /// <summary>Hits only the flat plane at the height of the active object named "Terrain".</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit) {
            hit = new RaycastHit();
            GameObject terrain = SceneManager.objects.FirstOrDefault(o => o.name == "Terrain" && o.activeInHierarchy);
            if (terrain == null || Math.Abs(ray.direction.y) < 1e-6f) return false;
            float t = (terrain.transform.position.y - ray.origin.y) / ray.direction.y;
            if (t < 0) return false;
            hit.distance = t;
            hit.point = ray.origin + ray.direction * t;
            hit.normal = Vector3.up;
            hit.collider = terrain.GetComponent<Collider>();
            return true;
        }
    }

    public class Rigidbody : Component {
        Vector3 force, torque;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        public void AddForce(Vector3 f) { force = force + f; }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }
        public void AddRelativeForce(Vector3 f) { AddForce(transform.rotation * f); }
        public void AddRelativeTorque(Vector3 t) { torque = torque + transform.rotation * t; }
        public void AddRelativeTorque(float x, float y, float z) { AddRelativeTorque(new Vector3(x, y, z)); }

        /// <summary>One fixed step: forces and gravity into velocity, torques into angular velocity (unit inertia per mass), drag, then position (not below the terrain's plane) and rotation.</summary>
        internal void Step(float dt) {
            velocity = (velocity + (Physics.gravity + force * (1f / mass)) * dt) * Math.Max(0f, 1f - drag * dt);
            Vector3 w = (angularVelocity + torque * (1f / mass) * dt) * Math.Max(0f, 1f - angularDrag * dt);
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            angularVelocity = w;
            force = torque = Vector3.zero;
            Vector3 p = transform.position + velocity * dt;
            // The terrain's plane holds the body up.
            RaycastHit ground;
            if (velocity.y < 0 && Physics.Raycast(new Ray(p + Vector3.up * 1e4f, -Vector3.up), out ground) && p.y < ground.point.y) {
                p.y = ground.point.y;
                velocity = new Vector3(velocity.x, 0, velocity.z);
            }
            transform.position = p;
            float angle = w.magnitude * dt * 180f / (float)Math.PI;
            if (angle > 0f) transform.rotation = (Quaternion.AngleAxis(angle, w) * transform.rotation).Normalized();
        }
    }
}
