// Stand-in for UnityEngine.ParticleSystem (Unity engine): plain replacement. Keeps its play state, its
// module settings (main, emission) and the particles emitted into it; nothing is simulated or drawn,
// so particles keep the lifetime they were given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        readonly List<Particle> m_Particles = new List<Particle>();
        int m_MaxParticles = 1000;
        bool m_EmissionEnabled = true;

        [field: System.NonSerialized]
        public bool isPlaying { get; private set; }

        [field: System.NonSerialized]
        public bool isPaused { get; private set; }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        // Play, Stop and Pause act on the child systems too, as the engine's default does.
        IEnumerable<ParticleSystem> WithChildren()
        {
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play()
        {
            foreach (ParticleSystem ps in WithChildren())
            {
                ps.isPlaying = true;
                ps.isPaused = false;
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem ps in WithChildren())
            {
                ps.isPlaying = false;
                ps.isPaused = false;
            }
        }

        public void Pause()
        {
            foreach (ParticleSystem ps in WithChildren())
            {
                if (ps.isPlaying)
                {
                    ps.isPlaying = false;
                    ps.isPaused = true;
                }
            }
        }

        /// <summary>Adds up to count particles with a 5 s lifetime (no more than main.maxParticles at once).</summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
            {
                var p = new Particle();
                p.remainingLifetime = 5f;
                m_Particles.Add(p);
            }
        }

        public int GetParticles(Particle[] particles)
        {
            if (particles == null)
                return 0;
            int n = Mathf.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        /// <summary>Replaces the live particles; those with no lifetime left are gone.</summary>
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            if (particles == null)
                return;
            for (int i = 0; i < size && i < particles.Length && m_Particles.Count < m_MaxParticles; i++)
                if (particles[i].remainingLifetime > 0f)
                    m_Particles.Add(particles[i]);
        }

        public struct Particle
        {
            public float remainingLifetime { get; set; }
        }

        // The module structs write through to their system, as the engine's do.
        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public int maxParticles
            {
                get { return m_System.m_MaxParticles; }
                set { m_System.m_MaxParticles = Mathf.Max(0, value); }
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return m_System.m_EmissionEnabled; }
                set { m_System.m_EmissionEnabled = value; }
            }
        }
    }
}
