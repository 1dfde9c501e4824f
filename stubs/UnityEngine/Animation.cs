// Stand-in for Unity's animation types (Animator, controllers, legacy Animation, AnimationClip): nothing is animated.
// An Animator keeps its parameters; a legacy Animation counts as playing its clip until the clip's length has passed.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }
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
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public RuntimeAnimatorController runtimeAnimatorController;

		// A trigger stays set, as no state machine here consumes it.
		public void SetTrigger(string name) => parameters[name] = true;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
		public void SetFloat(string name, float value) => parameters[name] = value;
		public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
	}

	public class Animation : Behaviour
	{
		float end = float.NegativeInfinity;

		public AnimationClip clip;

		public bool isPlaying => Time.time < end;

		public bool Play()
		{
			if (clip == null)
				return false;
			end = Time.time + clip.length;
			return true;
		}
	}
}
