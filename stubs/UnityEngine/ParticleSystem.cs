// Part of the stand-in of the Unity engine: the particle system (particles kept as set, nothing simulated or drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float size { get; set; }
			public float rotation { get; set; }
			public float angularVelocity { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public Color32 color { get; set; }
		}

		readonly List<Particle> m_particles = new List<Particle>();
		bool m_playing, m_paused;
		float m_start, m_pausedAt;

		public Color startColor { get; set; } = Color.white;
		public float startLifetime { get; set; } = 5f;
		public float startSize { get; set; } = 1f;

		public bool isPlaying { get { return m_playing && !m_paused; } }
		public float time { get { return m_paused ? m_pausedAt : m_playing ? Time.time - m_start : 0f; } }

		public void Play()
		{
			if (m_paused) m_start = Time.time - m_pausedAt; else if (!m_playing) m_start = Time.time;
			m_playing = true;
			m_paused = false;
		}
		public void Pause() { if (m_playing && !m_paused) { m_pausedAt = time; m_paused = true; } }
		public void Stop() { m_playing = m_paused = false; }
		public void Clear() { m_particles.Clear(); }

		public void Emit(int count)
		{
			// Every particle here starts at the object's position with zero velocity and rotation.
			// Unity places and launches emitted particles by the system's shape and start speed.
			for (int i = 0; i < count; i++)
				m_particles.Add(new Particle { position = transform.position, size = startSize, lifetime = startLifetime, startLifetime = startLifetime, color = startColor });
		}

		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, m_particles.Count);
			m_particles.CopyTo(0, particles, 0, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size)
		{
			m_particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++) m_particles.Add(particles[i]);
		}
	}
}
