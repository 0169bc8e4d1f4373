using UnityEngine;

using System.Collections.Generic;

namespace Calmenia.BookEngine.LittleMermaid
{
  /// <summary>
  /// Water surface effect. A bordered wave height field is stepped with the wave equation and
  /// sampled onto the mesh grid with quadratic B-spline weights. The result shifts each vertex's
  /// texture coordinate for refraction and its alpha for caustics.
  /// </summary>
  public class AUWaterEffect : AUVisualEffect
  {
    /// <summary>
    /// Nine weights and flat height-field indices for one grid point's 3x3 neighbourhood, stored at
    /// slot (dx+1) + 3*(dy+1). The weights sum to 1.
    /// </summary>
    public class WeightPointStruct
    {
      public float[] m_weights;
      public int[]   m_point_index;
    }

    /// <summary>
    /// A ripple is simulated in its own bordered field, centred there. While life is above zero, it
    /// is added to the grid around (x, y) in grid cells.
    /// </summary>
    public class RippleStruct
    {
      public int     x;
      public int     y;
      public int     life; // the number of frame, the ripple can last.
      public float[] ripple_height_map1; // used to hold the current new height value for ripple. It is a reference to the one overall array, and not to be freed by program.
      public float[] ripple_height_map2; // used to hold the current new height value for ripple. It is a reference to the one overall array, and not to be freed by program.
    }

    /// <summary>
    /// Its parity picks the current buffer of each pair, so the buffers alternate every step.
    /// </summary>
    private ulong                      m_frame_index;
    private List<RippleStruct>         m_ripples = new List<RippleStruct> ();
    private float[]                    m_grid_height_field;   // used to store the current interpolated water height distrubution
    private float[]                    m_wave_height_map1;    // used to hold the current new height value with waves plus the ripples just added.
                                                              // The wave height map always has the same resolution as the overall
                                                              // opengl picture. It is a flat map of ripple height map.
    private float[]                    m_wave_height_map2;    // used to hold the last new height value with waves plus the ripples just added.
    private float[]                    m_grid_height_field2;  // used to store the previous interpolated water height distrubution

    /// <summary>
    /// Each height map is (width + 2) * (height + 2) floats. Cell (u, v) sits at v * (width + 2) +
    /// u, and valid cells are 1..width by 1..height.
    /// </summary>
    private int                        m_height_field_width; // memory like 2D height field of wave height map (m_wave_height_map1 and m_wave_height_map2), not including the border
    private int                        m_height_field_height; // memory like 2D height field of wave height map
    private int                        m_height_field_dimension; // memory like 2D height field of wave height map
    private int                        m_ripple_field_width; // memory like 2D height field of ripple height map, not including the border
    private int                        m_ripple_field_height; // memory like 2D height field of ripple height map
    private int                        m_num_of_ripples;
    private int                        m_ripple_life;
    /// <summary>
    /// The grid fields use the same bordered layout with stride m_grid_width_plus_2. The mesh
    /// vertex arrays are unbordered, m_grid_width * m_grid_height and row-major.
    /// </summary>
    private int                        m_grid_width;
    private int                        m_grid_height;
    private int                        m_grid_dimension;
    private float                      m_grid_interval;

    private float                      m_ripple_damp_frac;
    private float                      m_wave_damp_frac;
    private int                        m_ripple_radius;
    private float                      m_ripple_gravity_term;
    private float                      m_ripple_pixel_size;
    private float                      m_ripple_dropping_force;
    private float                      m_ripple_prob;

    private float[][]                  m_gaussian_weight;
    private int                        m_num_of_gaussian_weights;

    private bool                       m_caustics_enable;
    private float                      m_caustics_scale;         // greater than 1.0 means dimming ripples
    private float                      m_caustics_vel_max;
    private float                      m_caustics_min_frac;
    private float                      m_caustics_gamma;
    private float                      m_caustics_max_frac;

    private Vector3[]                  m_static_vertex_data;
    private Vector2[]                  m_dynamic_vertex_data;
    private int[]                      m_index_vertex_data;
    private Color[]                    m_color_vertex_data;     //cast caustics
    private Vector2[]                  m_caustics_vertex_data;  //caustics texture coord

    // Wall of variable used only for fast computation to avoid garbage collection.
    WeightPointStruct[]                m_interpolation_weights;
    float                              m_height_to_img_ratio_x;
    float                              m_height_to_img_ratio_y;
    int                                m_grid_width_plus_2;


    // Wall of Effect-Independent Parameters, which are usually assigned value by charts
    float                              m_water_depth;
    float                              m_distortion_frac; // computed from m_effect_intensity
    float                              m_effect_intensity;
    float                              m_effect_light_intensity;
    float                              m_effect_input_intensity;

    private int                        m_num_of_caustics_img;
    private bool                       m_pause_simulation; // pauses the simulation, while still rendering as is

    private AudioSource                m_water_drip_audiosource;
    private AudioSource                m_water_drag_audiosource;
    private AudioClip                  m_water_drip_audioclip;
    private AudioClip                  m_water_drag_audioclip;

    public AUWaterEffect ()
    {
    }

    /// <summary>
    /// Both clips reach their AudioSource only in createVertexBuffers, so they must be set before
    /// initParameters to be heard.
    /// </summary>
    public AudioClip waterDripAudioClip
    {
      set { m_water_drip_audioclip = value; }
      get { return m_water_drip_audioclip; }
    }

    public AudioClip waterDragAudioClip
    {
      set { m_water_drag_audioclip = value; }
      get { return m_water_drag_audioclip; }
    }

    /// <summary>
    /// While true, update runs no steps and uploads nothing, so the mesh keeps its last frame.
    /// disturb is not gated: its impulses still accumulate and play out on resume.
    /// </summary>
    public bool pauseSimulation
    {
      set  { m_pause_simulation = value; }
      get    { return m_pause_simulation; }
    }

    public AUWaterEffect (float intensity, float light_intensity, float input_intensity)
    {
      m_effect_intensity = intensity;
      m_effect_light_intensity = light_intensity;
      m_effect_input_intensity = input_intensity;
      m_ripples = new List<RippleStruct> ();
      m_wave_height_map1 = null;
      m_wave_height_map2 = null;
      m_grid_height_field = null;
      m_grid_height_field2 = null;
      m_gaussian_weight = null;
      m_frame_index = 0;
    }

    // Swap between x and x0
    void SWAP (ref float[] x0,
	       ref float[] x)
    {
      float[] tmp;
      tmp = x0;
      x0 = x;
      x = tmp;
    }

    // Initialize parameters for the water effect. It must be run before the simulation is run.
    void setupWaterSimulation (Texture2D init_img)
    {
      float max_area = 10000;

      // The height field holds about 10000 cells in the page aspect ratio. Example: aspectRatio
      // 1.5 gives height (int)sqrt(6666.7) = 81 and width (int)121.5 = 121, so 123 * 83 = 10209
      // floats with the border.
      m_height_field_height = (int) Mathf.Sqrt (max_area / aspectRatio);
      m_height_field_width = (int) (aspectRatio * m_height_field_height);
      m_height_field_dimension = (m_height_field_width + 2) * (m_height_field_height + 2);
      // Grid-to-height-field scale, with the longer grid side as the common denominator. It needs
      // m_grid_width and m_grid_height set first, and InitQuadraticBSplineWeights depends on it.
      m_height_to_img_ratio_x = m_height_field_width / (float) Mathf.Max (m_grid_width, m_grid_height);
      m_height_to_img_ratio_y = m_height_field_height / (float) Mathf.Max (m_grid_width, m_grid_height);

      // The ripple field is 50 rows high and 50*aspectRatio wide, e.g. 75x50 at aspect 1.5.
      m_ripple_field_width = (int) (50 * aspectRatio);
      m_ripple_field_height = 50;
      m_water_depth = 10;
      m_ripple_damp_frac = 1.0f / 16;
      m_wave_damp_frac = 1.0f / 64;
      // This controlls the size of the ripple in pixel
      m_ripple_pixel_size = 1.2f;
      m_ripple_radius = 2;
      m_ripple_gravity_term = 0.4f;
      // Must be set before initHeightMapWithImage, which scales the image by it.
      m_ripple_dropping_force = 5 * m_ripple_pixel_size;
      // Initialize the whole upper and lower simulation water height fields.
      // The valid height values are in the memory region [1..width, 1..height]
      m_wave_height_map1 = null;
      m_wave_height_map1 = new float[m_height_field_dimension];
      m_wave_height_map2 = null;
      m_wave_height_map2 = new float[m_height_field_dimension];
      for (int i = 0; i < m_height_field_dimension; ++i)
	{
	  m_wave_height_map1 [i] = m_wave_height_map2 [i] = 0f;
	}
      // Only map1 is seeded and map2 stays zero, so the image starts the surface moving rather
      // than at rest.
      initHeightMapWithImage (m_wave_height_map1, init_img);
      m_grid_height_field = null;
      m_grid_height_field = new float[m_grid_dimension];
      m_grid_height_field2 = null;
      m_grid_height_field2 = new float[m_grid_dimension];
      for (int i = 0; i < m_grid_dimension; ++i)
	{
	  m_grid_height_field [i] = m_grid_height_field2 [i] = 0f;
	}
      // Append ripples
      m_num_of_ripples = 0;
      m_ripple_life = 64;
      m_ripple_prob = 0.1f;
      m_ripples = new List<RippleStruct> ();
      for (int i = 0; i < m_num_of_ripples; ++i)
	{
	  RippleStruct lRippleStruct = new RippleStruct ();
	  m_ripples.Add (lRippleStruct);
	  m_ripples [i].life = 0;
	  m_ripples [i].ripple_height_map1 = new float [(m_ripple_field_width + 2) * (m_ripple_field_height + 2)];
	  m_ripples [i].ripple_height_map2 = new float [(m_ripple_field_width + 2) * (m_ripple_field_height + 2)];
	  for (int j = 0; j < (m_ripple_field_width + 2) * (m_ripple_field_height + 2); ++j)
	    {
	      m_ripples [i].ripple_height_map1 [j] = m_ripples [i].ripple_height_map2 [j] = 0f;
	    }
	}

      // Setup for Gaussian weight
      m_num_of_gaussian_weights = 4;
      m_gaussian_weight = new float [m_num_of_gaussian_weights] [];
      for (int i = 0; i < m_num_of_gaussian_weights; ++i)
	{
	  m_gaussian_weight [i] = null;
	  m_gaussian_weight [i] = computeGaussianWeight (i, (2 * i + 1) / 4.0f);
	}
      // Scaling factor for caustics
      m_caustics_enable = true;
      m_caustics_scale = 1.0f;
      m_caustics_vel_max = 0.8f;
      m_caustics_min_frac = 0.02f;
      m_caustics_gamma = 1.0f;
      // Caustic alpha runs from m_caustics_min_frac on still water up to this value, so the light
      // intensity sets the brightest caustic.
      m_caustics_max_frac = m_effect_light_intensity * 0.8f;
      // Simulation
      m_pause_simulation = false;

      m_distortion_frac = m_effect_intensity * 1.0f;
      elapsedTimeSecs = 0.0f;
    }

    // Add (impulse) ripples when someone touches the screen. m_ripples is a circular queue for
    // this effect
    void addRipple ()
    {
      // Continues only about one call in ten, and then fills at most one idle slot.
      if (Random.Range (0.0f, 1f) > m_ripple_prob) {
	return;
      }

      int    uLoc, vLoc;
      float  fRippleRadiusSquare = m_ripple_radius * m_ripple_radius;
      float[] cur_ripple_height_map;

      for(int i = 0; i < m_num_of_ripples; ++i)
	{
	  if (m_ripples [i].life > 0) {
	    continue; //find the next ripple spot, which has not been initiated.
	  }
	  // Writes into the buffer that runSimulation reads as previous at this frame's parity, so
	  // this frame's step propagates the impulse.
	  cur_ripple_height_map = (1 == m_frame_index % 2) ? (m_ripples [i].ripple_height_map1) : (m_ripples [i].ripple_height_map2);
	  uLoc = m_ripple_field_width / 2; //center of the ripple bouncing
	  vLoc = m_ripple_field_height / 2;
	  for (int v = vLoc - m_ripple_radius; v <= vLoc + m_ripple_radius; ++v)
	    {
	      for (int u = uLoc - m_ripple_radius; u <= uLoc + m_ripple_radius; ++u)
		{
		  // Only interior cells strictly inside the radius get the impulse; with radius 2, that is
		  // the 9 cells of the 3x3 block.
		  if (u >= 1 && u < m_ripple_field_width + 1 && v >= 1 && v < m_ripple_field_height + 1 && ((u - uLoc) * (u - uLoc) + (v - vLoc) * (v - vLoc) < fRippleRadiusSquare))
		    {
		      cur_ripple_height_map [(v) * (m_ripple_field_width + 2) + (u)] += 2f * m_ripple_dropping_force;
		    }
		}
	    }
	  m_ripples [i].life = m_ripple_life;
	  // Integer Random.Range excludes its upper bound, so x is 0..m_grid_width-1 and y is
	  // 0..m_grid_height-1.
	  m_ripples [i].x = Random.Range (0, m_grid_width);
	  m_ripples [i].y = Random.Range (0, m_grid_height);
	  break;
	}
    }

    // Compute the water height value of each grid point of the water mesh.
    void applyWave (float[] cur_height_map)
    {
      // Starts at row 1, column 1 and visits m_grid_height+1 rows of m_grid_width+1 cells. This is
      // exactly the index set InitQuadraticBSplineWeights fills.
      int i = m_grid_width_plus_2;
      int j;

      for (int v = 0; v <= m_grid_height; ++v)
	{
	  j = i + 1;
	  for (int u = 0; u <= m_grid_width; ++u)
	    {
	      m_grid_height_field [j] = quadraticBSpline (j, cur_height_map);
	      j++;
	    }
	  i += m_grid_width_plus_2;
	}
      // Apply gaussian filter on interpolated height field
      gaussianFilter (m_gaussian_weight [1], 1, m_grid_height_field, m_grid_width, m_grid_height);
    }

    // Interpolate the ripple grid map and add the water height value to the wave height.
    void applyRipple (float[] cur_ripple_map, int coord_x, int coord_y, int life)
    {
      int i, j;
      int v, t;
      // Resamples the ripple field at every second cell into a patch half its size, e.g. 37x25 for
      // a 75x50 field, allocated anew on each call.
      float[] p = new float [2];
      float u_ratio = 0.5f, v_ratio = 0.5f;
      int interpo_width = (int)(m_ripple_field_width * u_ratio);
      int interpo_height = (int)(m_ripple_field_height * v_ratio);
      float[] interpo_data = new float [(interpo_width + 2) * (interpo_height + 2)];
      int interpo_width_plus_2 = interpo_width + 2;

      int ripple_field_width_plus_2 = m_ripple_field_width + 2;
      int ripple_field_height_plus_2 = m_ripple_field_height + 2;

      i = interpo_width_plus_2;
      for (int q = 0; q < interpo_height; ++q)
	{
	  j = i + 1;
	  for (int s = 0; s < interpo_width; ++s)
	    {
	      p [0] = s / u_ratio;
	      p [1] = q / v_ratio;
	      // Interpolation
	      interpo_data [j] = quadraticBSpline (p, cur_ripple_map, ripple_field_width_plus_2, ripple_field_height_plus_2);
	      j++;
	    }
	  i += interpo_width_plus_2;
	}
      // Apply gaussian filter on interpolated height field
      gaussianFilter (m_gaussian_weight [1], 1, interpo_data, interpo_width, interpo_height);
      // Get the ripple's starting pixel, which means the lowest left corner of the ripple mesh
      i = interpo_width_plus_2;
      // These offsets put the patch centre on (coord_x, coord_y), shifted by one for the grid
      // border.
      int u = coord_x + 1 - (interpo_width / 2);
      int v_start = coord_y + 1 - (interpo_height / 2);
      for (int q = 0; q < interpo_height; ++q)
	{
	  j = i + 1;
	  for (int s = 0; s < interpo_width; ++s)
	    {
	      t = s + u;
	      v = q + v_start;
	      // Patch cells falling outside the grid interior are dropped.
	      if (t < 1 || t > m_grid_width || v < 1 || v > m_grid_height)
		{
		  continue;
		}
	      // Add up the ripple's height
	      m_grid_height_field [t + v * m_grid_width_plus_2] += Mathf.Min (Mathf.Sqrt (life / ((float) m_ripple_life)), Mathf.Sqrt (1.0f - life / ((float) m_ripple_life))) * interpo_data [j];
	      j++;
	    }
	  i += interpo_width_plus_2;
	}
      interpo_data = null;
    }

    // Reflect those vertices, who cross the border to inside the border because of light refraction.
    void boundaryReflect ()
    {
      float     wv, tv, x1, y1;
      Vector2   imageDimension = imageDim;

      Vector2   min;
      Vector2   max;

      // min is half a texel in UV. Coordinates past an edge are mirrored about it: below min, x
      // becomes |2*min - x|; at or above max, it becomes 2*max - x. Example: at 1024 px wide,
      // min.x is about 0.00049 and -0.001 maps to about 0.00198.
      min   = new Vector2( 0.5f / imageDimension.x, 0.5f / imageDimension.y);
      max   = maxUV - min;
      x1    = min.x * 2;
      y1    = min.y * 2;
      wv    = max.x * 2;
      tv    = max.y * 2;

      int  index = 0;
      for (int v2 = 0; v2 < m_grid_height; ++v2)
	{
	  for (int u = 0; u < m_grid_width; ++u)
	    {
	      if (m_dynamic_vertex_data[index].x < min.x)
		{
		  m_dynamic_vertex_data[index].x = (Mathf.Abs (x1 - m_dynamic_vertex_data[index].x));
		}
	      else if (m_dynamic_vertex_data[index].x >= max.x)
		{
		  m_dynamic_vertex_data[index].x = wv - m_dynamic_vertex_data[index].x;
		}
	      if (m_dynamic_vertex_data[index].y < min.y)
		{
		  m_dynamic_vertex_data[index].y = (Mathf.Abs (y1 - m_dynamic_vertex_data[index].y));
		}
	      else if (m_dynamic_vertex_data[index].y >= max.y)
		{
		  m_dynamic_vertex_data[index].y = tv - m_dynamic_vertex_data[index].y;
		}
	      index++;
	    }
	}
    }

    void computeRefraction ()
    {
      int     i, j, k;
      Vector3 normal = new Vector3 ();
      float   c, d, e;
      // Z sets how flat the normal stays; larger values tilt it less for the same slope.
      float   Z = 2 * m_ripple_pixel_size;
      Vector2 refraction;
      float   bump_intensity = 0.75f;
      float   NSquared = bump_intensity * bump_intensity;
      float   u, v;

      Vector2   image_max_uv;

      // k is the row stride, so pt1 and pt2 are the cells one row below and above j. On the outer
      // rows they reach the border row, which the padding keeps in range.
      k = m_grid_width_plus_2;
      image_max_uv      = maxUV;
      // Converts grid indices to UV; this needs m_grid_width and m_grid_height above 1.
      image_max_uv.x     /= (m_grid_width - 1);
      image_max_uv.y     /= (m_grid_height - 1);

      i = m_grid_width_plus_2;
      int _idx = 0;
      float _dist = m_distortion_frac * bump_intensity;
      for (int v1 = 0; v1 < m_grid_height; ++v1)
	{
	  j = i + 1;
	  for (int u1 = 0; u1 < m_grid_width; ++u1)
	    {
	      // BoundCheck.
	      int pt1 = j + k, pt2 = j - k;

	      // Height differences across the 3x3 neighbourhood, with the rows weighted 1/8, 3/4, 1/8.
	      normal.x = 0.125f * (m_grid_height_field [(pt2 - 1)] - m_grid_height_field [(pt2 + 1)]) + 0.75f * (m_grid_height_field [(j - 1)] - m_grid_height_field [(j + 1)]) + 0.125f * (m_grid_height_field [(pt1 - 1)] - m_grid_height_field [(pt1 + 1)]);
	      normal.y = 0.125f * (m_grid_height_field [(pt2 - 1)] - m_grid_height_field [(pt1 - 1)]) + 0.75f * (m_grid_height_field [(pt2)] - m_grid_height_field [(pt1)]) + 0.125f * (m_grid_height_field [(pt2 + 1)] - m_grid_height_field [(pt1 + 1)]);
	      normal.z = Z;
	      normal.Normalize();
							
	      c = 1.0f - normal.z;							
	      // With N = 0.75 and c in [0, 1], 1 - N^2 c^2 is at least 0.4375. The root is therefore
	      // always real and e is never zero.
	      e = Mathf.Sqrt (1.0f - NSquared * c * c);
      						
	      float tmpD = (e + bump_intensity * normal.z);
	      refraction = new Vector2 (normal.x, normal.y) * tmpD;
	      refraction.Normalize();
						
	      // Displacement in grid cells grows with tilt and with depth plus local height. On flat
	      // water the normal is (0, 0, 1), so c and d are 0. Each vertex then gets max UV * index
	      // / (cells - 1), the same coordinate createVertexBuffers starts with.
	      d = _dist * c / e * (m_water_depth + m_grid_height_field [(j)]);
	      u = u1 + d * refraction.x;
	      v = v1 + d * refraction.y;

	      m_dynamic_vertex_data [_idx++] = new Vector2 (image_max_uv.x * u, image_max_uv.y * v);
	      j++;
	    }
	  i += m_grid_width_plus_2;					
	}						
    }

    // The caustics are produced by intensity modulation according to the velocity at each
    // surface point.
    void velocityModulate ()
    {
      float   vel, mod;
      float[] v_grid_height_field = new float [m_grid_dimension];

      // Velocity computation
      int grid_width_plus_2 = m_grid_width_plus_2;
      int j;

      for (int v = 1; v <= m_grid_height; ++v)
	{
	  j = grid_width_plus_2 + 1;
	  for (int u = 1; u <= m_grid_width; ++u)
	    {
	      // Velocity is the height change since the previous frame.
	      vel   = Mathf.Abs (m_grid_height_field [(j)] - m_grid_height_field2 [(j)]);
	      v_grid_height_field [(j)] = vel;
	      j++;
	    }
	  grid_width_plus_2 += m_grid_width_plus_2;
	}
      // Velocity modulation
      grid_width_plus_2 = m_grid_width_plus_2;
      int pos     = 0;
      float color_scale = m_caustics_max_frac - m_caustics_min_frac;
      float vel_scale_inv         = 1.0f / m_caustics_vel_max;
      for (int v = 1; v <= m_grid_height; ++v)
	{
	  j = grid_width_plus_2 + 1;
	  for (int u = 1; u <= m_grid_width; ++u)
	    {
	      mod           = v_grid_height_field [(j)] * vel_scale_inv;
	      // Modulation

	      mod           = (mod < 0f) ? 0f : (mod > 1f) ? 1f : mod;
	      // Speed is scaled by 1/vel_max, clamped to [0, 1], raised to gamma and mapped to
	      // [min_frac, max_frac]. Example with light intensity 1: a change of 0.4 gives 0.5, so
	      // alpha is 0.02 + 0.78 * 0.5 = 0.41.
	      mod           = m_caustics_min_frac + color_scale * Mathf.Pow (mod, m_caustics_gamma);
	      m_color_vertex_data [pos++] = new Color (1f, 1f, 1f, mod);
	      j++;
	    }
	  grid_width_plus_2 += m_grid_width_plus_2;
	}
      v_grid_height_field = null;
    }

    void normalize (Vector3 v)
    {
    }

    // Compute the gaussian weight for real when performing Gaussian filtering.
    float[] computeGaussianWeight (int radius, float sigma)
    {
      // Radius below 1 yields null. Otherwise there are 2*radius + 1 samples of exp(-i^2 / (2
      // sigma^2)), normalised to sum to 1 so filtering keeps the mean height.
      if (radius < 1)
	return null;

      float   coef; // gaussian(position, sigma) = coef*exp(-(position^2/2sigma^2));
      float   sum;
      float[] raw_weight;

      raw_weight = new float[2 * radius + 1];
      sum = 0.0f;
      for (int i = -radius; i <= radius; ++i)
	{
	  coef = Mathf.Exp (- (i * i) / (2.0f * sigma * sigma));
	  raw_weight [i + radius] = coef;
	  sum += coef;
	}
      for (int i = 0; i < 2 * radius + 1; ++i)
	{
	  raw_weight [i] /= sum;
	}
      return raw_weight;
    }

    // Compute the mask
    void interpolate (Color[] bg_image_data, int img_width, int img_height, float x, float y, ref Color result_color)
    {
      // Conpute the average color for the whole region
      int start_u       = (int) Mathf.Floor (x - 0.5f);
      int start_v       = (int) Mathf.Floor (y - 0.5f);
      int end_u         = start_u + 1;
      int end_v         = start_v + 1;

      // BoundCheck
      start_u           = (start_u < 0) ? 0 : (start_u >= img_width) ? img_width - 1 : start_u;
      start_v           = (start_v < 0) ? 0 : (start_v >= img_height) ? img_height - 1 : start_v;
      end_u             = (end_u < 0) ? 0 : (end_u >= img_width) ? img_width - 1 : end_u;
      end_v             = (end_v < 0) ? 0 : (end_v >= img_height) ? img_height - 1 : end_v;

      // Weights are measured from the centre of the start pixel. Example: x = 3.7 blends pixel 3
      // by 0.8 and pixel 4 by 0.2.
      float   ax_0          = x - (start_u + 0.5f);
      float   ax_1;
      float   ay_0          = y - (start_v + 0.5f);
      float   ay_1;

      ax_1      = 1.0f - ax_0;
      ay_1      = 1.0f - ay_0;
      Color   c0          = bg_image_data[start_v * img_width + start_u];
      Color   c1          = bg_image_data[end_v * img_width + start_u];
      Color   c2          = bg_image_data[start_v * img_width + end_u];
      Color   c3          = bg_image_data[end_v * img_width + end_u];
      result_color        = c0 * ax_1 * ay_1 + c2 * ax_0 * ay_1 + c1 * ax_1 * ay_0 + c3 * ax_0 * ay_0;
    }

    // Pre-Compute the interpolation weights for quadratic B-spline
    void InitQuadraticBSplineWeights ()
    {
      // Only the indices walked here get weights; every other slot stays null.
      // quadraticBSpline(int) must only be given indices from this walk.
      m_interpolation_weights = new WeightPointStruct[m_grid_dimension];
      int[]   gv = new int[2];			// 3D loop for height field access
      int[]   control_pt = new int[3];
      int[]   interpo_pt = new int[2];
      int[]   dimension = new int[2];
      float[,] weight = new float[2, 3];
      float   ratio_x_grid_v;
      float   grid_coord;
      int     point_count;
      float[] p = new float[2];

      dimension[0] = m_height_field_width + 2;
      dimension[1] = m_height_field_height + 2;

      // Precompute quadratic B-spline weights
      int row_start = m_grid_width_plus_2;
      int Index;
      for (int v = 0; v <= m_grid_height; ++v)
	{
	  Index = row_start + 1;
	  p[1] = v * m_height_to_img_ratio_y;
	  for (int u = 0; u <= m_grid_width; ++u)
	    {
	      p [0] = u * m_height_to_img_ratio_x;

	      WeightPointStruct tmp = new WeightPointStruct ();
	      tmp.m_weights = new float [9]; // 3 points per dimesions, at most 9 multiplications for the sum product
	      tmp.m_point_index = new int[9]; // 3 points per dimesions, at most 9 multiplications for the sum product
	      for (int i = 0; i < 2; ++i)
		{
		  // Quadratic B-spline weights from the distance t to the nearest cell centre are 0.5t^2,
		  // 0.5(1-t)^2 and the remainder, summing to 1. Example: p = 2.3 gives centre 2, t = 0.2
		  // and weights 0.02, 0.66, 0.32 for cells 1, 2, 3.
		  interpo_pt [i] = (int) Mathf.Ceil (p [i] - 0.5f);
		  grid_coord = interpo_pt [i] - (p [i] - 0.5f);
		  weight [i, 0] = 0.5f * grid_coord * grid_coord;
		  weight [i, 2] = 0.5f * (1.0f - grid_coord) * (1.0f - grid_coord);
		  weight [i, 1] = 1.0f - weight [i, 0] - weight [i, 2];
		}
	      for (gv [1] = -1; gv [1] <= 1; ++gv [1])
		{
		  for (gv [0] = -1; gv [0] <= 1; ++gv [0])
		    {
		      ratio_x_grid_v = 1.0f;
		      for (int i = 0; i < 2; ++i)
			{
			  control_pt [i] = interpo_pt [i] + gv [i];
			  // Neighbours past the array are clamped to the edge cell, border included, so
			  // sampling never reads out of range.
			  control_pt [i] = (control_pt [i] < 0) ? 0 : (control_pt [i] >= dimension [i]) ? dimension [i] - 1 : control_pt [i];
			  ratio_x_grid_v *= weight [i, gv [i] + 1];
			}

		      point_count = gv [0] + 1 + 3 * (gv [1] + 1);
		      tmp.m_weights [point_count] = ratio_x_grid_v;
		      tmp.m_point_index [point_count] = (control_pt [1]) * dimension [0] + (control_pt [0]);

		    }
		}
	      m_interpolation_weights[Index] = tmp;
	      Index++;
	    }
	  row_start += m_grid_width_plus_2;
	}
    }

    // If the mesh is regular, we can use preloaded Interpolation weights to interpolate
    // the control points
    float quadraticBSpline (int index, float[] height_field_data)
    {
      float height = 0.0f;

      for (int sum_count = 0; sum_count < 9; ++sum_count)
	{
	  height += m_interpolation_weights [index].m_weights [sum_count] * height_field_data [m_interpolation_weights [index].m_point_index [sum_count]];
	}
      return height;
    }

    // To interpolate a curved height map from original height map with Quadratic B-spline interpolation
    // The curved height map will be used to make the mesh, so the height can be grid_width * grid_height
    // independent from the original height_map resolution. (Which can be NPOT textures)
    float quadraticBSpline (float[] p, float[] height_field_data, int height_field_width, int height_field_height)
    {
      int[]   gv = new int[2];			// 3D Loop for height field access
      int[]   control_pt = new int[3];
      int[]   interpo_pt = new int[2];
      int[]   dimension = new int[2];
      float[,] weight = new float[2, 3];
      float   ratio_x_grid_v;
      float   grid_coord;
      float   height = 0.0f;

      dimension [0] = height_field_width;
      dimension [1] = height_field_height;

      // Does not require the point to be interpolated is the grid point
      for (int i = 0; i < 2; ++i)
	{
	  interpo_pt [i] = (int) Mathf.Ceil (p [i] - 0.5f);
	  grid_coord = interpo_pt [i] - (p [i] - 0.5f);
	  weight [i, 0] = 0.5f * grid_coord * grid_coord;
	  weight [i, 2] = 0.5f * (1.0f - grid_coord) * (1.0f - grid_coord);
	  weight [i, 1] = 1.0f - weight [i, 0] - weight [i, 2];
	}

      for (gv [1] = -1; gv [1] <= 1; ++gv [1])
	{
	  for (gv [0] = -1; gv [0] <= 1; ++gv [0])
	    {
	      ratio_x_grid_v = 1.0f;
	      for (int i = 0; i < 2; ++i)
		{
		  control_pt [i] = interpo_pt [i] + gv [i];
		  control_pt [i] = (control_pt [i] < 0) ? 0 : (control_pt [i] >= dimension [i]) ? dimension [i] - 1 : control_pt [i];
		  ratio_x_grid_v *= weight [i, gv [i] + 1];
		}
	      height += ratio_x_grid_v * height_field_data [(control_pt [1]) * dimension [0] + (control_pt [0])];
	    }
	}
      return height;
    }

    // Update Height field due to Water's unique characteristic
    void updateHeightField( float[]     cur_height_field,
			    float[]     prev_height_field,
			    int         field_width,
			    int         field_height,
			    float       ripple_gravity_term,
			    float       ripple_damp_frac
			    )
    {
      int     i, j;
      int     width_plus_2 = field_width + 2;

      i = width_plus_2;
      // Only the interior 1..width, 1..height is written. Border cells are never written anywhere,
      // so they stay zero and the edges act as fixed walls.
      for (int v = 0; v < field_height; ++v)
	{
	  j = i + 1;
	  for (int u = 0; u < field_width; ++u)
	    {
	      // Explicit wave step: the new height is 2*prev - cur plus the gravity term times the
	      // five-point Laplacian of prev. It is written in place over cur, which still holds the
	      // step before prev. This scheme stays stable only while the gravity term is at most 0.5;
	      // both callers pass 0.4.
	      float new_height = 2 * prev_height_field [j] - cur_height_field [j]  // Wave equation
		         + ripple_gravity_term * (prev_height_field [j - width_plus_2] 
		         + prev_height_field [j + width_plus_2]
		         + prev_height_field [j + 1]
		         + prev_height_field [j - 1]
		         - 4 * prev_height_field [j]);   // Laplacian term
	      // Each step keeps 1 - damp of the height: 63/64 for waves and 15/16 for ripples. Over 64
	      // steps, damping alone leaves about 0.37 of a wave and about 0.016 of a ripple.
	      new_height -= new_height * ripple_damp_frac; // Damping
	      cur_height_field [j] = new_height;
	      j++;
	    }
	  i += width_plus_2;
	}
    }

    // Gaussian Filtering
    void gaussianFilter (float[] gaussian_weight, int gaussian_radius, float[] input_data, int width, int height)
    {
      float   gaussian_product;
      float[] v_gaussian_data = new float[(width + 2) * (height + 2)];
      int     i, j;
      int     v_width_plus_2;

      v_width_plus_2 = width + 2;
      i = v_width_plus_2;
      // Separable filter over the interior only: a horizontal pass into a temporary, then a
      // vertical pass back into input_data. Taps outside the interior are skipped without
      // renormalising, so edge cells lose weight.
      for (int v = 1; v <= height; ++v)
	{
	  j = i + 1;
	  for (int u = 1; u <= width; ++u)
	    {
	      v_gaussian_data [(j)] = 0f;
	      for (int k = u - gaussian_radius; k <= u + gaussian_radius; ++k)
		{
		  if (k >= 1 && k <= width)
		    {
		      gaussian_product = gaussian_weight [k - (u - gaussian_radius)];
		      v_gaussian_data [(j)] += input_data [(v * (width + 2)) + k] * gaussian_product;
		    }
		}
	      j++;
	    }
	  i += v_width_plus_2;
	}
      i = v_width_plus_2;
      for (int v = 1; v <= height; ++v)
	{
	  j = i + 1;
	  for (int u = 1; u <= width; ++u)
	    {
	      input_data [(j)] = 0f;
	      for (int k = v - gaussian_radius; k <= v + gaussian_radius; ++k)
		{
		  if (k >= 1 && k <= height)
		    {
		      gaussian_product = gaussian_weight [k - (v - gaussian_radius)];
		      input_data [(j)] += v_gaussian_data [(k) * (width + 2) + u] * gaussian_product;
		    }
		}
	      j++;
	    }
	  i += v_width_plus_2;
	}
      v_gaussian_data = null;
    }

    // Initial Height Map to get started, such as when users want to drag a picture from iPhoto or video to the screen
    void initHeightMapWithImage (float[] height_map, Texture2D img)
    {
      if (img == null) {
	return;
      }

      Color[] img_data = img.GetPixels ();

      int width = img.width; //The image resolution initially
      int height = img.height;
      float uRatio = Mathf.Min (1.0f, width / (float)height) * ((float) m_height_field_width / width); //The ratio of num pixels between initial image and simulation, such as 512/480
      float vRatio = Mathf.Min (1.0f, height / (float)width) * ((float) m_height_field_height /  height);
      int u;
      int v;
      int height_field_width_plus_2 = m_height_field_width + 2;
      for (int j = 0; j < height; ++j)
	{
	  for (int i = 0; i < width; ++i)
	    {
	      // Clamped so writes stay off the border. Image pixels landing on the same cell overwrite
	      // one another.
	      u = Mathf.Min (m_height_field_width - 1, (int)(i * uRatio + 1));
	      v = Mathf.Min (m_height_field_height - 1, (int)(j * vRatio + 1));
	      // Seed height is the red channel times m_ripple_dropping_force, so 0 to 6.
	      height_map [(u) + (v) * height_field_width_plus_2] = m_ripple_dropping_force * img_data [(j) * width + i].r;
	    }
	}
    }

    void computeCausticsTextureCoord ()
    {
      float width, height;
      int t, u_index, v_index;
      float texcoord_u, texcoord_v; // Texture coordinate of the current waves

      width = aspectRatio < 1.0f ? aspectRatio : 1.0f;
      height = aspectRatio > 1.0f ? 1.0f / aspectRatio : 1.0f;
      // Caustics come from a square atlas of m_num_of_caustics_img tiles, sqrt of that per row,
      // one tile per frame. Example with 16: frame 21 gives tile 5, column 1, row 1, offset (0.25,
      // 0.25).
      int num_images_single_row = (int)Mathf.Sqrt (m_num_of_caustics_img);
      t = (int) (m_frame_index % (ulong) m_num_of_caustics_img);
      u_index = t % num_images_single_row;
      v_index = t / num_images_single_row;
      texcoord_u = (float)u_index / num_images_single_row;
      texcoord_v = (float)v_index / num_images_single_row;
      width /= num_images_single_row;
      height /= num_images_single_row;
      int i = 0;
      for (int v2 = 0; v2 < m_grid_height; ++v2)
	{
	  for (int u1 = 0; u1 < m_grid_width; ++u1)
	    {
	      // Built from the reflected refraction coordinates, so the caustics move with the
	      // distortion; this must follow boundaryReflect.
	      m_caustics_vertex_data [i].x = texcoord_u + width * m_dynamic_vertex_data [i].x;
	      m_caustics_vertex_data [i].y = texcoord_v + height * m_dynamic_vertex_data [i].y;
	      i++;
	    }
	}
    }

    // So far, the caustics textures are only 1
    // This function is vestige
    void loadCausticsTexture (string caustics_texture_file_name)
    {
    }

    #region Interface method definition
    public override void tearDown ()
    {
      // Afterwards all arrays and audio sources are null, so initParameters must run again before
      // update, runSimulation or disturb.
      base.tearDown ();
      m_grid_height_field = null;
      m_wave_height_map1 = null;
      m_wave_height_map2 = null;
      m_grid_height_field2 = null;
      for (int i = 0; i < m_ripples.Count; ++i)
	{
	  m_ripples [i].ripple_height_map1 = null;
	  m_ripples [i].ripple_height_map2 = null;
	  m_ripples [i] = null;
	}
      m_ripples.Clear ();
      m_ripples = null;
      m_gaussian_weight = null;
      m_static_vertex_data = null;
      m_dynamic_vertex_data = null;
      m_index_vertex_data = null;
      m_color_vertex_data = null;
      m_caustics_vertex_data = null;
      if (m_interpolation_weights != null)
	{
	  for (int i = 0; i < m_interpolation_weights.Length; ++i)
	    {
	      if (m_interpolation_weights [i] != null)
		{
		  m_interpolation_weights [i].m_point_index = null;
		  m_interpolation_weights [i].m_weights = null;
		  m_interpolation_weights [i] = null;
		}
	    }
	  m_interpolation_weights = null;
	}
      m_water_drip_audiosource = null;
      m_water_drag_audiosource = null;
      m_water_drip_audioclip = null;
      m_water_drag_audioclip = null;
    }

    public virtual void tearDownOpenGL ()
    {

    }

    public override void update (float elapsed_time_secs)
    {
      int nFrames2Update = 0;

      // Pausing skips both the steps and the mesh upload.
      if (m_pause_simulation)
	{
	  return;
	}

      switch (frameUpdatePolicy)
	{
	case UPDATE_POLICY_TYPE.UPDATE_POLICY_EVERY_TIME:
	  // One step per call regardless of time; elapsedTimeSecs only records the last call.
	  nFrames2Update = 1;
	  elapsedTimeSecs = elapsed_time_secs;
	  break;
	case UPDATE_POLICY_TYPE.UPDATE_POLICY_FRAME_RATE:
	  elapsedTimeSecs += elapsed_time_secs;
	  // Runs the whole steps owed and carries the remainder forward. Example at 30 fps: 0.05 s
	  // gives 1 step and leaves about 0.0167 s.
	  nFrames2Update = (int) Mathf.Floor (elapsedTimeSecs * desiredFrameRate);
	  elapsedTimeSecs -= (float)nFrames2Update / desiredFrameRate;
	  break;
	// Other policies run no steps, but the arrays below are still reassigned.
	default:
	  break;
	}

      for (int i = 0; i < nFrames2Update; ++i)
	{
	  runSimulation ();
	}

      // Reassigning uploads the arrays to the mesh; with zero steps it re-sends the last frame.
      effectMesh.uv = m_dynamic_vertex_data;
      effectMesh.uv2 = m_caustics_vertex_data;
      effectMesh.colors = m_color_vertex_data;

    }

    public override void runSimulation ()
    {
      float[] cur_wave_height_map;
      float[] prev_wave_height_map;
      float[] cur_ripple_map;
      float[] prev_ripple_map;

      List<AUVisualEffect.EffectAutoGenerator> auto_generator = getAutoGenerator ();
      for (int i = 0; i < auto_generator.Count; ++i)
	{
	  // A generator fires on frames divisible by its interval, including frame 0; the interval
	  // must be above zero for the modulo. Its position goes straight to disturb, so it is read in
	  // the NDC space that the TouchType overload produces.
	  if (m_frame_index % (ulong) auto_generator [i].m_interval == 0)
	    {
	      disturb (auto_generator [i].m_pos, 1, 0, 1, null, 0, 0);
	    }
	}

      // Update water height field in simulation mode
      {
	if ((m_frame_index % 2) == 1)
	  {
	    cur_wave_height_map = m_wave_height_map2;
	    prev_wave_height_map = m_wave_height_map1;
	  }
	else
	  {
	    cur_wave_height_map = m_wave_height_map1;
	    prev_wave_height_map = m_wave_height_map2;
	  }
	// Runs before the step, so a fresh ripple propagates in this frame.
	addRipple ();	// Only happen based on a probability
	updateHeightField (cur_wave_height_map, prev_wave_height_map, m_height_field_width, m_height_field_height, m_ripple_gravity_term, m_wave_damp_frac);
	// Overwrites the grid field, so it must come before applyRipple, which adds onto it.
	applyWave (cur_wave_height_map);	// Apply waves on water surface
	// Update Caustics Effect
	for (int j = 0; j < m_num_of_ripples; ++j)
	  {
	    if (m_ripples [j].life <= 0)
	      {
		continue;
	      }
	    // Top level height map simulation
	    if (0 != (m_frame_index % 2))
	      {
		cur_ripple_map = m_ripples [j].ripple_height_map2;
		prev_ripple_map = m_ripples [j].ripple_height_map1;
	      }
	    else
	      {
		cur_ripple_map = m_ripples [j].ripple_height_map1;
		prev_ripple_map = m_ripples [j].ripple_height_map2;
	      }
	    updateHeightField (cur_ripple_map, prev_ripple_map, m_ripple_field_width, m_ripple_field_height, m_ripple_gravity_term, m_ripple_damp_frac);
	    // Decremented before applyRipple, so the ripple is applied with lives 63 down to 0.
	    m_ripples [j].life--;	// The life goes one

	    // Apply ripple effect in top level height map
	    applyRipple (cur_ripple_map, m_ripples [j].x, m_ripples [j].y, m_ripples [j].life);
	  }
      }
      // Apply wave refraction according to height field
      computeRefraction ();
      // Must run before SWAP, because it reads the previous frame from m_grid_height_field2.
      velocityModulate ();
      // Rotate font and back buffer
      SWAP (ref m_grid_height_field, ref m_grid_height_field2);
      // Reflect those outside vertices
      boundaryReflect ();
      computeCausticsTextureCoord (); //update underwater light
      // Update simulation frame counter
      m_frame_index++;
    }

    //WaterEffect cannot be drawn as other effects, because we need to modify some simulation parameters before rendering.
    public override void renderEffect (int texture_id, int texture2_id, Matrix4x4 mv_mat)
    {
    }

    public override void initParameters (Vector2 img_dim,
					 Vector2 ndc_bbox_ll, Vector2 ndc_bbox_ur,
					 Matrix4x4 projection_matrix,
					 float input_aspect_ratio, Texture2D init_img, float update_frame_rate)
    {
      // Not in use
    }

    /// <summary>
    /// Order matters. Grid sizes must exist before setupWaterSimulation reads them, its
    /// height-field ratios before InitQuadraticBSplineWeights, and m_num_of_caustics_img before
    /// createVertexBuffers.
    /// </summary>
    public override void initParameters (Vector2 img_dim,
					 float input_aspect_ratio, Texture2D init_img, float update_frame_rate = -1.0f)
    {
      initBaseSettings (img_dim, input_aspect_ratio, update_frame_rate);
      Vector2 ndc_bbox_ur = NDCBBoxUR;
      Vector2 ndc_bbox_ll = NDCBBoxLL;
      m_grid_interval = 0.04f;
      // NDC span divided into cells of 0.04, truncated; a span of 2 gives 50.
      m_grid_width      = (int) ((ndc_bbox_ur.x - ndc_bbox_ll.x) / m_grid_interval);
      m_grid_height     = (int) ((ndc_bbox_ur.y - ndc_bbox_ll.y) / m_grid_interval);
      m_grid_width_plus_2 = m_grid_width + 2;
      m_grid_dimension = m_grid_width_plus_2 * (m_grid_height+2);
      m_num_of_caustics_img = 16;
      // Initialize water effect related parameters
      setupWaterSimulation (init_img);
      InitQuadraticBSplineWeights();
      // Effect program
      initEffectProgram();
      // Construct world to view space matrix
      setupView();
      // Initialized mesh
      createVertexBuffers();
    }

    // input_pt is in the coordinate of screen pixels of the background images, without considering retina
    public override bool disturb (Vector2 input_pt, int num_of_touches, int motion_type, int dir_type, Color[] mask_data, int mask_width, int mask_height)
    {
      float   uLoc, vLoc, scale, ty_u, ty_v;
      float[] cur_height_field;
      int     pivots_x, pivots_y, pixel_x, pixel_y;
      Vector2 ndc_ll = NDCBBoxLL;
      Vector2 ndc_bbox_ur = NDCBBoxUR;

      bool  is_dragging = false;

      scale = Mathf.Min (1.0f, ndc_bbox_ur.x / ndc_bbox_ur.y) * m_height_field_width / (ndc_bbox_ur.x - ndc_ll.x);
      ty_v = Mathf.Min (1.0f, ndc_bbox_ur.y / ndc_bbox_ur.x) * m_height_field_height / (ndc_bbox_ur.y - ndc_ll.y);
      // Same parity rule as addRipple: the impulse lands in the buffer read as previous, so the
      // next step carries it.
      cur_height_field = (m_frame_index % 2 == 1) ? m_wave_height_map1 : m_wave_height_map2;
      pivots_x = (int)((input_pt.x - ndc_ll.x) * scale);
      pivots_y = (int)((input_pt.y - ndc_ll.y) * ty_v);
      // One scale serves both mask axes, the smaller one, so the mask keeps its aspect.
      ty_u = Mathf.Min (mask_width / (ndc_bbox_ur.x - ndc_ll.x), mask_height / (ndc_bbox_ur.y - ndc_ll.y));
      pixel_x = (int)((input_pt.x - ndc_ll.x) * ty_u);
      pixel_y = (int)((input_pt.y - ndc_ll.y) * ty_u);
      // With no mask, every point is accepted. Otherwise the alpha is read only after the bounds
      // check passes, and it must exceed 0.2.
      if (mask_data == null || (pixel_x >= 0 && pixel_x < mask_width && pixel_y >= 0 && pixel_y < mask_height) && mask_data[pixel_y * mask_width + pixel_x].a > 0.2f)
	{
	  // The sources are created in createVertexBuffers, which must have run first. A sound already
	  // playing is not restarted, so repeated touches do not retrigger it.
	  if ((motion_type == 0) && (!m_water_drip_audiosource.isPlaying))
	    {
	      m_water_drip_audiosource.Play ();
	    }
	  else if ((motion_type == 1) && (!m_water_drag_audiosource.isPlaying))
	    {
	      m_water_drag_audiosource.Play ();
	    }
	  // Returns true for any accepted point, whatever the motion type.
	  is_dragging = true;
	  float ripple_radius_square = m_ripple_radius * m_ripple_radius;
	  // Actually the highest ripple, the lowest the speed. because the force does not vary
	  float impulse = m_ripple_dropping_force * m_effect_input_intensity;
	  int height_field_width_plus_2 = m_height_field_width + 2;
	  for (vLoc = pivots_y - m_ripple_radius; vLoc <= pivots_y + m_ripple_radius; ++vLoc)
	    {
	      for (uLoc = pivots_x - m_ripple_radius; uLoc <= pivots_x + m_ripple_radius; ++uLoc)
		{
		  // Same interior and strict-radius test as addRipple.
		  if (uLoc >= 1 && uLoc < m_height_field_width + 1 && vLoc >= 1 && vLoc < m_height_field_height + 1 && ((uLoc - pivots_x) * (uLoc - pivots_x) + (vLoc - pivots_y) * (vLoc - pivots_y)) < ripple_radius_square)
		    {
		      cur_height_field [(int) (vLoc) * height_field_width_plus_2 + (int) uLoc] += impulse;
		    }
		}
	    }
	}
      return is_dragging;
    }

    public bool disturb (Vector2 input_pt, TouchType type, Color [] mask_data = null, int mask_width = 0, int mask_height = 0)
    {
      Vector2 ndc_boundary_ll = NDCBBoxLL;
      Vector2 ndc_boundary_ur = NDCBBoxUR;
      Vector2 img_dimension = imageDim;
  
      // Maps a pixel position to NDC inside the bounding box. Mathf.Lerp clamps its fraction to
      // [0, 1], so touches off the image land on its edge.
      Vector2 ndc_pos = new Vector2(Mathf.Lerp(ndc_boundary_ll.x, ndc_boundary_ur.x, input_pt.x / img_dimension.x),
	  		     Mathf.Lerp(ndc_boundary_ll.y, ndc_boundary_ur.y, input_pt.y / img_dimension.y));

      // The TouchType value becomes motion_type: 0 plays the drip sound, 1 the drag sound.
      return disturb(ndc_pos, 1, (int) type, 1, mask_data, mask_width, mask_height);
    }

    // Init shader program. The fragment shader handling refraction is modified, so each effect would have
    // only one program
    public virtual void initEffectProgram ()
    {
    }

    // Build the water mesh, its texture coordinates and the audio sources
    public virtual void createVertexBuffers ()
    {
      int     vertex_count, quad_count, cols, rows, num_images_single_row;
      float   s, t, caustics_width, caustics_height;

      caustics_width = aspectRatio < 1.0f ? aspectRatio : 1.0f;
      caustics_height = aspectRatio > 1.0f ? 1.0f / aspectRatio : 1.0f;
      num_images_single_row = (int) Mathf.Sqrt (m_num_of_caustics_img);
      Vector2 max_uv = maxUV;

      // Destroys the previous effect object so that re-initialising does not leave a second mesh.
      if (effectGameObject != null)
	{
	  Object.Destroy (effectGameObject);
	}
      effectGameObject = new GameObject ();
      effectGameObject.name = "WaterEffect";
      MeshFilter mesh_filter = effectGameObject.AddComponent<MeshFilter> ();
      MeshRenderer mesh_renderer = effectGameObject.AddComponent<MeshRenderer> ();
      effectMeshMaterial = new Material (effectMaterial);
      mesh_renderer.material = effectMeshMaterial;
      effectMesh = new Mesh ();
      mesh_filter.mesh = effectMesh;

      cols = m_grid_width;
      rows = m_grid_height;
      m_static_vertex_data = new Vector3 [cols * rows];
      m_dynamic_vertex_data = new Vector2 [cols * rows];
      m_caustics_vertex_data = new Vector2 [cols * rows];
      m_index_vertex_data = new int [6 * (cols - 1) * (rows - 1)];
      m_color_vertex_data = new Color [cols * rows];

      // Vertices laid out on a regular grid over the image
      vertex_count = 0;
      for (int v = 0; v < rows; ++v)
	{
	  for (int u = 0; u < cols; ++u)
	    {
	      // Needs at least two columns and two rows; fewer would divide by zero.
	      s = (float) u / (cols - 1);
	      t = (float) v / (rows - 1);
	      m_static_vertex_data [vertex_count] = new Vector3 (imageDim.x * s, imageDim.y * t, 0f);
	      Vector2 tex_coord = new Vector2 (max_uv.x * s, max_uv.y * t);
	      m_dynamic_vertex_data [vertex_count] = tex_coord;
	      // Matches tile 0 of the atlas as computed in computeCausticsTextureCoord.
	      m_caustics_vertex_data [vertex_count] = new Vector2 (caustics_width * tex_coord.x / num_images_single_row, caustics_height * tex_coord.y / num_images_single_row);
	      // Alpha starts at 0, so no caustic light shows until the first step.
	      m_color_vertex_data [vertex_count] = new Color (0f, 0f, 0f, 0f);
	      vertex_count++;
	    }
	}

      // Two triangles per grid cell
      quad_count = 0;
      for (int v = 0; v < rows - 1; ++v)
	{
	  for (int u = 0; u < cols - 1; ++u)
	    {
	      int corner = v * cols + u;
	      int first = 6 * quad_count;
	      // Two triangles per cell, both with the same winding. Example with 50 columns: cell 0
	      // gives 0, 51, 50 and 0, 1, 51.
	      m_index_vertex_data [first]     = corner;
	      m_index_vertex_data [first + 1] = corner + cols + 1;
	      m_index_vertex_data [first + 2] = corner + cols;
	      m_index_vertex_data [first + 3] = corner;
	      m_index_vertex_data [first + 4] = corner + 1;
	      m_index_vertex_data [first + 5] = corner + cols + 1;
	      quad_count++;
	    }
	}

      effectMesh.vertices = m_static_vertex_data;
      effectMesh.triangles = m_index_vertex_data;
      effectMesh.uv = m_dynamic_vertex_data;
      effectMesh.uv2 = m_caustics_vertex_data;
      effectMesh.colors = m_color_vertex_data;

      // Two separate sources let drip and drag play at the same time.
      m_water_drip_audiosource = effectGameObject.AddComponent<AudioSource> ();
      m_water_drip_audiosource.playOnAwake = false;
      m_water_drip_audiosource.clip = m_water_drip_audioclip;
      m_water_drag_audiosource = effectGameObject.AddComponent<AudioSource> ();
      m_water_drag_audiosource.playOnAwake = false;
      m_water_drag_audiosource.clip = m_water_drag_audioclip;
    }

    public override void saveSimulationToPNG ()
    {
    }
    #endregion
  }
};
