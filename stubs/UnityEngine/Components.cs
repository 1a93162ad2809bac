// Stand-in for part of the Unity engine: camera projection, the gravity step, joints and colliders that only
// hold their settings, materials, Resources and the inspector attributes. Nothing is rendered or solved.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal const float ScreenWidth = 800, ScreenHeight = 600;
        [SerializeField] private float m_FieldOfView = 60;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5;

        public static Camera main => Host.components.OfType<Camera>()
            .FirstOrDefault(c => Alive(c) && c.gameObject.tag == "MainCamera" && c.gameObject.InScene && c.gameObject.activeInHierarchy);

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

        /// <summary>Half the view's height in world units at the given depth.</summary>
        private float HalfHeight(float depth) => orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeight(view.z), halfWidth = halfHeight * ScreenWidth / ScreenHeight;
            return new Vector3(ScreenWidth / 2 * (1 + view.x / halfWidth), ScreenHeight / 2 * (1 + view.y / halfHeight), view.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeight(position.z), halfWidth = halfHeight * ScreenWidth / ScreenHeight;
            Vector3 view = new Vector3((position.x / (ScreenWidth / 2) - 1) * halfWidth, (position.y / (ScreenHeight / 2) - 1) * halfHeight, position.z);
            return transform.position + transform.rotation * view;
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;

        public float mass { get => m_Mass; set => m_Mass = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public Vector3 velocity { get; set; }

        /// <summary>
        /// This returns the linear velocity whatever the point, whereas Unity also adds the part
        /// that angular velocity contributes at that point.
        /// </summary>
        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity;

        internal void Step(float seconds)
        {
            if (isKinematic) return;
            // Gravity here is a fixed -9.81 on y and nothing collides, whereas Unity takes gravity
            // from Physics.gravity and resolves collisions.
            if (useGravity) velocity += new Vector3(0, -9.81f, 0) * seconds;
            transform.position += velocity * seconds;
        }
    }

    public class Joint : Component
    {
        [SerializeField] private Rigidbody m_ConnectedBody;
        [SerializeField] private Vector3 m_Anchor;

        public Rigidbody connectedBody { get => m_ConnectedBody; set => m_ConnectedBody = value; }
        public Vector3 anchor { get => m_Anchor; set => m_Anchor = value; }
    }

    public class FixedJoint : Joint { }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public class ConfigurableJoint : Joint
    {
        [SerializeField] private ConfigurableJointMotion m_XMotion = ConfigurableJointMotion.Free;
        [SerializeField] private ConfigurableJointMotion m_YMotion = ConfigurableJointMotion.Free;
        [SerializeField] private ConfigurableJointMotion m_ZMotion = ConfigurableJointMotion.Free;

        public ConfigurableJointMotion xMotion { get => m_XMotion; set => m_XMotion = value; }
        public ConfigurableJointMotion yMotion { get => m_YMotion; set => m_YMotion = value; }
        public ConfigurableJointMotion zMotion { get => m_ZMotion; set => m_ZMotion = value; }
    }

    public class BoxCollider : Component { }

    public class Material : Object
    {
        public Material(string name) => this.name = name;
    }

    public class MeshRenderer : Component
    {
        [SerializeField] private Material m_Material;

        /// <summary>
        /// The getter returns the assigned material itself, whereas Unity's renderer.material
        /// creates and returns a per-renderer copy.
        /// </summary>
        public Material material { get => m_Material; set => m_Material = value; }
    }

    public static class Resources
    {
        public static Object Load(string path) => Host.resources.TryGetValue(path, out Object asset) ? asset : null;

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped here, whereas Unity keeps it in the attribute's tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }
}
