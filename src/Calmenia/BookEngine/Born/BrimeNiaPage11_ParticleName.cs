/*
 * Spells the child's name in particles that fly in from off screen and settle at their packed
 * positions. Awake has ParticlePack lay out one shape per glyph piece for the name, then emits one
 * particle per shape. Each particle is placed on a circle that encloses a 1366×768 region, and a
 * cubic curve is built from that point to the shape's position. The system stays paused until
 * PlayParticleName. After that, each LateUpdate turns each particle's remaining lifetime into a
 * curve parameter, so the particles move along their curves as their lifetime drains.
 * HideParticlName fades the material's alpha to zero over 2 s, and OnBasicAnimEnded then calls the
 * optional callback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaPage11_ParticleName : MonoBehaviour, AUBasicAnimListener {

		public class CatmullRomControlPoints
		{
			public Vector3 m_p0;
			public Vector3 m_p1;
			public Vector3 m_p2;
			public Vector3 m_p3;
		}

		private List<ParticlePack.shape> m_pack_shapes;
		private ParticlePack m_particle_pack_script;
		private AULayer m_moon_layer;

		private ParticleSystem.Particle[] m_particles;
		private CatmullRomControlPoints[] m_control_pts;

		public Mesh[] m_particle_meshes;
		public List<Material> m_particle_materials = new List<Material>();
		public Vector3 m_rotation_axis = new Vector3(1.0f, 1.0f, 0f);
		private float m_blow_force_threshold = 100.0f;
		public Vector3 m_position_offset = new Vector3(0f, 0f, 0f);
		public float m_duration = 2.0f;
		public float m_scale_factor = 1.0f;
		/// <summary>
		/// The sideways push applied to the two inner curve points, in either direction.
		/// </summary>
		private float m_catmullrom_max_offset = 1500.0f;

		private AUBasicAnim<float> m_particle_hide_anim = new AUBasicAnim<float>();

		private bool m_is_playing = false;
		public delegate void OnHideParticleFinished();

		/// <summary>
		/// Set on each hide. It may be null, which OnBasicAnimEnded checks before calling it.
		/// </summary>
		private OnHideParticleFinished m_hide_paricle_finished_callback = null;

		public bool isPlaying
		{
			get
			{
				return m_is_playing;
			}
		}

		private void Awake()
		{
			m_particle_pack_script = (ParticlePack)GetComponent(typeof(ParticlePack));

			m_particle_pack_script.text = PersonalizationData.Instance.ChildName;
			
			m_particle_pack_script.StartParticlePacking();

			m_pack_shapes = m_particle_pack_script.PackShapes;

			// Needs m_pack_shapes filled by the packing call above, because the particle count and
			// the per-particle arrays are sized from it.
			InitParticles(m_position_offset);

			m_is_playing = false;
		}

		/// <summary>
		/// Casts a ray from pos at the given angle in degrees, with y negated, against a circle
		/// centred on the region. The circle's radius is half the region's diagonal plus 100. For
		/// 1366×768 that is about 783.5 + 100 ≈ 883.5, centred at (683, 384).
		/// </summary>
		private Vector2 RandomPositionOutsideRegion(Rect bound, float rotation, Vector3 pos)
		{
			float rotation_in_radian = rotation * Mathf.Deg2Rad;

			Ray spawn_ray = new Ray(pos,  new Vector3(Mathf.Cos(rotation_in_radian), Mathf.Sin(-rotation_in_radian), 0.0f));

			float distance_offset = 100.0f;

			float spawn_radius = Mathf.Sqrt(bound.width/2f * bound.width/2f 
				+ bound.height/2f * bound.height/2f) + distance_offset;

			Vector3 intersect_pnt = rayCircleIntersection(spawn_ray, new Vector3(bound.center.x, bound.center.y, pos.z), spawn_radius);

			return new Vector2(intersect_pnt.x, intersect_pnt.y);
		}

		/// <summary>
		/// Solves t² + 2bt + c = 0 for the unit direction. When there is no real root, it returns
		/// the zero vector.
		/// </summary>
		private Vector3 rayCircleIntersection(Ray ray, Vector3 center, float radius)
		{
			Vector3 dir = ray.direction;
			dir.Normalize();

			Vector3 m = ray.origin - center;

			float b = Vector3.Dot(dir, m);

			float c = Vector3.Dot(m, m) - radius * radius;
			
			float discriminant = b*b - c;
			
			// No collision has happened
			if(discriminant < 0)
			{
				return new Vector3(0f, 0f, 0f);
			}	
			
			// Ray does intersect sphere, calculate distance from start of ray
			discriminant = Mathf.Sqrt(discriminant);

			// Looks through what equations need to be solved when have -b - sqrt(b^2 - 4ac), or -b + sqrt(...)
			int s = 1;
			// Mathematically if (b^2-4ac) == 0 then response will always be -b
			if (b < discriminant)
			{
				if (b + discriminant >= 0) { s = -1; }
			}
			
			// When the origin is inside the circle (c < 0), the root exceeds |b| and s becomes -1,
			// so the point lands opposite the ray direction. For an origin at the centre, b = 0
			// and the root equals r, giving origin − r·dir.
			discriminant *= s;
			
			//Distance from start of ray to center
			Vector3 pnt = -dir * (b - discriminant) + ray.origin;
			
			return pnt;
		}

		private void InitParticles(Vector3 offset)
		{
			// give particle system an initial count to allocate space for further emissions
			particleSystem.Emit(m_pack_shapes.Count);

			m_particles = new ParticleSystem.Particle[m_pack_shapes.Count];

			Rect bound = new Rect(0.0f, 0.0f, 1366.0f, 768.0f);

			m_control_pts = new CatmullRomControlPoints[m_pack_shapes.Count];

			particleSystem.GetParticles(m_particles);

			for (int i = 0; i < m_pack_shapes.Count; i++)
			{
				// Modifies the shared pack shapes in place. The offset ends up in both the target
				// p3 and the ray origin.
				m_pack_shapes[i].m_position += offset;

				m_particles[i].rotation = m_pack_shapes[i].m_rotate_angle;

				Vector2 spawn_pos = RandomPositionOutsideRegion(bound, m_particles[i].rotation, m_pack_shapes[i].m_position);

				m_particles[i].position = new Vector3(spawn_pos.x, spawn_pos.y, m_pack_shapes[i].m_position.z);

				m_pack_shapes[i].m_init_position = m_particles[i].position;

				m_particles[i].size = m_pack_shapes[i].m_width * m_scale_factor;

				// A start lifetime of 4 + d, where d lies between 0 and m_duration. The ramp
				// treats anything above 4 as the curve start, so each particle waits at its spawn
				// point for d seconds before it moves.
				m_particles[i].lifetime = Random.Range(4.0f, 4.0f + m_duration);

				m_control_pts[i] = new CatmullRomControlPoints();
				m_control_pts[i].m_p0 = m_particles[i].position;
				m_control_pts[i].m_p3 = m_pack_shapes[i].m_position;

				//max offset is depend on resolution
				Vector3 control_pnt_line = m_control_pts[i].m_p3 - m_control_pts[i].m_p0;
				// Crossing the spawn-to-target line with the view axis gives a perpendicular in
				// the XY plane. p1 and p2 are taken at fractions low ≤ high along the line and
				// pushed sideways along that perpendicular by up to ±1500.
				Vector3 x_axis_cross = Vector3.Cross(control_pnt_line, Vector3.back);
				x_axis_cross.Normalize();

				float low_interp = Random.Range(0.1f, 0.8f);
				float high_interp = Random.Range(low_interp, 0.9f);
				m_control_pts[i].m_p1 = m_control_pts[i].m_p0 + low_interp * control_pnt_line + Random.Range(-m_catmullrom_max_offset, m_catmullrom_max_offset) * x_axis_cross;
				m_control_pts[i].m_p2 = m_control_pts[i].m_p0 + high_interp * control_pnt_line + Random.Range(-m_catmullrom_max_offset, m_catmullrom_max_offset) * x_axis_cross;
			}

			particleSystem.SetParticles(m_particles, m_particles.Length);
			// Holds the particles at their spawn points until PlayParticleName resumes the system.
			particleSystem.Pause();
		}

		/// <summary>
		/// Weights the four points by cubic Bernstein coefficients, so the curve starts at p0 and
		/// ends at p3, while p1 and p2 pull it without being passed through.
		/// </summary>
		void UniformCatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t, out Vector3 p)
		{
			float omt = 1.0f - t;  // one minus t

			p = (omt * omt * omt) * p0 
				+ (3.0f * omt * omt * t) * p1 
				+ (3.0f * omt * t * t) * p2
				+ (t * t * t) * p3;
		}
	
		/// <summary>
		/// Clamps x to the range and applies gamma to the normalised position. For x = 2.05 in
		/// 0.1..4 with gamma 2, the result is ((2.05 − 0.1)/3.9)² = 0.25.
		/// </summary>
		float ramp(float x, float x_lo, float x_hi, float y_lo, float y_hi, float gamma)
		{
			if (x < x_lo) { return y_lo; }
			if (x > x_hi) { return y_hi; }
			return y_lo + (y_hi - y_lo) * Mathf.Pow((x - x_lo) / (x_hi - x_lo), gamma);
		}

		void Update()
		{
			m_particle_hide_anim.Update();
		}

		void LateUpdate()
		{
			if (particleSystem.GetParticles(m_particles) <= 0) { return; }

			for (int i = 0; i < m_pack_shapes.Count; i++)
			{
				// A lifetime of 4 or more gives t = 0, the spawn point. A lifetime of 2.05 gives t
				// = 0.75, and 0.1 or less gives t = 1, the packed position.
				float interp = 1.0f - ramp(m_particles[i].lifetime, 0.1f, 4.0f, 0f, 1f, 2f);

				Vector3 new_pos = new Vector3(0f, 0f, 0f);
				UniformCatmullRom(m_control_pts[i].m_p0, m_control_pts[i].m_p1, m_control_pts[i].m_p2, m_control_pts[i].m_p3, interp, out new_pos);
				
				m_particles[i].position = new_pos;

				// Keeps the remaining lifetime from reaching zero, so a finished particle stays at
				// its target.
				m_particles[i].lifetime = Mathf.Max(0.1f, m_particles[i].lifetime);
			}

			particleSystem.SetParticles(m_particles, m_particles.Length);
		}

		public void PlayParticleName()
		{
			m_is_playing = true;
			particleSystem.Play();
		}

		public void HideParticlName(OnHideParticleFinished callback)
		{
			// Removing before adding keeps this script registered once, however often a hide is
			// requested.
			m_particle_hide_anim.RemoveListener(this);

			m_particle_hide_anim.AddTarget( (val) => 
			{ 
				Color c = new Color(1f, 1f, 1f, val);
				particleSystem.renderer.material.color = c;
			} );

			m_particle_hide_anim.duration = 2f;
			m_particle_hide_anim.fromValue = 1f;
			m_particle_hide_anim.toValue = 0f;

			m_particle_hide_anim.AddListener(this);
			m_particle_hide_anim.Play(true);

			m_hide_paricle_finished_callback = callback;
		}


		/// <summary>
		/// Reacts only to the hide tween's end.
		/// </summary>
		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if (anim == m_particle_hide_anim)
			{
				if(m_hide_paricle_finished_callback != null)
				{
					m_hide_paricle_finished_callback();
				}
			}
		}
	}
}
