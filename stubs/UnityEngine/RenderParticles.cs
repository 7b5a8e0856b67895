// Stands in for the Unity engine: ParticleSystem keeps its settings and the particles set on it;
// it emits nothing, and only ages the particles it holds.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            internal float constantMin, constantMax;
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem s) { m_System = s; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
        }

        public struct Particle
        {
            public float remainingLifetime;
        }

        MinMaxCurve m_StartSize = new MinMaxCurve(1, 1);
        List<Particle> m_Particles = new List<Particle>();

        public MainModule main => new MainModule(this);
        public void Play() { }

        public int GetParticles(Particle[] particles)
        {
            int n = System.Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new List<Particle>(particles[..size]);
        }

        internal override void EngineUpdate()
        {
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_Particles[i];
                p.remainingLifetime -= Time.deltaTime;
                if (p.remainingLifetime <= 0) m_Particles.RemoveAt(i); else m_Particles[i] = p;
            }
        }
    }
}
