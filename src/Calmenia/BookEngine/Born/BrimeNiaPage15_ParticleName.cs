/*
 * Spells the child's name in lanterns. Awake gives the name to a ParticlePack to compute shapes,
 * then loads seven lantern prefabs asynchronously. Once every prefab has arrived, InitParticles
 * creates one randomly chosen lantern and one paused particle per shape. After PlayParticleName
 * resumes the particle system, LateUpdate moves each particle from a random start point to its
 * shape position as its lifetime runs down, and keeps the matching lantern on it. HideParticlName
 * deactivates lanterns progressively over two seconds and then calls the supplied callback; shape
 * i, particle i and lantern i correspond throughout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.Born
{
    public class BrimeNiaPage15_ParticleName : MonoBehaviour, AUBasicAnimListener, AUTouchListener
    {	
        private List<ParticlePack.shape> m_pack_shapes;
        private ParticlePack m_particle_pack_script;

        /// <summary>
        /// Prefabs and sizes are parallel to prefab_names by index. Dividing a shape's width by the
        /// size gives the lantern's scale.
        /// </summary>
        private List<UnityEngine.Object> m_lantern_prefabs = new List<UnityEngine.Object>();
        private List<GameObject> m_lantern_gameobjects = new List<GameObject>();
        private List<float> m_lantern_sizes = new List<float>();

        private BrimeNiaMeshParticleRenderer m_particle_renderer_script;		
        
        private AULayer m_moon_layer;


        /// <summary>
        /// Null until InitParticles finishes, and LateUpdate waits on that.
        /// </summary>
        private ParticleSystem.Particle[] m_particles;
        private GameObject m_particle_name_root_node;

        private AUBasicAnim<float> m_lantern_hide_anim = new AUBasicAnim<float>();
        public delegate void OnHideParticleFinished();
        private BrimeNiaPage15_ParticleName.OnHideParticleFinished m_hide_paricle_finished_callback;


        public Vector3 m_position_offset = new Vector3(0, 0, 0);
        public float m_duration = 2.0f;

        void Awake()
        {   
            m_lantern_prefabs.Clear();

            string[] prefab_names = { "BrimeNiaPage15_lanter01_prefab", "BrimeNiaPage15_lanter03_prefab",
                "BrimeNiaPage15_lanter08_prefab", "BrimeNiaPage15_lanter13_prefab", "BrimeNiaPage15_lanter14_prefab",
                "BrimeNiaPage15_lanter17_prefab", "BrimeNiaPage15_lanter19_prefab"
            };

            // Sizes follow the order of prefab_names: index 0 pairs lanter01 with 14, and index 6
            // pairs lanter19 with 16.
            m_lantern_sizes.Add(14.0f);
            m_lantern_sizes.Add(23.0f);
            m_lantern_sizes.Add(20.0f);
            m_lantern_sizes.Add(11.0f);
            m_lantern_sizes.Add(18.0f);
            m_lantern_sizes.Add(19.0f);
            m_lantern_sizes.Add(16.0f);

            m_particle_name_root_node = GameObject.Find("_pg15_particle_name");

            // Requires a ParticlePack on this object. Packing runs here, so PackShapes is already
            // available when the loads finish.
            m_particle_pack_script = (ParticlePack)GetComponent(typeof(ParticlePack));
            m_particle_pack_script.text = PersonalizationData.Instance.ChildName; 
            m_particle_pack_script.StartParticlePacking();

            m_pack_shapes = m_particle_pack_script.PackShapes;


            int loaded_count = 0;
            for(int i = 0; i < prefab_names.Length; ++i) {
                var prefab_name = prefab_names[i];                
                // The callback needs this copy because a for-loop variable is shared across
                // iterations; capturing i directly would make every callback see its final value.
                int prefab_index = i;
                // A placeholder slot lets each callback write to its own index, whatever order the
                // loads finish in.
                m_lantern_prefabs.Add(null);
                AUAssetLoader.LoadResources(new CoroutineManager(this), PageManager.Instance.ResourceAssetBundleURL, 1, prefab_name, 
                    delegate (Object val) {                    
                        m_lantern_prefabs[prefab_index] = val;
                        ++loaded_count;
                        // Only the load that completes the count starts InitParticles, so it runs
                        // once with every prefab present.
                        if (loaded_count == prefab_names.Length) {
                            StartCoroutine(InitParticles(m_position_offset));
                        }
                    }
                );
            }
        }

        /// <summary>
        /// x lands within 50 units either side of pos.x, and y anywhere in the bound's vertical
        /// span; the bound's x range and rotation play no part. With pos.x 200 and the bounds from
        /// InitParticles, x falls in 150..250 and y in -300..114.
        /// </summary>
        private Vector2 RandomPositionOutsideRegion(Rect bound, float rotation, Vector3 pos)
        {
            var x = Random.Range(pos.x - 50, pos.x + 50);
            var y = Random.Range(bound.yMin, bound.yMax);
            return new Vector2(x, y);        
        }

        private IEnumerator InitParticles(Vector3 offset)
        {
            Rect bounds = new Rect(0, -300, 1366, 414); 
            
            m_lantern_gameobjects.Clear();

            for (int i = 0;	i < m_pack_shapes.Count; ++i)
            {
                // Integer Random.Range excludes its maximum, so idx runs 0..6 and always indexes
                // both a loaded prefab and its size.
                int idx = Random.Range(0, m_lantern_prefabs.Count);

                GameObject go = (GameObject)GameObject.Instantiate(m_lantern_prefabs[idx]);

                // Prefabs 1, 3, 4 and 5 have a named glow child that loops from a random start of
                // 0..19. The other prefabs get no glow animation.
                switch (idx)
                {
                    case 1: {
                        var anim = go.transform.Find ("pg15_lantern03_glow").gameObject.GetComponent<AUAnimations> ();
                        anim.PlayDefault (AUAnimations.AnimationType.Loop, Random.Range (0, 20));
                        break;
                    }
                    case 3: {
						var anim = go.transform.Find("pg15_lantern13_glow").gameObject.GetComponent<AUAnimations>();
						anim.PlayDefault(AUAnimations.AnimationType.Loop, Random.Range(0, 20)); 
                        break;
                    }
                    case 4: {
						var anim = go.transform.Find("pg15_lantern14_glow").gameObject.GetComponent<AUAnimations>();
						anim.PlayDefault(AUAnimations.AnimationType.Loop, Random.Range(0, 20)); 
                        break;
                    }
                    case 5: {
						var anim = go.transform.Find("pg15_lantern17_glow").gameObject.GetComponent<AUAnimations>();
						anim.PlayDefault(AUAnimations.AnimationType.Loop, Random.Range(0, 20)); 
                        break;
                    }
                }
            
                
                // The offset is added to the shape in place, so the shape positions LateUpdate
                // later reads already include it.
                m_pack_shapes[i].m_position += offset;

                Vector2 start_position = RandomPositionOutsideRegion(bounds, 0, m_pack_shapes[i].m_position);
                m_pack_shapes[i].m_init_position = new Vector3(start_position.x, start_position.y, m_pack_shapes[i].m_position.z);

                go.transform.parent = m_particle_name_root_node.transform;
                go.transform.localPosition = m_pack_shapes[i].m_init_position;
                // Scale is half the shape width over the prefab's size: a width of 46 with prefab
                // 1 (size 23) gives 46 / 23 / 2 = 1.0.
                go.transform.localScale = new Vector3
                (
                    m_pack_shapes[i].m_width / m_lantern_sizes[idx] / 2,
                    m_pack_shapes[i].m_width / m_lantern_sizes[idx] / 2,
                    1
                );

                var layer = go.GetComponent<AULayer>();
                layer.manualZ = true;
                layer.parent = m_particle_name_root_node.GetComponent<AULayer>();
                m_lantern_gameobjects.Add(go);

                // Yields after shapes 0, 10, 20 and so on, spreading the instantiation over
                // several frames.
                if (i % 10 == 0)
                {
                    yield return null;					
                }
            }

            // Emits and reads back one particle per shape so that particle i matches shape i.
            // Pausing keeps them at their start positions until PlayParticleName.
            particleSystem.Emit(m_pack_shapes.Count);
            m_particles = new UnityEngine.ParticleSystem.Particle[m_pack_shapes.Count];
            particleSystem.GetParticles(m_particles);            

            for (int i = 0; i < m_pack_shapes.Count; ++i)
            {
                m_particles[i].position = m_pack_shapes[i].m_init_position;				
                m_particles[i].size = m_pack_shapes[i].m_width;                
                m_particles[i].startLifetime = m_particles[i].lifetime = Random.Range(8, m_duration);                
            }

            particleSystem.SetParticles(m_particles, m_particles.Length);
            particleSystem.Pause();
        }        

        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            return false;
        }

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            return false;
        }

        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            return false;
        }

        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
        }

        /// <summary>
        /// A clamped power curve: it returns y_lo below x_lo and y_hi above x_hi. Otherwise it
        /// returns y_lo plus the output range times the normalized x raised to gamma.
        /// </summary>
        float ramp(float x, float x_lo, float x_hi, float y_lo, float y_hi, float gamma)
        {
            if (x < x_lo) return y_lo;
            if (x > x_hi) return y_hi;


            return y_lo + (y_hi - y_lo) * Mathf.Pow((x - x_lo) / (x_hi - x_lo), gamma);
        }

        void Update()
        {
            m_lantern_hide_anim.Update();
        }

        void LateUpdate()
        {
            // Waits until the particles exist, the system reports live ones, and every lantern has
            // been created.
            if (m_particles == null || particleSystem.GetParticles(m_particles) <= 0 || m_lantern_gameobjects.Count < m_pack_shapes.Count) return;

            for (int i = 0; i < m_pack_shapes.Count; ++i)
            {
                // Lifetime counts down from startLifetime, so progress rises from 0 to 1 as
                // lifetime falls to 0.5. With startLifetime 6.5 and lifetime 3.5, ramp gives ((3.5
                // - 0.5) / 6)^2 = 0.25, so the particle is 75% of the way to its shape position.
                float display_magnitude = 1.0f - ramp(m_particles[i].lifetime, 0.5f, m_particles[i].startLifetime, 0, 1, 2.0f);
                
                m_particles[i].position = Vector3.Lerp(m_pack_shapes[i].m_init_position, m_pack_shapes[i].m_position, display_magnitude);
                // Holding lifetime at no less than 0.5 keeps the particles alive and parked on
                // their shape positions.
                m_particles[i].lifetime = Mathf.Max(0.5f, m_particles[i].lifetime);

                // The lantern copies the particle's position, so it follows the same path.
                m_lantern_gameobjects[i].transform.localPosition = m_particles[i].position;
            }

            particleSystem.SetParticles(m_particles, m_particles.Length);
        }

        /// <summary>
        /// The lanterns were instantiated by this component and are destroyed explicitly along with
        /// it.
        /// </summary>
        void OnDestroy()
        {
            foreach (var lantern_go in m_lantern_gameobjects)
            {
                Object.Destroy(lantern_go);
            }
            m_lantern_gameobjects.Clear();
        }

        /// <summary>
        /// Resumes the system paused at the end of InitParticles, which lets lifetimes count down
        /// and drives LateUpdate's motion.
        /// </summary>
        public void PlayParticleName() {
            particleSystem.Play();
        }

        public void HideParticlName(BrimeNiaPage15_ParticleName.OnHideParticleFinished callback) {            

            m_lantern_hide_anim.RemoveListener(this);
            m_lantern_hide_anim.AddTarget(
                delegate(float val) {
                    // Deactivates lanterns from index 0 up to val times the count. With 10
                    // lanterns and val 0.35, indices 0 to 3 go inactive.
                    for(int i = 0; i < (val * m_lantern_gameobjects.Count); ++i) {
                        m_lantern_gameobjects[i].SetActive(false);
                    }
                }
            );

            m_lantern_hide_anim.duration = 2.0f;
            m_lantern_hide_anim.fromValue = 0.0f;
            m_lantern_hide_anim.toValue = 1.0f;
            m_lantern_hide_anim.AddListener(this);
            m_lantern_hide_anim.Play(true);

            m_hide_paricle_finished_callback = callback;
        }

        /// <summary>
        /// Calls the stored callback only for the hide animation, and only if one was supplied.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim) {
            if (anim == m_lantern_hide_anim && m_hide_paricle_finished_callback != null) {
                m_hide_paricle_finished_callback();
            }            
        }
    }
}
