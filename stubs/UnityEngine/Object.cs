// Stand-in for the Unity engine's object model (UnityEngine): Object, GameObject, Component,
// Behaviour, MonoBehaviour and Transform, with names, a parent/child hierarchy, activation,
// components, lifecycle messages, destruction and copying. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model for tests: a GameObject owns a Transform and its components,
	/// Transforms form the parent/child tree, and Awake, OnDestroy and coroutines are driven
	/// through EngineRunner.
	/// </summary>
	public class Object
	{
		string mName = "";
		internal bool mDestroyed;

		public virtual string name { get { return mName; } set { mName = value; } }

		static bool IsNull(Object o) { return (object)o == null || o.mDestroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) { return an && bn; }
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Takes effect at the end of the frame (or after t seconds of game time).
		public static void Destroy(Object obj, float t = 0f)
		{
			if (!IsNull(obj))
			{
				EngineRunner.QueueDestroy(obj, Time.time + t);
			}
		}

		/// <summary>
		/// allowDestroyingAssets is ignored, so assets are destroyed too, while Unity refuses to
		/// destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (!IsNull(obj))
			{
				obj.DestroyNow();
			}
		}

		internal virtual void DestroyNow()
		{
			mDestroyed = true;
		}

		/// <summary>
		/// The copy keeps the source's name, while Unity appends "(Clone)". CopyFields also copies
		/// every instance field, private and unserialized ones included, while Unity copies only
		/// serialized fields.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = src.Clone(null);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.AwakeTree();
			if (original is Component)
			{
				return copy.GetComponent(original.GetType());
			}
			return copy;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		bool mActiveSelf = true;
		internal bool mIsAsset;
		Transform mTransform;

		public GameObject(string name) : this(name, false) { }
		public GameObject() : this("New Game Object", false) { }

		internal GameObject(string name, bool is_asset)
		{
			this.name = name;
			mIsAsset = is_asset;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			if (!is_asset)
			{
				EngineRunner.Register(this);
			}
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		/// <summary>
		/// Accepts any string here, while Unity throws when a tag that is not defined is assigned.
		/// </summary>
		public string tag { get; set; }
		public bool activeSelf { get { return mActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return mActiveSelf && !mIsAsset && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Deactivating here only stops coroutines, and activating only sends Awake to components
		/// not yet awoken, while Unity also sends OnDisable and OnEnable.
		/// </summary>
		public void SetActive(bool value)
		{
			if (mActiveSelf == value) { return; }
			mActiveSelf = value;
			if (value)
			{
				AwakeTree();
			}
			else
			{
				foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(true))
				{
					mb.StopAllCoroutines();
				}
			}
		}

		// Awakes every component below this object that is now active and has not been awoken.
		internal void AwakeTree()
		{
			if (mDestroyed || !activeInHierarchy) { return; }
			foreach (Component c in mComponents.ToArray())
			{
				c.TryAwake();
			}
			foreach (Transform child in mTransform.mChildren.ToArray())
			{
				child.gameObject.AwakeTree();
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.mGameObject = this;
			mComponents.Add(c);
			EngineRunner.Register(c);
			if (activeInHierarchy)
			{
				c.TryAwake();
			}
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents)
			{
				if (type.IsInstanceOfType(c) && !c.mDestroyed) { return c; }
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			List<T> list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool include_inactive) where T : Component
		{
			if (!include_inactive && !activeInHierarchy) { return; }
			foreach (Component c in mComponents)
			{
				if (c is T && !c.mDestroyed) { list.Add((T)c); }
			}
			foreach (Transform child in mTransform.mChildren)
			{
				child.gameObject.Collect(list, include_inactive);
			}
		}

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		/// <summary>
		/// Compares whole names only, while Unity also accepts a path of names joined by slashes.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineRunner.LiveObjects())
			{
				if (go.name == name && go.activeInHierarchy) { return go; }
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (mDestroyed) { return; }
			foreach (Transform child in mTransform.mChildren.ToArray())
			{
				child.gameObject.DestroyNow();
			}
			// Every OnDestroy runs while the other components are still there.
			foreach (Component c in mComponents.ToArray())
			{
				if (c is MonoBehaviour) { c.DestroyNow(); }
			}
			foreach (Component c in mComponents.ToArray())
			{
				c.DestroyNow();
			}
			mDestroyed = true;
			mTransform.SetParentLocal(null, false);
			EngineRunner.Unregister(this);
		}

		// Copies this object with its components and children; references between the copied
		// objects point at the copies.
		internal GameObject Clone(Transform parent)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			if (parent != null) { copy.transform.parent = parent; }
			return copy;
		}

		GameObject CloneTree(Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(name);
			copy.mActiveSelf = mActiveSelf;
			copy.layer = layer;
			copy.tag = tag;
			map[this] = copy;
			map[mTransform] = copy.mTransform;
			copy.mTransform.localPosition = mTransform.localPosition;
			copy.mTransform.localRotation = mTransform.localRotation;
			copy.mTransform.localScale = mTransform.localScale;
			foreach (Component c in mComponents)
			{
				if (c is Transform || c.mDestroyed) { continue; }
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.mGameObject = copy;
				copy.mComponents.Add(cc);
				EngineRunner.Register(cc);
				map[c] = cc;
			}
			foreach (Transform child in mTransform.mChildren)
			{
				GameObject cc = child.gameObject.CloneTree(map);
				cc.mTransform.SetParentLocal(copy.mTransform, false);
			}
			return copy;
		}

		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour)) { continue; }
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(src);
					Object o = v as Object;
					if ((object)o != null && map.ContainsKey(o)) { v = map[o]; }
					f.SetValue(dst, v);
				}
			}
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;
		internal bool mAwoken;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject.transform; } }
		public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }
		public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
		public Camera camera { get { return mGameObject.camera; } }
		public Renderer renderer { get { return mGameObject.renderer; } }

		public T GetComponent<T>() where T : Component { return mGameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return mGameObject.GetComponentsInChildren<T>(includeInactive); }

		internal virtual void TryAwake()
		{
			mAwoken = true;
		}

		internal override void DestroyNow()
		{
			if (mDestroyed) { return; }
			mDestroyed = true;
			EngineRunner.Unregister(this);
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field here, so setting it sends nothing, while Unity's enabled property calls
		/// OnEnable or OnDisable.
		/// </summary>
		public bool enabled = true;
		public bool isActiveAndEnabled { get { return enabled && mGameObject != null && mGameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mStarted;
		internal readonly List<Coroutine> mCoroutines = new List<Coroutine>();

		public static void print(object message) { Debug.Log(message); }

		internal override void TryAwake()
		{
			if (mAwoken) { return; }
			mAwoken = true;
			EngineRunner.SendMessage(this, "Awake");
		}

		internal override void DestroyNow()
		{
			if (mDestroyed) { return; }
			StopAllCoroutines();
			if (mAwoken)
			{
				EngineRunner.SendMessage(this, "OnDestroy");
			}
			base.DestroyNow();
		}

		/// <summary>
		/// Starts even on an inactive object, while Unity logs an error and starts nothing there.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine(this, routine, null);
			mCoroutines.Add(co);
			co.Step();
			return co;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = EngineRunner.FindMethod(GetType(), methodName);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			IEnumerator routine = (IEnumerator)m.Invoke(this, args);
			Coroutine co = new Coroutine(this, routine, methodName);
			mCoroutines.Add(co);
			co.Step();
			return co;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine co in mCoroutines.ToArray())
			{
				if (co.mMethodName == methodName) { co.Stop(); }
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in mCoroutines.ToArray())
			{
				co.Stop();
			}
		}
	}

	public class Transform : Component
	{
		Vector3 mLocalPosition = Vector3.zero;
		Quaternion mLocalRotation = Quaternion.identity;
		Vector3 mLocalScale = Vector3.one;
		Transform mParent;
		internal readonly List<Transform> mChildren = new List<Transform>();

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

		public int childCount { get { return mChildren.Count; } }
		public Transform GetChild(int index) { return mChildren[index]; }

		// Like Unity's parent property, the world position, rotation and scale stay as they were.
		public Transform parent
		{
			get { return mParent; }
			set
			{
				if (value == mParent) { return; }
				Vector3 pos = position;
				Quaternion rot = rotation;
				Vector3 scale = lossyScale;
				SetParentLocal(value);
				position = pos;
				rotation = rot;
				Vector3 ps = mParent == null ? Vector3.one : mParent.lossyScale;
				mLocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		internal void SetParentLocal(Transform value, bool awake = true)
		{
			if (mParent != null) { mParent.mChildren.Remove(this); }
			mParent = value;
			if (mParent != null) { mParent.mChildren.Add(this); }
			if (awake) { mGameObject.AwakeTree(); }
		}

		public Vector3 lossyScale
		{
			get
			{
				Vector3 ps = mParent == null ? Vector3.one : mParent.lossyScale;
				return new Vector3(ps.x * mLocalScale.x, ps.y * mLocalScale.y, ps.z * mLocalScale.z);
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
				return mParent == null ? local : mParent.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return mParent == null ? mLocalPosition : mParent.localToWorldMatrix.MultiplyPoint(mLocalPosition); }
			set { mLocalPosition = mParent == null ? value : mParent.worldToLocalMatrix.MultiplyPoint(value); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 up { get { return rotation * Vector3.up; } }
	}
}
