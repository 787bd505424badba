/*
 * Stand-in for the parts of the Unity engine that the mod, the game stand-in and the example's host
 * loop use. It is no engine: every object stays in one list, AddComponent runs Awake at once, a
 * coroutine runs to its end at once, and the time is what the host sets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public class Object
	{
		private static readonly List<Object> Live = new();

		public HideFlags hideFlags;

		protected Object() => Live.Add(this);

		public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().ToArray();

		// Nothing is ever destroyed here, so only a null reference is false.
		public static implicit operator bool(Object exists) => exists is not null;
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		public Transform parent;
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		// There are no frames between the yields here: the coroutine runs to its end at once.
		public void StartCoroutine(IEnumerator routine)
		{
			while (routine.MoveNext()) { }
		}
	}

	public sealed class GameObject : Object
	{
		public GameObject() => transform = new Transform { gameObject = this };

		public Transform transform { get; }

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			// Unity runs Awake as the component is added.
			typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
			return component;
		}

		public T GetComponent<T>() => FindObjectsOfType<Component>().Where(component => component.gameObject == this).OfType<T>().FirstOrDefault();
	}

	public static class Time
	{
		// set by the host loop as its frames go by
		public static float unscaledTime { get; set; }
	}
}
