// Stand-in for Unity's UnityEngine.ParticleSystem (engine not in this repository). Holds its settings and the
// particles emitted into it (up to maxParticles); nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float rotation;
			public float startLifetime;
			public float remainingLifetime;
			public float startSize;
			public Color32 startColor;

			public float size
			{
				get { return startSize; }
				set { startSize = value; }
			}

			public Color32 color
			{
				get { return startColor; }
				set { startColor = value; }
			}
		}

		public struct EmitParams
		{
			internal bool m_Position, m_Velocity, m_Rotation, m_Lifetime, m_Size, m_Color;
			Vector3 m_PositionValue, m_VelocityValue;
			float m_RotationValue, m_LifetimeValue, m_SizeValue;
			Color32 m_ColorValue;

			public Vector3 position
			{
				get { return m_PositionValue; }
				set { m_PositionValue = value; m_Position = true; }
			}

			public Vector3 velocity
			{
				get { return m_VelocityValue; }
				set { m_VelocityValue = value; m_Velocity = true; }
			}

			public float rotation
			{
				get { return m_RotationValue; }
				set { m_RotationValue = value; m_Rotation = true; }
			}

			public float startLifetime
			{
				get { return m_LifetimeValue; }
				set { m_LifetimeValue = value; m_Lifetime = true; }
			}

			public float startSize
			{
				get { return m_SizeValue; }
				set { m_SizeValue = value; m_Size = true; }
			}

			public Color32 startColor
			{
				get { return m_ColorValue; }
				set { m_ColorValue = value; m_Color = true; }
			}

			public bool applyShapeToPosition { get; set; }
		}

		readonly List<Particle> m_Particles = new List<Particle>();
		bool m_Playing = true;

		public int maxParticles { get; set; } = 1000;
		public float time { get; set; }
		public Color startColor { get; set; } = Color.white;
		public float startSpeed { get; set; } = 5f;
		public float startLifetime { get; set; } = 5f;
		internal float m_StartSize = 1f;
		public float emissionRate { get; set; } = 10f;

		public bool isPlaying
		{
			get { return m_Playing; }
		}

		public bool isStopped
		{
			get { return !m_Playing; }
		}

		public void Play()
		{
			m_Playing = true;
		}

		// Stops emitting; the particles that are there stay until cleared.
		public void Stop()
		{
			m_Playing = false;
			time = 0f;
		}

		public void Clear()
		{
			m_Particles.Clear();
		}

		// Adds particles with the given values, the system's start values for the rest.
		public void Emit(EmitParams emitParams, int count)
		{
			for (int i = 0; i < count && m_Particles.Count < maxParticles; i++)
			{
				Particle p = new Particle();
				p.position = emitParams.m_Position ? emitParams.position : Vector3.zero;
				if (emitParams.applyShapeToPosition || !emitParams.m_Position)
					p.position += transform.position;
				p.velocity = emitParams.m_Velocity ? emitParams.velocity : transform.forward * startSpeed;
				p.rotation = emitParams.m_Rotation ? emitParams.rotation : 0f;
				p.startLifetime = emitParams.m_Lifetime ? emitParams.startLifetime : startLifetime;
				// The remaining lifetime is never reduced, so particles stay until Clear or
				// SetParticles replaces them. Unity removes each particle once its remaining
				// lifetime runs out.
				p.remainingLifetime = p.startLifetime;
				p.startSize = emitParams.m_Size ? emitParams.startSize : m_StartSize;
				p.startColor = emitParams.m_Color ? emitParams.startColor : (Color32)startColor;
				m_Particles.Add(p);
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, m_Particles.Count);
			m_Particles.CopyTo(0, particles, 0, n);
			return n;
		}

		// Replaces the particles with the first size ones of the array.
		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			for (int i = 0; i < size && i < particles.Length && i < maxParticles; i++)
				m_Particles.Add(particles[i]);
		}
	}
}
