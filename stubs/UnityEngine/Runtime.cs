// Stand-in for the rest of the UnityEngine API this game calls: Time, Debug, Application, QualitySettings,
// PlayerPrefs (in memory), LayerMask, Physics (rays against SphereColliders), Rigidbody as plain data,
// renderers, meshes, materials, cameras and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the rest of the engine API in memory, with Time values set from inside the
    /// assembly, logs written to the console and raised to listeners, and rays tested against
    /// spheres.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? $"{message}" : $"{type}: {message}");
            Application.RaiseLog($"{message}", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static int targetFrameRate { get; set; } = -1;
        public static bool isEditor => false;
        /// <summary>
        /// Unity hands listeners the message's stack trace, but this stub always passes an empty
        /// string.
        /// </summary>
        internal static void RaiseLog(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }

    public static class QualitySettings
    {
        private static int _level;
        public static int GetQualityLevel() => _level;
        /// <summary>
        /// Only the index is stored; applyExpensiveChanges is ignored, and no rendering setting
        /// changes.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = index;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary, so unlike Unity they are not saved and are lost
        /// when the process ends.
        /// </summary>
        private static readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        public static void SetString(string key, string value) => _values[key] = value;
        public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => _values.ContainsKey(key);
        public static void DeleteAll() => _values.Clear();
    }

    [Serializable]
    public struct LayerMask
    {
        private static readonly List<string> _layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>Unity's built-in layers keep their index; each project layer gets its own from 8 up.</summary>
        public static int NameToLayer(string layerName)
        {
            // Unity returns -1 for a name that is not defined, but this stub adds an unknown name
            // and returns its new index.
            if (!_layers.Contains(layerName)) _layers.Add(layerName);
            return _layers.IndexOf(layerName);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public SphereCollider collider;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var dir = direction / direction.magnitude;
            // Only enabled SphereColliders on a layer in the mask are tested, with the radius
            // scaled by the largest axis of lossyScale; Unity tests every kind of collider.
            foreach (var sphere in Object.FindObjectsOfType<SphereCollider>().Where(s => s.enabled && (layerMask & 1 << s.gameObject.layer) != 0))
            {
                var scale = sphere.transform.lossyScale;
                float radius = sphere.radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
                var toCenter = sphere.transform.position + sphere.center - origin;
                float along = Vector3.Dot(toCenter, dir);
                float across = (float)Math.Sqrt(Math.Max(0, toCenter.magnitude * toCenter.magnitude - along * along));
                if (across > radius) continue;
                float distance = along - (float)Math.Sqrt(radius * radius - across * across);
                if (distance < 0) distance = along + (float)Math.Sqrt(radius * radius - across * across);
                if (distance < 0 || distance > maxDistance || hitInfo.collider != null && distance >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = origin + dir * distance, distance = distance, collider = sphere };
            }
            return hitInfo.collider != null;
        }
    }

    public class SphereCollider : Behaviour
    {
        public float radius = 0.5f;
        public Vector3 center;
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 7;
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        internal Vector3 keptTorque;

        /// <summary>Keeps the torque until the frame's physics step (unit inertia).</summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
            => keptTorque += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? torque : torque * Time.deltaTime;
    }

    public class Mesh : Object { }
    public class Material : Object { }
    public class Avatar : Object { }
    public class Camera : Behaviour { }
    public class ParticleSystem : Component { }
    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }

    public class Renderer : Component
    {
        public Material[] materials { get; set; } = new Material[0];
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }

    public class PropertyAttribute : Attribute { }
    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class SpaceAttribute : PropertyAttribute { }
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
