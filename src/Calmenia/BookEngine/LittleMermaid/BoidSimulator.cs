/*
 * Runs a flocking simulation of twenty fish sprites inside a box whose shorter side spans -1 to 1.
 * The constructor derives the box from the image size and spawns the boids. updateBoid then
 * advances the flock in fixed steps at desiredFrameRate. Each step combines cohesion, separation,
 * alignment, an optional floor push and a pull toward one shared target, then copies the results
 * onto each GameObject in image pixels. gatherFishes, moveFishes and fishTouchEnd retarget that
 * shared point and raise or lower every boid's speed cap. tearDown destroys the GameObjects and
 * nulls the lists, so it must be the last call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid {
public class BoidSimulator {
	// SHOOLING BEHAVIOUR //
	public class Boid {
		/// <summary>
		/// Velocity is in box units per simulated step, and each step adds it to position once.
		/// </summary>
		public Vector2 m_velocity;
		public Vector2 m_acceleration;
		public Vector2 m_position;
		/// <summary>
		/// Stored as the negated heading in degrees; the transform applies -m_rotation, so the
		/// sprite turns by the heading itself.
		/// </summary>
		public float m_rotation;
		public float m_scale;
		/// <summary>
		/// Copied to the AULayer opacity once at spawn and not read again here.
		/// </summary>
		public float m_transparency;
		/// <summary>
		/// Speed cap, raised by gatherFishes and lowered by fishTouchEnd in steps of a fifth of
		/// m_max_fish_speed.
		/// </summary>
		public float m_max_speed;
		/// <summary>
		/// Upper bound on the length of any single steering vector.
		/// </summary>
		public float m_max_force;

		public float m_alpha;
		/// <summary>
		/// Radius inside which steer, when slow_down is set, lowers the desired speed linearly
		/// toward zero.
		/// </summary>
		public float m_max_dist;
		public GameObject m_gameobject;

		public Boid() {

		}

		// Steering magic for user attraction //
		public Vector2 steer(Vector2 target, bool slow_down) {
			// Returns a seek force: the desired velocity points at the target with length
			// m_max_speed, the current velocity is subtracted, and the result is clipped to
			// m_max_force. Example: with max speed 0.05, force cap 0.0025, a resting boid and a
			// far target, the raw force is 0.05 long and is cut to 0.0025.
			Vector2 steer;

			Vector2 direction = target - m_position;
			float distance = direction.magnitude;
			// A boid sitting exactly on the target gets zero, which also avoids normalizing a zero
			// vector.
			if (distance > 0) {
				direction.Normalize();

				if (slow_down && distance < m_max_dist) {
					// Example: at half of m_max_dist the desired speed is half of m_max_speed.
					float speed = m_max_speed * (distance / m_max_dist);
					direction = speed * direction;
				}
				else {
					direction = m_max_speed * direction;
				}

				steer = new Vector2(direction.x - m_velocity.x, direction.y - m_velocity.y);

				float steer_mag = steer.magnitude;
				if (steer_mag > m_max_force) {
					float scaler = m_max_force / steer_mag;
					steer = scaler * steer;
				}
			}
			else {
				steer = Vector2.zero;
			}

			return steer;
		}
	}
	
	/// <summary>
	/// Box corners, set once in the constructor: ur is (max(1, w/h), max(1, h/w)) and ll is its
	/// negation.
	/// </summary>
	Vector2 m_ndc_bbox_ll;
	Vector2 m_ndc_bbox_ur;
	List<Boid> m_boids = new List<Boid>();	// Container of all boids

	/// <summary>
	/// Simulated steps per second; each updateBoid call runs floor(accumulated time * rate) steps.
	/// </summary>
	int m_desired_frame_rate = 20;			// Can be different from game's framerate
	float m_boids_scale;
	int m_boundary_boids;
	/// <summary>
	/// True between gatherFishes and fishTouchEnd. While it is false the target wanders at random
	/// and the touch pull is not doubled.
	/// </summary>
	bool m_is_touching;
	/// <summary>
	/// Shared seek target in box units.
	/// </summary>
	Vector2 m_fish_target;
	/// <summary>
	/// Base speed set in loadBoids; the neighborhood, separation, border width and per-boid limits
	/// all scale from it.
	/// </summary>
	float m_max_fish_speed;
	float m_boid_neighborhood_dist;
	float m_boid_desired_separation;
	/// <summary>
	/// Distance a boid may drift outside the box before an outward velocity component is reflected.
	/// </summary>
	float m_boid_border_width;
	bool m_apply_boundary;
	bool m_boid_blend;
	List<Object> m_boid_prefabs = new List<Object>();
	bool m_pause_simulation;

	GameObject m_root_go;
	/// <summary>
	/// Time left over from the last update that was too short to fill a whole step.
	/// </summary>
	float m_elapsed_time_secs;
	Vector2 m_img_dim;
	
	public int desiredFrameRate { get { return m_desired_frame_rate; } set { m_desired_frame_rate = value; } }
	public float elapsedTimeSecs { get { return m_elapsed_time_secs; } set {m_elapsed_time_secs = value; } }
	public bool pauseSimulation { get { return m_pause_simulation;} set { m_pause_simulation = value; } }
	public BoidSimulator(GameObject root, Vector2 img_dim, List<Object> boid_prefabs, float boid_scale, bool boid_blend, bool apply_boundary=false) {
		m_root_go = root;
		m_img_dim = img_dim;

		// Example: a 1024x768 image gives ratio 1.333, so the box runs from (-1.333,-1) to
		// (1.333,1); a portrait image widens y instead.
		float ratio = img_dim.x / img_dim.y;

		Vector2 ur = new Vector2(Mathf.Max(1.0f, ratio), Mathf.Max(1.0f, 1.0f/ratio));
		Vector2 ll = -ur;

		m_ndc_bbox_ll = ll;
		m_ndc_bbox_ur = ur;
		m_boid_prefabs = boid_prefabs;

		m_boids_scale = boid_scale / 10.0f;
		m_boid_blend = boid_blend;
		m_apply_boundary = apply_boundary;

		// loadBoids reads the box, image size, prefabs, scale and boundary flag set above, so it
		// must run after them.
		loadBoids();
		m_pause_simulation = false;
	}
	
	// not cleaning prefabs from memory, they were loaded by the bookengine //
	public void tearDown() {
		for (int i = 0;i < m_boids.Count;i++) {
			Object.Destroy(m_boids[i].m_gameobject);
		}
		
		m_boids.Clear();
		// The constructor stores the caller's list by reference, so this also empties the caller's
		// prefab list.
		m_boid_prefabs.Clear();

		m_boids = null;
		m_boid_prefabs = null;
		m_root_go = null;
	}

	public void drawBoids(float background_translation) {

	}

	public void fishTouchEnd() {
		m_is_touching = false;

		// Undoes one gatherFishes raise. Only caps above a fifth of m_max_fish_speed are lowered,
		// so every cap stays positive.
		for (int i = 0;i < m_boids.Count;i++) {
			if (m_boids[i].m_max_speed > m_max_fish_speed / 5.0f) {
				m_boids[i].m_max_speed -= m_max_fish_speed / 5.0f;
			}
		}
	}

	// Conversion between screen to ndc units to compute collisions //
	Vector2 screenPtToNDC(Vector2 pt) {
		// Pixels per box unit on each axis. Example: 1024 pixels over a box width of 2.667 gives
		// 384, so x=512 maps to -1.333+1.333=0.
		float scale_x = m_img_dim.x / (m_ndc_bbox_ur.x - m_ndc_bbox_ll.x);
		float scale_y = m_img_dim.y / (m_ndc_bbox_ur.y - m_ndc_bbox_ll.y);

		return m_ndc_bbox_ll + new Vector2(pt.x / scale_x, pt.y / scale_y);
	}

	// How users interact with the shooling behaviour //
	public void moveFishes(Vector2 touch_loc) {
		m_fish_target = screenPtToNDC(touch_loc);
	}

	// How users interact with the shooling behaviour //
	public void gatherFishes(Vector2 touch_loc) {
		m_fish_target = screenPtToNDC(touch_loc);
		m_is_touching = true;
		
		// Each call raises every cap still below m_max_fish_speed by a fifth of it, so repeated
		// calls can push a cap to just under 1.2 times that value.
		for (int i = 0;i < m_boids.Count;i++) {
			if (m_boids[i].m_max_speed < m_max_fish_speed) {
					m_boids[i].m_max_speed += m_max_fish_speed / 5.0f;
			}
		}
	}

	public void updateBoid(float elapsed_time_secs) {
		if (m_pause_simulation) {
			return;
		}
		
		Vector2 a, b, c, d, e;
		int frames = 0;
		
		// Computing Boids shooling behaviour //
		float scale_x = m_img_dim.x / (m_ndc_bbox_ur.x - m_ndc_bbox_ll.x);
		float scale_y = m_img_dim.y / (m_ndc_bbox_ur.y - m_ndc_bbox_ll.y);

		// Fixed-step accumulator: add the time, take the whole steps, subtract their length, and
		// carry the remainder. Example: at 20 steps per second, 0.13 s gives 2 steps and leaves
		// 0.03 s.
		m_elapsed_time_secs += elapsed_time_secs;
		frames = (int)Mathf.Floor(m_elapsed_time_secs * m_desired_frame_rate);
		m_elapsed_time_secs -= frames / (float)m_desired_frame_rate;
		
		for (int f = 0;f < frames;f++) {
			
			if (m_is_touching == false) {
				// With no touch active, each step has a one-in-fifty chance to move the target to
				// a random point in the box.
				int ran = Random.Range (0, 50);
				if (ran == 23) {
					m_fish_target = new Vector2(Random.Range(m_ndc_bbox_ll.x, m_ndc_bbox_ur.x),
					                                   Random.Range(m_ndc_bbox_ll.y, m_ndc_bbox_ur.y));
				}
			}
			
			// e stays zero when the boundary is off; when it is on, it is overwritten for each
			// boid.
			e = Vector2.zero;

			// Updating Boids //
			for (int i = 0;i < m_boids.Count;i++) {
				// The forces read the other boids' positions and velocities. In this loop, earlier
				// boids already have this step's velocity, but no position has moved yet.
				c = cohesion(m_boids[i]);
				a = separate(m_boids[i]);
				b = align(m_boids[i]);
				if (m_apply_boundary) {
					e = boundary(m_boids[i]);
				}
				d = touch(m_boids[i]);
				if (m_is_touching) {
					d = 2.0f * d;
				}
				
				// Weights: cohesion 1.5, separation 2, alignment 1, boundary 1, and touch 1 (2
				// while touching).
				m_boids[i].m_acceleration = new Vector2(c.x*1.5f+ a.x*2.0f + b.x*1.0f + d.x + e.x,
				                                        c.y*1.5f+ a.y*2.0f + b.y*1.0f + d.y + e.y);
				
				m_boids[i].m_velocity = m_boids[i].m_velocity + m_boids[i].m_acceleration;
				
				float mag = m_boids[i].m_velocity.magnitude;
				if (mag > m_boids[i].m_max_speed) {
					float scaler = m_boids[i].m_max_speed / mag;
					m_boids[i].m_velocity = m_boids[i].m_velocity * scaler;
				}
				m_boids[i].m_acceleration = Vector2.zero;
				
				// Heading in degrees measured from +x; dividing by Deg2Rad turns radians into
				// degrees.
				float angle = Mathf.Atan2(m_boids[i].m_velocity.y, m_boids[i].m_velocity.x) * 1.0f/Mathf.Deg2Rad;
				m_boids[i].m_rotation = -angle;

				float b_z = m_boid_border_width;
				float scene_x = m_ndc_bbox_ur.x - m_ndc_bbox_ll.x;
				float scene_y = m_ndc_bbox_ur.y - m_ndc_bbox_ll.y;

				// A component is reflected only while the boid is beyond the box plus border and
				// still heading outward, so a boid that is already turning back is left alone.
				if (m_boids[i].m_position.x < m_ndc_bbox_ll.x - b_z && m_boids[i].m_velocity.x < 0.0f) {
					m_boids[i].m_velocity = new Vector2(m_boids[i].m_velocity.x*-1.0f, m_boids[i].m_velocity.y);
				}
				if (m_boids[i].m_position.y < m_ndc_bbox_ll.y - b_z && m_boids[i].m_velocity.y < 0.0f) {
					m_boids[i].m_velocity = new Vector2(m_boids[i].m_velocity.x, m_boids[i].m_velocity.y*-1.0f);
				}
				if (m_boids[i].m_position.x > m_ndc_bbox_ur.x + b_z && m_boids[i].m_velocity.x > 0.0f) {
					m_boids[i].m_velocity = new Vector2(m_boids[i].m_velocity.x*-1.0f, m_boids[i].m_velocity.y);
				}
				if (m_boids[i].m_position.y > m_ndc_bbox_ur.y + b_z && m_boids[i].m_velocity.y > 0.0f) {
					m_boids[i].m_velocity = new Vector2(m_boids[i].m_velocity.x, m_boids[i].m_velocity.y*-1.0f);
				}
			}
			
			// Positions move only after every velocity is set, so all force calls in a step see
			// the same positions.
			for (int i = 0;i < m_boids.Count;i++) {
				// Synch with GameObjects //
				m_boids[i].m_position = m_boids[i].m_position + m_boids[i].m_velocity;

				m_boids[i].m_gameobject.transform.localScale = new Vector3(m_boids[i].m_scale * m_boids_scale, m_boids[i].m_scale * m_boids_scale, 1.0f);
				m_boids[i].m_gameobject.transform.localEulerAngles = new Vector3(0, 0, -m_boids[i].m_rotation);
				// Maps box units back to pixels from the lower-left corner, the inverse of
				// screenPtToNDC.
				m_boids[i].m_gameobject.transform.localPosition = new Vector3((m_boids[i].m_position.x - m_ndc_bbox_ll.x) * scale_x,
				                                                              (m_boids[i].m_position.y - m_ndc_bbox_ll.y) * scale_y, 0.0f);
			}
		}
	}

	// Too low for fishes to swim at that stage (into the ground) //
	Vector2 boundary(Boid b) {		
		// Floor line in box units, placed 768 pixels up from the image bottom. Example: a
		// 1536-pixel-high image with box height 2 puts it at -1+1=0.
		float doorstop_ndc  = m_ndc_bbox_ll.y + (768.0f / m_img_dim.y) * (m_ndc_bbox_ur.y - m_ndc_bbox_ll.y);

		float dist = doorstop_ndc - b.m_position.y;
		// A boid more than one neighborhood distance below the line gets no push. A boid at or
		// above the line gets a fixed downward push of m_boid_neighborhood_dist. In between, the
		// push grows as 1/dist.
		if (dist > m_boid_neighborhood_dist)
			return Vector2.zero;
		if (dist <= 0.0f)
			return new Vector2(0.0f, -m_boid_neighborhood_dist);
		
		// The 1/dist term is scaled by box height per pixel, which converts the pixel-sized push
		// into box units.
		return new Vector2(0.0f, -m_boid_neighborhood_dist/dist * ((m_ndc_bbox_ur.y-m_ndc_bbox_ll.y)/m_img_dim.y));
	}

	// Flock reaction to user touch input //
	Vector2 touch(Boid b) {
		// slow_down is off, so the desired speed stays at m_max_speed right up to the target.
		return b.steer(m_fish_target, false);
	}
	
	// Flock reaction to user exit of input area //
	Vector2 diverge(Boid b, bool is_touching) {
		if (is_touching == false) {
			return Vector2.zero;
		}
		Vector2 diff = b.m_position - m_fish_target;
		float dist = diff.magnitude;
		
		if (dist > m_boid_neighborhood_dist) {
			return Vector2.zero;
		}

		diff /= dist;		
		return diff;
	}
	
	// Align fish heading fitting neighborhood displacements //
	Vector2 align(Boid b) {
		// Averages the velocities of neighbors closer than the neighborhood distance; dist > 0
		// excludes the boid itself and any boid on the same point. It then steers toward that
		// average direction at full speed.
		float nb_dist = m_boid_neighborhood_dist;
		Vector2 steer = Vector2.zero;
		int count = 0;
		
		for (int i = 0;i < m_boids.Count;i++) {
			Vector2 diff = b.m_position - m_boids[i].m_position;
			float dist = diff.magnitude;
			
			// The velocities of neighbours within the neighbourhood distance are accumulated here.
			if (dist > 0.0f && dist < nb_dist) {
				steer += m_boids[i].m_velocity;
				count++;
			}
		}
		
		if (count > 0) {
			steer /= count;
		}
		
		// A zero average, whether from no neighbors or from cancelling velocities, returns zero
		// instead of dividing by zero.
		float mag = steer.magnitude;
		
		if (mag > 0.0f) {			
			steer = new Vector2 (steer.x / mag * b.m_max_speed - b.m_velocity.x ,
			                     steer.y / mag * b.m_max_speed - b.m_velocity.y);

			float steer_mag = steer.magnitude;
			if (steer_mag > b.m_max_force) {
				float scaler = b.m_max_force / steer_mag;
				steer = scaler * steer;
			}
		}

		return steer;
	}
	
	// Avoid boid collisions //
	Vector2 separate(Boid b) {
		// Each neighbor closer than the separation distance adds an away vector whose length is
		// 1/dist, so closer boids push harder.
		float desired_separation_dist = m_boid_desired_separation;
		Vector2 steer = Vector2.zero;
		int count = 0;
		
		for (int i = 0;i < m_boids.Count;i++) {
			Vector2 diff = b.m_position - m_boids[i].m_position;
			float dist = diff.magnitude;
			
			if (dist > 0.0f && dist < desired_separation_dist) {
				// diff/dist is the unit away vector, and dividing again gives it length 1/dist.
				// Example: dist 0.02 gives length 50 and dist 0.04 gives 25.
				diff = new Vector2(diff.x / dist / dist, diff.y / dist / dist);
				steer += diff;
				count++;
			}
		}
		
		if (count > 0) {
			steer /= count;
		}
		
		float mag = steer.magnitude;
		
		// Only the direction of the sum is kept: it is rescaled to m_max_speed, the current
		// velocity is subtracted, and the result is clipped to m_max_force.
		if (mag > 0.0f) {			
			steer = new Vector2(steer.x / mag * b.m_max_speed - b.m_velocity.x, steer.y / mag * b.m_max_speed - b.m_velocity.y);

			float steer_mag = steer.magnitude;
			if (steer_mag > b.m_max_force) {
				float scaler = b.m_max_force / steer_mag;
				steer = scaler * steer;
			}
		}
		
		return steer;
	}
	
	// Fish goal centroid //
	Vector2 cohesion(Boid b) {
		// Seeks the centroid of the neighbors within the neighborhood distance, not counting the
		// boid itself. With no neighbors it returns the zero vector still held in sum_pos.
		float nb_dist = m_boid_neighborhood_dist;
		Vector2 sum_pos = Vector2.zero;
		int count = 0;
		
		for (int i = 0;i < m_boids.Count;i++) {
			Vector2 diff = m_boids[i].m_position - b.m_position;
			float dist = diff.magnitude;
			
			if (dist > 0.0f && dist < nb_dist) {
				sum_pos += m_boids[i].m_position;
				count++;
			}
		}
		
		if (count > 0) {
			sum_pos = new Vector2(sum_pos.x / count, sum_pos.y / count);
			
			return b.steer(sum_pos, false);
		}
		else {
			return sum_pos;
		}
	}
	
	// Spawn boids //
	void loadBoids() {
		m_boids.Clear();

		// All distances scale from the shorter box side. Example: with height 2, speed is 2/38.4 ≈
		// 0.052 per step, the neighborhood is 0.26 and the separation 0.078.
		m_max_fish_speed = Mathf.Min(m_ndc_bbox_ur.x - m_ndc_bbox_ll.x, m_ndc_bbox_ur.y - m_ndc_bbox_ll.y) / (38.4f);
		m_boid_neighborhood_dist = m_max_fish_speed * 5.0f;
		m_boid_desired_separation = m_max_fish_speed * 1.5f;
		m_boid_border_width = m_max_fish_speed;
		
		Vector2 spawn_ll, spawn_ur;
		spawn_ll = m_ndc_bbox_ll;
		spawn_ur = m_ndc_bbox_ur;
		
		// With the boundary on, boids spawn only below the same floor line that boundary() uses.
		if (m_apply_boundary) {
			spawn_ur.y = m_ndc_bbox_ll.y + (768.0f / m_img_dim.y) * (m_ndc_bbox_ur.y - m_ndc_bbox_ll.y);
		}

		// The flock size is fixed at twenty.
		for (int i = 0;i < 20;i++) {
			Boid boid = new Boid();

			boid.m_max_speed = m_max_fish_speed;
			boid.m_max_force = m_max_fish_speed / 20.0f;
			boid.m_max_dist = m_max_fish_speed * 5.0f;
			boid.m_rotation = 0.0f;
			boid.m_scale = Random.Range(0.9f, 1.2f);
			boid.m_transparency = Random.Range(0.9f, 1.0f);
			// The integer Random.Range excludes its max, so any index it picks is valid, but the
			// list needs at least one prefab.
			boid.m_gameobject = (GameObject) Object.Instantiate(m_boid_prefabs[Random.Range(0, m_boid_prefabs.Count)]);
			// Both starting velocity components are non-negative, so the school first drifts
			// toward +x and +y.
			boid.m_velocity = new Vector2 (Random.Range(0.0f, 0.5f*m_max_fish_speed),
			                                Random.Range(0.0f, 0.5f*m_max_fish_speed));
			boid.m_position = new Vector2(Random.Range(spawn_ll.x, spawn_ur.x), Random.Range(spawn_ll.y, spawn_ur.y));

			// Blend mode replaces the transparency rolled above with a lower range.
			if (m_boid_blend) {
				boid.m_transparency = Random.Range (0.6f, 0.7f);
			}

			// Each prefab needs an AULayer component for this line to work.
			boid.m_gameobject.GetComponent<AULayer>().opacity = boid.m_transparency;
			boid.m_gameobject.transform.parent = m_root_go.transform;

			m_boids.Add(boid);
		}
		
		m_is_touching = false;
	}
}


}
