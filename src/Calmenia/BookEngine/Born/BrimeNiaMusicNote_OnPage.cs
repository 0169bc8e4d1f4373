/*
 * Keeps 15 music-note particles floating on the page and, on FlyAway, pulls them toward z = -800
 * before starting a transition effect. Awake emits the notes and gives each a random lifetime and
 * depth, and LateUpdate keeps topping lifetimes up so that none expires. FlyAway drives a
 * one-second AUBasicAnim that is ticked in Update. Its end callback stops the system and runs
 * TransitionAnimation after transDelay seconds.
 */
using UnityEngine;
using System.Collections;

namespace Calmenia.BookEngine.Born
{

	public class BrimeNiaMusicNote_OnPage : MonoBehaviour, AUBasicAnimListener
	{
		private ParticleSystem.Particle[] m_particles;
		private int m_num_of_music_notes = 15;
		private float[] m_star_flyaway_z;
		
		private AUBasicAnim<float> m_flyaway_anim = new AUBasicAnim<float>();
		private float m_trans_anim_delay = 0.0f;
		
		public float transDelay{
			get{
				return m_trans_anim_delay;
			}
			set{
				m_trans_anim_delay = value;
			}
		}
		
		// Use this for initialization
		void Awake ()
		{
            InitParticles();
		}
		void InitParticles ()
		{
			particleSystem.Emit(m_num_of_music_notes);
			m_particles = new ParticleSystem.Particle[m_num_of_music_notes];
			particleSystem.GetParticles(m_particles);
			
			for(int i = 0 ; i < m_particles.Length ; i++){
				// A start lifetime of 20–60 s and a remaining lifetime between 2 s and that value
				// spread the notes across their lives so they do not all fade together; z is
				// shifted by up to ±200 for depth.
				m_particles[i].startLifetime = Random.Range(20.0f, 60.0f);
				m_particles[i].lifetime = Random.Range(2.0f, m_particles[i].startLifetime);
				m_particles[i].position = new Vector3(m_particles[i].position.x,m_particles[i].position.y,m_particles[i].position.z + Random.Range(-200.0f, 200.0f));
			}
			particleSystem.SetParticles(m_particles,m_particles.Length);
		}
		
		void Update ()
		{
			m_flyaway_anim.Update();
		}
		
		void LateUpdate(){			
			if(particleSystem.GetParticles(m_particles) > 0){
				for(int i = 0 ; i < m_particles.Length ; i++){
					// Refilling the lifetime just before it runs out keeps the same notes alive
					// indefinitely.
					if(m_particles[i].lifetime < 0.5f){
						m_particles[i].lifetime = m_particles[i].startLifetime;
					}
				}
				particleSystem.SetParticles(m_particles, m_particles.Length);
			}
		}
		
		public void FlyAway(){
			particleSystem.GetParticles(m_particles);
			m_star_flyaway_z = new float[m_particles.Length];
			
			for(int i = 0 ; i < m_particles.Length ; i++){
				// Each particle's starting depth is saved so the lerp below moves from it, not
				// from the already moved position.
				m_star_flyaway_z[i] = m_particles[i].position.z;
			}
			m_flyaway_anim.duration = 1.0f;
			m_flyaway_anim.fromValue = 0.0f;
			m_flyaway_anim.toValue = 1.0f;
			m_flyaway_anim.AddTarget(delegate(float val) {
				particleSystem.GetParticles(m_particles);
				for(int i = 0 ; i < m_particles.Length ; i++){
					// At val = 0.5 a note that started at z = 100 sits at z = -350, halfway to
					// -800.
					m_particles[i].position = new Vector3(m_particles[i].position.x,m_particles[i].position.y, Mathf.Lerp(m_star_flyaway_z[i], -800.0f, val));
					
				}
				particleSystem.SetParticles(m_particles,m_particles.Length);
			});
			m_flyaway_anim.AddListener(this);
			
			m_flyaway_anim.Play(true);
		}
		
		private IEnumerator TransitionAnimation ()
		{
			// transDelay sets how long after the notes have flown away the layer moves and the
			// fly-away effects start.
			yield return new WaitForSeconds(m_trans_anim_delay);
			GameObject musicnotes_layer = GameObject.Find("Perspective_musicnotes_layer");
			musicnotes_layer.transform.localPosition = new Vector3(musicnotes_layer.transform.localPosition.x,musicnotes_layer.transform.localPosition.y,50);
			GameObject.Find("flyaway_musicnotes").GetComponent<ParticleSystem>().Play();
			GameObject.Find("flyaway_musicnotes_root").GetComponent<Animation>().Play();
		}
		
		public void OnBasicAnimEnded(AUBasicAnim anim){
			if(anim == m_flyaway_anim){
				particleSystem.Stop();
				StartCoroutine(TransitionAnimation());
			}
		}
	}
}
