// Stand-in for UnityEngine's animation types (AnimationCurve and Gradient evaluate for real; Animator/Animation keep parameters and state names, play nothing).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum AnimationBlendMode { Blend, Additive }

	public enum HumanBodyBones
	{
		Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
		LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
		LeftToes, RightToes, LeftEye, RightEye, Jaw, LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal,
		LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal, LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal,
		LeftRingProximal, LeftRingIntermediate, LeftRingDistal, LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
		RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
		RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
		RightLittleProximal, RightLittleIntermediate, RightLittleDistal, UpperChest, LastBone
	}

	[Serializable]
	public partial struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public partial class AnimationCurve
	{
		/// <summary>
		/// keys is a public field, so writing keys[i] edits the curve in place; Unity's keys
		/// property returns a copy.
		/// </summary>
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		public int length => keys.Length;
		public Keyframe this[int index] => keys[index];
		public WrapMode preWrapMode { get; set; }
		public WrapMode postWrapMode { get; set; }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			// Equal start and end times divide by zero here, leaving infinite or NaN tangents;
			// Unity returns a one-key curve in that case.
			float t = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
			=> new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
			=> new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));

		public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
		public int AddKey(Keyframe key)
		{
			// A key at a time already present is added as a duplicate here; Unity adds nothing and
			// returns -1.
			var list = new List<Keyframe>(keys) { key };
			list.Sort((a, b) => a.time.CompareTo(b.time));
			keys = list.ToArray();
			return list.IndexOf(key);
		}
		public void RemoveKey(int index)
		{
			var list = new List<Keyframe>(keys);
			list.RemoveAt(index);
			keys = list.ToArray();
		}
		public int MoveKey(int index, Keyframe key) { RemoveKey(index); return AddKey(key); }

		// Cubic Hermite between keys with their tangents, clamped at the ends.
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			// preWrapMode and postWrapMode are ignored, so Loop or PingPong still clamp here,
			// unlike Unity.
			if (time <= keys[0].time) return keys[0].value;
			if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
			int i = 0;
			while (time > keys[i + 1].time) i++;
			var a = keys[i];
			var b = keys[i + 1];
			float dt = b.time - a.time;
			float t = (time - a.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
			return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
		}
	}

	[Serializable]
	public partial struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public partial struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public partial class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

		public Color Evaluate(float time)
		{
			var c = Color.white;
			var ck = colorKeys;
			if (ck.Length > 0)
			{
				c = ck[0].color;
				for (int i = 0; i < ck.Length; i++)
				{
					if (time <= ck[i].time)
					{
						c = i == 0 ? ck[0].color : Color.Lerp(ck[i - 1].color, ck[i].color, Mathf.InverseLerp(ck[i - 1].time, ck[i].time, time));
						break;
					}
					c = ck[i].color;
				}
			}
			float a = 1f;
			var ak = alphaKeys;
			if (ak.Length > 0)
			{
				a = ak[0].alpha;
				for (int i = 0; i < ak.Length; i++)
				{
					if (time <= ak[i].time)
					{
						a = i == 0 ? ak[0].alpha : Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, Mathf.InverseLerp(ak[i - 1].time, ak[i].time, time));
						break;
					}
					a = ak[i].alpha;
				}
			}
			c.a = a;
			return c;
		}
	}

	public partial class Motion : Object { }

	public partial class AnimationClip : Motion
	{
		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 30f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; }
		public bool isLooping => wrapMode == WrapMode.Loop;
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
		public void AddEvent(AnimationEvent evt) { var l = new List<AnimationEvent>(events) { evt }; events = l.ToArray(); }
		/// <summary>
		/// Both methods do nothing here; Unity samples the clip onto the object or adds the curve
		/// to the clip.
		/// </summary>
		public void SampleAnimation(GameObject go, float time) { }
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
	}

	public sealed partial class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
	}

	public partial class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public partial class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();
		public AnimatorOverrideController() { }
		public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public AnimationClip this[string name] { get => overrides.TryGetValue(name, out var c) ? c : null; set => overrides[name] = value; }
		public AnimationClip this[AnimationClip clip] { get => this[clip.name]; set => this[clip.name] = value; }
	}

	public partial class Avatar : Object
	{
		/// <summary>
		/// Both flags are fixed true here; Unity reports the avatar's actual state.
		/// </summary>
		public bool isValid => true;
		public bool isHuman => true;
	}

	public partial struct AnimatorStateInfo
	{
		internal int hash;
		internal float time;
		internal float clipLength;
		public int fullPathHash => hash;
		public int shortNameHash => hash;
		public int nameHash => hash;
		/// <summary>
		/// From GetCurrentAnimatorStateInfo clipLength is always 0, so normalizedTime is always 1
		/// and length 0.
		/// </summary>
		public float normalizedTime => clipLength > 0f ? time / clipLength : 1f;
		public float length => clipLength;
		public float speed => 1f;
		public bool loop => false;
		/// <summary>
		/// The empty name matches every state here, unlike Unity; any other name matches only when
		/// its hash equals the one Play stored.
		/// </summary>
		public bool IsName(string name) => Animator.StringToHash(name) == hash || name == "";
		public bool IsTag(string tag) => false;
	}

	public partial struct AnimatorTransitionInfo
	{
		public bool anyState => false;
	}

	public partial struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
		public float weight { get; internal set; }
	}

	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public partial class AnimatorControllerParameter
	{
		public string name { get; set; }
		public AnimatorControllerParameterType type { get; set; }
		public int nameHash => Animator.StringToHash(name);
	}

	public partial class Animator : Behaviour
	{
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> ints = new Dictionary<int, int>();
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		readonly HashSet<int> triggers = new HashSet<int>();
		int stateHash;
		float stateStart;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public Avatar avatar { get; set; }
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public AnimatorUpdateMode updateMode { get; set; }
		public bool isInitialized => true;
		public bool isHuman => avatar != null;
		public bool hasBoundPlayables => runtimeAnimatorController != null;
		public int layerCount => 1;
		public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];
		public bool logWarnings { get; set; }
		public bool keepAnimatorControllerStateOnDisable { get; set; }

		/// <summary>
		/// Values differ from Unity's StringToHash, so hashes copied from a Unity build will not
		/// match; a null name hashes like the empty string.
		/// </summary>
		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name ?? "") h = (h ^ c) * 16777619;
				return h;
			}
		}

		public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
		public void SetFloat(int id, float value) => floats[id] = value;
		/// <summary>
		/// dampTime and deltaTime are ignored, so the value is set at once instead of being
		/// smoothed as in Unity.
		/// </summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
		public float GetFloat(string name) => GetFloat(StringToHash(name));
		public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
		public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
		public void SetInteger(int id, int value) => ints[id] = value;
		public int GetInteger(string name) => GetInteger(StringToHash(name));
		public int GetInteger(int id) => ints.TryGetValue(id, out var v) ? v : 0;
		public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
		public void SetBool(int id, bool value) => bools[id] = value;
		public bool GetBool(string name) => GetBool(StringToHash(name));
		public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
		/// <summary>
		/// Triggers stay set until ResetTrigger, since nothing here consumes them as Unity's
		/// transitions do.
		/// </summary>
		public void SetTrigger(string name) => triggers.Add(StringToHash(name));
		public void SetTrigger(int id) => triggers.Add(id);
		public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
		public void ResetTrigger(int id) => triggers.Remove(id);

		public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
		public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
		public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
		public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
		public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
		/// <summary>
		/// layer and normalizedTime are ignored, so every CrossFade overload switches at once
		/// without blending.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime) { stateHash = stateNameHash; stateStart = Time.time; }
		public void CrossFade(string stateName, float duration) => Play(stateName);
		public void CrossFade(string stateName, float duration, int layer) => Play(stateName, layer);
		public void CrossFade(string stateName, float duration, int layer, float normalizedTime) => Play(stateName, layer, normalizedTime);
		public void CrossFade(int hash, float duration) => Play(hash);
		public void CrossFade(int hash, float duration, int layer) => Play(hash, layer);
		public void CrossFade(int hash, float duration, int layer, float normalizedTime) => Play(hash, layer, normalizedTime);
		public void CrossFadeInFixedTime(string stateName, float duration) => Play(stateName);
		public void CrossFadeInFixedTime(string stateName, float duration, int layer) => Play(stateName, layer);
		public void CrossFadeInFixedTime(string stateName, float duration, int layer, float fixedTime) => Play(stateName, layer);
		public void CrossFadeInFixedTime(int hash, float duration, int layer, float fixedTime) => Play(hash, layer);
		public void PlayInFixedTime(string stateName, int layer, float fixedTime) => Play(stateName, layer);
		public void Update(float deltaTime) { }
		public void Rebind() { }
		public void StopPlayback() { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
			=> new AnimatorStateInfo { hash = stateHash, time = Time.time - stateStart, clipLength = 0f };
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
		public bool IsInTransition(int layerIndex) => false;
		public bool HasState(int layerIndex, int stateID) => true;
		public float GetLayerWeight(int layerIndex) => 1f;
		public void SetLayerWeight(int layerIndex, float weight) { }
		public int GetLayerIndex(string layerName) => 0;
		public string GetLayerName(int layerIndex) => "Base Layer";
		public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
		public void SetLookAtPosition(Vector3 lookAtPosition) { }
		public void SetLookAtWeight(float weight) { }
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
	}

	public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

	public sealed partial class AnimationState
	{
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float time { get; set; }
		public float normalizedTime { get => clip != null && clip.length > 0f ? time / clip.length : 0f; set => time = value * (clip?.length ?? 0f); }
		public float speed { get; set; } = 1f;
		public float length => clip?.length ?? 0f;
		public float weight { get; set; } = 1f;
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }
	}

	public partial class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		string playing;
		float playEnd;

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool isPlaying => playing != null && Time.time < playEnd;
		public bool animatePhysics { get; set; }

		public AnimationState this[string name] => State(name);

		AnimationState State(string name)
		{
			if (name == null) return null;
			// Any name gets a state made on demand here; Unity's indexer gives null for an unknown
			// name.
			if (!states.TryGetValue(name, out var s)) states[name] = s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : null };
			return s;
		}

		public void AddClip(AnimationClip c, string newName) => states[newName] = new AnimationState { name = newName, clip = c };
		public void RemoveClip(string clipName) => states.Remove(clipName);
		public void RemoveClip(AnimationClip c) => states.Remove(c.name);
		public int GetClipCount() => states.Count;
		public AnimationClip GetClip(string name) => states.TryGetValue(name, out var s) ? s.clip : null;
		public bool Play() => Play(clip != null ? clip.name : "");
		public bool Play(string animation)
		{
			var s = State(animation);
			playing = animation;
			s.time = 0f;
			// Play always returns true, and isPlaying ends once the clip length has elapsed,
			// ignoring looping wrap modes; a missing clip gives length 0, so isPlaying is false at
			// once.
			playEnd = Time.time + (s.clip != null ? s.clip.length : 0f);
			return true;
		}
		public bool Play(PlayMode mode) => Play();
		public bool Play(string animation, PlayMode mode) => Play(animation);
		public void CrossFade(string animation) => Play(animation);
		public void CrossFade(string animation, float fadeLength) => Play(animation);
		public void CrossFade(string animation, float fadeLength, PlayMode mode) => Play(animation);
		public AnimationState PlayQueued(string animation) { Play(animation); return State(animation); }
		public void Stop() => playing = null;
		public void Stop(string name) { if (playing == name) playing = null; }
		public void Rewind() { }
		public void Rewind(string name) { }
		public void Sample() { }
		public bool IsPlaying(string name) => isPlaying && playing == name;
		public void Blend(string animation) { }
		public void Blend(string animation, float targetWeight, float fadeLength) { }
		public IEnumerator GetEnumerator() => states.Values.GetEnumerator();
	}
}
