using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.Born {
/// <summary>
/// Covers the ground with leaf particles that fade in, then fly away from the finger to uncover the
/// name layer underneath.
/// </summary>
public class BrimeNiaPage06_ParticleCoverLeaves : MonoBehaviour, AUTouchListener {

    // the rect to place the leaves
    public Rect m_particle_bound;

    // a list of mesh objects to be rendered as particle
    public Mesh[] m_particle_meshes;
    /// <summary>
    /// Sets both the emitted count and every per-particle array length, so all loops assume exactly
    /// this many particles.
    /// </summary>
    public int m_total_particles = 4000;
    public Vector3 m_position_offset = new Vector3(0, 0, 0);

    // a list of materials to be used in distribution
    public List<Material> m_particle_materials = new List<Material>();
    public Vector3 m_rotation_axis = new Vector3(1, 1, 0);

    // Particle plane
    private GameObject[] m_particle_gameobjects;
    private List<ParticlePack.shape> m_pack_shapes;
    private ParticleSystem.Particle[] m_particles;
    private ParticlePack m_particle_pack_script;
    private BrimeNiaMeshParticleRenderer m_particle_renderer_script;
    private bool[] m_is_particle_flying;
    /// <summary>
    /// Half-width in world units of the square around the finger inside which leaves are blown.
    /// </summary>
    private float m_blow_force_threshold = 100f;
    private AULayer m_ground_layer;
    private AUBasicAnim<float> m_fade_anim = new AUBasicAnim<float>();
    private float m_leaf_opacity;

    // the mask layer of this sample layer
    private AULayer m_name_layer;

    /// <summary>
    /// The fade starts at once, so leaves and the name layer both go from invisible to fully opaque
    /// over two seconds.
    /// </summary>
    void Awake() {

        // set up the ground layer for touch event detection
        m_ground_layer = GameObject.Find("_1_pg06_ground").GetComponent<AULayer>();
        m_name_layer = GameObject.Find("_3_pg06_name_layer").GetComponent<AULayer>();

        m_fade_anim.AddTarget(delegate(float val) { m_leaf_opacity = val; });
        m_fade_anim.duration = 2.0f;
        m_fade_anim.easingFunc = AUBasicAnim.EaseInOut; 
        m_fade_anim.fromValue = 0.0f;
        m_fade_anim.toValue = 1.0f;

        InitParticles(m_position_offset);
        m_fade_anim.Play(true);
    }

    // perform necessary mesh generation, paritcle initialisation and assignment of value
    void InitParticles(Vector3 offset) {
        Debug.Log("call InitParticles");

        // emit the desired amount of particles to our initial system
        AULayer.CancelAllTouches();
        // Touches are cancelled before the burst so no blow runs against arrays that are not yet
        // filled.
        particleSystem.Emit(m_total_particles);

        // get the particle list
        m_particles = new ParticleSystem.Particle[m_total_particles];
        m_is_particle_flying = new bool[m_total_particles];
        particleSystem.GetParticles(m_particles);

        // setting initial values for each particles
        for (int i = 0; i != m_total_particles; i++) {

            // base mechanics in controlling free-flying motion
            m_is_particle_flying[i] = false;

            // scattering the particles inside the bounding rect
            float randomX = Random.Range(0f, 1f);
            // Squaring the random value biases leaves toward the top of the rect; 0.5 lands a
            // quarter of the height below the top.
            float randomY = Random.Range(0f, 1f);
            m_particles[i].position = new Vector3(
                m_particle_bound.xMin + (randomX*m_particle_bound.width),
                m_particle_bound.yMax - (randomY*randomY*m_particle_bound.height),
                -1f + (((float)i) / (float)m_total_particles) // handling draw depth by manipulating z, this is crucial in maintaing the 2d depth effect
            );

            // modify the scale and rotation for a more nature look
            m_particles[i].size = Mathf.Lerp(0.8f, 2.2f, 1.0f-(m_particles[i].position.y/300.0f)) * Random.Range(20, 60);
            m_particles[i].rotation = Random.Range(0f, 360f);
            m_particles[i].velocity = new Vector3(0, 0, 0);
            m_particles[i].angularVelocity = 0f;
        }

        // push back the modified particle system
        particleSystem.SetParticles(m_particles, m_particles.Length);

        // set the initial meshes and materials for all particles using the custom renderer script
        m_particle_renderer_script = (BrimeNiaMeshParticleRenderer) GetComponent (typeof (BrimeNiaMeshParticleRenderer));
		m_particle_renderer_script.m_max_particles = m_total_particles;
		// Automatic updates are off, so this script must push the opacity update each frame from
		// LateUpdate.
		m_particle_renderer_script.IsAutoUpdate = false; // make all the updates resides in one code block to force overwriting duty of world position, due to wrong call order
		
        m_particle_renderer_script.ResetSubParticles();

        // fetching existing gameobjects instead of creating new one
        m_particle_gameobjects = m_particle_renderer_script.ParticleGameObjects;

        // override the particle system update after all the init steps
        particleSystem.Pause();
    }

    // the blowing motion algorithm
    void BlowLeaves(Vector2 pos) {
        // Reads current positions so distances use where leaves are now, not where they started.
        if (particleSystem.GetParticles(m_particles) <= 0)
            return;

        for (int i = 0; i != m_total_particles; i++) {
            // A leaf already flying keeps its first velocity; later touches never redirect it.
            if (m_is_particle_flying[i]) continue; // is touch is making non-sense, prune the useless branch

            Vector3 diff = new Vector3(m_particles[i].position.x - pos.x, m_particles[i].position.y - pos.y, 0);
            if (Mathf.Abs(diff.x) < m_blow_force_threshold && Mathf.Abs(diff.y) < m_blow_force_threshold) {

                // a empirical way is used here
                float dist = diff.magnitude;
                // Leaves within 0.1 of the finger are skipped because their direction cannot be
                // normalised reliably.
                if (dist > 0.1f) {
                    diff.Normalize();

                    // favor objects that are near to the finger, but maintain a constant force dist.
                    diff *= (300.0f + (6.0f * (m_blow_force_threshold - dist)));

                    // set initial velocity that enable free-flying afterwards
                    m_particles[i].velocity = diff;
                    m_particles[i].angularVelocity = Random.Range(-180f, 180f);

                    m_is_particle_flying[i] = true;
                }
            }
        }

        // push back the modified particle system
        particleSystem.SetParticles(m_particles, m_particles.Length);
    }

    // handle user-interactions
    public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt) {
        if (layer == m_ground_layer) {
            // Blowing is blocked until the fade has fully finished, so touches during fade-in do
            // nothing.
            if (m_leaf_opacity >= 1.0f) {
                particleSystem.Play();
                BlowLeaves(evt.pos);
            }
        }
        return false;
    }

    public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt) {
        if (layer == m_ground_layer) {
            if (m_leaf_opacity >= 1.0f) {
                BlowLeaves(evt.pos);
            }
        }
        return false;
    }

    public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt) {
        return false;
    }

    public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt) {

    }

	// Update is called once per frame
	void Update () {
        m_fade_anim.Update();
	}

    // all required to run after all objects had been updated within the same frame
    void LateUpdate() {

        // fetch the latest particle system updated internally by the system
        // as we are in LateUpdate state, it should have been updating prior to our call
        if (particleSystem.GetParticles(m_particles) <= 0)
            return;

        float deltaTime = Time.deltaTime;
        // handle free-flying, since it is constant motion, the only thing that matter was that rotation
        for (int i = 0; i != m_total_particles; i++) {
            // Only flying leaves spin; the particle system moves them at constant velocity, so
            // only rotation needs updating here.
            if (!m_is_particle_flying[i]) continue;

            m_particles[i].rotation += m_particles[i].angularVelocity*deltaTime;
        }

        // push back the modified particle system
        particleSystem.SetParticles(m_particles, m_particles.Length);

        // override the individual graphic object from the renderer script
        m_particle_renderer_script.UpdateParticleObjectsWithOpacity(m_leaf_opacity);
        // The name layer follows the leaf opacity, so it fades in with the leaves.
        m_name_layer.opacity = m_leaf_opacity;
    }
}
}
