// Stand-in for Unity's ParticleSystem: play state, module settings and a particle list that Emit fills and that ages with game time (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemCollisionType { Planes = 0, World = 1 }
    public enum ParticleSystemCollisionMode { Collision3D = 0, Collision2D = 1 }
    public enum ParticleSystemCollisionQuality { High = 0, Medium = 1, Low = 2 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float minParticleSize { get; set; }
        public Material trailMaterial { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get { return constantMax; } set { constantMax = value; constantMin = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
            /// <summary>
            /// A curve in TwoCurves mode gives constantMax here, and so does Evaluate with a lerp
            /// factor, since both fall through to this method; Unity blends between curveMin and
            /// curveMax in that mode.
            /// </summary>
            public float Evaluate(float time) { return mode == ParticleSystemCurveMode.Curve && curve != null ? curve.Evaluate(time) * curveMultiplier : constantMax; }
            public float Evaluate(float time, float lerpFactor) { return mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, lerpFactor) : Evaluate(time); }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get { return colorMax; } set { colorMax = value; colorMin = value; } }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            /// <summary>
            /// Always gives colorMax and ignores both time and mode; Unity evaluates the gradient
            /// when the mode is Gradient or TwoGradients.
            /// </summary>
            public Color Evaluate(float time) { return colorMax; }
            public Color Evaluate(float time, float lerpFactor) { return mode == ParticleSystemGradientMode.TwoColors ? Color.Lerp(colorMin, colorMax, lerpFactor) : colorMax; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            /// <summary>
            /// Always zero in this stub; Unity reports the velocity added by modules such as
            /// velocity over lifetime.
            /// </summary>
            public Vector3 animatedVelocity { get { return Vector3.zero; } }
            /// <summary>
            /// Equals velocity alone here, because the animated part above is always zero.
            /// </summary>
            public Vector3 totalVelocity { get { return velocity; } }
            public Vector3 axisOfRotation { get; set; }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public uint randomSeed { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            /// <summary>
            /// Size and color come back as the start values; Unity applies the size-over-lifetime
            /// and color-over-lifetime modules to them.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) { return startSize; }
            public Color32 GetCurrentColor(ParticleSystem system) { return startColor; }
        }

        public struct EmitParams
        {
            internal bool m_positionSet, m_velocitySet, m_colorSet, m_sizeSet, m_lifetimeSet;
            private Vector3 m_position, m_velocity, m_axisOfRotation;
            private Color32 m_startColor;
            private float m_startSize, m_startLifetime;

            public Vector3 position { get { return m_position; } set { m_position = value; m_positionSet = true; } }
            public bool applyShapeToPosition { get; set; }
            public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; m_velocitySet = true; } }
            public float startLifetime { get { return m_startLifetime; } set { m_startLifetime = value; m_lifetimeSet = true; } }
            public float startSize { get { return m_startSize; } set { m_startSize = value; m_sizeSet = true; } }
            public Vector3 startSize3D { get; set; }
            public Vector3 axisOfRotation { get { return m_axisOfRotation; } set { m_axisOfRotation = value; } }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public Color32 startColor { get { return m_startColor; } set { m_startColor = value; m_colorSet = true; } }
            public uint randomSeed { get; set; }
            public void ResetPosition() { m_positionSet = false; }
            public void ResetVelocity() { m_velocitySet = false; }
            public void ResetStartColor() { m_colorSet = false; }
            public void ResetStartSize() { m_sizeSet = false; }
            public void ResetStartLifetime() { m_lifetimeSet = false; }
        }

        [Serializable]
        internal sealed class Settings
        {
            public float duration = 5f, simulationSpeed = 1f, gravityModifier, startDelay;
            public bool loop = true, playOnAwake = true, prewarm, emissionEnabled = true, shapeEnabled = true, collisionEnabled;
            public int maxParticles = 1000, maxCollisionShapes = 256;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, rateOverTime = 10f, rateOverDistance = 0f;
            public MinMaxGradient startColor = new Color(1f, 1f, 1f, 1f);
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemStopAction stopAction;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f, arc = 360f, sphericalDirectionAmount, randomDirectionAmount;
            public Vector3 shapePosition, shapeRotation, shapeScale = Vector3.one;
            public ParticleSystemCollisionType collisionType;
            public ParticleSystemCollisionMode collisionMode;
            public ParticleSystemCollisionQuality collisionQuality;
            public bool enableDynamicColliders = true;
            public int collidesWith = -1;
            public MinMaxCurve dampen = 0f, bounce = 1f, lifetimeLoss = 0f;
            public float radiusScale = 1f;
            public bool sendCollisionMessages;
            internal Settings Copy() { return (Settings)MemberwiseClone(); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            private Settings S { get { return m_ps.S; } }
            public float duration { get { return S.duration; } set { S.duration = value; } }
            public bool loop { get { return S.loop; } set { S.loop = value; } }
            public bool prewarm { get { return S.prewarm; } set { S.prewarm = value; } }
            public bool playOnAwake { get { return S.playOnAwake; } set { S.playOnAwake = value; } }
            /// <summary>
            /// Only the constant of the assigned curve is kept, so a curve or a two-constant range
            /// collapses to its maximum, unlike Unity, which stores the whole curve.
            /// </summary>
            public MinMaxCurve startDelay { get { return S.startDelay; } set { S.startDelay = value.constant; } }
            public MinMaxCurve startLifetime { get { return S.startLifetime; } set { S.startLifetime = value; } }
            public float startLifetimeMultiplier { get { return S.startLifetime.constant; } set { S.startLifetime.constant = value; } }
            public MinMaxCurve startSpeed { get { return S.startSpeed; } set { S.startSpeed = value; } }
            public float startSpeedMultiplier { get { return S.startSpeed.constant; } set { S.startSpeed.constant = value; } }
            public MinMaxCurve startSize { get { return S.startSize; } set { S.startSize = value; } }
            public float startSizeMultiplier { get { return S.startSize.constant; } set { S.startSize.constant = value; } }
            public MinMaxCurve startRotation { get { return S.startRotation; } set { S.startRotation = value; } }
            public MinMaxGradient startColor { get { return S.startColor; } set { S.startColor = value; } }
            /// <summary>
            /// As with startDelay, only value.constant survives the set, where Unity keeps the full
            /// curve.
            /// </summary>
            public MinMaxCurve gravityModifier { get { return S.gravityModifier; } set { S.gravityModifier = value.constant; } }
            public float gravityModifierMultiplier { get { return S.gravityModifier; } set { S.gravityModifier = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return S.simulationSpace; } set { S.simulationSpace = value; } }
            public float simulationSpeed { get { return S.simulationSpeed; } set { S.simulationSpeed = value; } }
            public ParticleSystemScalingMode scalingMode { get { return S.scalingMode; } set { S.scalingMode = value; } }
            public int maxParticles { get { return S.maxParticles; } set { S.maxParticles = Math.Max(0, value); } }
            public ParticleSystemStopAction stopAction { get { return S.stopAction; } set { S.stopAction = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get { return m_ps.S.emissionEnabled; } set { m_ps.S.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_ps.S.rateOverTime; } set { m_ps.S.rateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return m_ps.S.rateOverTime.constant; } set { m_ps.S.rateOverTime.constant = value; } }
            public MinMaxCurve rateOverDistance { get { return m_ps.S.rateOverDistance; } set { m_ps.S.rateOverDistance = value; } }
            public float rateOverDistanceMultiplier { get { return m_ps.S.rateOverDistance.constant; } set { m_ps.S.rateOverDistance.constant = value; } }
            /// <summary>
            /// Always reads 0, and assignments are dropped; Unity stores the burst count.
            /// </summary>
            public int burstCount { get { return 0; } set { } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_ps;
            internal ShapeModule(ParticleSystem ps) { m_ps = ps; }
            private Settings S { get { return m_ps.S; } }
            public bool enabled { get { return S.shapeEnabled; } set { S.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return S.shapeType; } set { S.shapeType = value; } }
            public float radius { get { return S.radius; } set { S.radius = value; } }
            public float angle { get { return S.angle; } set { S.angle = value; } }
            public float arc { get { return S.arc; } set { S.arc = value; } }
            public float sphericalDirectionAmount { get { return S.sphericalDirectionAmount; } set { S.sphericalDirectionAmount = value; } }
            public float randomDirectionAmount { get { return S.randomDirectionAmount; } set { S.randomDirectionAmount = value; } }
            public Vector3 position { get { return S.shapePosition; } set { S.shapePosition = value; } }
            public Vector3 rotation { get { return S.shapeRotation; } set { S.shapeRotation = value; } }
            public Vector3 scale { get { return S.shapeScale; } set { S.shapeScale = value; } }
        }

        public struct CollisionModule
        {
            private readonly ParticleSystem m_ps;
            internal CollisionModule(ParticleSystem ps) { m_ps = ps; }
            private Settings S { get { return m_ps.S; } }
            public bool enabled { get { return S.collisionEnabled; } set { S.collisionEnabled = value; } }
            public ParticleSystemCollisionType type { get { return S.collisionType; } set { S.collisionType = value; } }
            public ParticleSystemCollisionMode mode { get { return S.collisionMode; } set { S.collisionMode = value; } }
            public ParticleSystemCollisionQuality quality { get { return S.collisionQuality; } set { S.collisionQuality = value; } }
            public MinMaxCurve dampen { get { return S.dampen; } set { S.dampen = value; } }
            public MinMaxCurve bounce { get { return S.bounce; } set { S.bounce = value; } }
            public MinMaxCurve lifetimeLoss { get { return S.lifetimeLoss; } set { S.lifetimeLoss = value; } }
            public LayerMask collidesWith { get { return S.collidesWith; } set { S.collidesWith = value; } }
            public bool enableDynamicColliders { get { return S.enableDynamicColliders; } set { S.enableDynamicColliders = value; } }
            public int maxCollisionShapes { get { return S.maxCollisionShapes; } set { S.maxCollisionShapes = value; } }
            public float radiusScale { get { return S.radiusScale; } set { S.radiusScale = value; } }
            public bool sendCollisionMessages { get { return S.sendCollisionMessages; } set { S.sendCollisionMessages = value; } }
        }

        private Owned<Settings> m_settings;
        private Owned<List<Particle>> m_particles;
        private bool m_playing, m_paused, m_emitting;
        private float m_playStart, m_lastSimulated = -1f;
        private float m_time;
        private System.Random m_random = new System.Random(12345);

        internal Settings S { get { return Owned<Settings>.Of(ref m_settings, this, () => new Settings(), s => s.Copy()); } }
        private List<Particle> Particles
        {
            get
            {
                List<Particle> list = Owned<List<Particle>>.Of(ref m_particles, this, () => new List<Particle>(), l => new List<Particle>(l));
                Advance(list);
                return list;
            }
        }

        /// <summary>
        /// Ageing happens only when Particles is read, with the time elapsed since the last read
        /// scaled by simulationSpeed, and the first read just records Time.time. Unity simulates
        /// every frame instead. Unlike Unity, nothing here spawns particles from rateOverTime,
        /// rateOverDistance or the shape module. Collisions and any module other than gravity have
        /// no effect.
        /// </summary>
        private void Advance(List<Particle> list)
        {
            float now = Time.time;
            if (m_lastSimulated < 0f || now < m_lastSimulated) { m_lastSimulated = now; return; }
            float dt = (now - m_lastSimulated) * S.simulationSpeed;
            m_lastSimulated = now;
            if (dt <= 0f || m_paused) return;
            if (m_playing) m_time += dt;
            Vector3 g = Physics.gravity * (S.gravityModifier * dt);
            for (int i = list.Count - 1; i >= 0; i--)
            {
                Particle p = list[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) { list.RemoveAt(i); continue; }
                p.velocity += g;
                p.position += p.velocity * dt;
                list[i] = p;
            }
            if (m_playing && m_emitting && !S.loop && m_time >= S.duration) m_emitting = false;
            if (m_playing && !m_emitting && list.Count == 0) m_playing = false;
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }

        public bool isPlaying { get { Particles.GetHashCode(); return m_playing && !m_paused; } }
        public bool isEmitting { get { Particles.GetHashCode(); return m_playing && m_emitting && !m_paused; } }
        public bool isStopped { get { Particles.GetHashCode(); return !m_playing && !m_paused; } }
        public bool isPaused { get { return m_paused; } }
        public int particleCount { get { return Particles.Count; } }
        public float time { get { Particles.GetHashCode(); return m_time; } set { m_time = value; } }
        /// <summary>
        /// Stored but never read, and so is useAutoRandomSeed; the generator always starts from
        /// seed 12345, whereas Unity seeds from this value when automatic seeding is off.
        /// </summary>
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;

        public float emissionRate { get { return S.rateOverTime.constant; } set { S.rateOverTime.constant = value; } }
        public bool enableEmission { get { return S.emissionEnabled; } set { S.emissionEnabled = value; } }
        public bool loop { get { return S.loop; } set { S.loop = value; } }
        public bool playOnAwake { get { return S.playOnAwake; } set { S.playOnAwake = value; } }
        public float duration { get { return S.duration; } }
        public float playbackSpeed { get { return S.simulationSpeed; } set { S.simulationSpeed = value; } }
        public float startDelay { get { return S.startDelay; } set { S.startDelay = value; } }
        public float startLifetime { get { return S.startLifetime.constant; } set { S.startLifetime.constant = value; } }
        public float startSpeed { get { return S.startSpeed.constant; } set { S.startSpeed.constant = value; } }
        public float startSize { get { return S.startSize.constant; } set { S.startSize.constant = value; } }
        public Color startColor { get { return S.startColor.color; } set { S.startColor = value; } }
        public float startRotation { get { return S.startRotation.constant; } set { S.startRotation.constant = value; } }
        public float gravityModifier { get { return S.gravityModifier; } set { S.gravityModifier = value; } }
        public int maxParticles { get { return S.maxParticles; } set { S.maxParticles = Math.Max(0, value); } }
        public ParticleSystemSimulationSpace simulationSpace { get { return S.simulationSpace; } set { S.simulationSpace = value; } }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null) { yield return this; yield break; }
            foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true)) yield return ps;
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Particles.GetHashCode();
                if (!ps.m_playing || !ps.m_paused) ps.m_time = ps.m_playing ? ps.m_time : 0f;
                ps.m_playing = true; ps.m_paused = false; ps.m_emitting = true;
            }
        }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_emitting = false; ps.m_paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { ps.Particles.Clear(); ps.m_playing = false; ps.m_time = 0f; }
                else if (ps.Particles.Count == 0) ps.m_playing = false;
            }
        }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) { ps.Particles.GetHashCode(); if (ps.m_playing) ps.m_paused = true; } }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.Particles.Clear(); }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) if (ps.particleCount > 0 || ps.isEmitting) return true; return false; }
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart) { Simulate(t, withChildren, restart, true); }
        /// <summary>
        /// Only the clock moves: time grows by t, and the system is marked playing and paused.
        /// Particles are neither emitted nor moved, and fixedTimeStep is ignored. Unity instead
        /// fast-forwards the simulation by t.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (restart) { ps.Particles.Clear(); ps.m_time = 0f; }
                ps.m_time += t;
                ps.m_playing = true; ps.m_paused = true;
            }
        }

        /// <summary>
        /// Each particle starts at the transform's position and heads along its forward axis in
        /// World space, or at the origin along +Z otherwise. Unity places and aims the particles
        /// from the shape module.
        /// </summary>
        public void Emit(int count)
        {
            Transform t = transform;
            Vector3 origin = t != null && S.simulationSpace == ParticleSystemSimulationSpace.World ? t.position : Vector3.zero;
            Vector3 dir = t != null && S.simulationSpace == ParticleSystemSimulationSpace.World ? t.forward : Vector3.forward;
            for (int i = 0; i < count; i++) AddParticle(new EmitParams(), origin, dir);
        }
        public void Emit(EmitParams emitParams, int count)
        {
            Transform t = transform;
            Vector3 origin = t != null && S.simulationSpace == ParticleSystemSimulationSpace.World ? t.position : Vector3.zero;
            Vector3 dir = t != null && S.simulationSpace == ParticleSystemSimulationSpace.World ? t.forward : Vector3.forward;
            for (int i = 0; i < count; i++) AddParticle(emitParams, origin, dir);
        }
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
            var e = new EmitParams { position = position, velocity = velocity, startSize = size, startLifetime = lifetime, startColor = color };
            AddParticle(e, Vector3.zero, Vector3.forward);
        }
        public void Emit(Particle particle) { List<Particle> list = Particles; if (list.Count < S.maxParticles) list.Add(particle); }

        private void AddParticle(EmitParams e, Vector3 origin, Vector3 dir)
        {
            List<Particle> list = Particles;
            if (list.Count >= S.maxParticles) return;
            float lerp = (float)m_random.NextDouble();
            float life = e.m_lifetimeSet ? e.startLifetime : S.startLifetime.Evaluate(0f, lerp);
            list.Add(new Particle
            {
                position = e.m_positionSet ? e.position : origin,
                velocity = e.m_velocitySet ? e.velocity : dir * S.startSpeed.Evaluate(0f, lerp),
                startSize = e.m_sizeSet ? e.startSize : S.startSize.Evaluate(0f, lerp),
                startColor = e.m_colorSet ? e.startColor : (Color32)S.startColor.color,
                startLifetime = life,
                remainingLifetime = life,
                rotation = e.rotation,
                angularVelocity = e.angularVelocity,
                axisOfRotation = e.axisOfRotation,
                randomSeed = e.randomSeed != 0 ? e.randomSeed : (uint)m_random.Next()
            });
        }

        public int GetParticles(Particle[] particles) { return GetParticles(particles, particles.Length, 0); }
        public int GetParticles(Particle[] particles, int size) { return GetParticles(particles, size, 0); }
        public int GetParticles(Particle[] particles, int size, int offset)
        {
            List<Particle> list = Particles;
            int n = Math.Max(0, Math.Min(Math.Min(size, particles.Length), list.Count - offset));
            for (int i = 0; i < n; i++) particles[i] = list[offset + i];
            return n;
        }
        public void SetParticles(Particle[] particles) { SetParticles(particles, particles.Length, 0); }
        public void SetParticles(Particle[] particles, int size) { SetParticles(particles, size, 0); }
        public void SetParticles(Particle[] particles, int size, int offset)
        {
            List<Particle> list = Particles;
            size = Math.Min(size, particles.Length);
            if (list.Count > offset + size) list.RemoveRange(offset + size, list.Count - offset - size);
            for (int i = 0; i < size; i++)
            {
                if (offset + i < list.Count) list[offset + i] = particles[i];
                else if (list.Count < S.maxParticles) list.Add(particles[i]);
            }
            for (int i = list.Count - 1; i >= 0; i--) if (list[i].remainingLifetime <= 0f) list.RemoveAt(i);
        }
    }
}
