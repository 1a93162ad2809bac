// Stand-in for part of the Unity engine: serialized fields, as Instantiate copies them and JsonUtility
// writes and reads them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Serialized
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Public or [SerializeField] instance fields of a type Unity serializes, base class first.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerialized(f.FieldType)));
            }
            return fieldCache[type] = fields.ToArray();
        }

        private static Type ElementType(Type type)
            => type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;

        private static bool IsSerialized(Type type)
        {
            Type element = ElementType(type);
            if (element != null) return ElementType(element) == null && IsSerialized(element);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || IsSerializedClass(type);
        }

        private static bool IsSerializedClass(Type type)
            => type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericType && !typeof(Delegate).IsAssignableFrom(type)
               && !typeof(Object).IsAssignableFrom(type) && !(type.Namespace ?? "").StartsWith("System");

        /// <summary>A copy of a serialized value: references go through remap, classes and collections are new.</summary>
        private static object Copy(object value, Type type, Func<Object, Object> remap)
        {
            if (typeof(Object).IsAssignableFrom(type)) return remap((Object)value);
            Type element = ElementType(type);
            if (element != null) return List(type, element, ((IList)value ?? Array.Empty<object>()).Cast<object>().Select(item => Copy(item, element, remap)).ToArray());
            if (!IsSerializedClass(type) || type.IsValueType) return value;
            object instance = Activator.CreateInstance(type, true);
            if (value != null) CopyFields(value, instance, remap);
            return instance;
        }

        /// <summary>A new array or List of the given type holding items.</summary>
        private static IList List(Type type, Type element, object[] items)
        {
            IList list = type.IsArray ? Array.CreateInstance(element, items.Length) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Length; i++)
            {
                if (type.IsArray) list[i] = items[i]; else list.Add(items[i]);
            }
            return list;
        }

        private static void CopyFields(object from, object to, Func<Object, Object> remap)
        {
            foreach (FieldInfo field in Fields(from.GetType())) field.SetValue(to, Copy(field.GetValue(from), field.FieldType, remap));
        }

        /// <summary>Clones original's hierarchy; the clone's scripts are woken once it is whole and placed.</summary>
        internal static GameObject Clone(GameObject original, Action<GameObject> place = null)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneObject(original, map);
            clone.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
                CopyFields(pair.Key, pair.Value, o => o is not null && map.TryGetValue(o, out Object mapped) ? mapped : o);
            place?.Invoke(clone);
            if (Host.started) Host.Activate(clone);
            return clone;
        }

        private static GameObject CloneObject(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = original.tag
            };
            if (!original.activeSelf) clone.SetActive(false);
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (Component component in original.components.Where(c => c is not Transform))
                map[component] = clone.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            foreach (Transform child in original.transform)
            {
                Transform childClone = CloneObject(child.gameObject, map).transform;
                Host.roots.Remove(childClone.gameObject);
                childClone.SetParentRaw(clone.transform);
            }
            return clone;
        }

        internal static void Write(Utf8JsonWriter writer, object value, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", Object.Alive((Object)value) ? ((Object)value).id : 0);
                writer.WriteEndObject();
            }
            else if (ElementType(type) != null)
            {
                writer.WriteStartArray();
                foreach (object item in (IList)value ?? Array.Empty<object>()) Write(writer, item, ElementType(type));
                writer.WriteEndArray();
            }
            else if (type == typeof(string)) writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type.IsEnum || type.IsPrimitive) writer.WriteRawValue(Convert.ToString(Convert.ChangeType(value, type.IsEnum ? typeof(int) : type), System.Globalization.CultureInfo.InvariantCulture));
            else
            {
                value ??= Activator.CreateInstance(type, true);
                writer.WriteStartObject();
                foreach (FieldInfo field in Fields(type))
                {
                    writer.WritePropertyName(field.Name);
                    Write(writer, field.GetValue(value), field.FieldType);
                }
                writer.WriteEndObject();
            }
        }

        internal static object Read(JsonElement json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                int id = json.TryGetProperty("instanceID", out JsonElement idJson) ? idJson.GetInt32() : 0;
                return Host.objects.TryGetValue(id, out Object found) && Object.Alive(found) && type.IsInstanceOfType(found) ? found : null;
            }
            Type element = ElementType(type);
            if (element != null) return List(type, element, json.EnumerateArray().Select(item => Read(item, element)).ToArray());
            if (type == typeof(string)) return json.GetString();
            if (type == typeof(bool)) return json.GetBoolean();
            if (type.IsEnum) return Enum.ToObject(type, json.GetInt32());
            if (type.IsPrimitive) return Convert.ChangeType(json.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            object instance = Activator.CreateInstance(type, true);
            foreach (FieldInfo field in Fields(type))
            {
                if (json.TryGetProperty(field.Name, out JsonElement fieldJson)) field.SetValue(instance, Read(fieldJson, field.FieldType));
            }
            return instance;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            using MemoryStream stream = new MemoryStream();
            // Unity does not support an array, List or primitive passed directly to ToJson, but
            // this stub writes such a value as a top-level JSON array or value.
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream)) Serialized.Write(writer, obj, obj.GetType());
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            // Unity's FromJson throws for a type derived from UnityEngine.Object, but this stub
            // reads an "instanceID" property and returns the live registered object with that id,
            // or null.
            return (T)Serialized.Read(document.RootElement, typeof(T));
        }
    }
}
