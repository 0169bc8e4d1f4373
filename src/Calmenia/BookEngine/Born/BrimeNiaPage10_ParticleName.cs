/*
 * Draws the child's name as particles that fly in from outside the screen and settle into letter
 * shapes. Awake packs the name into shapes with ParticlePack and emits one particle per shape. It
 * gives each particle a start point outside a 1366 by 768 region and a curved path to its shape,
 * then pauses the system. After PlayParticleName unpauses it, LateUpdate turns each particle's
 * remaining lifetime into progress along its path every frame. HideParticlName fades the material
 * alpha to zero over two seconds and then calls an optional callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Calmenia.BookEngine.Born
{
	public class BrimeNiaPage10_ParticleName : MonoBehaviour, AUBasicAnimListener
	{
		public	Mesh[]	m_particle_meshes;
		public List<Material> m_particle_materials = new List<Material>();

		public Vector3	m_rotation_axis = new Vector3(1, 1, 0);
		
		private float m_blow_force_threshold = 100.0f;
		public Vector3 m_position_offset = new Vector3(0, 0, 0);

		public float	m_duration = 2.0f;
		
		public float	m_scale_factor = 1.0f;
		
		private	List<ParticlePack.shape>	m_pack_shapes;
		private	ParticlePack				m_particle_pack_script;
		
		ParticleSystem.Particle[] m_particles;
		CatmullRomControlPoints[] m_control_pts;

		/// <summary>
		/// Largest sideways distance, in either direction, of the two inner path points from the
		/// straight line.
		/// </summary>
		private float m_catmullrom_max_offset = 1500;

		public class CatmullRomControlPoints
		{
			public Vector3 m_p0;
			public Vector3 m_p1;
			public Vector3 m_p2;
			public Vector3 m_p3;
		}

		private bool[] m_is_particle_flying;
		private AULayer m_moon_layer;

		public delegate void OnHideParticleFinished();
		private OnHideParticleFinished m_hide_paricle_finished_callback;

		AUBasicAnim<float> m_particle_hide_anim = new AUBasicAnim<float>();

		/// <summary>
		/// Set only by PlayParticleName and reset only in Awake, so it stays true once the name has
		/// played.
		/// </summary>
		private bool m_is_playing = false;
		public bool isPlaying
		{
			get { return m_is_playing; }
		}
		void Awake()
		{
			m_particle_pack_script = (ParticlePack)this.GetComponent(typeof(ParticlePack));
			m_particle_pack_script.text = PersonalizationData.Instance.ChildName;

			m_particle_pack_script.StartParticlePacking();

			m_pack_shapes = m_particle_pack_script.PackShapes;

			InitParticles(m_position_offset);

			m_is_playing = false;
		}

		/// <summary>
		/// Turns the shape's rotation in degrees into a direction, with y negated, and casts from
		/// the shape position to a circle around the region. For 1366 by 768 the circle is centred
		/// at (683, 384) with radius about 783.5 plus 100, which puts every start point beyond the
		/// region's corners.
		/// </summary>
		Vector2 RandomPositionOutsideRegion(Rect bound, float rotation, Vector3 pos)
		{
			// 名前設定画面であらかじめどっち方向から飛んでくるか決める
			float fRad = (rotation) * Mathf.Deg2Rad;
			Ray ray = new Ray(pos, new Vector3(Mathf.Cos(fRad), Mathf.Sin(-fRad), 0));
			float circle_radius = Mathf.Sqrt(bound.width/2 * bound.width/2 + bound.height/2 * bound.height/2) + 100;
			Vector3 intersect_pos = rayCircleIntersection(ray, new Vector3(bound.center.x, bound.center.y, pos.z), circle_radius);
			
			return new Vector2(intersect_pos.x, intersect_pos.y);
		}

		/// <summary>
		/// Solves |origin + s·direction| = radius, giving s = -p ± q, and returns the zero vector
		/// when the line misses the circle. For an origin inside the circle, q exceeds |p|, so q is
		/// negated and the point at s = -(p+q) is returned, on the side opposite the ray's
		/// direction.
		/// </summary>
		Vector3 rayCircleIntersection(Ray ray, Vector3 center, float radius)
		{
			Vector3 direction = ray.direction;
			direction.Normalize();
			Vector3 origin = ray.origin - center;
			
			float p = Vector3.Dot(direction, origin);
			float q = radius * radius - (Vector3.Dot(origin, origin)) + p*p;
			if(q < 0)
			{
				return new Vector3(0, 0, 0);
			}
			
			q = Mathf.Sqrt(q);
			if (p < q && (p + q >= 0))
				q = -q;
			Vector3 intersect = -(direction*(p - q)) + ray.origin;
			return intersect;
		}

		void InitParticles(Vector3 offset)
		{
			// One particle is emitted per packed shape, and the arrays are sized to match, so
			// index i pairs particle i with shape i.
			particleSystem.Emit(m_pack_shapes.Count); 

			m_particles = new ParticleSystem.Particle[m_pack_shapes.Count];
			Rect bound = new Rect(0, 0, 1366, 768);
			m_control_pts = new CatmullRomControlPoints[m_pack_shapes.Count];

			particleSystem.GetParticles(m_particles);
			for(int i = 0; i < m_pack_shapes.Count; i++)
			{
				ParticlePack.shape shape = m_pack_shapes[i];
				// Shape fields are assigned through the list below, so shape is a reference type
				// and this offset changes the stored shape's target position.
				shape.m_position += offset;

				m_particles[i].rotation = m_pack_shapes[i].m_rotate_angle;

				// 名前設定画面であらかじめどっち方向から飛んでくるか決める
				Vector2 vDir = RandomPositionOutsideRegion(bound, m_particles[i].rotation, m_pack_shapes[i].m_position);
				m_particles[i].position = new Vector3(vDir.x, vDir.y, m_pack_shapes[i].m_position.z);
				
				m_pack_shapes[i].m_init_position = m_particles[i].position;

				m_particles[i].size = m_pack_shapes[i].m_width * m_scale_factor;

				// The lifetime drives path progress in LateUpdate, so this randomises when each
				// particle sets off along its path.
				m_particles[i].lifetime = m_particles[i].startLifetime = UnityEngine.Random.Range(6.0f, 6.0f + m_duration);

				m_control_pts[i] = new CatmullRomControlPoints();
				m_control_pts[i].m_p0 = m_particles[i].position;
				m_control_pts[i].m_p3 = m_pack_shapes[i].m_position;

				// The cross product with Vector3.back is a unit vector perpendicular to the path
				// in the XY plane. p1 and p2 sit at fractions t1 ≤ t2 along the straight line and
				// are pushed sideways by up to 1500 units.
				Vector3 dir = m_control_pts[i].m_p3 - m_control_pts[i].m_p0;
				Vector3 cross = Vector3.Cross(dir, Vector3.back);
				cross.Normalize();

				float t1 = UnityEngine.Random.Range(0.1f, 0.8f);
				float t2 = UnityEngine.Random.Range(t1, 0.9f);

				m_control_pts[i].m_p1 = m_control_pts[i].m_p0 + t1 * dir + UnityEngine.Random.Range(-m_catmullrom_max_offset, m_catmullrom_max_offset) * cross;
				m_control_pts[i].m_p2 = m_control_pts[i].m_p0 + t2 * dir + UnityEngine.Random.Range(-m_catmullrom_max_offset, m_catmullrom_max_offset) * cross;
			}

			particleSystem.SetParticles(m_particles, m_particles.Length);
			
			// Pausing stops lifetimes from counting down, so particles hold at their start points
			// until PlayParticleName.
			particleSystem.Pause();
		}

		/// <summary>
		/// Evaluates the cubic Bernstein blend of the four points. The curve is at p0 when t is 0
		/// and at p3 when t is 1, and is only pulled toward p1 and p2 in between.
		/// </summary>
		void UniformCatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t, out Vector3 p)
		{
			float omt = 1.0f - t;
			p = omt * omt * omt * p0 + 3.0f * omt * omt * t * p1 + 3.0f * omt * t * t * p2 + t * t * t * p3;
		}
		
		/// <summary>
		/// Maps x from [x_lo, x_hi] onto [y_lo, y_hi] along a power curve and clamps outside that
		/// range. For example, x 3.5 over 1 to 6 with gamma 2 gives (2.5/5)^2 = 0.25.
		/// </summary>
		float ramp(float x, float x_lo, float x_hi, float y_lo, float y_hi, float gamma)
		{
			if (x < x_lo) return y_lo;
			if (x > x_hi) return y_hi;
			
			return y_lo + (y_hi - y_lo) * Mathf.Pow((x - x_lo) / (x_hi - x_lo), gamma);
		}
		
		void Update()
		{
			m_particle_hide_anim.Update();
		}
		
		void LateUpdate()
		{
			int count = particleSystem.GetParticles(m_particles);
			if (count <= 0)
				return;

			float deploy_max_frame = 10.0f;
			for (int i = 0 ; i < m_pack_shapes.Count; i++)
			{
				// Remaining lifetime becomes path progress: at 6 or more, t is 0. A particle
				// started at 8 waits 2 seconds at p0, then travels until lifetime 1, where t
				// reaches 1 at p3. A lifetime of 3.5 gives t = 0.75.
				float t = 1.0f - ramp(m_particles[i].lifetime, 1.0f, 6.0f, 0.0f, 1.0f, 2.0f);

				Vector3 catmullrom_pos = new Vector3(0, 0, 0);
				UniformCatmullRom(m_control_pts[i].m_p0, m_control_pts[i].m_p1, m_control_pts[i].m_p2, m_control_pts[i].m_p3, t, out catmullrom_pos);
				m_particles[i].position = catmullrom_pos;

				// Once lifetime drops below 0.1, it gets a tenth of its start lifetime back, for
				// example 0.8 for a start of 8. The particle then keeps living and stays at p3.
				float deploy_step = m_particles[i].startLifetime / deploy_max_frame;
				if (m_particles[i].lifetime < 0.1f)
					m_particles[i].lifetime += deploy_step;
			}
			
			particleSystem.SetParticles(m_particles, m_particles.Length);
		}

		public void PlayParticleName()
		{
			m_is_playing = true;
			particleSystem.Play();
		}

		// 粒子として表示した玩具画面の名前を背景と同時にフェードアウトさせる
		public void HideParticlName(OnHideParticleFinished callback)
		{
			// Removing before adding keeps this object registered once as a listener across
			// repeated calls.
			m_particle_hide_anim.RemoveListener(this);
			m_particle_hide_anim.AddTarget((val) => {
				Color color = new Color(1.0f, 1.0f, 1.0f, val);
				particleSystem.renderer.material.color = color;
			});
			m_particle_hide_anim.duration = 2.0f;
			m_particle_hide_anim.fromValue = 1.0f;
			m_particle_hide_anim.toValue = 0.0f;
			m_particle_hide_anim.AddListener(this);
			
			m_particle_hide_anim.Play(true);

			m_hide_paricle_finished_callback = callback;
		}

		public void OnBasicAnimEnded(AUBasicAnim anim)
		{
			if(anim == m_particle_hide_anim)
			{
				if(m_hide_paricle_finished_callback != null)
				{
					m_hide_paricle_finished_callback();
				}
			}
		}
	}
}
