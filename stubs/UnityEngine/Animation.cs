// Stand-in for Unity's animation types (Animator, controllers, legacy Animation, AnimationClip): nothing is animated.
// A legacy Animation counts as playing its clip until the clip's length has passed. An Animator's trigger starts the
// clip that the host's scene gives it, whose animation events call the object's scripts on later frames (StandInFrames).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public class RuntimeAnimatorController : Object { }

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

		public RuntimeAnimatorController runtimeAnimatorController;

		// The clip put in the named slot; the base controller's own clips are not known here.
		public AnimationClip this[string name]
		{
			get => overrides.TryGetValue(name, out AnimationClip c) ? c : null;
			set => overrides[name] = value;
		}
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;

		// The clip that each trigger plays, as the controller asset holds it (set by the host's scenes).
		public readonly Dictionary<string, AnimationClip> triggerClips = new Dictionary<string, AnimationClip>();

		// The trigger's clip's events fire while the animator runs.
		public void SetTrigger(string name)
		{
			if (enabled && gameObject.activeInHierarchy && triggerClips.TryGetValue(name, out AnimationClip clip))
				foreach (AnimationEvent e in clip.events)
					Fire(Time.time + e.time, e.functionName);
		}

		void Fire(float at, string function) => StandInFrames.Later(() =>
		{
			if (!this || !enabled || !gameObject.activeInHierarchy)
				return;
			if (Time.time < at)
				Fire(at, function);
			else
				foreach (MonoBehaviour b in gameObject.comps.FindAll(c => c is MonoBehaviour))
					b.GetType().GetMethod(function, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(b, null);
		});

		public void SetBool(string name, bool value) { }
		public void SetFloat(string name, float value) { }
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;

		public bool Play() => clip != null;
	}
}
