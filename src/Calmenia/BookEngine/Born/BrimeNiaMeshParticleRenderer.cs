using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	/// <summary>
	/// Draws the particles of the particle system on its object as meshes: one child object per
	/// particle (a random mesh and material of the lists), moved, turned and sized like its
	/// particle. Unless the page turns IsAutoUpdate off and updates them itself, they follow the
	/// particles after every frame.
	/// </summary>
	[RequireComponent(typeof(ParticleSystem))]
	public class BrimeNiaMeshParticleRenderer : MonoBehaviour
	{
		public Mesh[] m_particle_meshes = new Mesh[0];
		public List<Material> m_particle_materials = new List<Material>();
		public Vector3 m_rotation_axis = new Vector3(0, 0, 1);
		public int m_max_particles = 100;

		private bool m_is_auto_update = true;
		private GameObject[] m_particle_gameobjects = new GameObject[0];
		private ParticleSystem.Particle[] m_particles = new ParticleSystem.Particle[0];

		public bool IsAutoUpdate {
			get { return m_is_auto_update; }
			set { m_is_auto_update = value; }
		}

		public GameObject[] ParticleGameObjects {
			get { return m_particle_gameobjects; }
		}

		/// <summary>
		/// Makes m_max_particles new particle objects in place of the old ones.
		/// </summary>
		public void ResetSubParticles()
		{
			foreach (GameObject old in m_particle_gameobjects) {
				Destroy(old);
			}
			m_particle_gameobjects = new GameObject[m_max_particles];
			m_particles = new ParticleSystem.Particle[m_max_particles];
			for (int i = 0; i < m_max_particles; i++) {
				GameObject go = new GameObject("MeshParticle");
				MeshFilter mesh_filter = go.AddComponent<MeshFilter>();
				if (m_particle_meshes.Length > 0) {
					mesh_filter.mesh = m_particle_meshes[Random.Range(0, m_particle_meshes.Length)];
				}
				MeshRenderer mesh_renderer = go.AddComponent<MeshRenderer>();
				if (m_particle_materials.Count > 0) {
					mesh_renderer.material = m_particle_materials[Random.Range(0, m_particle_materials.Count)];
				}
				go.transform.parent = transform;
				go.layer = gameObject.layer;
				m_particle_gameobjects[i] = go;
			}
		}

		/// <summary>
		/// Places each object on its particle with the given opacity; objects without a live
		/// particle are hidden.
		/// </summary>
		public void UpdateParticleObjectsWithOpacity(float opacity)
		{
			int count = particleSystem.GetParticles(m_particles);
			for (int i = 0; i < m_particle_gameobjects.Length; i++) {
				GameObject go = m_particle_gameobjects[i];
				go.renderer.enabled = i < count;
				if (i >= count) continue;
				go.transform.localPosition = m_particles[i].position;
				go.transform.localRotation = Quaternion.AngleAxis(m_particles[i].rotation, m_rotation_axis);
				go.transform.localScale = Vector3.one * m_particles[i].size;
				Color color = go.renderer.material.color;
				color.a = opacity;
				go.renderer.material.color = color;
			}
		}

		void LateUpdate()
		{
			if (m_is_auto_update) {
				UpdateParticleObjectsWithOpacity(1.0f);
			}
		}
	}
}
