// Stand-in for the Unity engine: GameObject, Transform and RectTransform (the object tree,
// components, active state, tags, finding objects in the loaded scenes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Engine.SceneData scene;
        private bool active = true;
        private readonly Transform ownTransform;

        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, so rect and GetWorldCorners work on any
            // object; Unity gives ordinary objects a plain Transform and only UI objects a
            // RectTransform.
            ownTransform = new RectTransform();
            ownTransform.owner = this;
            components.Add(ownTransform);
            scene = Engine.SceneForNewObject();
            if (scene != null) scene.roots.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return ownTransform; } }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (ownTransform.parentTransform == null || ownTransform.parentTransform.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Engine.SerializedDefaults(c);
            c.owner = this;
            components.Add(c);
            if (activeInHierarchy && !Engine.Deferring(this)) Engine.Wake(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        /// <summary>The object itself is always searched; its children only when active, unless includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children.ToList())
            {
                if (child.gameObject.destroyed || (!includeInactive && !child.gameObject.activeSelf)) continue;
                found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            foreach (Component c in go.components)
                if (!c.destroyed && c is T) found.Add((T)(object)c);
            foreach (Transform child in go.transform.children.ToList())
                Collect(child.gameObject, includeInactive, found);
        }

        public static GameObject Find(string name)
        {
            // Only exact names are compared; a name with '/' in it finds nothing, whereas Unity's
            // GameObject.Find walks such a name as a path through the hierarchy.
            return Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag simply finds nothing here; Unity throws for a tag that is not
            // defined in the project.
            return Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            // World position is the sum of the parents' local positions; parent rotation and scale
            // are ignored, unlike Unity, and rotation is stored per object without any parent
            // composition.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public int childCount { get { return children.Count; } }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else if (gameObject.scene != null) gameObject.scene.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                Engine.SetScene(gameObject, newParent.gameObject.scene);
            }
            else if (gameObject.scene != null) gameObject.scene.roots.Add(gameObject);
            // Only the world position is kept when worldPositionStays is true; Unity also keeps
            // world rotation and scale.
            if (worldPositionStays) position = world;
            if (wasActive != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject, !wasActive);
        }

        public void Rotate(Vector3 eulers)
        {
            Quaternion q = rotation;
            q.eulerAngles = q.eulerAngles + eulers;
            rotation = q;
        }

        public void Translate(Vector3 translation) { position = position + TransformDirection(translation); }

        /// <summary>A local direction in world space: turned about z, then x, then y, as the engine applies Euler angles.</summary>
        public Vector3 TransformDirection(Vector3 direction)
        {
            Vector3 e = rotation.eulerAngles * (float)(Math.PI / 180.0);
            float cz = (float)Math.Cos(e.z), sz = (float)Math.Sin(e.z), cx = (float)Math.Cos(e.x), sx = (float)Math.Sin(e.x), cy = (float)Math.Cos(e.y), sy = (float)Math.Sin(e.y);
            Vector3 v = new Vector3(direction.x * cz - direction.y * sz, direction.x * sz + direction.y * cz, direction.z);
            v = new Vector3(v.x, v.y * cx - v.z * sx, v.y * sx + v.z * cx);
            return new Vector3(v.x * cy + v.z * sy, v.y, v.z * cy - v.x * sy);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// The rect is always centred on the pivot, as if the pivot were fixed at the middle and
        /// anchors were ignored; Unity derives it from pivot and anchors.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); } }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Vector3 p = position;
            // Corners use only position, sizeDelta and the object's own scale, without rotation or
            // parent scale, which Unity includes.
            float w = sizeDelta.x * localScale.x / 2f, h = sizeDelta.y * localScale.y / 2f;
            fourCornersArray[0] = new Vector3(p.x - w, p.y - h, p.z);
            fourCornersArray[1] = new Vector3(p.x - w, p.y + h, p.z);
            fourCornersArray[2] = new Vector3(p.x + w, p.y + h, p.z);
            fourCornersArray[3] = new Vector3(p.x + w, p.y - h, p.z);
        }
    }
}
