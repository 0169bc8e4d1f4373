/*
 * Draws a field of cloud sprites as one mesh of textured quads that a drag can push around.
 * initParameters must run first: it sizes the particles, scatters them over the opaque pixels of
 * the start image and builds the mesh. Each quad samples the image around its particle's starting
 * spot. update runs runSimulation either once per call or in fixed steps. With no touch held,
 * particles jitter and group 0 bobs on a sine wave; during a drag, particles near the finger are
 * shoved along it. disturb turns touch events into the state that updateCloud reads.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid {
public class CloudEffect : AUVisualEffect {
	// Particle (cloud) definition //
	class CloudParticle {
		public Vector2 m_position;
		public Vector2 m_originalPosition;
		public int m_groupID;
	}
	
	ulong m_frame_index;
	Texture2D m_cloud_img;
	Texture2D m_alpha_img;

	/// <summary>
	/// Particle positions are in image pixels, while the touch state is in box units.
	/// </summary>
	CloudParticle[] m_cloud;
	/// <summary>
	/// Four vertices per particle in the order ll, lr, ur, ul; particle i starts at index i*4.
	/// </summary>
	Vector3[] m_cloud_vertices;
	Vector2[] m_cloud_texcoords;
	Vector2[] m_alpha_texcoords;
	/// <summary>
	/// Six indices per particle, forming triangles (v, v+1, v+2) and (v, v+2, v+3).
	/// </summary>
	int[] m_index_vertex_data;
	
	bool m_touch_started;
	/// <summary>
	/// Last touch point in box units; m_touch_movement is the box-unit step between the last two
	/// motion events.
	/// </summary>
	Vector2 m_touch_location;
	Vector2 m_touch_movement;	
	
	int m_particle_count; // How many particles are - by default 1000 //
	/// <summary>
	/// Sine phase in degrees. It starts at 270 and rises by one each step, so a full cycle takes
	/// 360 steps.
	/// </summary>
	float m_theta;
	int m_should_draw_clouds;
	
	/// <summary>
	/// Half-width of each drawn quad in pixels; the texture window is half of this, see
	/// createVertexBuffers.
	/// </summary>
	float m_sprite_width; // Size of each cloud particle //
	bool m_pause_simulation;

	public CloudEffect():base() {
		m_cloud_img = null;
		m_alpha_img = null;
		
		m_cloud = null;
		m_cloud_vertices = null;
		m_cloud_texcoords = null;
		m_alpha_texcoords = null;
		m_index_vertex_data = null;

		m_touch_started = false;
	}
	
	public Texture2D alphaTexture { get { return m_alpha_img; } set { m_alpha_img = value; } }

	/// <summary>
	/// Nulls the arrays after base cleanup, so initParameters has to run again before update.
	/// </summary>
	public override void tearDown() {
		base.tearDown();
		
		m_cloud_img = null;
		m_alpha_img = null;
		
		m_cloud = null;
		m_cloud_vertices = null;
		m_cloud_texcoords = null;
		m_alpha_texcoords = null;
		m_index_vertex_data = null;
	}

	/// <summary>
	/// Scatters particles onto pixels whose alpha is above about 10/255, and rejects any spot
	/// within 7.68 pixels of a cloud already placed. index counts misses since the last placed cloud;
	/// after more than m_particle_count misses in a row, the loop stops and leaves the remaining
	/// particles at the origin.
	/// </summary>
	void initEffectWithImage(Texture2D img) {
		// With no image, every particle keeps its default zero position and group 0.
		if (img == null) {
			return;
		}
		
		// GetPixels lays rows out bottom to top, so y*width+x addresses pixel (x, y) with y
		// counted up from the bottom.
		Color[] pixels = img.GetPixels();
		int width = img.width;
		int height = img.height;
		
		int x, y;
		for (int i = 0, index = 0;i < m_particle_count;) {	
			if (index > m_particle_count) break;			
			bool place_cloud = false;
			
			x = Random.Range(0, width); 
			y = Random.Range(0, height);
			
			float px = x;
			float py = y;
			
			if (pixels[y * width + x].a > 0.0392) {
				place_cloud = true;
			}	
			
			index++;
			
			// Checks only the i clouds already placed.
			for (int j = 0;j < i;j++) {
				float diff_x = px - m_cloud[j].m_position.x;
				float diff_y = py - m_cloud[j].m_position.y;
				float distance = Mathf.Sqrt(diff_x * diff_x + diff_y * diff_y);
				if (distance < 7.68f) {
					place_cloud = false;
					break;
				}
			}			
			
			if (place_cloud) {
				m_cloud[i].m_position = new Vector2(px, py);
				m_cloud[i].m_originalPosition = new Vector2(px, py);

				// Particles at row 649 or above join group 1, which moves a fifth as far under
				// touch and drifts more weakly when idle.
				if (py >= 649.0f) {
					m_cloud[i].m_groupID = 1;
				}
				else {
					m_cloud[i].m_groupID = 0;
				}
				i++;
				index = 0;
			}
		}	
	}	
	
	public bool pauseSimulation { get { return m_pause_simulation; } set { m_pause_simulation = value; } }
	
	public virtual void createVertexBuffers() {
		// Createing a GameObject to render Clouds //
		if (effectGameObject != null) {
			GameObject.Destroy(effectGameObject);
		}
		
		effectGameObject = new GameObject();
		effectGameObject.name = "CloudEffect";
		
		MeshFilter mesh_filter = effectGameObject.AddComponent<MeshFilter>();
		MeshRenderer mesh_renderer = effectGameObject.AddComponent<MeshRenderer>();
		
		// Works on a copy of effectMaterial, so changes made here do not reach the shared asset.
		effectMeshMaterial = new Material(effectMaterial);
		mesh_renderer.material = effectMeshMaterial;

		effectMesh = new Mesh();
		mesh_filter.mesh = effectMesh;
		
		// Populating Clouds //
		int num_elements = 4 * m_particle_count;
		m_cloud_vertices = new Vector3[num_elements];
		m_cloud_texcoords = new Vector2[num_elements];
		m_alpha_texcoords = new Vector2[num_elements];
		m_index_vertex_data = new int[6 * m_particle_count];
		
		int v = 0; // Clouds Vertices //
		int i = 0; // Clouds triangles //
		
		// Texture coordinates cover ±radius around the original spot, while the vertices span
		// ±m_sprite_width around the current spot. So each quad shows its own patch magnified
		// twice; with width 48, a 96-pixel quad shows a 48-pixel patch.
		float radius = m_sprite_width / 2.0f;		
		for (int n = 0;n < m_particle_count;n++) {			
			m_alpha_texcoords[v] = new Vector2(0.0f, 0.0f);
			m_alpha_texcoords[v+1] = new Vector2(1.0f, 0.0f);
			m_alpha_texcoords[v+2] = new Vector2(1.0f, 1.0f);
			m_alpha_texcoords[v+3] = new Vector2(0.0f, 1.0f);

			m_cloud_texcoords[v] = new Vector2((m_cloud[n].m_originalPosition.x - radius) / imageDim.x, (m_cloud[n].m_originalPosition.y - radius) / imageDim.y);
			m_cloud_texcoords[v + 1] = new Vector2((m_cloud[n].m_originalPosition.x + radius) / imageDim.x, (m_cloud[n].m_originalPosition.y - radius) / imageDim.y);
			m_cloud_texcoords[v + 2] = new Vector2((m_cloud[n].m_originalPosition.x + radius) / imageDim.x, (m_cloud[n].m_originalPosition.y + radius) / imageDim.y);
			m_cloud_texcoords[v + 3] = new Vector2((m_cloud[n].m_originalPosition.x - radius) / imageDim.x, (m_cloud[n].m_originalPosition.y + radius) / imageDim.y);

			// Corners are clamped to the image, so quads near an edge shrink instead of spilling
			// out.
			m_cloud_vertices[v] = new Vector3(Mathf.Clamp(-m_sprite_width + m_cloud[n].m_position.x, 0, imageDim.x), Mathf.Clamp(-m_sprite_width + m_cloud[n].m_position.y, 0, imageDim.y), 0);
			m_cloud_vertices[v + 1] = new Vector3(Mathf.Clamp(m_sprite_width + m_cloud[n].m_position.x, 0, imageDim.x), Mathf.Clamp(-m_sprite_width + m_cloud[n].m_position.y, 0, imageDim.y), 0);
			m_cloud_vertices[v + 2] = new Vector3(Mathf.Clamp(m_sprite_width + m_cloud[n].m_position.x, 0, imageDim.x), Mathf.Clamp(m_sprite_width + m_cloud[n].m_position.y, 0, imageDim.y), 0);
			m_cloud_vertices[v + 3] = new Vector3(Mathf.Clamp(-m_sprite_width + m_cloud[n].m_position.x, 0, imageDim.x), Mathf.Clamp(m_sprite_width + m_cloud[n].m_position.y, 0, imageDim.y), 0);
			
			m_index_vertex_data[i] = v;
			m_index_vertex_data[i + 1] = v + 1;
			m_index_vertex_data[i + 2] = v + 2;
			
			m_index_vertex_data[i + 3] = v;
			m_index_vertex_data[i + 4] = v + 2;
			m_index_vertex_data[i + 5] = v + 3;
			
			v = v + 4;
			i = i + 6;
		}
		
		// Vertices are assigned before triangles so that the indices fall within the new vertex
		// count.
		effectMesh.vertices = m_cloud_vertices;
		effectMesh.triangles = m_index_vertex_data;
		effectMesh.uv = m_cloud_texcoords;
		effectMesh.uv2 = m_alpha_texcoords;
	}

	void updateCloud() {
		// Does nothing unless a touch is held.
		if (!m_touch_started) {
			return;
		}

		Vector2 bbox_ll_ndc = NDCBBoxLL;
		Vector2 bbox_ur_ndc = NDCBBoxUR;
		
		float scale_x = imageDim.x / (bbox_ur_ndc.x - bbox_ll_ndc.x);
		float scale_y = imageDim.y / (bbox_ur_ndc.y - bbox_ll_ndc.y);
		
		for (int i = 0;i < m_particle_count;i++) {
			// Each offset is divided by the scale of its own axis.
			float diff_x = bbox_ll_ndc.x + m_cloud[i].m_position.x/scale_x - m_touch_location.x;
			float diff_y = bbox_ll_ndc.y + m_cloud[i].m_position.y/scale_y - m_touch_location.y;
			
			// Cheap test first: particles more than 0.2 box units away on either axis are skipped
			// before the square root.
			if (Mathf.Abs(diff_x) > 0.2f || Mathf.Abs(diff_y) > 0.2f) continue;
			
			// Distance in hundredths of a box unit. Example: an offset of (0.03, 0.04) gives 5,
			// which falls in the 25/d² band, so a 0.01 drag moves the particle 0.01.
			float distance = Mathf.Sqrt(diff_x * diff_x + diff_y * diff_y) * 100.0f;
			Vector2 diff;
			
			// Beyond 20 there is no push. From 3 to 20 the drag is scaled by 25/d², from 1 to 3 by
			// 30/d², and within 1 the drag is copied as is.
			if (distance > 20.0f) {
				diff = new Vector2(0.0f, 0.0f);
			}
			else if (distance > 3.0f) {
				diff = new Vector2(m_touch_movement.x*25.0f/distance/distance,
				                   m_touch_movement.y*25.0f/distance/distance);
			}
			else if (distance <= 3.0f && distance > 1.0f) {
				diff = new Vector2(m_touch_movement.x*30.0f/distance/distance,
				                   m_touch_movement.y*30.0f/distance/distance);
			}
			else if (distance <= 1.0f) {
				diff = new Vector2(m_touch_movement.x, m_touch_movement.y);
			}
			else {
				diff = new Vector2(0.0f, 0.0f);
			}
			
			float magnitude = diff.magnitude;
			// Caps each step's push at 0.04 box units.
			if (magnitude > 0.04f) {
				diff = new Vector2(diff.x / magnitude * 0.04f, diff.y / magnitude * 0.04f);
			}
			
			if (m_cloud[i].m_groupID == 1) {
				diff = new Vector2(diff.x / 5.0f, diff.y / 5.0f);
			}
			
			// Converts back to pixels before adding to the pixel-space position.
			diff.x *= scale_x;
			diff.y *= scale_y;
			
			m_cloud[i].m_position = m_cloud[i].m_position + diff;
			
			// Only the vertex array changes here; update() hands it to the mesh after all steps.
			int index = i * 4;

			m_cloud_vertices[index] = new Vector3(Mathf.Clamp(-m_sprite_width + m_cloud[i].m_position.x, 0, imageDim.x), Mathf.Clamp(-m_sprite_width + m_cloud[i].m_position.y, 0, imageDim.y), 0);
			m_cloud_vertices[index + 1] = new Vector3(Mathf.Clamp(m_sprite_width + m_cloud[i].m_position.x, 0, imageDim.x), Mathf.Clamp(-m_sprite_width + m_cloud[i].m_position.y, 0, imageDim.y), 0);
			m_cloud_vertices[index + 2] = new Vector3(Mathf.Clamp(m_sprite_width + m_cloud[i].m_position.x, 0, imageDim.x), Mathf.Clamp(m_sprite_width + m_cloud[i].m_position.y, 0, imageDim.y), 0);
			m_cloud_vertices[index + 3] = new Vector3(Mathf.Clamp(-m_sprite_width + m_cloud[i].m_position.x, 0, imageDim.x), Mathf.Clamp(m_sprite_width + m_cloud[i].m_position.y, 0, imageDim.y), 0);
		}

	}
	
	public override void update(float elapsed_time_secs) {
		if (pauseSimulation) {
			return;
		}

		int frames = 0;
		// EVERY_TIME runs one step per call. FRAME_RATE runs floor(accumulated time * rate) steps
		// and carries the remainder; for example, 0.1 s at 30 steps per second gives 3 steps.
		switch (frameUpdatePolicy) {
			case UPDATE_POLICY_TYPE.UPDATE_POLICY_EVERY_TIME: {
				frames = 1;
				elapsedTimeSecs = elapsed_time_secs;
				break;
			}
			case UPDATE_POLICY_TYPE.UPDATE_POLICY_FRAME_RATE: {
				elapsedTimeSecs += elapsed_time_secs;
				frames = (int)Mathf.Floor(elapsedTimeSecs * desiredFrameRate);
				elapsedTimeSecs -= frames / (float)desiredFrameRate;			
				break;
			}
		}

		for (int i = 0;i < frames;i++) {
			runSimulation();
		}

		// Reassigning the array pushes the vertex edits into the mesh; this also runs when no step
		// was taken.
		effectMesh.vertices = m_cloud_vertices;
	}
	
	public override void runSimulation() {
		// The touch response runs first, and the idle drift below is skipped while a touch is
		// held.
		updateCloud();

		if (m_touch_started == false) {
			int index = 0;
			Vector2 bbox_ll_ndc = NDCBBoxLL;
			Vector2 bbox_ur_ndc = NDCBBoxUR;

			float scale_x = imageDim.x / (bbox_ur_ndc.x - bbox_ll_ndc.x);
			float scale_y = imageDim.y / (bbox_ur_ndc.y - bbox_ll_ndc.y);

			for (int i = 0;i < m_particle_count;i++) {
				// The integer overload yields -50 to 49, which is then stored as a float.
				float rand_x = Random.Range(-50, 50);
				float rand_y = Random.Range(-50, 50);
				
				Vector2 temp;
				if (m_cloud[i].m_groupID == 0) {
					// Group 0 gets up to about 0.0017 box units of jitter plus a vertical sine
					// term of up to 0.001. Group 1 gets one fifth of the jitter and no sine term.
					temp = new Vector2(rand_x/30000.0f,rand_y/30000.0f + Mathf.Sin(m_theta*Mathf.Deg2Rad)/1000.0f);
				}
				else {
					temp = new Vector2(rand_x/150000.0f, rand_y/150000.0f);
				}
				// Converts box units to pixels before adding to the position.
				temp.x *= scale_x;
				temp.y *= scale_y;
				m_cloud[i].m_position = m_cloud[i].m_position + temp;

				m_cloud_vertices[index] = new Vector3(Mathf.Clamp((-m_sprite_width + m_cloud[i].m_position.x), 0, imageDim.x), Mathf.Clamp((-m_sprite_width + m_cloud[i].m_position.y), 0, imageDim.y), 0);
				m_cloud_vertices[index + 1] = new Vector3(Mathf.Clamp((m_sprite_width + m_cloud[i].m_position.x), 0, imageDim.x), Mathf.Clamp((-m_sprite_width + m_cloud[i].m_position.y), 0, imageDim.y), 0);
				m_cloud_vertices[index + 2] = new Vector3(Mathf.Clamp((m_sprite_width + m_cloud[i].m_position.x), 0, imageDim.x), Mathf.Clamp((m_sprite_width + m_cloud[i].m_position.y), 0, imageDim.y), 0);
				m_cloud_vertices[index + 3] = new Vector3(Mathf.Clamp((-m_sprite_width + m_cloud[i].m_position.x), 0, imageDim.x), Mathf.Clamp((m_sprite_width + m_cloud[i].m_position.y), 0, imageDim.y), 0);
				index = index + 4;
			}
		}
		
		
		m_theta = m_theta + 1.0f;
		m_frame_index++;
	}
	
	public override void initParameters(Vector2 img_dim, float input_aspect_ratio, Texture2D init_img, float update_frame_rate) {
		// initBaseSettings must come first because it supplies the box corners and imageDim used
		// below.
		initBaseSettings(img_dim, input_aspect_ratio, update_frame_rate);
		Vector2 bbox_ur_ndc = NDCBBoxUR;
		Vector2 bbox_ll_ndc = NDCBBoxLL;

		m_theta = 270.0f;
		// These sizes drive the loops in initEffectWithImage and createVertexBuffers, so they must
		// be set before both calls.
		m_particle_count = 1000;
		m_sprite_width = 48.0f;

		// Every slot is filled before scattering, so the mesh loop never meets a null entry.
		m_cloud = new CloudParticle[m_particle_count];
		for (int i = 0;i < m_particle_count;i++) {
			m_cloud[i] = new CloudParticle();
		}

		initEffectWithImage(init_img);
		createVertexBuffers();
	}
	
	public bool disturb(Vector2 input_pt, TouchType motion_type) {
		Vector2 bbox_ll_ndc = NDCBBoxLL;
		Vector2 bbox_ur_ndc = NDCBBoxUR;
		Vector2 current_img_dim = imageDim;

		// Maps image pixels to box units linearly: x = 0 gives the left edge and x = width gives
		// the right edge.
		Vector2 mapped_pt = new Vector2(Mathf.Lerp(bbox_ll_ndc.x, bbox_ur_ndc.x, input_pt.x / current_img_dim.x),
                           				Mathf.Lerp(bbox_ll_ndc.y, bbox_ur_ndc.y, input_pt.y / current_img_dim.y));

		// A start resets movement, so the first motion event measures from the touch point.
		if (motion_type == TouchType.TOUCH_START) {
			m_touch_location = mapped_pt;
			m_touch_movement = Vector2.zero;
			m_touch_started = true;
		}
		else if (motion_type == TouchType.TOUCH_MOTION) {
			// Motion without a prior start is ignored.
			if (!m_touch_started) return false;
			
			m_touch_movement = mapped_pt - m_touch_location;
			m_touch_location = mapped_pt;
		}
		else {
			m_touch_started = false;
		}
		
		// Returns false on every path.
		return false;
	}
}

}
