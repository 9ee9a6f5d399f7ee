// Stand-in for GoKit's GoTweenConfig, tween properties (named members by reflection, transform position/scale/
// rotation, spline path, shake), GoSpline and the Transform tween extensions.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GoTweenConfig
{
	public List<AbstractTweenProperty> tweenProperties = new List<AbstractTweenProperty>();
	public float delay;
	public int iterations = 1;
	public GoLoopType loopType;
	public GoEaseType easeType;
	public bool isFrom;
	public GoUpdateType propertiesUpdateType;
	public Action<AbstractGoTween> onInitHandler, onBeginHandler, onUpdateHandler, onCompleteHandler, onIterationEndHandler;

	GoTweenConfig add(AbstractTweenProperty property)
	{
		tweenProperties.Add(property);
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return add(new MemberTweenProperty(propertyName, endValue, isRelative)); }
	public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false) { return add(new MemberTweenProperty(propertyName, endValue, isRelative)); }
	public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) { return add(new MemberTweenProperty(propertyName, endValue, isRelative)); }
	public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false) { return add(new MemberTweenProperty(propertyName, endValue, isRelative)); }
	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) { return add(new MemberTweenProperty(propertyName, endValue, isRelative)); }

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return add(new MemberTweenProperty("position", endValue, isRelative, true)); }
	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return add(new MemberTweenProperty("localPosition", endValue, isRelative, true)); }
	public GoTweenConfig scale(float endValue, bool isRelative = false) { return scale(new Vector3(endValue, endValue, endValue), isRelative); }
	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return add(new MemberTweenProperty("localScale", endValue, isRelative, true)); }
	public GoTweenConfig rotation(Vector3 endValue, bool isRelative = false) { return add(new MemberTweenProperty("eulerAngles", endValue, isRelative, true)); }
	public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false) { return add(new MemberTweenProperty("localEulerAngles", endValue, isRelative, true)); }
	public GoTweenConfig positionPath(GoSpline path, bool isRelative = false) { return add(new PathTweenProperty(path, isRelative)); }
	/// <summary>
	/// shakeType is ignored, so the shake always moves the local position. GoKit's shake can
	/// instead act on scale or rotation, as the type asks.
	/// </summary>
	public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1) { return add(new ShakeTweenProperty(shakeMagnitude, frameMod)); }

	public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
	public GoTweenConfig setEaseType(GoEaseType easeType) { this.easeType = easeType; return this; }
	public GoTweenConfig setUpdateType(GoUpdateType updateType) { propertiesUpdateType = updateType; return this; }

	public GoTweenConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}

	public GoTweenConfig setLoopType(GoLoopType loopType) { this.loopType = loopType; return this; }

	public GoTweenConfig onInit(Action<AbstractGoTween> handler) { onInitHandler = handler; return this; }
	public GoTweenConfig onBegin(Action<AbstractGoTween> handler) { onBeginHandler = handler; return this; }
	public GoTweenConfig onUpdate(Action<AbstractGoTween> handler) { onUpdateHandler = handler; return this; }
	public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
	public GoTweenConfig onIterationEnd(Action<AbstractGoTween> handler) { onIterationEndHandler = handler; return this; }
}

public abstract class AbstractTweenProperty
{
	protected bool _isInitialized;
	protected bool _isRelative;
	protected GoTween _ownerTween;
	protected Func<float, float, float, float, float> _easeFunction;

	protected AbstractTweenProperty(bool isRelative = false)
	{
		_isRelative = isRelative;
	}

	internal void init(GoTween owner)
	{
		_isInitialized = true;
		_ownerTween = owner;
		_easeFunction = GoEase.Get(owner.easeType);
	}

	public virtual bool validateTarget(object target)
	{
		return true;
	}

	public abstract void prepareForUse();

	// Shows the property at a time within one iteration.
	public abstract void tick(float totalElapsedTime);
}

// Tweens a named field or property (float, int, Vector2/3, Color) component by component; transform ones may be
// given on a component or GameObject and then go to its transform.
internal class MemberTweenProperty : AbstractTweenProperty
{
	readonly string name;
	readonly object endValue;
	readonly bool onTransform;
	object target;
	Func<object> get;
	Action<object> set;
	float[] start, diff;

	internal MemberTweenProperty(string name, object endValue, bool isRelative, bool onTransform = false) : base(isRelative)
	{
		this.name = name;
		this.endValue = endValue;
		this.onTransform = onTransform;
	}

	public override bool validateTarget(object target)
	{
		if (onTransform && !(target is Transform))
		{
			target = (target as Component)?.transform ?? (object)(target as GameObject)?.transform ?? target;
		}
		this.target = target;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		var type = target.GetType();
		var property = type.GetProperty(name, flags);
		if (property != null && property.CanRead && property.CanWrite)
		{
			get = () => property.GetValue(target);
			set = v => property.SetValue(target, v);
			return true;
		}
		var field = type.GetField(name, flags);
		if (field != null)
		{
			get = () => field.GetValue(target);
			set = v => field.SetValue(target, v);
			return true;
		}
		return false;
	}

	public override void prepareForUse()
	{
		var current = Components(get());
		var end = Components(endValue);
		if (_isRelative)
		{
			for (int i = 0; i < end.Length; i++) end[i] += current[i];
		}
		start = _ownerTween.isFrom ? end : current;
		var to = _ownerTween.isFrom ? current : end;
		diff = new float[to.Length];
		for (int i = 0; i < to.Length; i++) diff[i] = to[i] - start[i];
	}

	public override void tick(float totalElapsedTime)
	{
		var value = new float[start.Length];
		for (int i = 0; i < value.Length; i++)
		{
			value[i] = _easeFunction(totalElapsedTime, start[i], diff[i], _ownerTween.duration);
		}
		set(Value(value));
	}

	static float[] Components(object v)
	{
		switch (v)
		{
			case int i: return new float[] { i };
			case Vector2 v2: return new[] { v2.x, v2.y };
			case Vector3 v3: return new[] { v3.x, v3.y, v3.z };
			case Color c: return new[] { c.r, c.g, c.b, c.a };
			default: return new[] { Convert.ToSingle(v) };
		}
	}

	object Value(float[] c)
	{
		switch (endValue)
		{
			case int _: return Mathf.RoundToInt(c[0]);
			case Vector2 _: return new Vector2(c[0], c[1]);
			case Vector3 _: return new Vector3(c[0], c[1], c[2]);
			case Color _: return new Color(c[0], c[1], c[2], c[3]);
			default: return c[0];
		}
	}
}

// Moves a transform's position along a spline.
internal class PathTweenProperty : AbstractTweenProperty
{
	readonly GoSpline path;
	Transform target;
	Vector3 offset;

	internal PathTweenProperty(GoSpline path, bool isRelative) : base(isRelative)
	{
		this.path = path;
	}

	public override bool validateTarget(object target)
	{
		this.target = target as Transform ?? (target as Component)?.transform;
		return this.target != null;
	}

	public override void prepareForUse()
	{
		offset = _isRelative ? target.position : Vector3.zero;
	}

	public override void tick(float totalElapsedTime)
	{
		float progress = _easeFunction(totalElapsedTime, 0f, 1f, _ownerTween.duration);
		target.position = offset + path.getPointOnPath(_ownerTween.isFrom ? 1f - progress : progress);
	}
}

// Jolts a transform's local position at random within a magnitude that fades over the tween, every frameMod-th
// tick, and puts it back at the end.
internal class ShakeTweenProperty : AbstractTweenProperty
{
	readonly Vector3 magnitude;
	readonly int frameMod;
	Transform target;
	Vector3 original;
	int ticks;

	internal ShakeTweenProperty(Vector3 magnitude, int frameMod) : base(false)
	{
		this.magnitude = magnitude;
		this.frameMod = Math.Max(1, frameMod);
	}

	public override bool validateTarget(object target)
	{
		this.target = target as Transform ?? (target as Component)?.transform ?? (target as GameObject)?.transform;
		return this.target != null;
	}

	public override void prepareForUse()
	{
		original = target.localPosition;
	}

	public override void tick(float totalElapsedTime)
	{
		if (totalElapsedTime >= _ownerTween.duration)
		{
			target.localPosition = original;
			return;
		}
		if (ticks++ % frameMod != 0) return;
		float left = 1f - totalElapsedTime / _ownerTween.duration;
		target.localPosition = original + new Vector3(UnityEngine.Random.Range(-1f, 1f) * magnitude.x, UnityEngine.Random.Range(-1f, 1f) * magnitude.y, UnityEngine.Random.Range(-1f, 1f) * magnitude.z) * left;
	}
}

// A path through its nodes, walked at even speed along straight segments.
public class GoSpline
{
	readonly List<Vector3> nodes;

	public GoSpline(List<Vector3> nodes)
	{
		this.nodes = nodes;
	}

	/// <summary>
	/// Nodes are joined by straight lines only. GoKit's spline bends through its nodes by default,
	/// so a path of three or more nodes takes a different course here than in GoKit.
	/// </summary>
	public Vector3 getPointOnPath(float t)
	{
		float total = 0f;
		for (int i = 1; i < nodes.Count; i++) total += Vector3.Distance(nodes[i - 1], nodes[i]);
		float left = Mathf.Clamp01(t) * total;
		for (int i = 1; i < nodes.Count; i++)
		{
			float length = Vector3.Distance(nodes[i - 1], nodes[i]);
			if (left <= length && length > 0f) return Vector3.Lerp(nodes[i - 1], nodes[i], left / length);
			left -= length;
		}
		return nodes[nodes.Count - 1];
	}
}

public static class GoKitTweenExtensions
{
	public static GoTween scaleTo(this Transform self, float duration, float endValue, bool isRelative = false) { return Go.to(self, duration, new GoTweenConfig().scale(endValue, isRelative)); }
	public static GoTween scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false) { return Go.to(self, duration, new GoTweenConfig().scale(endValue, isRelative)); }
	public static GoTween scaleFrom(this Transform self, float duration, Vector3 endValue, bool isRelative = false) { return Go.from(self, duration, new GoTweenConfig().scale(endValue, isRelative)); }
	public static GoTween positionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false) { return Go.to(self, duration, new GoTweenConfig().position(endValue, isRelative)); }
	public static GoTween localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false) { return Go.to(self, duration, new GoTweenConfig().localPosition(endValue, isRelative)); }
	public static GoTween localPositionFrom(this Transform self, float duration, Vector3 endValue, bool isRelative = false) { return Go.from(self, duration, new GoTweenConfig().localPosition(endValue, isRelative)); }
}
