// Stand-in for GoKit's tweens: AbstractGoTween (time, iterations, loops, handlers), GoTween (eases its properties on a
// target), and the collections GoTweenChain (one after another) and GoTweenFlow (each at its own start time).
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Unlike GoKit's AbstractGoTween, this has no pause, rewind, restart or reverse.
/// </summary>
public abstract class AbstractGoTween
{
	public GoTweenState state { get; protected set; } = GoTweenState.Paused;
	public float duration { get; protected set; }
	public float delay { get; protected set; }
	public int iterations { get; protected set; } = 1;
	public GoLoopType loopType { get; protected set; }
	public GoUpdateType updateType { get; protected set; }
	public bool autoRemoveOnComplete { get; set; } = true;
	public float totalDuration => iterations < 0 ? float.PositiveInfinity : duration * iterations;

	protected float time;
	internal bool didBegin;
	int iteration;
	bool inCollection;
	Action<AbstractGoTween> onBegin, onUpdate, onComplete, onIterationEnd;

	internal bool isPlayable => !inCollection;

	public void setOnBeginHandler(Action<AbstractGoTween> handler) { onBegin = handler; }
	public void setOnUpdateHandler(Action<AbstractGoTween> handler) { onUpdate = handler; }
	public void setOnCompleteHandler(Action<AbstractGoTween> handler) { onComplete = handler; }

	protected void setHandlers(Action<AbstractGoTween> begin, Action<AbstractGoTween> update, Action<AbstractGoTween> complete, Action<AbstractGoTween> iterationEnd)
	{
		onBegin = begin;
		onUpdate = update;
		onComplete = complete;
		onIterationEnd = iterationEnd;
	}

	public void setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
	{
		this.iterations = iterations;
		this.loopType = loopType;
	}

	public void play()
	{
		if (state == GoTweenState.Destroyed || state == GoTweenState.Complete) return;
		state = GoTweenState.Running;
		if (!inCollection) Go.addTween(this);
	}

	public void complete()
	{
		if (iterations >= 0 && state != GoTweenState.Destroyed) apply(delay + totalDuration);
	}

	public void goTo(float time, bool skipDelay = true)
	{
		apply(skipDelay ? delay + time : time);
	}

	public void goToAndPlay(float time, bool skipDelay = true)
	{
		goTo(time, skipDelay);
		play();
	}

	public void destroy()
	{
		state = GoTweenState.Destroyed;
		Go.removeTween(this);
	}

	internal abstract bool containsTarget(object target);

	// Advances by one frame's time; true once complete.
	internal bool step(float deltaTime)
	{
		if (!validTarget())
		{
			destroy();
			return true;
		}
		apply(time + deltaTime);
		return state == GoTweenState.Complete;
	}

	protected virtual bool validTarget() { return true; }

	// Shows the tween as it is at the given time (delay included) and raises the handlers that this passes.
	internal void apply(float newTime)
	{
		time = Math.Max(0f, Math.Min(newTime, delay + totalDuration));
		if (time < delay && !didBegin) return;
		if (!didBegin)
		{
			didBegin = true;
			onBegin?.Invoke(this);
			begin();
		}
		float t = Math.Max(0f, time - delay);
		bool atEnd = iterations >= 0 && t >= totalDuration;
		int now = duration > 0f ? (atEnd ? iterations - 1 : (int)(t / duration)) : Math.Max(0, iterations - 1);
		float local = duration > 0f ? (atEnd ? duration : t - now * duration) : 0f;
		if (loopType == GoLoopType.PingPong && now % 2 == 1) local = duration - local;
		for (; iteration < now; iteration++) onIterationEnd?.Invoke(this);
		iteration = now;
		tick(local);
		onUpdate?.Invoke(this);
		if (atEnd && state != GoTweenState.Complete && state != GoTweenState.Destroyed)
		{
			onIterationEnd?.Invoke(this);
			state = GoTweenState.Complete;
			onComplete?.Invoke(this);
		}
		else if (!atEnd && state == GoTweenState.Complete)
		{
			state = GoTweenState.Running;
		}
	}

	protected abstract void begin();

	// Shows the state at a time within one iteration (0..duration).
	protected abstract void tick(float localTime);

	internal void moveIntoCollection()
	{
		Go.removeTween(this);
		inCollection = true;
		state = GoTweenState.Running;
	}
}

public class GoTween : AbstractGoTween
{
	public object target { get; private set; }
	public GoEaseType easeType { get; set; }
	public bool isFrom { get; private set; }

	readonly List<AbstractTweenProperty> properties;
	readonly Action<AbstractGoTween> onInit;

	public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
	{
		this.target = target;
		this.duration = duration;
		delay = config.delay;
		iterations = config.iterations;
		loopType = config.loopType;
		updateType = config.propertiesUpdateType;
		easeType = config.easeType;
		isFrom = config.isFrom;
		properties = config.tweenProperties.ToList();
		onInit = config.onInitHandler;
		setHandlers(config.onBeginHandler, config.onUpdateHandler, onComplete ?? config.onCompleteHandler, config.onIterationEndHandler);
	}

	internal override bool containsTarget(object target)
	{
		return this.target == target;
	}

	protected override bool validTarget()
	{
		return !(target is UnityEngine.Object o) || o != null;
	}

	protected override void begin()
	{
		onInit?.Invoke(this);
		foreach (var property in properties.ToArray())
		{
			property.init(this);
			if (!property.validateTarget(target))
			{
				UnityEngine.Debug.LogWarning("GoKit: " + property.GetType().Name + " can't tween " + target);
				properties.Remove(property);
				continue;
			}
			property.prepareForUse();
		}
	}

	protected override void tick(float localTime)
	{
		foreach (var property in properties)
		{
			property.tick(localTime);
		}
	}
}

public class GoTweenCollectionConfig
{
	public int iterations = 1;
	public GoLoopType loopType;
	public GoUpdateType propertiesUpdateType;

	public GoTweenCollectionConfig setUpdateType(GoUpdateType updateType)
	{
		propertiesUpdateType = updateType;
		return this;
	}
}

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
	protected readonly List<(float start, AbstractGoTween tween)> items = new List<(float, AbstractGoTween)>();

	protected AbstractGoTweenCollection(GoTweenCollectionConfig config)
	{
		config = config ?? new GoTweenCollectionConfig();
		iterations = config.iterations;
		loopType = config.loopType;
		updateType = config.propertiesUpdateType;
	}

	protected void add(float start, AbstractGoTween tween)
	{
		tween.moveIntoCollection();
		items.Add((start, tween));
		duration = Math.Max(duration, start + tween.delay + tween.totalDuration);
	}

	internal override bool containsTarget(object target)
	{
		return items.Any(i => i.tween.containsTarget(target));
	}

	protected override void begin()
	{
	}

	// Children not covering the time are shown first (those begun and not yet reached at their start, those passed
	// at their end), then the ones covering it, so the current ones win on shared targets.
	protected override void tick(float localTime)
	{
		var covering = new List<(float start, AbstractGoTween tween)>();
		foreach (var item in items)
		{
			if (item.tween.state == GoTweenState.Destroyed) continue;
			float end = item.start + item.tween.delay + item.tween.totalDuration;
			if (localTime >= item.start && localTime <= end) covering.Add(item);
			else if (localTime > end || item.tween.didBegin) item.tween.apply(localTime - item.start);
		}
		foreach (var item in covering)
		{
			item.tween.apply(localTime - item.start);
		}
	}
}

/// <summary>
/// GoKit's GoTweenChain also has prepend and prependDelay, but here items are only appended, each
/// starting at the chain's duration so far.
/// </summary>
public class GoTweenChain : AbstractGoTweenCollection
{
	public GoTweenChain() : this(null) { }
	public GoTweenChain(GoTweenCollectionConfig config) : base(config) { }

	public GoTweenChain append(AbstractGoTween tween)
	{
		add(duration, tween);
		return this;
	}

	public GoTweenChain appendDelay(float delay)
	{
		duration += delay;
		return this;
	}
}

public class GoTweenFlow : AbstractGoTweenCollection
{
	public GoTweenFlow() : this(null) { }
	public GoTweenFlow(GoTweenCollectionConfig config) : base(config) { }

	public GoTweenFlow insert(float startTime, AbstractGoTween tween)
	{
		add(startTime, tween);
		return this;
	}
}
