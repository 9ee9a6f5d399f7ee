// Stand-in for UnityEngine's ParticleSystem (plain: play state and settings kept, no particles simulated).
using System;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace { Local, World, Custom }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
	public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14 }
	public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

	public partial class ParticleSystem : Component
	{
		bool playing;
		bool paused;

		public partial struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode { get; set; }
			public float constant { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public float curveMultiplier { get; set; }
			public AnimationCurve curve { get; set; }
			public MinMaxCurve(float constant) : this() { this.constant = constant; constantMax = constant; }
			public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; constant = max; }
			public float Evaluate(float time) => curve != null ? curve.Evaluate(time) * curveMultiplier : constant;
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public partial struct MinMaxGradient
		{
			public Color color { get; set; }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }
			public Gradient gradient { get; set; }
			public MinMaxGradient(Color color) : this() { this.color = color; colorMin = colorMax = color; }
			public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; color = Color.white; }
			public Color Evaluate(float time) => gradient != null ? gradient.Evaluate(time) : color;
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}

		public partial class MainModule
		{
			public float duration { get; set; } = 5f;
			public bool loop { get; set; } = true;
			public bool playOnAwake { get; set; } = true;
			public MinMaxCurve startDelay { get; set; }
			public MinMaxCurve startLifetime { get; set; } = 5f;
			public MinMaxCurve startSpeed { get; set; } = 5f;
			public MinMaxCurve startSize { get; set; } = 1f;
			public MinMaxCurve startRotation { get; set; }
			public MinMaxGradient startColor { get; set; } = Color.white;
			public MinMaxCurve gravityModifier { get; set; }
			public ParticleSystemSimulationSpace simulationSpace { get; set; }
			public float simulationSpeed { get; set; } = 1f;
			public bool useUnscaledTime { get; set; }
			public ParticleSystemScalingMode scalingMode { get; set; }
			public int maxParticles { get; set; } = 1000;
			public ParticleSystemStopBehavior stopAction { get; set; }
		}

		public partial class EmissionModule
		{
			public bool enabled { get; set; } = true;
			public MinMaxCurve rateOverTime { get; set; } = 10f;
			public MinMaxCurve rateOverDistance { get; set; }
			public MinMaxCurve rate { get => rateOverTime; set => rateOverTime = value; }
			public int burstCount { get; set; }
		}

		public partial class ShapeModule
		{
			public bool enabled { get; set; } = true;
			public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
			public MeshRenderer meshRenderer { get; set; }
			public SkinnedMeshRenderer skinnedMeshRenderer { get; set; }
			public Mesh mesh { get; set; }
			public float radius { get; set; } = 1f;
			public float angle { get; set; } = 25f;
			public Vector3 position { get; set; }
			public Vector3 rotation { get; set; }
			public Vector3 scale { get; set; } = Vector3.one;
		}

		public partial class ColorOverLifetimeModule
		{
			public bool enabled { get; set; }
			public MinMaxGradient color { get; set; } = Color.white;
		}

		public partial class SizeOverLifetimeModule
		{
			public bool enabled { get; set; }
			public MinMaxCurve size { get; set; } = 1f;
		}

		public partial class TextureSheetAnimationModule
		{
			public bool enabled { get; set; }
			public int numTilesX { get; set; } = 1;
			public int numTilesY { get; set; } = 1;
		}

		readonly MainModule m_Main = new MainModule();
		readonly EmissionModule m_Emission = new EmissionModule();
		readonly ShapeModule m_Shape = new ShapeModule();
		readonly ColorOverLifetimeModule m_Col = new ColorOverLifetimeModule();
		readonly SizeOverLifetimeModule m_Size = new SizeOverLifetimeModule();
		readonly TextureSheetAnimationModule m_Sheet = new TextureSheetAnimationModule();

		public MainModule main => m_Main;
		public EmissionModule emission => m_Emission;
		public ShapeModule shape => m_Shape;
		public ColorOverLifetimeModule colorOverLifetime => m_Col;
		public SizeOverLifetimeModule sizeOverLifetime => m_Size;
		public TextureSheetAnimationModule textureSheetAnimation => m_Sheet;

		public bool isPlaying => playing && !paused;
		public bool isPaused => paused;
		public bool isStopped => !playing;
		public bool isEmitting => playing && !paused;
		public bool IsAlive() => playing;
		/// <summary>
		/// withChildren is ignored; only this system's own play state counts.
		/// </summary>
		public bool IsAlive(bool withChildren) => playing;
		/// <summary>
		/// Always 0 here, since no particles are simulated; Unity reports the number of live
		/// particles.
		/// </summary>
		public int particleCount => 0;
		public float time { get; set; }
		public float duration => m_Main.duration;
		public bool loop { get => m_Main.loop; set => m_Main.loop = value; }
		public bool playOnAwake { get => m_Main.playOnAwake; set => m_Main.playOnAwake = value; }
		public float startLifetime { get => m_Main.startLifetime.constant; set => m_Main.startLifetime = value; }
		public float startSpeed { get => m_Main.startSpeed.constant; set => m_Main.startSpeed = value; }
		public float startSize { get => m_Main.startSize.constant; set => m_Main.startSize = value; }
		public float startDelay { get => m_Main.startDelay.constant; set => m_Main.startDelay = value; }
		public Color startColor { get => m_Main.startColor.color; set => m_Main.startColor = value; }
		public float playbackSpeed { get => m_Main.simulationSpeed; set => m_Main.simulationSpeed = value; }
		public float emissionRate { get => m_Emission.rateOverTime.constant; set => m_Emission.rateOverTime = value; }
		public bool enableEmission { get => m_Emission.enabled; set => m_Emission.enabled = value; }
		public uint randomSeed { get; set; }
		public bool useAutoRandomSeed { get; set; } = true;

		ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

		public void Play() => Play(true);
		public void Play(bool withChildren) { foreach (var p in Family(withChildren)) { p.playing = true; p.paused = false; } }
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) { foreach (var p in Family(withChildren)) { p.playing = false; p.paused = false; } }
		/// <summary>
		/// The stop behavior is ignored: the system is marked stopped at once, so IsAlive turns
		/// false even for StopEmitting, where Unity keeps it alive until its existing particles
		/// die.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => Stop(withChildren);
		public void Pause() => Pause(true);
		public void Pause(bool withChildren) { foreach (var p in Family(withChildren)) p.paused = true; }
		public void Clear() => Clear(true);
		/// <summary>
		/// Empty body: Unity removes all particles of the system (and its children when asked);
		/// here there are none to remove.
		/// </summary>
		public void Clear(bool withChildren) { }
		public void Simulate(float t) => Simulate(t, true, true);
		public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true);
		/// <summary>
		/// Only moves time, to t when restarting or by t otherwise; Unity also advances the
		/// particles and leaves the system paused, which this stub does not do.
		/// </summary>
		public void Simulate(float t, bool withChildren, bool restart) { foreach (var p in Family(withChildren)) p.time = restart ? t : p.time + t; }
		public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep) => Simulate(t, withChildren, restart);
		/// <summary>
		/// Empty body: Unity emits count particles at once, and particleCount stays 0 here.
		/// </summary>
		public void Emit(int count) { }
	}
}
