// Stands in for the Unity engine: ParticleSystem takes its settings and draws nothing; it emits no
// particles, so it never has any to give.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public MinMaxCurve(float min, float max) { }
        }

        public struct MainModule
        {
            public MinMaxCurve startSize { get => default; set { } }
        }

        public struct Particle
        {
            public float remainingLifetime;
        }

        public MainModule main => new MainModule();
        public void Play() { }

        public int GetParticles(Particle[] particles) => 0;

        public void SetParticles(Particle[] particles, int size) { }
    }
}
