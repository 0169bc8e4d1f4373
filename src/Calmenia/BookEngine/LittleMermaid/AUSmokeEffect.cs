/*
 * Simulates two-dimensional smoke on a small bordered grid with a stable-fluids style solver, and
 * shows the result as per-vertex colors on a generated mesh. initParameters must run first: it
 * sizes a vertex grid from the bounding box, builds a fluid grid of 64 cells along its longer
 * side, optionally seeds density from a texture, and creates the mesh and its color array. Input
 * from either disturb overload, or from auto generators, stamps Gaussian density blobs into the
 * source map and joins consecutive points of a stroke with a Bresenham line. Each simulation step,
 * run by update zero or more times per call, advances velocity, then density, then resamples
 * density into the vertex colors and damps it. The paired maps are shared state: the "1" arrays
 * hold sources and scratch values, and the "2" arrays hold the current fields.
 */
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid{
public class AUSmokeEffect : AUVisualEffect{


    ///////////////////////////////////////////////////
    // Fluid simulation variables

    ulong           m_frame_index;
    /// <summary>
    /// Last accepted input point in bounding-box coordinates; together with m_last_motion_type it
    /// lets disturb join consecutive inputs with a line of stamps.
    /// </summary>
    Vector2         m_last_pt;
    int             m_last_motion_type;

    // Simulation variables

    private float[]	m_u_map1;
    /// <summary>
    /// Every map uses index j*(width+2)+i over a grid with one border cell on each side. The "1"
    /// maps carry input sources and scratch values (pressure, divergence), and the "2" maps carry
    /// the current velocity and density after each step.
    /// </summary>
    private float[]	m_u_map2;
    private float[]	m_v_map1;
    private float[]	m_v_map2;
    private float[]	m_dens_map1;
    private float[]	m_dens_map2;
    /// <summary>
    /// Holds the absolute curl of every interior cell; it is rebuilt at the start of each vorticity
    /// pass.
    /// </summary>
    private float[] m_curl_map;
   
    /// <summary>
    /// Fluid grid size in interior cells; the longer side is 64.
    /// </summary>
    private int 	m_fluid_field_width;
    private int 	m_fluid_field_height;
    /// <summary>
    /// Mesh size in vertices, one per m_grid_interval of bounding-box span; the smoke image copies
    /// this size, so drawDens writes exactly one color per vertex.
    /// </summary>
    private int		m_grid_width;
    private int		m_grid_height;
    private float   m_grid_interval;
    private int     m_smoke_img_width;
    private int     m_smoke_img_height;
    /// <summary>
    /// Fraction of density removed per step after drawing; with clouds off it is 1/300, so each
    /// step keeps 299/300.
    /// </summary>
    private float	m_smoke_damp_frac;
    private int     m_smoke_radius;
    private float	m_init_smoke_density;
    private float	m_velocity_scale;
    private int		m_direction_type;
    private float	m_fluid_viscousity;
    private float	m_fluid_time_step;
    private float	m_fluid_diffuse_rate;
    private float	m_cloud_mot_u;
    private float	m_cloud_mot_v;
    private bool	m_cloud_enable;
    /// <summary>
    /// Upper clamp applied to every density cell after each density step.
    /// </summary>
    private float   m_dens_threshold;

    // Effect Variables
    private float           m_effect_intensity;
    private float           m_effect_light_intensity;
    /// <summary>
    /// Scales the density stamped by each input; the stamp peak is this times m_init_smoke_density
    /// times the kernel's center weight.
    /// </summary>
    private float           m_effect_input_intensity;

    /// <summary>
    /// Normalized (2r+1)x(2r+1) Gaussian kernel stamped around each input cell.
    /// </summary>
    private float[]         m_gaussian_weight;
    private Vector3[]       m_static_vertex_data;   
    private Vector2[]       m_dynamic_vertex_data;   
    private int[]           m_index_vertex_data;
    /// <summary>
    /// Per-vertex colors; drawDens refills this array each step and update pushes it to the mesh.
    /// </summary>
    private Color[]         m_color_vertex_data;

	bool		m_pause_simulation;
    /// <summary>
    /// Sign applied to vertical buoyancy in velStep.
    /// </summary>
    int         m_flip_y_direction;
    float       m_height_to_img_ratio_x;
    float       m_height_to_img_ratio_y;
    /// <summary>
    /// Row stride of every map: interior width plus the two border columns.
    /// </summary>
    int         m_fluid_width_plus_2;
    /// <summary>
    /// Cell count of every map, border included; a 64x42 interior gives 66*44 = 2904.
    /// </summary>
    int         m_fluid_dimension;


    public AUSmokeEffect()
    {
    }    
    
    /// <summary>
    /// Stores the three intensity factors; the arrays stay null until initParameters builds the
    /// simulation and the mesh.
    /// </summary>
    public AUSmokeEffect( float intensity, float light_intensity, float input_intensity)
    {
        m_effect_intensity      = intensity;
        m_effect_light_intensity    = light_intensity;
        m_effect_input_intensity    = input_intensity;

        m_gaussian_weight   = null;
        m_curl_map          = null;

        m_u_map1            = null;
        m_u_map2            = null;
        m_v_map1            = null;
        m_v_map2            = null;
        m_dens_map1         = null;
        m_dens_map2         = null;

        m_static_vertex_data = null;
        m_dynamic_vertex_data = null;
        m_index_vertex_data = null;
        m_color_vertex_data = null;
        m_frame_index = 0;
    }


	///////////////////////////////////////////
    // quick seq to maps given base coords and offset

	int IX( int i, int j, int w)
	{
		// Maps cell (i, j) to an array index for a row stride of w+2; i=1, j=1, w=64 gives 67, the
		// first interior cell.
		return i + ( w + 2) * j;
	}
   

    /// <summary>
    /// Runs the base teardown first, then drops every simulation and mesh array, so initParameters
    /// must run again before update or disturb.
    /// </summary>
    public override void tearDown()
    {
        base.tearDown();

        m_gaussian_weight   = null;
        m_curl_map          = null;

        m_u_map1            = null;
        m_u_map2            = null;
        m_v_map1            = null;
        m_v_map2            = null;
        m_dens_map1         = null;
        m_dens_map2         = null;

        m_static_vertex_data = null;
        m_dynamic_vertex_data = null;
        m_index_vertex_data = null;
        m_color_vertex_data = null;
    }
    
    public virtual void tearDownOpenGL()
    {
    }

	///////////////////////////////////////////////////////
	// DEFINE CLASS METHODS

    public bool pauseSimulation
    {
    	// While true, update returns at once: no steps run and the mesh colors are not pushed.
    	get { return m_pause_simulation; }
    	set { m_pause_simulation = value; }
    }

    /// <summary>
    /// Exchanges two array references held in ref variables. When callers pass their own
    /// parameters, only their local references change, so a step's result lands in whichever array
    /// the local name points to after its swaps.
    /// </summary>
    private void SWAP( ref float[] x0, ref float[] x)
    {
        float[] t = x0;
        x0 = x;
        x = t;
    }

	/// <summary>
	/// Seeds density from a texture's red channel; a null texture leaves the map unchanged.
	/// </summary>
	void initDensMapWithImage( float[] dens_map, Texture2D img)
	{
		if( img == null)return;
		int img_w = img.width, img_h = img.height;
		// A 128x64 texture on a 64x42 grid gives u_frac = 0.5 and v_frac = 0.5*42/64 ≈ 0.328, so
		// pixel (100, 50) lands in cell x = 51, y = 17.
		float u_frac = Mathf.Min( 1.0f, (float)img_w/img_h) * m_fluid_field_width/ (float)img_w;
		float v_frac = Mathf.Min( 1.0f, (float)img_h/img_w) * m_fluid_field_height/ (float)img_h;
		
		int x, y;
		// GetPixels returns rows from the bottom, so j*img_w+i reads pixel (i, j). Target cells
		// are clamped to at most width-1 and height-1, so several pixels can share a cell and the
		// last write wins.
		Color[] color_data = img.GetPixels();
		for( var j = 0; j < img_h; j++)
		{
			for( var i = 0; i < img_w; i++)
			{
				x = Mathf.Min( m_fluid_field_width-1, (int)(i*u_frac + 1));
                y = Mathf.Min( m_fluid_field_height-1, (int)(j*v_frac+1));
                // Red 0.25 gives sqrt 0.5, so the cell gets 0.5 times m_init_smoke_density, which
                // is 2.5 with clouds off.
                dens_map[m_fluid_width_plus_2*y + x] = m_init_smoke_density*Mathf.Sqrt( color_data[j*img_w+i].r);
			}
		}
	}

    /// <summary>
    /// Sizes the fluid grid from the base aspectRatio property. Above 1 the width is 64 and the
    /// height is 64/aspect truncated (1.5 gives 42); otherwise the height is 64 and the width is
    /// aspect*64. m_grid_width and m_grid_height must be set first, because the smoke image size
    /// copies them.
    /// </summary>
    void setupSmokeSimulation( float aspect_ratio, Texture2D init_img)
    {
        if( aspectRatio > 1.0f)
        {
            m_fluid_field_width = 64;
            m_fluid_field_height = (int)(m_fluid_field_width / aspectRatio);
        }
        else {
            m_fluid_field_height = 64;
            m_fluid_field_width = (int)( aspectRatio * m_fluid_field_height);
        }
        m_smoke_img_width = m_grid_width;
        m_smoke_img_height = m_grid_height;		

        m_fluid_width_plus_2 = m_fluid_field_width+2;
        m_fluid_dimension = m_fluid_width_plus_2 * (m_fluid_field_height+2);

    	// Clouds are off, so each ternary below takes its second branch: damping 1/300, radius 2,
    	// density 5, viscosity 0, time step 0.4.
    	m_cloud_enable = false;
    	m_smoke_damp_frac = (m_cloud_enable) ? 0.0f : 1.0f/300.0f;
        m_smoke_radius = (m_cloud_enable) ? 3 : 2;
    	m_init_smoke_density = ( m_cloud_enable) ? 10.0f : 5.0f;
        m_dens_threshold = 400.0f;
    	m_velocity_scale = 1.0f;
    	m_fluid_viscousity = ( m_cloud_enable) ? 20.0f : 0.0f;
    	m_fluid_time_step = ( m_cloud_enable) ? 0.05f : 0.4f;
    	m_fluid_diffuse_rate = 0.00001f;
    	m_cloud_mot_u = 0.0f;
    	m_cloud_mot_v = 1.0f;

        m_flip_y_direction = 1;
    	m_direction_type = 1;
        
        m_u_map1      = null;
        m_u_map2      = null;
        m_v_map1      = null;
        m_v_map2      = null;
        m_dens_map1   = null;
        m_dens_map2   = null;
        m_curl_map	= null;

        m_u_map1 = new float[m_fluid_dimension];
        m_u_map2 = new float[m_fluid_dimension];
        m_v_map1 = new float[m_fluid_dimension];
        m_v_map2 = new float[m_fluid_dimension];
        m_dens_map1 = new float[m_fluid_dimension];
        m_dens_map2 = new float[m_fluid_dimension];
        m_curl_map = new float[m_fluid_dimension];
        
        for( var i = 0; i < m_fluid_dimension; i++)
        {
                m_u_map1[i] = m_u_map2[i] =	m_v_map1[i] = m_v_map2[i] = m_dens_map1[i]	=	m_dens_map2[i]	=	m_curl_map[i] = 0.0f;
        }
			// Seeding goes into map 1, the source map, so the first densStep adds it to the
			// current map scaled by the time step.
			initDensMapWithImage(m_dens_map1, init_img);

        // For radius 2 the sigma on both axes is 5/6, for a 5x5 kernel.
        m_gaussian_weight = computeGaussianWeight( m_smoke_radius, ( 2.0f * m_smoke_radius + 1.0f)/6.0f, ( 2.0f * m_smoke_radius + 1.0f)/6.0f );
    }

    /// <summary>
    /// Integer line walk from (x0,y0) to (x1,y1) that stamps every visited cell, endpoints
    /// included, so fast input leaves a continuous trail instead of separate blobs. Doubling the
    /// deltas keeps the error term an integer.
    /// </summary>
    void lineBresenham( int x0, int y0, int x1, int y1, int smoke_radius, float dir_x, float dir_y, float velocity_scale, 
        float init_smoke_density, int fluid_field_width, int fluid_field_height, int motion_type,
        float[] dens_map, float[] u_map, float[] v_map, float[] gaussian_weight, float effect_input_intensity)
    {
     	int 	dy = y1 - y0;
        int    	dx = x1 - x0;
        int 	stepx, stepy;
     
        if (dy < 0) { dy = -dy;  stepy = -1; } else { stepy = 1; }
        if (dx < 0) { dx = -dx;  stepx = -1; } else { stepx = 1; }
        dy <<= 1;        // dy is now 2*dy
        dx <<= 1;        // dx is now 2*dx
     
        initPoint( x0, y0, smoke_radius, dir_x, dir_y, velocity_scale, init_smoke_density, fluid_field_width, fluid_field_height, motion_type,
        		dens_map, u_map, v_map, gaussian_weight, effect_input_intensity);
        // Trace for (1,1) to (5,3): dx=8, dy=4, fraction starts at 0, and the stamps fall on
        // (1,1), (2,2), (3,2), (4,3), (5,3). The longer axis moves every step and the other moves
        // whenever fraction has reached zero.
        if (dx > dy) {
            int fraction = dy - (dx >> 1);  // same as 2*dy - dx
            while (x0 != x1) {
                if (fraction >= 0) {
                    y0 += stepy;
                    fraction -= dx;
                }
                x0 += stepx;
                fraction += dy;
                initPoint( x0, y0, smoke_radius, dir_x, dir_y, velocity_scale, init_smoke_density, fluid_field_width, fluid_field_height, motion_type,
                		dens_map, u_map, v_map, gaussian_weight, effect_input_intensity);
            }
        } else {
            // The same walk with the axes exchanged, used when the line is steeper than 45 degrees
            // or exactly diagonal.
            int fraction = dx - (dy >> 1);
            while (y0 != y1) {
                if (fraction >= 0) {
                    x0 += stepx;
                    fraction -= dy;
                }
                y0 += stepy;
                fraction += dx;
                initPoint( x0, y0, smoke_radius, dir_x, dir_y, velocity_scale, init_smoke_density, fluid_field_width, fluid_field_height, motion_type,
                		dens_map, u_map, v_map, gaussian_weight, effect_input_intensity);
            }
        }  
    }

    /// <summary>
    /// Stamps the Gaussian kernel around a cell into the density map. Only interior cells (1..w,
    /// 1..h) are written, and each keeps the larger of its old value and the stamp, so overlapping
    /// stamps along a line do not add up.
    /// </summary>
    void initPoint( int center_x, int center_y, int smoke_radius, float dir_x, float dir_y, float velocity_scale, 
        float init_smoke_density, int fluid_field_width, int fluid_field_height, int motion_type,
        float[] dens_map, float[] u_map, float[] v_map, float[] gaussian_weight, float effect_input_intensity)
    {
        float s, weight;
        float init_s = effect_input_intensity * init_smoke_density; 
        var diameter = 2*smoke_radius+1;
        for( var j = center_y-smoke_radius; j < center_y+smoke_radius; j++)
        {
            for( var i = center_x-smoke_radius; i < center_x+smoke_radius; i++)
            {
                if( i < 1 || i >= fluid_field_width+1 || j < 1 || j >= fluid_field_height+1)continue;
                var index = j*m_fluid_width_plus_2+i;
                // The kernel row is the y offset and the column is the x offset from the square's
                // corner; the center cell maps to entry diameter*r + r, which is 12 for radius 2.
                weight = gaussian_weight[diameter*(j-(center_y-smoke_radius))+(i-(center_x-smoke_radius))];
                s = init_s * weight; 
                dens_map[index] = Mathf.Max( dens_map[index], s);
            }
        }
    }


    ///////////////////////////////////////////////////////////////////
    // Core Simulation Engine

    private void drawDens( int w, int h, float[] dens_map, int img_w, int img_h, Color[] img_data, float damp_frac)
    {
    	// Resamples the density grid into the img_w x img_h color array by bilinear interpolation,
    	// then damps the whole map. Damping comes after drawing, so each step shows the density
    	// before its own decay.
    	int		i0, i1, j0, j1;
    	// Each sample sits at the center of its share of the grid: with w=64 and img_w=128 the
    	// step is 0.5 and the first sample is at 0.25, between cells 0 and 1.
    	float	img_i_frac = (float)w/(float)img_w, img_j_frac = (float)h/(float)img_h;		
		float	img_i_ratio, img_j_ratio, i_ratio, j_ratio, dens_val, c_val;
        float   berth_scale = 1.8f;
        int     pixel_index = 0;

		for( float img_j = 0.5f*img_j_frac, img_index=0; img_index < img_h; img_j += img_j_frac, img_index++)
		{			
			j0 = (int)img_j;			
			j1 = j0+1;

			j_ratio = img_j - j0;
			img_j_ratio = 1.0f - j_ratio;

			for( float img_i = 0.5f*img_i_frac, img_i_index = 0; img_i_index < img_w; img_i += img_i_frac, img_i_index++)
			{
				i0 = (int)img_i;
				i1 = i0+1;

				i_ratio = img_i - i0;
				img_i_ratio = 1.0f - i_ratio;

                int index = j0*m_fluid_width_plus_2+i0;
				// Bilinear blend of the four cells around the sample; index+stride is the next row
				// and index+1 the next column.
				dens_val = img_i_ratio * (img_j_ratio * dens_map[ index] + j_ratio * dens_map[ index+m_fluid_width_plus_2])
						+ i_ratio * (img_j_ratio * dens_map[ index+1] + j_ratio * dens_map[ index+m_fluid_width_plus_2+1]);
				
				// Mathf.SmoothStep eases from 0 to 0.9 with t = density/1.8 clamped to 0..1, so
				// density 0.9 gives 0.45 and any density from 1.8 up gives 0.9.
				c_val = Mathf.SmoothStep( 0.0f, 0.9f, dens_val/berth_scale);
				
				// Gray level is c_val and alpha is 1 - c_val; pixel_index runs in row-major order,
				// which matches the mesh vertex order.
				img_data[pixel_index++] = new Color( c_val, c_val, c_val, 1.0f-c_val);
			}
		}

				
		for( var index = 0; index < m_fluid_dimension; index++)
        {
                // Same as multiplying by (1 - damp_frac); border cells are damped too.
                dens_map[index] = dens_map[index] - dens_map[index]*damp_frac;
        }
	}


    ////////////////////////////////////////////////////
	// Velocity field markers for each step
	// dir_type selects vertical (1) or horizontal (2) buoyancy, its sign giving the direction, or no buoyancy (0)

	void velStep (	int w, int h, float[] cur_u, float[] cur_v, float[] prev_u, float[] prev_v, 
					float[] curl_map, float[] cur_dens_map, float visc, float dt, int dir_type)
	{		
		// Array roles through the step: prev sources go into cur, forces are written into prev and
		// added again, diffusion and the first projection run with the arrays swapped, and
		// advection writes back into the original cur arrays before the final projection. The
		// result ends in the arrays passed as cur_u/cur_v, and prev_u/prev_v are left holding the
		// last pressure and divergence.
		addSource ( cur_u, prev_u, dt); 
		addSource ( cur_v, prev_v, dt);

        // Vorticity forces overwrite prev_u/prev_v on cells 2..w-1 by 2..h-1, and the next
        // addSource adds them to the velocity.
        vorticityConfinement( w, h, cur_u, cur_v, prev_u, prev_v, curl_map);

		addSource ( cur_u, prev_u, dt); 
		addSource ( cur_v, prev_v, dt);

        // Random.Range(0, 10) yields 0..9, so half the time the requested type is kept. Otherwise
        // it becomes a random +1, -1, +2 or -2.
        dir_type = ( UnityEngine.Random.Range(0, 10) < 5) ? dir_type : (2*UnityEngine.Random.Range(0, 2)-1) * (UnityEngine.Random.Range(0, 2)+1);
      
        var	abs_dir_type = Mathf.Abs( dir_type);
        

        // Any other value, such as 0, skips buoyancy.
        if( abs_dir_type == 1)
        {
            buoyancy( w, h, cur_dens_map, prev_v, m_flip_y_direction*dir_type);
            addSource ( cur_v, prev_v, dt);
        }
        else if( abs_dir_type == 2)
        {
    		buoyancy( w, h, cur_dens_map, prev_u, dir_type);
    		addSource ( cur_u, prev_u, dt);
        }
		
		// Viscosity 0, as set when clouds are off, makes diffuse a plain copy of prev into cur
		// plus boundary filling.
		SWAP ( ref prev_u, ref cur_u);
		diffuse ( w, h, 1, cur_u, prev_u, visc, dt);
		
		SWAP ( ref prev_v, ref cur_v);
		diffuse ( w, h, 2, cur_v, prev_v, visc, dt);
		
		// This projection uses prev_u and prev_v, already consumed by diffuse, as pressure and
		// divergence scratch.
		project ( w, h, cur_u, cur_v, prev_u, prev_v);
		
		SWAP ( ref prev_u, ref cur_u );
		SWAP ( ref prev_v, ref cur_v );
        		
		// Both components are traced back through the projected field held in prev_u/prev_v, so
		// v's advection does not see an already updated u.
		advect ( w, h, 1, cur_u, prev_u, prev_u, prev_v, dt );
		advect ( w, h, 2, cur_v, prev_v, prev_u, prev_v, dt );
	
		project ( w, h, cur_u, cur_v, prev_u, prev_v );
	}

    /// <summary>
    /// Runs two passes. The first stores |curl| for each interior cell. The second takes the
    /// central-difference gradient of that map, normalizes it, and writes into Fvc_x/Fvc_y a force
    /// perpendicular to it, scaled by the curl. The second pass stays one cell inside the interior
    /// because the gradient reads neighbors on both sides.
    /// </summary>
    void vorticityConfinement( int w, int h, float[] u_map, float[] v_map, float[] Fvc_x, float[] Fvc_y, float[] curl_map)
    {
        var   index = 0;
        float   c_val;
        Vector2 n;
        var   row = m_fluid_width_plus_2;
        for( var j = 1; j <= h; j++)
        {
            index = row + 1;
            for( var i = 1; i <= w; i++)
            {
                // compute curl
                curl_map[ index] = Mathf.Abs( curl( index, u_map, v_map));
                index++;
            }
            row += m_fluid_width_plus_2;
        }

        row = 2*m_fluid_width_plus_2;

        for( var j = 2; j < h; j++)
        {
            index = row + 2;
            for( var i = 2; i < w; i++)
            {
                            // compute gradient
                n = new Vector2( curl_map[ index+1] - curl_map[ index-1], curl_map[ index+m_fluid_width_plus_2] - curl_map[ index-m_fluid_width_plus_2]);
                // Unity's Normalize yields a zero vector when the gradient is too small, so flat
                // curl regions get no force.
                n.Normalize();

                // compute Fvc = <y Wz, -x Wz>
                c_val = curl( index, u_map, v_map);
                
                // Calling curl again draws a fresh random sign, independent of the one behind
                // curl_map.
                Fvc_x[ index] = n.y * -c_val;
                Fvc_y[ index] = n.x * c_val;

                index++;
            }
            row += m_fluid_width_plus_2;
        }
    
    } 

    /// <summary>
    /// Central differences of u across rows and of v across columns, halved. The result is
    /// multiplied by a random +1 or -1 drawn on every call, since Random.Range(0, 2) yields 0 or 1.
    /// index must be at least one row and one column away from the array edges.
    /// </summary>
    float curl( int index, float[] u_map, float[] v_map)
    {
        float du, dv;

        du = u_map[index+m_fluid_width_plus_2] - u_map[index-m_fluid_width_plus_2];
        dv = v_map[index+1] - v_map[index-1];

        return (2*UnityEngine.Random.Range(0, 2)-1) * (du - dv) * 0.5f;
    }

	/// <summary>
	/// Writes into Fbuoy, for each interior cell, a small term against density plus a larger term
	/// proportional to the cell's excess over the mean interior density; the sign of dir_type flips
	/// both. With factor 1, density 2 and mean 1 the force is -0.000625*2 + 0.025*1 = 0.02375, and
	/// cells below the mean get the opposite sign.
	/// </summary>
	void buoyancy( int w, int h, float[] dens_map, float[] Fbuoy, int dir_type)
	{
		float	avg_dens = 0.0f, k = 0.000625f, s = 0.025f;
		int		factor = (dir_type>0) ? 1 : -1;
		var		row = m_fluid_width_plus_2;
		var		index = 0;

		for(var j=1; j<=h; j++ )
		{
			index = row+1;
			for( var i=1; i<=w; i++ )
			{
				avg_dens += dens_map[index];
				index++;
			}
			
			row += m_fluid_width_plus_2;
		}
		// The mean divides by the field dimensions, which equal w and h as runSimulation calls it.
		avg_dens /= m_fluid_field_width*m_fluid_field_height;
		
		
		var fbuoy_x = -factor * k;
		var fbuoy_y = factor * s;

		row = m_fluid_width_plus_2;

		for(var j=1; j<=h; j++ )
		{
			index = row+1;
			for( var i=1; i<=w; i++ )
			{
				Fbuoy[index] = fbuoy_x * dens_map[index] + fbuoy_y * (dens_map[index] - avg_dens);
				index++;
			}
			row += m_fluid_width_plus_2;
		}
	}


	// end of velocity field markers

	void project (int w, int h, float[] cur_u, float[] cur_v, float[] p, float[] div ) 
	{
		// Makes the velocity divergence-free: it computes divergence, solves for pressure with 10
		// Gauss-Seidel sweeps, then subtracts the pressure gradient. With w=64 and h=42 the cell
		// size is 1/64, so div_factor is -1/128 and grad_factor is 32.
		float	h_val = 1.0f/Mathf.Max(w,h);
		int		index = 0;
		int		row;
		float	div_factor = -0.5f * h_val;


		row = m_fluid_width_plus_2;
		for(var j=1; j<=h; j++ )
		{
			index = row+1;
			for( var i=1; i<=w; i++ )
			{
				div[index]  = div_factor * (cur_u[index+1] - cur_u[index-1] + cur_v[index+m_fluid_width_plus_2] - cur_v[index-m_fluid_width_plus_2]);
				p[index]    = 0.0f;
				index++;
			}
			row += m_fluid_width_plus_2;
		}
		// Type 0 copies edge values into the border, so the solver's neighbor reads at the edges
		// see the adjacent interior value.
		set_bnd ( w, h, 0, div );
		set_bnd ( w, h, 0, p );

		for(var iter=0; iter<10; iter++)
		{
			row = m_fluid_width_plus_2;

			for(var j=1; j<=h; j++ )
			{
				index = row+1;

				for( var i=1; i<=w; i++ )
				{
					// The update is in place, so the cells to the left and below already hold this
					// sweep's values.
					p[index] = (div[index]+p[index-1]+p[index+1]+
	                               p[index-m_fluid_width_plus_2]+p[index+m_fluid_width_plus_2])/4.0f;

                    index++;
				}
				row += m_fluid_width_plus_2;
			}	

			set_bnd ( w, h, 0, p );
		}

		// subtract gradient field
		var grad_factor = 0.5f/h_val;

		row = m_fluid_width_plus_2;
		for(var j=1; j<=h; j++ )
		{
			index = row+1;
			for( var i=1; i<=w; i++ )
			{
                cur_u[index] -= grad_factor*(p[index+1]-p[index-1]);
                cur_v[index] -= grad_factor*(p[index+m_fluid_width_plus_2]-p[index-m_fluid_width_plus_2]);
				index++;
			}
			row += m_fluid_width_plus_2;
		}

		// Types 1 and 2 negate the normal component at the walls: u flips at the left and right
		// borders, and v at the bottom and top.
		set_bnd ( w, h, 1, cur_u );
		set_bnd ( w, h, 2, cur_v );
	} 


	/// <summary>
	/// Adds the source map, diffuses, then advects through the velocity field; the two swaps leave
	/// the final density in the array passed as cur_dens_map. After clamping, the source map is
	/// cleared so each input stamp is added once.
	/// </summary>
	void densStep ( int w, int h, float[] cur_dens_map, float[] prev_dens_map, float[] u, float[] v, float diff, 
                    float dt, float cloud_u, float cloud_v, bool cloud_enable, float dens_threshold)
	{
		// A stamp of 5 in the source map adds 5*0.4 = 2 to the current density at the default time
		// step.
		addSource (cur_dens_map, prev_dens_map, dt );
		SWAP ( ref prev_dens_map, ref cur_dens_map );
		diffuse ( w, h, 0, cur_dens_map, prev_dens_map, diff, dt );
		SWAP ( ref prev_dens_map, ref cur_dens_map );
		advect ( w, h, 0, cur_dens_map, prev_dens_map, u, v, dt );
	 	
        if( cloud_enable)
        {
            cloudAdvect( w, h, 0, cur_dens_map, prev_dens_map, cloud_u, cloud_v, dt);
        }


        for( var i = 0; i < m_fluid_dimension; i++)
        {
                // Caps every cell, border included, at dens_threshold (400 as set up).
                cur_dens_map[i] = ( cur_dens_map[i] > dens_threshold) ? dens_threshold : cur_dens_map[i];
                prev_dens_map[i] = 0.0f;
        }

	}

    /// <summary>
    /// Overwrites each interior cell with prev's value sampled dt cells lower in j, shifting
    /// content toward higher j; it is reached only when clouds are enabled. Clamping the sample to
    /// 0.5..h+0.5 keeps the bilinear reads inside the bordered grid.
    /// </summary>
    void cloudAdvect( int w, int h, int boundary_type, float[] cur_dens_map, float[] prev_dens_map, float cloud_u, float cloud_v, float dt)
    {
        int	    i0, i1, j0, j1;
        float   k2 = dt;
        float	x, y, s0, t0, s1, t1;

        var   row = m_fluid_width_plus_2;
        var   index = 0;
        for( var j = 1; j <= h; j++)
        {
            index = row+1;
            for( var i = 1; i <= w; i++)
            {  
                x = i; 
                y = j - k2;
                    
                if (x < 0.5f) x = 0.5f; else if (x > w + 0.5f) x = w + 0.5f; 
                if (y < 0.5f) y = 0.5f; else if (y > h + 0.5f) y = h + 0.5f; 

                i0 = (int)x;
                i1 = i0 + 1;
                j0 = (int)y;
                j1 = j0 + 1;
                    
                s1 = x-i0;
                s0 = 1.0f-s1; 
                t1 = y-j0;
                t0 = 1.0f-t1;
                
                var r_index = j0*m_fluid_width_plus_2+i0;
                cur_dens_map[index] =
                    s0*( t0*prev_dens_map[ r_index] + t1*prev_dens_map[ r_index+m_fluid_width_plus_2]) + 
                        s1*( t0*prev_dens_map[ r_index+1] + t1*prev_dens_map[ r_index+m_fluid_width_plus_2+1]);

                index++;
            }
            row += m_fluid_width_plus_2;
        }

    }

	/// <summary>
	/// Semi-Lagrangian transport: each interior cell traces back along its velocity and takes the
	/// bilinearly interpolated value from prev. Velocity is in grid-fraction units, so the trace
	/// covers dt*w*u cells; dt 0.4, w 64 and u 0.05 move back 1.28 cells.
	/// </summary>
	void advect ( int w, int h, int boundary_type, float[] cur_dens_map, float[] prev_dens_map, float[] u, float[] v, float dt)
	{
		int	    i0, i1, j0, j1;
		float	dt_x = dt*w, dt_y = dt*h;
		float	x, y, s0, t0, s1, t1;

		var   row = m_fluid_width_plus_2;
		var   index = 0;
		for( var j = 1; j <= h; j++)
		{
			index = row+1;
			for( var i = 1; i <= w; i++)
			{  
                x = i - dt_x*u[index]; 
                y = j - dt_y*v[index]; 
                    
                // Clamping to 0.5..w+0.5 keeps i0 between 0 and w, so i0+1 never goes past the
                // border column; rows work the same way.
                if (x < 0.5f) x = 0.5f; else if (x > w + 0.5f) x = w + 0.5f; 
                if (y < 0.5f) y = 0.5f; else if (y > h + 0.5f) y = h + 0.5f; 
                    
                i0 = (int)x;
                i1 = i0 + 1;
                j0 = (int)y;
                j1 = j0 + 1;
                    
                s1 = x-i0;
                s0 = 1.0f-s1; 
                t1 = y-j0;
                t0 = 1.0f-t1;

                var r_index = j0*m_fluid_width_plus_2+i0;
                cur_dens_map[index] =
                    s0*( t0*prev_dens_map[ r_index] + t1*prev_dens_map[ r_index+m_fluid_width_plus_2]) + 
                        s1*( t0*prev_dens_map[ r_index+1] + t1*prev_dens_map[ r_index+m_fluid_width_plus_2+1]);

                index++;
            }
            row += m_fluid_width_plus_2;
        }

        set_bnd ( w, h, boundary_type, cur_dens_map);

    }

	/// <summary>
	/// Implicit diffusion solved by 10 Gauss-Seidel sweeps: each cell becomes its prev value plus a
	/// times its four neighbors, divided by 1+4a. dt 0.4, rate 0.00001 and a 64x42 grid give a ≈
	/// 0.0108 and denom ≈ 0.959; with a = 0 the loop just copies prev into cur.
	/// </summary>
	void diffuse ( int w, int h, int boundary_type, float[] cur_map, float[] prev_map, float diff, float dt)
	{
		var 	index = 0;
		var 	row = 0;
		float 	a = dt*diff*w*h;
		float	denom = 1.0f/(1.0f+4.0f*a);


		for( var iter=0; iter < 10; iter++ )
		{
			row = m_fluid_width_plus_2;
			for(var j=1; j<=h; j++ )
			{
				index = row+1;
				for( var i=1; i<=w; i++ )
				{
    					cur_map[index] = (prev_map[index] + a*(cur_map[index-1]+cur_map[index+1]+cur_map[index-m_fluid_width_plus_2]+cur_map[index+m_fluid_width_plus_2]))*denom;
                		index++;
                }
            	row += m_fluid_width_plus_2;
			}

			set_bnd ( w, h, boundary_type, cur_map);					
		}
	}

	/// <summary>
	/// Adds dt times source to every cell, border included; both arrays need m_fluid_dimension
	/// entries.
	/// </summary>
	void addSource( float[] map, float[] source, float dt)
	{
		for( var index = 0; index < m_fluid_dimension; index++)
        {
                map [index] += dt*source [index];
        }
	}



	/// <summary>
	/// Fills the one-cell border from the adjacent interior. Columns 0 and w+1 copy their neighbor,
	/// negated for type 1. Rows 0 and h+1 do the same, negated for type 2. Each corner takes the
	/// mean of its two neighboring border cells. It must run after the interior is written, since
	/// the sides read it.
	/// </summary>
	void set_bnd ( int w, int h,  int boundary_type, float[] map) 
	{
		int i, j, l1 = m_fluid_width_plus_2;

		for ( j=1 ; j<=h ; j++ ) 
		{
			map[l1+0]  = (boundary_type == 1) ?  -map[l1+1] :  map[l1+1];
			map[l1+w+1] = (boundary_type == 1) ? -map[l1+w] : map[l1+w];
			l1 += m_fluid_width_plus_2;

		}

		// l2 starts the last interior row h, and l3 starts the top border row h+1.
		int l2 = h*m_fluid_width_plus_2;
		int l3 = l2 + m_fluid_width_plus_2; 
        int	idiff; 

		for ( i=1; i<=w ; i++) 
		{
            idiff = m_fluid_width_plus_2+i;
			map[i] = (boundary_type == 2) ? -map[idiff] : map[idiff];
			map[l3+i] = (boundary_type == 2) ? -map[l2+i] : map[l2+i];
		}

		map[0] 		= 0.5f*(map[1] + map[m_fluid_width_plus_2]);
		map[l3] 	= 0.5f*(map[l3+1] + map[l2]);
		map[w+1] 	= 0.5f*(map[w] + map[m_fluid_width_plus_2+w+1]);
		map[l3+w+1] = 0.5f*(map[l3+w] + map[l2+w+1]);
	}

	/// <summary>
	/// Builds a (2r+1) by (2r+1) kernel of exp(-(x*x/(2*sx*sx) + y*y/(2*sy*sy))) with rows indexed
	/// by y offset, then divides by the sum so the entries add up to 1; radius 2 gives 25 entries.
	/// </summary>
	float[] computeGaussianWeight( int radius, float sigma_x, float sigma_y)
	{
		float 		weight;
		int 		total_entries = (2*radius + 1)*(2*radius+1);
		float[]		gaussian = new float[ total_entries];
		float	 	sum = 0.0f;
		for( var i = -radius; i <= radius; i++)
		{
			float y_val = i;
			
			for( var j = -radius; j <= radius; j++)
			{
				float x_val = j;

				weight = Mathf.Exp( -(x_val*x_val/(2.0f*sigma_x*sigma_x) + y_val*y_val/(2.0f*sigma_y*sigma_y)));
				gaussian[ (i+radius)*(2*radius+1)+j+radius] = weight;
                sum += weight;
			}
		}

        for( var i = 0; i < total_entries; i++)
        {
            gaussian[i] /= sum;
        }

		return gaussian;
	}


    void updateSimulationData()
    {
    }


	/// <summary>
	/// The pause check returns before anything else, including the color upload. The every-time
	/// policy runs exactly one step. The frame-rate policy accumulates time, runs floor(time*rate)
	/// steps and keeps the remainder: at 30 fps an accumulated 0.05 s runs one step and leaves
	/// about 0.0167 s. Any other policy runs no steps.
	/// </summary>
	public override void update( float elapsed_time_secs)
	{
        int num_of_frames = 0;

        // if pausing just return
        if( m_pause_simulation)return; 

    
        // compute whether to update
        switch( frameUpdatePolicy)
        {
            case(UPDATE_POLICY_TYPE.UPDATE_POLICY_EVERY_TIME):
            {
                num_of_frames = 1;
                elapsedTimeSecs = elapsed_time_secs;
            }
            break;

            case(UPDATE_POLICY_TYPE.UPDATE_POLICY_FRAME_RATE):
            {
                elapsedTimeSecs += elapsed_time_secs;
                num_of_frames = (int)Mathf.Floor( elapsedTimeSecs*desiredFrameRate);
                elapsedTimeSecs -= (float)(num_of_frames)/desiredFrameRate;
            }
            break;
        }
                   
        

        for( int i = 0; i < num_of_frames; i++)
        {

		    runSimulation();
        }

        // Colors are pushed on every unpaused call, even when no step ran; createVertexBuffers
        // must already have created effectMesh and the color array.
        effectMesh.colors = m_color_vertex_data;

	    

	}


	// Core simulation engine update	
	public override void runSimulation()
	{
		// simulate the forces here
        var auto_generator_list = getAutoGenerator();

        // Each auto generator fires on frames whose counter is a multiple of its m_interval, so
        // frame 0 fires all of them; m_interval must be nonzero, because a zero divisor throws.
        // Positions go through the pixel-space disturb overload.
        for( var i = 0; i < auto_generator_list.Count; i++)
        {
            if( m_frame_index % (ulong)auto_generator_list[i].m_interval == 0)
            {
                disturb( auto_generator_list[i].m_pos, null, 0, 0);
            }
        }

        // Velocity is stepped first, so density is advected by the new field.
        velStep ( m_fluid_field_width, m_fluid_field_height, m_u_map2, m_v_map2, m_u_map1, m_v_map1, m_curl_map, m_dens_map2, 
                    m_fluid_viscousity * m_velocity_scale, m_fluid_time_step, m_direction_type);

        densStep ( m_fluid_field_width, m_fluid_field_height, m_dens_map2, m_dens_map1, m_u_map2, m_v_map2, 
                    m_fluid_diffuse_rate, m_fluid_time_step, m_cloud_mot_u, m_cloud_mot_v, m_cloud_enable, m_dens_threshold);

        // Drawing also damps the density, so it runs last in the step.
        drawDens( m_fluid_field_width, m_fluid_field_height, m_dens_map2, m_smoke_img_width, 
                    m_smoke_img_height, m_color_vertex_data, m_smoke_damp_frac);


        // The frame counter is used only for the generator intervals.
        m_frame_index++;				
	}

    ////////////////////////////////////////////////////////
    // Define input processing methods
    public override void initParameters( Vector2 img_dim, Vector2 ndc_bbox_ll, Vector2 ndc_bbox_ur,
        Matrix4x4 projection_matrix, float input_aspect_ratio, 
        Texture2D init_img, float update_frame_rate)
    {        
    }

    /// <summary>
    /// Order matters. The base settings provide the bounding box. The grid gets one vertex per
    /// 0.015 units of it, so a span of 2 gives 133. The fluid setup reads that grid size. The
    /// vertex buffers create the color array that drawDens writes.
    /// </summary>
    public override void initParameters( Vector2 img_dim, float input_aspect_ratio, 
        Texture2D init_img, float update_frame_rate)
    {        
        initBaseSettings( img_dim, input_aspect_ratio, update_frame_rate);

        Vector2     ur = NDCBBoxUR;
        Vector2     ll = NDCBBoxLL;

        m_grid_interval = 0.015f;

        m_grid_width = (int)((ur.x - ll.x)/m_grid_interval);
        m_grid_height = (int)((ur.y - ll.y)/m_grid_interval);


        setupSmokeSimulation( input_aspect_ratio, init_img );

        initEffectProgram();

        createVertexBuffers();
        
        setupView();

    }

	
	public override void setupView()
	{
	}
	
	/// <summary>
	/// Maps the input point from bounding-box coordinates to a fluid cell clamped to 1..w and 1..h:
	/// with ll.x = -1, ur.x = 1 and w = 64, x = 0 lands in cell 33. It also stores dir_type for
	/// later velocity steps, and it always returns false.
	/// </summary>
	public override bool disturb( Vector2 input_pt, int num_of_touches, int motion_type, int dir_type, Color[] mask_data, int mask_width, int mask_height)
	{
        m_direction_type = dir_type;
		float 	u_frac, v_frac, dir_x, dir_y, dist, mask_factor;
		int		x, y, last_x, last_y, mask_x, mask_y;

        Vector2     ll = NDCBBoxLL;
        Vector2     ur = NDCBBoxUR;

		u_frac = m_fluid_field_width / (ur.x - ll.x);
        v_frac = m_fluid_field_height/ (ur.y - ll.y);

		x = (int)((input_pt.x - ll.x)*u_frac + 1);
		y = (int)((input_pt.y - ll.y)*v_frac + 1);

        
		x = (x<1) ? 1 : ((x>m_fluid_field_width) ? m_fluid_field_width : x);
		y = (y<1) ? 1 : ((y>m_fluid_field_height) ? m_fluid_field_height : y);

		// The mask is scaled by the smaller of its two axis factors, keeping its aspect. Input
		// counts only where the mask pixel's alpha exceeds 0.784, or always when no mask is given.
		mask_factor = Mathf.Min( mask_width/(ur.x - ll.x), mask_height/(ur.y - ll.y));
		mask_x = (int)((input_pt.x - ll.x)*mask_factor);
		mask_y = (int)((input_pt.y - ll.y)*mask_factor);

        
		if( mask_data == null ||
			(mask_x >= 0 && mask_x < mask_width && mask_y >= 0 && mask_y < mask_height 
				&& mask_data[mask_y*mask_width+mask_x].a > 0.784f))
		{
			// A stroke continues only when the motion type matches the last one, and either it is
			// type 1 with one touch or it is type 2; the line then runs from the previous point's
			// cell. Otherwise, including type 0, a single stamp is drawn at the current cell.
			if( m_last_motion_type == motion_type)
			{
				if( (motion_type == 1 && num_of_touches == 1) || motion_type == 2)
				{
					last_x = (int)((m_last_pt.x - ll.x)*u_frac + 1);
					last_y = (int)((m_last_pt.y - ll.y)*v_frac + 1);
					last_x = (last_x<1) ? 1 : ((last_x>m_fluid_field_width) ? m_fluid_field_width : last_x);
					last_y = (last_y<1) ? 1 : ((last_y>m_fluid_field_height) ? m_fluid_field_height : last_y);	

					dir_x = input_pt.x - m_last_pt.x;
					dir_y = input_pt.y - m_last_pt.y;
                    dist = Mathf.Sqrt( dir_x*dir_x + dir_y*dir_y);
			
					// A repeated point gives zero length, so the direction is zeroed instead of
					// divided by zero.
					if( dist < float.Epsilon)
					{
                        dir_x = dir_y = 0.0f;
					}
					else 
					{
						dir_x /= dist;
						dir_y /= dist;
					}

				}
				else 
				{
					last_x = x;
					last_y = y;
					dir_x = dir_y = 0.0f;
				}
			}
			else 
			{
				last_x = x;
				last_y = y;
				dir_x = dir_y = 0.0f;
			}

			// draw a solid line
			lineBresenham  ( last_x, last_y, x, y, m_smoke_radius, dir_x, dir_y, m_velocity_scale, 
                m_init_smoke_density, m_fluid_field_width, m_fluid_field_height, motion_type,
                        	m_dens_map1, m_u_map1, m_v_map1, m_gaussian_weight, m_effect_input_intensity);
			// The last point moves only on accepted input, while the motion type below is always
			// recorded.
			m_last_pt = input_pt;
		
		}

		m_last_motion_type = motion_type;
	
		return false;
	}

    /// <summary>
    /// Converts a pixel position within imageDim to bounding-box coordinates and forwards it as one
    /// touch with motion type 0 and direction 1. Each call therefore draws a single stamp and sets
    /// vertical buoyancy. Mathf.Lerp clamps its fraction, so positions outside the image land on
    /// the box edge.
    /// </summary>
    public bool disturb( Vector2 input_pt, Color[] mask_data = null, int mask_width = 0, int mask_height = 0)
    {

        Vector2     ll = NDCBBoxLL;
        Vector2     ur = NDCBBoxUR;

        Vector2     img_dim = imageDim;
        Vector2     world_xy = new Vector2( Mathf.Lerp( ll.x, ur.x, input_pt.x/img_dim.x), Mathf.Lerp( ll.y, ur.y, input_pt.y/img_dim.y));

        return disturb( world_xy, 1, 0, 1, mask_data, mask_width, mask_height);
    }

    public virtual void initEffectProgram()
    {
    }

    /// <summary>
    /// Replaces any earlier effect object with a new one whose mesh has grid_width x grid_height
    /// vertices spread over imageDim, UVs over 0..maxUV, and transparent black colors; the material
    /// is a copy of effectMaterial. Vertices are in row-major order, matching drawDens's pixel
    /// order.
    /// </summary>
    public virtual void createVertexBuffers()
    {
        // destroy the previous effect object(s)
        if( effectGameObject != null)Object.Destroy( effectGameObject);

        effectGameObject = new GameObject();
        effectGameObject.name = "SmokeEffect";                   
        MeshFilter meshfilter = effectGameObject.AddComponent<MeshFilter>(); 
        MeshRenderer meshrenderer = effectGameObject.AddComponent<MeshRenderer>();


        effectMeshMaterial = new Material( effectMaterial);
        meshrenderer.material = effectMeshMaterial;

        effectMesh = new Mesh();
        meshfilter.mesh = effectMesh;

        Vector2 mxy = maxUV;

        var grid_width = m_grid_width;
        var grid_height = m_grid_height;
    
        m_static_vertex_data = new Vector3[ grid_width*grid_height]; 
        m_dynamic_vertex_data = new Vector2[ grid_width*grid_height];   
        m_index_vertex_data = new int[ 6*(grid_width-1)*(grid_height-1)];

        m_color_vertex_data = new Color[ grid_width*grid_height];

        var ctr = 0;
        for( var j = 0; j < grid_height; j++)
        {
            for( var i = 0; i < grid_width; i++)
            {
                var x_fraction = ((float)i)/(grid_width-1);
                var y_fraction = ((float)j)/(grid_height-1);

                m_static_vertex_data[ctr] = new Vector3(imageDim.x*x_fraction, imageDim.y*y_fraction, 0.0f);
                var dynamic_uv = new Vector2( mxy.x*x_fraction, mxy.y*y_fraction);
                m_dynamic_vertex_data[ctr] = dynamic_uv;
                m_color_vertex_data[ctr] = new Color( 0.0f, 0.0f, 0.0f, 0.0f);

                ctr++;
            }
        }

        ctr = 0;
        for( var j = 0; j < grid_height-1; j++)
        {
            for( var i = 0; i < grid_width-1; i++)
            {
                // Each grid cell gives two triangles, (v0, v0+W+1, v0+W) and (v0, v0+1, v0+W+1);
                // with W = 133 the first cell uses vertices 0, 134, 133 and 0, 1, 134.
                var v0 = j*grid_width+i;
                var index = 6*ctr;

                m_index_vertex_data[index] = v0;
                m_index_vertex_data[index+1] = v0 + grid_width+1;
                m_index_vertex_data[index+2] = v0 + grid_width;
                m_index_vertex_data[index+3] = v0;
                m_index_vertex_data[index+4] = v0 + 1;
                m_index_vertex_data[index+5] = v0 + grid_width+1;

                ctr++;
            }
        }
      
        effectMesh.vertices = m_static_vertex_data;
        effectMesh.triangles = m_index_vertex_data;
        effectMesh.uv = m_dynamic_vertex_data;
        effectMesh.colors = m_color_vertex_data;
    }

    public override void saveSimulationToPNG()
    {
    }    
   

};

}
