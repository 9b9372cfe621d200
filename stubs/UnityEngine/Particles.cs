// Stand-in for UnityEngine's ParticleSystem (modules as structs writing through to the system) and gradients, written from the mod's calls.

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's particle types. Each module struct holds only the system and reads and
    /// writes its fields, so a module copied into a local still changes the system, as in Unity.
    /// Unlike Unity, no particles are ever emitted, moved or drawn: the module values are only
    /// stored.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0 }
    public enum ParticleSystemSimulationSpace { World = 1 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4 }
    public enum ParticleSystemCurveMode { Constant = 0, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2 }

    public partial class ParticleSystem : Component
    {
        // Module data lives here; the module structs only hold the system.
        bool m_Loop = true, m_PlayOnAwake = true;
        float m_Duration = 5f;
        ParticleSystemSimulationSpace m_SimulationSpace;
        MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_GravityModifier = 0f;
        MinMaxGradient m_StartColor = Color.white;
        int m_MaxParticles = 1000;
        MinMaxCurve m_RateOverTime = 10f;
        Burst[] m_Bursts = new Burst[0];
        ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        float m_Radius = 1f;
        bool m_ColorEnabled;
        MinMaxGradient m_Color = Color.white;
        bool m_LimitEnabled;
        MinMaxCurve m_Drag = 0f;

        bool m_Playing, m_Emitting;

        // Unity adds the renderer together with the system.
        void Awake()
        {
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
            if (m_PlayOnAwake) Play();
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this);

        public void Play() => Play(true);
        /// <summary>
        /// withChildren is ignored here, and only the playing and emitting flags are set. Unity
        /// also plays child particle systems when it is true.
        /// </summary>
        public void Play(bool withChildren) { m_Playing = true; m_Emitting = true; }
        /// <summary>
        /// Both arguments are ignored, and there are no particles to clear. In Unity, StopEmitting
        /// lets live particles finish, while StopEmittingAndClear removes them.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { m_Playing = false; m_Emitting = false; }

        public struct MainModule
        {
            readonly ParticleSystem m_PS;
            public MainModule(ParticleSystem ps) { m_PS = ps; }
            public bool loop { get => m_PS.m_Loop; set => m_PS.m_Loop = value; }
            public bool playOnAwake { get => m_PS.m_PlayOnAwake; set => m_PS.m_PlayOnAwake = value; }
            public float duration { get => m_PS.m_Duration; set => m_PS.m_Duration = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_PS.m_SimulationSpace; set => m_PS.m_SimulationSpace = value; }
            public MinMaxCurve startLifetime { get => m_PS.m_StartLifetime; set => m_PS.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_PS.m_StartSpeed; set => m_PS.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => m_PS.m_StartSize; set => m_PS.m_StartSize = value; }
            public MinMaxGradient startColor { get => m_PS.m_StartColor; set => m_PS.m_StartColor = value; }
            public MinMaxCurve gravityModifier { get => m_PS.m_GravityModifier; set => m_PS.m_GravityModifier = value; }
            public int maxParticles { get => m_PS.m_MaxParticles; set => m_PS.m_MaxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_PS;
            public EmissionModule(ParticleSystem ps) { m_PS = ps; }
            public MinMaxCurve rateOverTime { get => m_PS.m_RateOverTime; set => m_PS.m_RateOverTime = value; }
            public void SetBursts(Burst[] bursts) => m_PS.m_Bursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_PS;
            public ShapeModule(ParticleSystem ps) { m_PS = ps; }
            public ParticleSystemShapeType shapeType { get => m_PS.m_ShapeType; set => m_PS.m_ShapeType = value; }
            public float radius { get => m_PS.m_Radius; set => m_PS.m_Radius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem m_PS;
            public ColorOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
            public bool enabled { get => m_PS.m_ColorEnabled; set => m_PS.m_ColorEnabled = value; }
            public MinMaxGradient color { get => m_PS.m_Color; set => m_PS.m_Color = value; }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            readonly ParticleSystem m_PS;
            public LimitVelocityOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
            public bool enabled { get => m_PS.m_LimitEnabled; set => m_PS.m_LimitEnabled = value; }
            public MinMaxCurve drag { get => m_PS.m_Drag; set => m_PS.m_Drag = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; colorMin = colorMax = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public int cycleCount;
            public float repeatInterval;
            public Burst(float _time, short _count) { time = _time; count = _count; cycleCount = 1; repeatInterval = 0.01f; }
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public partial class Gradient
    {
        /// <summary>
        /// These are plain fields, so changing an element of the array changes the gradient. In
        /// Unity, colorKeys and alphaKeys are properties that return copies.
        /// </summary>
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Gradient() { }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }
}
