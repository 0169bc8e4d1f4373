/*
 * Builds a rectangular grid maze from a per-cell mask in which 0 is an open cell and -1 a cell
 * left out; the mask can be filled from a shape texture, a boundary box or single toggles.
 * create_maze passes the mask and the two exit cells to the nested CMaze. CMaze makes one node per
 * cell and one MazeWall per grid edge, carves passages with a randomized growing-tree search
 * checked by a union-find set, and solves the start-to-end path with a depth-first walk over the
 * opened passages. It then opens an outer wall at the exit cells. The remaining walls, the
 * solution as Rects and joined wall polylines are read back through AUMaze. A cell index is always
 * row * cols + col, and the cell size sits in static fields that MazeWall.rect also reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
namespace Calmenia.BookEngine.CrazyHairDay
{
    public class AUMaze
    {
        /// <summary>
        /// Node states kept in MazeNode.m_type: NODE is the state every cell node starts in,
        /// TRIANGLE marks a cell already joined to the carved maze, and RECT marks a cell queued by
        /// Prim.
        /// </summary>
        const int TRIANGLE=0;
        const int NODE=1;
        const int RECT=2;
        const int VERT=0;
		const int HORI=1;
		const int RAND=2;
		const int TYPE_IN=0;
		const int TYPE_OUT=1;
		const int TYPE_FRONTIER=2;
		const int TYPE_FIXED=0;
		const int TYPE_EXT_CONNECT=1;
		const int TYPE_EXT_NOT_CONNECT=2;
		const int BOUNDARY_LINE=0;
		const int BOUNDARY_CORRIDOR=1;
        /// <summary>
        /// Selects the carving routine in CMaze.create_maze and whether get_solution_path closes
        /// dead ends; AUMaze.create_maze always passes the value of MAZE_TYPE_WALL.
        /// </summary>
        const int MAZE_TYPE_TILE = 0;
        const int MAZE_TYPE_WALL = 1;
		Texture2D m_image = null;
        /// <summary>
        /// Per-cell mask indexed row * cols + col: 0 is a cell that takes part in the maze, -1 a
        /// cell left out, and 1 a value written by update_nodes that update_grids leaves alone and
        /// create_random_exits never picks.
        /// </summary>
        int[]  m_grids = null;
        /// <summary>
        /// Static, so every AUMaze instance and every MazeWall.rect share the values written by the
        /// most recent default_init.
        /// </summary>
        static float m_cell_width = 0;
        static float m_cell_height = 0;
		/// <summary>
		/// Rects of the first and last solution cells, refreshed by create_maze and get_maze_path.
		/// </summary>
		Rect m_start_position;
        Rect m_end_position;
        /// <summary>
        /// Exits as (cell index, side code). A side of -1 lets CMaze.set_exits pick a random outer
        /// wall; 0 to 3 name the left, right, smaller-y and larger-y wall as classified there.
        /// Entry 0 is used as the start and entry 1 as the end.
        /// </summary>
        List<Vector2> m_exits = new List<Vector2>();
        /// <summary>
        /// Two corners of the selectable area: world coordinates after default_init or reset_grid,
        /// but rounded cell coordinates after update_grids.
        /// </summary>
        List<Vector2> m_select_region = new List<Vector2>();
        List<Rect> m_solution_path = new List<Rect>();
        Rect m_maze_region = new Rect(0, 0, 1366, 768);
        int m_cols = 10;
        int m_rows = 10;
        /// <summary>
        /// Rebuilt on each create_maze; every method below that forwards to it needs create_maze to
        /// have run first, since the field is null until then.
        /// </summary>
        CMaze m_maze = null;
        #region constructors
        public AUMaze()
        {
            m_maze_region = new Rect(0, 0, 1366, 768);
            m_cols=m_rows=10;
			default_init();
        }
        /// <summary>
        /// Sets the region and grid size, then, when a shape texture is given, replaces the
        /// all-open mask with the texture's cells and exits.
        /// </summary>
        public AUMaze(Rect maze_region,int cols,int rows,Texture2D shape_texture=null)
        {
            m_maze_region = maze_region;
			m_cols=cols;
			m_rows=rows;
			default_init();

            if (shape_texture != null)
            {
                apply_shape_texture(shape_texture);
            }
        }
        #endregion

        #region other functions
        /// <summary>
        /// Derives the cell size from the region and grid size and resets every cell to 0. Example:
        /// a 1366 x 768 region over 10 x 10 cells gives cells of 136.6 x 76.8. m_exits is not
        /// touched here.
        /// </summary>
        void default_init()
        {
            m_cell_width = m_maze_region.width / m_cols;
            m_cell_height = m_maze_region.height / m_rows;
            m_grids = new int[m_cols * m_rows];
            int k = 0;
            for (int j = 0; j < m_rows; j++)
            {
                for (int i = 0; i < m_cols; i++)
                {
                    m_grids[k] = 0;
                    k++;
                }
            }
            // The selectable area starts as the whole region, in world coordinates.
            m_select_region.Clear();
            m_select_region.Add(new Vector2(m_maze_region.xMin, m_maze_region.yMin));
            m_select_region.Add(new Vector2(m_maze_region.xMax, m_maze_region.yMax));
        }
        /// <summary>
        /// Samples one pixel at the centre of each cell's block of the texture: black leaves the
        /// cell out, any other colour keeps it, and the first red and first blue cells become the
        /// start and end exits. Example: a 100 x 100 texture on a 10 x 10 grid has 10 x 10 pixel
        /// blocks, so cell (col 2, row 3) reads pixel (25, 35). Row 0 reads the texture's pixel
        /// rows nearest y 0. If a marker is missing, m_exits ends with fewer than two entries and
        /// create_maze replaces them with random cells.
        /// </summary>
        public void apply_shape_texture(Texture2D shape_texture)
        {
            int w=shape_texture.width;
            int h=shape_texture.height;
            float block_w=((float)w)/m_cols;
            float block_h=((float)h)/m_rows;
            int z=0;
            Color bg_color = new Color(0, 0, 0, 1);
            Color maze_color = new Color(1, 1, 1, 1);
            Color start_color = new Color(1, 0, 0, 1);
            Color end_color = new Color(0, 0, 1, 1);
            // Exits from any earlier texture are dropped before the scan.
            m_exits.Clear();
            bool bStart = false; bool bEnd = false;
			for(int j=0;j<m_rows;j++)
			{
				for(int i=0;i<m_cols;i++)
				{					
                    int x=(int)((i+0.5f)*block_w);
                    int y=(int)((j+0.5f)*block_h);
                    Color c = shape_texture.GetPixel(x, y);
                    if (c == bg_color)
                    {
                        m_grids[z] = -1;
                    }
                    else
                    {
						m_grids[z]=0;
                        // Only the first red cell met in row-major order becomes the start; later
                        // red cells are ordinary open cells.
                        if (c == start_color&&!bStart)
                        {
                            // Both markers add (cell, -1). The start is always placed first in
                            // m_exits, and -1 lets set_exits choose which outer wall of the cell to
                            // open.
                            m_exits.Insert(0, new Vector2(z, -1)); bStart = true;
                            Debug.Log("start cell add");
                        }
                        else if (c == end_color&&!bEnd)
                        {
                            // Added at the back, so the end stays second even when it is met
                            // before the start, because the start is inserted at index 0.
                            m_exits.Add(new Vector2(z, -1)); bEnd = true;
                            Debug.Log("end cell add");
                        }
                        if (c == end_color)
                        {
                            Debug.Log("end cell color detected");
                        }
                    }
					z++;
				}
			}
            Debug.Log("m_exits:# "+m_exits.Count);
        }
        #endregion
        /// <summary>
        /// Setting the region, column count or row count reruns default_init, which resets any
        /// shape or boundary mask to all open, so a shape texture must be applied after these
        /// setters.
        /// </summary>
        public Rect mazeRegion { 
			set{ m_maze_region=value;
				 default_init();
			}
            get
            {
                return m_maze_region;
            }
        }
        public int mazeCols {
			set{ m_cols=value;
				 default_init();
			}
            get
            {
                return m_cols;
            }
        }
		public int mazeRows{
			set{ m_rows=value;
				 default_init();
			}
            get
            {
                return m_rows;
            }
		}        
		/// <summary>
		/// Each create_maze or get_maze_path assigns a new list, so a reference held from an
		/// earlier call keeps the old path.
		/// </summary>
		public List<Rect> solutionPath{
			get{return m_solution_path;}
		}
		public Rect startPostion{
			get{return m_start_position;}
		}
		public Rect endPostion{
			get{return m_end_position;}
		}

        /// <summary>
        /// Picks two different cells whose mask value is 0 as start and end, each with side -1. It
        /// needs at least two such cells: with one, the second Random.Range(0, 0) returns 0 and
        /// indexing the now empty list throws.
        /// </summary>
        void create_random_exits()
        {            
            m_exits.Clear();
			List<int> re=new List<int>();
			for(int i=0;i<m_grids.Length;i++)
			{
				if(m_grids[i]==0)
				{
					re.Add(i);
				}
			}
			int count=0;
			count=Random.Range(0,re.Count);
			m_exits.Add(new Vector2(re[count],-1));
			re.RemoveAt(count);
			count=Random.Range(0,re.Count);
			m_exits.Add(new Vector2(re[count],-1));
			re.Clear();
		}
        /// <summary>
        /// Builds one CGridCell per cell, then runs CMaze in this order: set_maze_info, init_cells,
        /// shuffle_walls, start and end exits, create_maze, get_solution_path and set_exits.
        /// Opening the exits comes after solving and only removes outer walls, so it leaves the
        /// solved path unchanged. Returns CMaze's own result wall list.
        /// </summary>
        public List<MazeWall> create_maze()
        {
            // Fixed at 1, so CMaze carves with depth_first_search and the loop below ends after
            // one pass whatever the solution size.
            int maze_type = 1;
            double begin_time = Time.realtimeSinceStartup;
            List<CGridCell> list_rr = new List<CGridCell>();
            int z = 0;
            for (int j = 0; j < m_rows; j++)
            {
                for (int i = 0; i < m_cols; i++)
                {
                    // Corners in order (x0, y0), (x0, y0 + h), (x0 + w, y0 + h), (x0 + w, y0) with
                    // x0 = xMin + col * w and y0 = yMin + row * h; this order fixes which edge
                    // construct_from_grids treats as left, right and shared with the previous row.
                    list_rr.Add(new CGridCell(m_maze_region.xMin + i * m_cell_width, m_maze_region.yMin + j * m_cell_height,
                       m_maze_region.xMin + i * m_cell_width, m_maze_region.yMin + (j + 1) * m_cell_height,
                       m_maze_region.xMin + (i + 1) * m_cell_width, m_maze_region.yMin + (j + 1) * m_cell_height,
                       m_maze_region.xMin + (i + 1) * m_cell_width, m_maze_region.yMin + j * m_cell_height, z));
                    z++;
                }
            }
            m_maze = null;
                 m_maze = new CMaze(list_rr, maze_type);
            m_maze.set_maze_info(m_rows, m_cols, m_cell_width, m_cell_height);
            // A second pass can only happen for a tile maze (type 0) whose solve found no path;
            // each pass rebuilds all nodes, walls and union-find sets through init_cells.
            while (true)
            {
                Debug.Log("set_maze_info time:" + (Time.realtimeSinceStartup - begin_time));
                begin_time = Time.realtimeSinceStartup;
                m_maze.init_cells(m_rows * m_cols, m_grids);
                Debug.Log("init_cells time:" + (Time.realtimeSinceStartup - begin_time));
                begin_time = Time.realtimeSinceStartup;
                m_maze.shuffle_walls();
                Debug.Log("shuffle_walls time:" + (Time.realtimeSinceStartup - begin_time));
                begin_time = Time.realtimeSinceStartup;
                // Any count other than two, for example a shape texture with no blue cell, is
                // replaced by two random open cells.
                if (m_exits.Count != 2)
                {
                    Debug.LogError("error: no maze exits defined, random exits created");
                    create_random_exits();
                }
                // The first exit is always the start and the second the end. For a shape texture,
                // the red marker cell comes first and the blue marker cell second.
                m_maze.set_start_maze_node(m_exits[0]);
                m_maze.set_end_maze_node(m_exits[1]);
                m_maze.create_maze();
                Debug.Log("create_maze time:" + (Time.realtimeSinceStartup - begin_time));
                begin_time = Time.realtimeSinceStartup;

                // This overload ignores the string; the path runs from the start node to the end
                // node along carved passages only.
                m_maze.get_solution_path(string.Empty);
                Debug.Log("get_solution_path time:" + (Time.realtimeSinceStartup - begin_time));
                begin_time = Time.realtimeSinceStartup;
                Debug.Log("m_maze.solution.Count:" + m_maze.solution.Count);
                if (m_maze.solution.Count > 0 || maze_type != 0) break;
            }
			// Opens one outer wall per exit cell and links the opening into that cell's passages.
			m_maze.set_exits(m_exits);
            Debug.Log("set_exits time:" + (Time.realtimeSinceStartup - begin_time));
            begin_time = Time.realtimeSinceStartup;
            // An empty solution, when the end cell is not joined to the start, makes the indexing
            // below throw.
            m_solution_path=m_maze.getSolutionPathRects();
            m_start_position = m_solution_path[0];
            m_end_position = m_solution_path[m_solution_path.Count - 1];
            return m_maze.getMazeWalls();
        }
        /// <summary>
        /// Resizes the mask to cols x rows with every cell 0, clears the exits and resets the
        /// selectable area to the region corners.
        /// </summary>
        public void reset_grid(int cols,int rows)
        {
            m_cols = cols; m_rows = rows;
            m_grids = null;
            m_grids = new int[m_cols * m_rows];
            for (int i = 0; i < m_grids.Length; i++) m_grids[i] = 0;
			m_exits.Clear();

            m_select_region.Clear();
            m_select_region.Add(new Vector2(m_maze_region.xMin, m_maze_region.yMin));
            m_select_region.Add(new Vector2(m_maze_region.xMax, m_maze_region.yMax));
        }
        /// <summary>
        /// Sets each cell whose centre lies strictly between boundary[0] and boundary[2] on both
        /// axes to 0 and every other cell to -1, leaving cells already at 1 as they are; so
        /// boundary[0] must be the minimum corner and boundary[2] the maximum. Cell centres are
        /// (col + 0.5, row + 0.5) times the cell size, without the region offset. Example with 100
        /// x 100 cells and a box from (150, 150) to (450, 350): column 2's centre x 250 is inside,
        /// column 1's centre x 150 is not.
        /// </summary>
        public void update_grids(List<Vector2> boundary)
        {
            float x, y;
            for (int c = 0; c < m_cols; c++)
            {
                for (int r = 0; r < m_rows; r++)
                {
                    x = (c + 0.5f) * m_cell_width;
                    y = (r + 0.5f) * m_cell_height;
                    if (m_grids[r * m_cols + c] == 1)
                    {
                        continue;
                    }
                    if (x > boundary[0].x && x < boundary[2].x
                        && y > boundary[0].y && y < boundary[2].y)
                    {
                        m_grids[r * m_cols + c] = 0;
                    }
                    else
                        m_grids[r * m_cols + c] = -1;
                }
            }
            // Stores the box in cell units, rounded: the first corner with +0.5 and the second
            // with +1.5. Example with cell width 100: boundary x 150 gives (int)2.0 = 2 and
            // boundary x 450 gives (int)6.0 = 6.
            m_select_region.Clear();
            x = (int)(boundary[0].x / m_cell_width + 0.5);
            y = (int)(boundary[0].y / m_cell_height + 0.5);
            m_select_region.Add(new Vector2(x, y));
            x = (int)(boundary[2].x / m_cell_width + 1.5);
            y = (int)(boundary[2].y / m_cell_height + 1.5);
            m_select_region.Add(new Vector2(x, y));
        }
        /// <summary>
        /// Turns world positions into exits: x and y pick the cell relative to the region origin
        /// and z is kept as the side code for set_exits. Positions outside the grid are dropped, so
        /// fewer than two exits may remain, which create_maze then replaces with random ones.
        /// Example: region at (0, 0) with 136.6-wide cells, x = 300 falls in column 2.
        /// </summary>
        public void update_exits(List<Vector3> exits)
        {
            m_exits.Clear();
            int x, y;
            for (int i = 0; i < exits.Count; i++)
            {
                x = (int)((exits[i].x - m_maze_region.xMin) / m_cell_width);
                y = (int)((exits[i].y - m_maze_region.yMin) / m_cell_height);
                if (x < 0 || x >= m_cols || y < 0 || y >= m_rows)
                    continue;
                m_exits.Add(new Vector2(y * m_cols + x, exits[i].z));
            }

        }
        /// <summary>
        /// Steps the mask value of the cell under each position through 0 to 1 to -1 and back to 0;
        /// each branch continues at once, so one position moves its cell only one step. Positions
        /// use the same offset-free units as update_grids, and those outside the grid are ignored.
        /// A position listed twice steps its cell twice.
        /// </summary>
        public void update_nodes(List<Vector2> new_nodes)
        {
            int x, y;
            for (int i = 0; i < new_nodes.Count; i++)
            {
                x = (int)(new_nodes[i].x / m_cell_width);
                y = (int)(new_nodes[i].y / m_cell_height);
                if (x < 0 || x >= m_cols || y < 0 || y >= m_rows)
                    continue;
                if (m_grids[y * m_cols + x] == 1)
                {
                    m_grids[y * m_cols + x] = -1;
                    continue;
                }
                if (m_grids[y * m_cols + x] == 0)
                {
                    m_grids[y * m_cols + x] = 1;
                    continue;
                }
                if (m_grids[y * m_cols + x] == -1)
                {
                    m_grids[y * m_cols + x] = 0;
                    continue;
                }
            }
        }
        /// <summary>
        /// Writes type into the cell under each position, ignoring positions outside the grid; the
        /// value is not checked against -1, 0 or 1.
        /// </summary>
        public void update_nodes(List<Vector2> new_nodes,int type)
        {
            int x, y;
            for (int i = 0; i < new_nodes.Count; i++)
            {
                x = (int)(new_nodes[i].x / m_cell_width);
                y = (int)(new_nodes[i].y / m_cell_height);
                if (x < 0 || x >= m_cols || y < 0 || y >= m_rows)
                    continue;
                m_grids[y * m_cols + x] = type;
            }
        }
        /// <summary>
        /// Maps a world position to a cell index relative to the region origin, or -1 outside the
        /// grid. Example: region (0, 0, 1366, 768) with 10 x 10 cells and position (300, 100) gives
        /// column 2, row 1, index 12.
        /// </summary>
        public int get_position_node(Vector2 pos)
        {
            int c = (int)((pos.x - m_maze_region.xMin) / m_cell_width);
            int r = (int)((pos.y - m_maze_region.yMin) / m_cell_height);
            if (c < 0 || c >= m_cols|| r < 0 || r >= m_rows) return -1;
            return r * m_cols + c;
        }
        public bool is_two_node_straight_arrivalable(int node1,int node2,bool is_neighbor=false)
        {
            return m_maze.is_two_node_straight_arrivalable(node1, node2, is_neighbor);
        }
        public Rect get_maze_cell_rect(int index)
        {
            return m_maze.get_maze_cell_rect(index);
        }
        /// <summary>
        /// Returns the first solution cell, or -1 when the last solve found no path.
        /// </summary>
        public int get_start_cell_index()
        {
            return m_maze.get_start_cell_index();
        }
        public int get_end_cell_index()
        {
            return m_maze.get_end_cell_index();
        }

        public List<List<AUPathMesh.VertexData>> get_connected_maze_walls()
        {
            return m_maze.get_connected_maze_walls();
        }

        /// <summary>
        /// Re-solves between any two cell indices over the passages already carved and makes that
        /// the current solution path; an unreachable pair gives an empty path, and the indexing
        /// below then throws.
        /// </summary>
        public List<Rect> get_maze_path(int start,int end)
        {
            m_maze.get_solution_path(start, end);
            m_solution_path = m_maze.getSolutionPathRects();

            m_start_position = m_solution_path[0];
            m_end_position = m_solution_path[m_solution_path.Count - 1];
          
            return m_solution_path;
        }

        /// <summary>
        /// Quadrilateral cell given by four corners in order, each with an int and a float tag that
        /// are 0 unless passed, plus the cell's index. construct_from_grids reads the float tags as
        /// wall weights, and AUMaze.create_maze uses the corners-only constructor, so every weight
        /// it produces is 0.
        /// </summary>
        class CGridCell
        {
            float x1_, y1_; int i1_; float w1_;
            float x2_, y2_; int i2_; float w2_;
            float x3_, y3_; int i3_; float w3_;
            float x4_, y4_; int i4_; float w4_;
            int index_;
            public CGridCell(float x1, float y1, float w1, int i1, float x2, float y2, float w2, int i2, float x3, float y3, float w3, int i3, float x4, float y4, float w4, int i4, int index = 0)
            {
                x1_ = x1; y1_ = y1; i1_ = i1;
                x2_ = x2; y2_ = y2; i2_ = i2;
                x3_ = x3; y3_ = y3; i3_ = i3;
                x4_ = x4; y4_ = y4; i4_ = i4;
                w1_ = w1; w2_ = w2; w3_ = w3; w4_ = w4;
                index_ = index;
            }
            public CGridCell(float x1, float y1, int i1, float x2, float y2, int i2, float x3, float y3, int i3, float x4, float y4, int i4,int index=0)
            {
                x1_ = x1; y1_ = y1; i1_ = i1;
                x2_ = x2; y2_ = y2; i2_ = i2;
                x3_ = x3; y3_ = y3; i3_ = i3;
                x4_ = x4; y4_ = y4; i4_ = i4;
                index_ = index;
                w1_ = w2_ = w3_ = w4_ = 0;
            }
            public CGridCell(float x1, float y1, float w1, float x2, float y2, float w2, float x3, float y3, float w3, float x4, float y4, float w4, int index=0)
            {
                x1_ = x1; y1_ = y1; x2_ = x2; y2_ = y2; x3_ = x3; y3_ = y3; x4_ = x4; y4_ = y4;
                w1_ = w1; w2_ = w2; w3_ = w3; w4_ = w4;
                index_ = index;
                i1_ = i2_ = i3_ = i4_ = 0;
            }
            public CGridCell(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4,int index=0)
            {
                x1_ = x1; y1_ = y1; x2_ = x2; y2_ = y2; x3_ = x3; y3_ = y3; x4_ = x4; y4_ = y4;
                i1_ = i2_ = i3_ = i4_ = 0;
                w1_ = w2_ = w3_ = w4_ = 0;
                index_ = index;
            }
            public CGridCell()
            {
                x1_ = y1_ = x2_ = y2_ = x3_ = y3_ = x4_ = y4_ = 0;
                i1_ = i2_ = i3_ = i4_ = 0;
                w1_ = w2_ = w3_ = w4_ = 0;
            }
            public void set_gridcell(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
            {
                x1_ = x1; y1_ = y1; x2_ = x2; y2_ = y2; x3_ = x3; y3_ = y3; x4_ = x4; y4_ = y4;
            }
            public void get_gridcell(ref float x1, ref float y1, ref float x2, ref float y2, ref float x3, ref float y3, ref float x4, ref float y4)
            {
                x1 = x1_; y1 = y1_; x2 = x2_; y2 = y2_; x3 = x3_; y3 = y3_; x4 = x4_; y4 = y4_;
            }

            public void get_gridcell(ref float x1, ref float y1, ref int i1, ref float x2, ref float y2, ref int i2, ref float x3, ref float y3, ref int i3, ref float x4, ref float y4, ref int i4)
            {
                x1 = x1_; y1 = y1_; i1 = i1_;
                x2 = x2_; y2 = y2_; i2 = i2_;
                x3 = x3_; y3 = y3_; i3 = i3_;
                x4 = x4_; y4 = y4_; i4 = i4_;
            }
            /// <summary>
            /// Overload used by construct_from_grids: each corner's float tag becomes the weight of
            /// the wall that starts at that corner.
            /// </summary>
            public void get_gridcell(ref float x1, ref float y1,ref float w1, ref float x2, ref float y2, ref float w2, ref float x3, ref float y3, ref float w3, ref float x4, ref float y4, ref float w4)
            {
                x1 = x1_; y1 = y1_; 
                x2 = x2_; y2 = y2_; 
                x3 = x3_; y3 = y3_; 
                x4 = x4_; y4 = y4_; 
                w1 = w1_; w2 = w2_; w3 = w3_; w4 = w4_;
            }
            public void get_gridcell(ref float x1, ref float y1, ref float w1, ref int i1, ref float x2, ref float y2, ref float w2, ref int i2, ref float x3, ref float y3, ref float w3, ref int i3, ref float x4, ref float y4, ref float w4, ref int i4)
            {
                x1 = x1_; y1 = y1_; i1 = i1_;
                x2 = x2_; y2 = y2_; i2 = i2_;
                x3 = x3_; y3 = y3_; i3 = i3_;
                x4 = x4_; y4 = y4_; i4 = i4_;
                w1 = w1_; w2 = w2_; w3 = w3_; w4 = w4_;
            }

            public int get_index() { return index_; }

        }
        /// <summary>
        /// Axis-aligned box stored as minimum and maximum on each axis, with an index.
        /// </summary>
        class CRect
        {
            protected float MinX_;
            protected float MaxX_;
            protected float MinY_;
            protected float MaxY_;
            protected int index_;

            public CRect(float MinX, float MaxX, float MinY, float MaxY, int index = 0)
            {
                MinX_ = MinX; MaxX_ = MaxX; MinY_ = MinY; MaxY_ = MaxY;
                index_ = index;
            }
            public CRect()
            {
                MinX_ = MaxX_ = MinY_ = MaxY_ = 0;
                index_ = 0;
            }
            public void set_rectangle(float MinX, float MaxX, float MinY, float MaxY)
            {
                MinX_ = MinX; MaxX_ = MaxX; MinY_ = MinY; MaxY_ = MaxY;
            }
            public void get_rectangle(ref float MinX, ref float MaxX, ref float MinY, ref float MaxY)
            {
                MinX = MinX_; MaxX = MaxX_; MinY = MinY_; MaxY = MaxY_;
            }

            public int get_index() { return index_; }


        }
        /// <summary>
        /// Sort key paired with an index into another list; sorting orders by m_len ascending, and
        /// m_index maps each sorted position back to the original item.
        /// </summary>
        public class Csort_wall : System.IComparable<Csort_wall>
        {
            public float m_len;
            public int m_index;
            public Csort_wall()
            {
                m_len = 0;
                m_index = 0;
            }
            public Csort_wall(float l, int i)
            {
                m_len = l;
                m_index = i;
            }
            public int CompareTo(Csort_wall compare)
            {
                // A null value means that this object is greater.
                if (compare == null)
                    return 1;
                else
                    if (this.m_len > compare.m_len)
                    return 1;
                else
                    if ((this.m_len < compare.m_len))
                    return -1;
                else
                    return 0;
            }
        }

        /// <summary>
        /// One wall segment between cell m_lower and cell m_higher, or on the outer edge when
        /// m_higher is -1; walls made by create_new_wall always have an open cell as m_lower.
        /// m_bDelete marks a wall opened by carving, and Union_find also sets it on walls it keeps.
        /// </summary>
        public class MazeWall
        {
            public int m_lower, m_higher;
            public int m_direction;
            public float m_start_x, m_start_y, m_end_x, m_end_y;
			public float m_weight;
            public bool m_bDelete;
            public bool m_bVisit;
			public MazeWall()
			{
			}
            public float length()
            {

                return Mathf.Sqrt((m_start_x - m_end_x) * (m_start_x - m_end_x) + (m_start_y - m_end_y) * (m_start_y - m_end_y));
            }
            public Vector2 center()
            {
                return new Vector2((m_start_x + m_end_x) / 2, (m_start_y + m_end_y) / 2);
            }
            /// <summary>
            /// Thick box around the segment. A vertical wall gets a thickness of half a cell width
            /// and is lengthened by half that thickness at each end; any other wall uses half a
            /// cell height the same way. Example: cell width 120 and a wall from (100, 0) to (100,
            /// 80) give thickness 60, centre (100, 40) and Rect(70, -30, 60, 140).
            /// </summary>
            public Rect rect()
            {
                float w = length();
                float h;
                Vector2 c = center();
                if(m_start_x==m_end_x)
                {
                    h=AUMaze.m_cell_width/2;
                    return new Rect(c.x - h/2, c.y - w/2 - h/2, h, w + h);
                }
                else
                {
                    h=AUMaze.m_cell_height/2;
                    return new Rect(c.x - w/2 - h/2, c.y-h/2, w + h,h);
                }
            }
			/// <summary>
			/// Walls are equal when start matches start and end matches end, not by reference, so a
			/// reversed copy is unequal. Both operands are dereferenced, so a null operand throws,
			/// which is why set_exits tests for null with ReferenceEquals.
			/// </summary>
			public static bool operator==(MazeWall w1,MazeWall w2)
			{
				return w1.m_start_x==w2.m_start_x&&w1.m_start_y==w2.m_start_y&&w1.m_end_x==w2.m_end_x&&w1.m_end_y==w2.m_end_y;
			}
			public static bool operator!=(MazeWall w1,MazeWall w2)
			{
				return !(w1.m_start_x==w2.m_start_x&&w1.m_start_y==w2.m_start_y&&w1.m_end_x==w2.m_end_x&&w1.m_end_y==w2.m_end_y);
			}
        }
        /// <summary>
        /// Line segment with two end indices, end types, a level and region indices;
        /// construct_from_grids stores four of these per node as the cell outline, with level
        /// BOUNDARY_LINE.
        /// </summary>
        class MazeLine
        {
            protected float x1_, y1_; protected int index1_; protected int p1_type_;
            protected float x2_, y2_; protected int index2_; protected int p2_type_;
            protected int level_;
            protected bool bTest_;
            protected int pattern_type_;
            protected int boundary_type_;
            protected int region_index1_;
            protected int region_index2_;
            public MazeLine(float x1, float y1, float x2, float y2, int level = 0)
            {
                x1_ = x1; y1_ = y1; x2_ = x2; y2_ = y2;
                level_ = level;
                bTest_ = false;
                pattern_type_ = -1;
                index1_ = index2_ = 0;
                p1_type_ = p2_type_ = 0;
                boundary_type_ = 0;
            }
            /// <summary>
            /// In this overload the two int arguments are stored as the end indices, not as end
            /// types.
            /// </summary>
            public MazeLine(float x1, float y1, int type1, float x2, float y2, int type2)
            {
                x1_ = x1; y1_ = y1; x2_ = x2; y2_ = y2; index1_ = type1; index2_ = type2;
                level_ = 0;
                bTest_ = false; pattern_type_ = -1;
                p1_type_ = p2_type_ = 0;
                boundary_type_ = 0;
            }
            public void set_line(float x1, float y1, float x2, float y2)
            {
                x1_ = x1; y1_ = y1; x2_ = x2; y2_ = y2;
                index1_ = index2_ = 0;
                p1_type_ = p2_type_ = 0;
                bTest_ = false; pattern_type_ = -1;
            }
            public void get_begin_point(out float x, out float y)
            {
                x = x1_; y = y1_;
            }
            public void get_end_point(out float x, out float y)
            {
                x = x2_; y = y2_;
            }
            public void set_begin_point(float x, float y)
            {
                x1_ = x; y1_ = y;
            }
            public void set_end_point(float x, float y)
            {
                x2_ = x; y2_ = y;
            }
            /// <summary>
            /// This overload truncates each coordinate toward zero.
            /// </summary>
            public void get_line(out int x1, out int y1, out int x2, out int y2)
            {
                x1 = (int)x1_; y1 = (int)y1_; x2 = (int)x2_; y2 = (int)y2_;
            }
            public void get_line(out float x1, out float y1, out float x2, out float y2)
            {
                x1 = x1_; y1 = y1_; x2 = x2_; y2 = y2_;
            }

            public void get_line(out float x1, out float y1, out int type1, out float x2, out float y2, out int type2)
            {
                x1 = x1_; y1 = y1_; type1 = index1_; x2 = x2_; y2 = y2_; type2 = index2_;
            }

            public void get_line(out float x1, out float y1, out float x2, out float y2, out int level)
            {
                x1 = x1_; y1 = y1_; x2 = x2_; y2 = y2_; level = level_;
            }
            public void get_level(out int level)
            {
                level = level_;
            }
            public int get_level()
            {
                return level_;
            }
            public void set_level(int level)
            {
                level_ = level;
            }
            public int get_pattern_type()
            {
                return pattern_type_;
            }
            public void get_pattern_type(out int type)
            {
                type = pattern_type_;
            }
            public void set_pattern_type(int type)
            {
                pattern_type_ = type;
            }

            public int get_end_type(int end)
            {
                if (end == 0)
                    return p1_type_;
                else
                    return p2_type_;
            }
            public void set_end_type(int end, int type)
            {
                if (end == 0)
                    p1_type_ = type;
                else
                    p2_type_ = type;
            }

            public bool isTest()
            {
                return bTest_;
            }
            public void setTest(bool bTest)
            {
                bTest_ = bTest;
            }
            public void set_boundary_type(int type)
            {
                boundary_type_ = type;
            }
            public int get_boundary_type()
            {
                return boundary_type_;
            }
            public void set_index(int index)
            {
                index1_ = index;
            }
            public int get_index()
            {
                return index1_;
            }
            public void set_index2(int index)
            {
                index2_ = index;
            }
            public int get_index2()
            {
                return index2_;
            }
            public void set_region_index1(int index)
            {
                region_index1_ = index;
            }
            public void set_region_index2(int index)
            {
                region_index2_ = index;
            }
            public int get_region_index1()
            {
                return region_index1_;
            }
            public int get_region_index2()
            {
                return region_index2_;
            }
        }
        /// <summary>
        /// Graph node for one cell. For interior edges, m_edges[i] is the wall list shared with
        /// m_edge_neighbors[i], and both cells hold the same list object, so opening it from either
        /// side is seen by both. construct_from_grids appends outer-wall entries after all interior
        /// ones, with no matching neighbour entry. m_subwalls holds the opened wall lists, the
        /// passages, which solve_maze, build_tree and is_two_node_straight_arrivalable walk.
        /// </summary>
        class MazeNode
        {
            public List<MazeNode> m_kids = new List<MazeNode>();
            public int m_visited;
            /// <summary>
            /// Set by analyse_tree: the two ends of the longest path found in this subtree and the
            /// furthest node below this one.
            /// </summary>
            public MazeNode m_first, m_second, m_furthest;
            public int m_label;
            public int m_level;
            public int m_length;
            public int m_distance;
	        public List<bool> m_bIgnore;
			public List<List<MazeWall>> m_subwalls=new List<List<MazeWall>>();
			public List<List<MazeWall>> m_edges=new List<List<MazeWall>>();
			public List<MazeNode>m_neighbors=new List<MazeNode>();
			public List<MazeNode>m_edge_neighbors=new List<MazeNode>();
            public int m_index;
            public int m_type;
            /// <summary>
            /// Index of the source CGridCell; for cells from AUMaze.create_maze it equals m_index.
            /// </summary>
            public int m_pindex;
	        public List<MazeLine> m_boundary=new List<MazeLine>();
            public bool m_bOpen;
            /// <summary>
            /// Number of carved cells beside this one, raised by depth_first_search_tile and read
            /// by select_an_edge_tile.
            /// </summary>
            public int m_num_of_tile_neighbors;
            /// <summary>
            /// m_label and m_level start at -1; construct_from_grids then sets m_label to 0 for an
            /// open cell and keeps -1 for a cell left out.
            /// </summary>
            public MazeNode(int type, int i, int pi)
            {
                m_type = type;
                m_boundary.Clear();
                m_visited = 0;
                m_index = i;
                m_pindex = pi;
                m_kids.Clear(); m_neighbors.Clear();
                 m_edge_neighbors.Clear();
                m_subwalls.Clear();
                m_level = m_label = -1;
                m_bOpen = false;
                m_edges.Clear();
                m_type = 1;
                m_num_of_tile_neighbors = 0;
            }
            public MazeNode()
            {
                m_type = 2;
            }
        }
        /// <summary>
        /// Maze graph for one create_maze run: nodes in row-major cell order, the interior walls
        /// still closed (m_walls), the final walls (m_result_walls), the union-find array and the
        /// solution as a list of cell indices.
        /// </summary>
        class CMaze
        {
            /// <summary>
            /// Union-find forest over cell indices: a non-negative entry is the parent cell, and a
            /// negative entry marks a root whose set size is its absolute value; init_cells resets
            /// every cell to -1.
            /// </summary>
            int[] m_cells;

            int m_rows, m_cols;
            float m_cell_width, m_cell_height;

            MazeNode m_start_maze_node;
            MazeNode m_end_maze_node;
            Vector2 m_start_maze_exit;
            Vector2 m_end_maze_exit;
            /// <summary>
            /// Walls of the finished maze: outer walls from construct_from_grids plus the interior
            /// walls left closed by carving; set_exits removes the walls it opens.
            /// </summary>
            List<MazeWall> m_result_walls = new List<MazeWall>();
            /// <summary>
            /// Interior walls between two open cells, the candidates for carving, in the order set
            /// by shuffle_walls.
            /// </summary>
            List<MazeWall> m_walls = new List<MazeWall>();
            List<MazeNode> m_nodes = new List<MazeNode>();
            List<CGridCell> m_grids = new List<CGridCell>();


            /// <summary>
            /// Read only by depth_first_search(seed, target), which refuses to step into the target
            /// until its stack holds at least this value minus 2 nodes.
            /// </summary>
            int m_solution_depth = 20;
            List<int> m_solution = new List<int>();
            /// <summary>
            /// If it is a maze of tile or of wall,its initial value is 1.
            /// </summary>
            int m_maze_type = 1;
            public CMaze() { }
            public CMaze(List<CGridCell> grids,int maze_type=1)
            {
                m_grids = grids;
                m_maze_type = maze_type;
            }
            public int solutionDepth { get { return m_solution_depth; } set { m_solution_depth = value; } }
            public List<int> solution { get { return m_solution; } }
            public void set_maze_info(int rows, int cols, float cell_width, float cell_height) 
            {
                m_rows = rows; m_cols = cols; m_cell_width = cell_width; m_cell_height = cell_height;
            }
            /// <summary>
            /// Resets the union-find so every cell is its own set, drops the old nodes and rebuilds
            /// nodes and walls from the mask. It must run after set_maze_info, whose row and column
            /// counts construct_from_grids uses; n must equal rows * cols.
            /// </summary>
            public void init_cells(int n,int[] vlist)
            {                
                m_cells = new int[n];
                for (int i = 0; i < m_cells.Length; i++)
                    m_cells[i] = -1;
                m_nodes.Clear();
                construct_from_grids(vlist);
            }
            void clear_memory()
            {
                for (int i = 0; i < m_nodes.Count; i++)
                    m_nodes[i] = null;
                m_nodes.Clear();
				
                for (int i = 0; i < m_walls.Count; i++)
                    m_walls[i] = null;
                m_walls.Clear();
				
				m_result_walls.Clear();
            }
            /// <summary>
            /// Adds the wall between cell_num and neighbor_index (-1 for none) according to mask
            /// vlist. If both cells are out, or the cell is out with no neighbour, nothing is
            /// added. If exactly one side is open, an outer wall owned by that side is added. If
            /// both are open, a wall with m_lower = cell_num is added and true is returned so the
            /// caller fills in m_higher and links both nodes. False is returned whenever no
            /// interior wall was added, so the caller never reads a wall that was not made.
            /// </summary>
            bool create_new_wall(float x1, float y1, float x2, float y2, int cell_num,float weight,int[] vlist,int neighbor_index)
            {

                if (vlist[cell_num] == -1)
                {
                    if (neighbor_index < 0)
                        return false;
                    else if (neighbor_index >= 0 && vlist[neighbor_index] == -1)
                        return false;
                }
                bool o = true;
                MazeWall w = new MazeWall();
                w.m_higher = -1;
                w.m_start_x = x1; w.m_start_y = y1; w.m_end_x = x2; w.m_end_y = y2;
                w.m_weight = weight;
                w.m_bDelete = false;
                if (vlist[cell_num] == -1 && neighbor_index >= 0 && vlist[neighbor_index] != -1)
                {
                    w.m_lower = neighbor_index;
                    o = false;
                }
                else if (vlist[cell_num] != -1 && (neighbor_index < 0 || vlist[neighbor_index] == -1))
                {
                    w.m_lower = cell_num;
                    o = false;
                }
                else
                {
                    w.m_lower = cell_num;
                    o = true;
                }
                m_walls.Add(w);
                return o;
            }
            /// <summary>
            /// Makes one node per cell, labels cells left out -1, then walks the cells adding each
            /// cell's four outline lines and its walls. Each cell gets a left edge shared with the
            /// previous column and a smaller-y edge shared with the previous row; right and
            /// larger-y edges are added only on the last column and row, so each grid edge is made
            /// once. Interior walls link both nodes through one shared list. Outer walls are then
            /// moved from m_walls to m_result_walls and appended to their owner's m_edges, leaving
            /// m_walls with interior walls only.
            /// </summary>
            void construct_from_grids(int[] vlist)
            {
                double begin_time= Time.realtimeSinceStartup;
                float x1 = 0, y1 = 0, x2 = 0, y2 = 0, x3 = 0, y3 = 0, x4 = 0, y4 = 0;
                float wt2 = 0, wl2 = 0, wr2 = 0, wb2 = 0;
                m_walls.Clear(); m_result_walls.Clear();
                int index = 0;
                MazeNode p;
                int num_of_walls = 0;
                bool bRet = false;
                for (int i = 0; i < m_rows; i++) 
                {
                    for (int j = 0; j < m_cols; j++) 
                    {                        
                        // Row-major creation matches the CGridCell list order, so m_nodes[k] and
                        // m_grids[k] describe the same cell.
                        p = new MazeNode(NODE, index, m_grids[index].get_index());  p.m_label = 0;
                        if (vlist[index] == -1)
                            p.m_label = -1;
                        m_nodes.Add(p);
                        index++;
                    }
                }
                index = 0;
                for (int i = 0; i < m_rows; i++)
                {
                    for (int j = 0; j < m_cols; j++)
                    {
                        m_grids[index].get_gridcell(ref x1, ref y1, ref wt2,
                            ref x2, ref y2, ref wl2,
                            ref x3, ref y3, ref wr2,
                            ref x4, ref y4, ref wb2);
                        m_nodes[index].m_boundary.Add(new MazeLine(x1, y1, x2, y2, BOUNDARY_LINE));
                        m_nodes[index].m_boundary.Add(new MazeLine(x2, y2, x3, y3, BOUNDARY_LINE));
                        m_nodes[index].m_boundary.Add(new MazeLine(x3, y3, x4, y4, BOUNDARY_LINE));
                        m_nodes[index].m_boundary.Add(new MazeLine(x4, y4, x1, y1, BOUNDARY_LINE));

                        bRet=create_new_wall(x1, y1, x2, y2, index, wt2, vlist, j > 0 ? index - 1 : -1);
                        if (j > 0 && bRet)
                        {
                            List<MazeWall> list=new List<MazeWall>();
                            num_of_walls = m_walls.Count - 1;
                            m_walls[num_of_walls].m_higher = index - 1;
                            m_nodes[index].m_edge_neighbors.Add(m_nodes[m_walls[num_of_walls].m_higher]);
                            list.Clear(); list.Add(m_walls[num_of_walls]);
                            m_nodes[index].m_edges.Add(list);

                            m_nodes[m_walls[num_of_walls].m_higher].m_edge_neighbors.Add(m_nodes[index]);
                            m_nodes[m_walls[num_of_walls].m_higher].m_edges.Add(list);
                        }
                        if (j == m_cols - 1)
                            bRet = create_new_wall(x3, y3, x4, y4, index, wr2, vlist,-1);
                        bRet=create_new_wall(x4, y4, x1, y1, index, wb2, vlist, i > 0 ? index - m_cols : -1);
                        if (i > 0 && bRet)
                        {
                            List<MazeWall> list = new List<MazeWall>();
                            num_of_walls = m_walls.Count - 1;
                            m_walls[num_of_walls].m_higher = index - m_cols;
                            m_nodes[index].m_edge_neighbors.Add(m_nodes[m_walls[num_of_walls].m_higher]);
                            list.Clear(); list.Add(m_walls[num_of_walls]);
                            m_nodes[index].m_edges.Add(list);

                            m_nodes[m_walls[num_of_walls].m_higher].m_edge_neighbors.Add(m_nodes[index]);
                            m_nodes[m_walls[num_of_walls].m_higher].m_edges.Add(list);
                        }
                        if (i == m_rows - 1)
                            bRet = create_new_wall(x2, y2, x3, y3, index, wl2, vlist,-1);
                        index++;
                    }
                }
                Debug.Log("construct_from_grids step1:" + (Time.realtimeSinceStartup - begin_time));
                begin_time = Time.realtimeSinceStartup;

                for (int i = 0; i < m_result_walls.Count; i++)
                    m_walls.Add(m_result_walls[i]);
                m_result_walls.Clear();

                List<MazeWall> list2 = new List<MazeWall>();
                // Walks backwards so RemoveAt(i) only shifts walls that were already checked.
                for (int i = m_walls.Count - 1; i >= 0 && m_walls.Count > 0; i--)
                {
                    if (m_walls[i].m_higher == -1)
                    {
                        m_result_walls.Add(m_walls[i]);
                        list2.Clear(); list2.Add(m_walls[i]);
                        m_nodes[m_walls[i].m_lower].m_edges.Add(list2);
                        m_walls.RemoveAt(i);
                    }
                    if (i == 0)
                        break;
                }                
                Debug.Log("construct_from_grids step2:" + (Time.realtimeSinceStartup - begin_time));
                begin_time = Time.realtimeSinceStartup;
                ListExtention.Shuffle(m_walls);
                Debug.Log("construct_from_grids step3:" + (Time.realtimeSinceStartup - begin_time));
                begin_time = Time.realtimeSinceStartup;
            }
            /// <summary>
            /// Passes the interior walls to ListExtention.Shuffle three times, then sorts them by
            /// weight with noise.
            /// </summary>
            public void shuffle_walls()
            {
                ListExtention.Shuffle(m_walls); ListExtention.Shuffle(m_walls); ListExtention.Shuffle(m_walls);
                sort();
            }
            /// <summary>
            /// Sorts on key 2 - weight + noise in [-0.1, 0.1], ascending, so higher-weight walls
            /// come first. With the zero weights create_maze produces, every key lies in [1.9, 2.1]
            /// and the order follows the noise. A new list is built, so references to the old
            /// m_walls list do not see the change.
            /// </summary>
            void sort()
            {
                List<Csort_wall> sorter = new List<Csort_wall>();
                List<MazeWall> new_walls = new List<MazeWall>();
                float w;
                for (int i = 0; i < m_walls.Count; i++)
                {
                    w=2-m_walls[i].m_weight + Random.Range(-0.1f,0.1f);
                    sorter.Add(new Csort_wall(w, i));
                }
                sorter.Sort();
                for (int i = 0; i < sorter.Count; i++)
                {
                    new_walls.Add(m_walls[sorter[i].m_index]);
                }
                m_walls = new_walls;
            }
            /// <summary>
            /// Registers edge (x1, y1)-(x2, y2) of cell_num against every known wall. Any wall
            /// sharing an endpoint with it makes its cells neighbours of cell_num in m_neighbors,
            /// added once. A wall with both endpoints matched also becomes a shared edge list in
            /// m_edges. An exact match, in either direction, of a wall with no higher cell takes
            /// cell_num as that higher cell; if nothing matched exactly, a new outer wall owned by
            /// cell_num is added.
            /// </summary>
            void check_wall_of_rectangle(float x1, float y1, float x2, float y2, int cell_num,float weight)
            {
                MazeWall w;
                bool bRet = true;
                List<MazeWall> list = new List<MazeWall>();
                for (int i = 0; i < m_walls.Count; i++)
                {
                    int num = 0;
                    if ((m_walls[i].m_start_x == x1 && m_walls[i].m_start_y == y1) ||
                         (m_walls[i].m_start_x == x2 && m_walls[i].m_start_y == y2) )
                        num++;
                    if ((m_walls[i].m_end_x == x1 && m_walls[i].m_end_y == y1) ||
                        (m_walls[i].m_end_x == x2 && m_walls[i].m_end_y == y2))
                        num++;
                    if (m_walls[i].m_lower != cell_num && num > 0)
                    {
                        bool b = false;
                        for (int j = 0; j < m_nodes[cell_num].m_neighbors.Count; j++)
                        {                             
                            if ( m_nodes[cell_num].m_neighbors[j].m_index == m_walls[i].m_lower)
                            {
                                b = true; break;
                            }                       
                        }
                        if (num == 2)
                        {
                            m_nodes[cell_num].m_edge_neighbors.Add(m_nodes[m_walls[i].m_lower]);
                            list.Clear(); list.Add(m_walls[i]);
                            m_nodes[cell_num].m_edges.Add(list);

                            m_nodes[m_walls[i].m_lower].m_edge_neighbors.Add(m_nodes[cell_num]);
                            m_nodes[m_walls[i].m_lower].m_edges.Add(list);
                        }
                        if (!b)
                        {
                            m_nodes[cell_num].m_neighbors.Add(m_nodes[m_walls[i].m_lower]);
                            m_nodes[m_walls[i].m_lower].m_neighbors.Add(m_nodes[cell_num]);
                        }
                    }
                    if (m_walls[i].m_higher != -1 && m_walls[i].m_higher != cell_num && num > 0)
                    {
                        bool b=false;
                        for (int j = 0; j < m_nodes[cell_num].m_neighbors.Count; j++) 
                        {       
                            if (m_nodes[cell_num].m_neighbors[j].m_index == m_walls[i].m_higher)
                            {
                                b = true; break;
                            }                       
                        }
                        if (num == 2)
                        {
                            m_nodes[cell_num].m_edge_neighbors.Add(m_nodes[m_walls[i].m_higher]);
                            list.Clear(); list.Add(m_walls[i]);
                            m_nodes[cell_num].m_edges.Add(list);

                            m_nodes[m_walls[i].m_higher].m_edge_neighbors.Add(m_nodes[cell_num]);
                            m_nodes[m_walls[i].m_higher].m_edges.Add(list);
                        }
                        if (!b)
                        {
                            m_nodes[cell_num].m_neighbors.Add(m_nodes[m_walls[i].m_higher]);
                            m_nodes[m_walls[i].m_higher].m_neighbors.Add(m_nodes[cell_num]);
                        }
                    }
                    if (m_walls[i].m_higher != -1)
                        continue;
                    if ((m_walls[i].m_start_x == x1 && m_walls[i].m_start_y == y1 &&
                        m_walls[i].m_end_x == x2 && m_walls[i].m_end_y == y2) ||
                         (m_walls[i].m_start_x == x2 && m_walls[i].m_start_y == y2 &&
                           m_walls[i].m_end_x == x1 && m_walls[i].m_end_y == y1)
                        )
                    {
                        m_walls[i].m_higher = cell_num;
                        bRet = false;
                    }
                }
                if (bRet == true)
                {
                    w = new MazeWall();
                    w.m_lower = cell_num;
                    w.m_higher = -1;
                    w.m_start_x = x1; w.m_start_y = y1;
                    w.m_end_x = x2; w.m_end_y = y2;
                    w.m_weight=weight;
                    w.m_bDelete = false;
                    m_walls.Add(w);
                }

            }      
            /// <summary>
            /// Lists indices of cur_node's interior edges whose neighbour is not TRIANGLE, ordered
            /// by the wall's weight plus noise in [0, 0.1], lowest first. The m_higher test runs
            /// first, so outer-wall entries, which have no m_edge_neighbors entry at that index,
            /// never index it.
            /// </summary>
            List<int> select_an_edge(MazeNode cur_node)
            {
                List<Csort_wall> sorter = new List<Csort_wall>();
                float value;
                for (int i = 0; i < cur_node.m_edges.Count; i++)
                {
                    if (cur_node.m_edges[i][0].m_higher != -1&&cur_node.m_edge_neighbors[i].m_type!=TRIANGLE)
                    {
                        // Lists built in construct_from_grids hold one wall, so Count / 2 is index
                        // 0.
                        value = Random.Range(0, 0.1f)+cur_node.m_edges[i][cur_node.m_edges[i].Count/2].m_weight;
                        sorter.Add(new Csort_wall(value, i));
                    }
                }
                sorter.Sort();
                List<int> result = new List<int>();
                for (int i = 0; i < sorter.Count; i++)
                {
                    result.Add(sorter[i].m_index);
                }
                return result;
            }
            /// <summary>
            /// Tile variant: it also skips neighbours beside more than one carved cell. Since the
            /// current node is carved and already counted for its neighbours, a cell is only carved
            /// when the current node is the sole carved cell beside it, which leaves uncarved cells
            /// between corridors. node_target gets key -1, so it is tried first.
            /// </summary>
            List<int> select_an_edge_tile(MazeNode cur_node,MazeNode node_target)
            {
                List<Csort_wall> sorter = new List<Csort_wall>();
                float value;
                for (int i = 0; i < cur_node.m_edges.Count; i++)
                {
                    if (cur_node.m_edges[i][0].m_higher != -1 && cur_node.m_edge_neighbors[i].m_type != TRIANGLE
                        && cur_node.m_edge_neighbors[i].m_num_of_tile_neighbors <= 1)
                    {
                        value = Random.Range(0, 0.1f) + cur_node.m_edges[i][cur_node.m_edges[i].Count / 2].m_weight;
                        if (cur_node.m_edge_neighbors[i] == node_target)
                            value = -1.0f;
                        sorter.Add(new Csort_wall(value, i));
                    }
                }
                sorter.Sort();
                List<int> result = new List<int>();
                for (int i = 0; i < sorter.Count; i++)
                {
                    result.Add(sorter[i].m_index);
                }
                return result;
            }
            /// <summary>
            /// Union-find find: follows parent links to the root, the first negative entry, then
            /// points every cell on the walked path straight at that root. Example: m_cells = [1,
            /// 2, -3] and x = 0 return 2 and leave [2, 2, -3].
            /// </summary>
            int base_op(int x)
            {
                int r = m_cells[x];
                int root = x;
                while (r >= 0)
                {
                    root = r;
                    r = m_cells[r];
                }
                r = x;
                while (m_cells[r] >= 0)
                {
                    x = m_cells[r];
                    m_cells[r] = root;
                    r = x;
                }
                return root;
            }
            /// <summary>
            /// Union by size of two roots, which callers take from base_op. The root with the more
            /// negative entry, the larger set, becomes the parent and stores the summed negative
            /// size. Example: roots holding -3 and -1 merge under the first, which becomes -4. Ties
            /// put x under y. Non-root arguments would break the size counts.
            /// </summary>
            void unify_op(int x, int y)
            {
                int xroot = m_cells[x], yroot = m_cells[y];
                if (xroot < yroot)
                {
                    m_cells[y] = x;
                    m_cells[x] = xroot + yroot;
                }
                else
                {
                    m_cells[x] = y;
                    m_cells[y] = xroot + yroot;
                }
            }
            /// <summary>
            /// Single depth-first carve from node_seed. The top node opens the first listed edge to
            /// a cell in another set, pushes itself back and then the new cell, and marks that cell
            /// TRIANGLE; a node with no such edge is dropped. The target is only entered once the
            /// stack holds at least m_solution_depth - 2 nodes, 18 with the default 20. Stops when
            /// the target is on top and returns the stack as cell indices, or an empty list if the
            /// target is never reached.
            /// </summary>
            List<int> depth_first_search(MazeNode node_seed,MazeNode node_target)
            {
                List<MazeNode> searcher = new List<MazeNode>();
                searcher.Clear(); searcher.Add(node_seed);
                MazeNode node;
                int rx, ry;
                List<int> order = new List<int>();
                while (searcher.Count > 0)
                {
                    node = searcher[searcher.Count - 1];
                    node.m_visited = 1;
                    if (node == node_target) break;
                    searcher.RemoveAt(searcher.Count - 1);
                    order = select_an_edge(node);
                    for (int k = 0; k < order.Count; k++)
                    {
                        rx = base_op(node.m_index);
                        ry = base_op(node.m_edge_neighbors[order[k]].m_index);
                        if (rx != ry)
                        {
                            if ((node.m_edge_neighbors[order[k]] == node_target && searcher.Count >= m_solution_depth - 2)
                                || node.m_edge_neighbors[order[k]] != node_target)
                            {
                                searcher.Add(node);
                                node.m_subwalls.Add(node.m_edges[order[k]]);
                                node.m_edge_neighbors[order[k]].m_subwalls.Add(node.m_edges[order[k]]);
                                for (int i = 0; i < node.m_edges[order[k]].Count; i++)
                                {
                                    node.m_edges[order[k]][i].m_bDelete = true;
                                    // Unlike the other carving routines here, this one also takes
                                    // opened walls out of m_walls.
                                    m_walls.Remove(node.m_edges[order[k]][i]);
                                }
                                unify_op(rx, ry);
                                node.m_edge_neighbors[order[k]].m_type = TRIANGLE;
                                searcher.Add(node.m_edge_neighbors[order[k]]);
                                break;
                            }
                        }
                    }
                }
                List<int> res = new List<int>();

                for (int i = 0; i < searcher.Count; i++)
                {
                    res.Add(searcher[i].m_index);
                }
                searcher.Clear();
                return res;
            }
            /// <summary>
            /// Tile carving as a growing tree seeded at the start node. Each round picks a random
            /// entry of start_nodes and carves from it depth-first until the stack empties or
            /// reaches max cells. start_nodes mirrors the stack, so every carved cell that may
            /// still branch stays selectable. Each newly carved cell raises m_num_of_tile_neighbors
            /// of all its neighbours, which select_an_edge_tile reads. Walls left closed are copied
            /// to m_result_walls at the end.
            /// </summary>
            void depth_first_search_tile()
            {
                List<MazeNode> searcher = new List<MazeNode>();
                List<MazeNode> start_nodes = new List<MazeNode>();
                MazeNode node;
                int rx, ry;
                List<int> order = new List<int>();
                // Caps one depth-first run: a 10 x 10 grid gives max(2, 100 / 8) = 12 cells before
                // a new random branch point is chosen.
                int max = Mathf.Max(2, m_cols * m_rows / 8);
                start_nodes.Clear(); start_nodes.Add(m_start_maze_node);
                // Marking the start as carved and counting it for its neighbours lets the tile
                // rule apply around it from the first step.
                m_start_maze_node.m_type = TRIANGLE;
                for (int k = 0; k < m_start_maze_node.m_edge_neighbors.Count; k++)
                    m_start_maze_node.m_edge_neighbors[k].m_num_of_tile_neighbors++;
                while (start_nodes.Count > 0)
                {
                    searcher.Clear();
                    // The chosen entry is moved to the end of start_nodes, so the pop below
                    // removes it together with the node taken from searcher.
                    int s = Random.Range(0, start_nodes.Count);
                    searcher.Add(start_nodes[s]); start_nodes.RemoveAt(s);
                    start_nodes.Add(searcher[0]);
                    while (searcher.Count > 0 && searcher.Count < max)
                    {
                        node = searcher[searcher.Count - 1];
                        searcher.RemoveAt(searcher.Count - 1);
                        // start_nodes ends with this same node, so both lists drop it together; a
                        // node with no edge to carve is not pushed back and is never picked again.
                        start_nodes.RemoveAt(start_nodes.Count - 1);
                        node.m_visited = 1;
                        order = select_an_edge_tile(node,m_end_maze_node);
                        for (int k = 0; k < order.Count; k++)
                        {
                            rx = base_op(node.m_index);
                            ry = base_op(node.m_edge_neighbors[order[k]].m_index);
                            if (node.m_edge_neighbors[order[k]].m_type != TRIANGLE && rx != ry)
                            {
                                searcher.Add(node);
                                start_nodes.Add(node);
                                node.m_subwalls.Add(node.m_edges[order[k]]);
                                node.m_edge_neighbors[order[k]].m_subwalls.Add(node.m_edges[order[k]]);
                                for (int i = 0; i < node.m_edges[order[k]].Count; i++)
                                {
                                    node.m_edges[order[k]][i].m_bDelete = true;
                                }
                                unify_op(rx, ry);
                                node.m_edge_neighbors[order[k]].m_type = TRIANGLE;
                                searcher.Add(node.m_edge_neighbors[order[k]]);
                                start_nodes.Add(node.m_edge_neighbors[order[k]]);
                                // Every neighbour of the new cell, including the node it was
                                // carved from, now touches one more carved cell.
                                for (int i = 0; i < node.m_edge_neighbors[order[k]].m_edge_neighbors.Count; i++)
                                    node.m_edge_neighbors[order[k]].m_edge_neighbors[i].m_num_of_tile_neighbors++;
                                break;
                            }
                        }
                    }
                }
                // Collects every interior wall not marked opened; outer walls are already in
                // m_result_walls from construct_from_grids.
                for (int i = 0; i < m_walls.Count; i++)
                {
                    if (m_walls[i].m_bDelete) continue;
                    m_result_walls.Add(m_walls[i]);
                }
            }
            /// <summary>
            /// x carries the cell index in a float and is rounded to the nearest int; the whole
            /// exit, with its side code, is kept in m_start_maze_exit.
            /// </summary>
            public void set_start_maze_node(Vector2 exit)
            {
                m_start_maze_node = m_nodes[(int)Mathf.Round(exit.x)];
                m_start_maze_exit = exit;
            }
            public void set_end_maze_node(Vector2 exit)
            {
                m_end_maze_node = m_nodes[(int)Mathf.Round(exit.x)];
                m_end_maze_exit = exit;
            }
            /// <summary>
            /// Runs the seeded carve only for the exact name "depth_first_search"; any other string
            /// returns an empty list.
            /// </summary>
            public List<int> solution_maze(string method)
            {

                List<int> visitOrder = new List<int>();
                if (method == "depth_first_search")
                    visitOrder = depth_first_search(m_start_maze_node, m_end_maze_node);
                return visitOrder;
            }
            /// <summary>
            /// Solves from start to end over passages; for a tile maze where a path was found, it
            /// then closes some dead ends with FillTileRandom. The method argument is not read.
            /// </summary>
            public void get_solution_path(string method)
            {
                m_solution = solve_maze(m_start_maze_node, m_end_maze_node);
                if (m_solution.Count > 0 && m_maze_type ==MAZE_TYPE_TILE)
                    FillTileRandom();
            }
            public void get_solution_path(int start, int end)
            {
                m_solution = solve_maze(m_nodes[start], m_nodes[end]);
            }
            /// <summary>
            /// Carves with depth-first runs and random restarts. Every cell with neighbours is
            /// queued in shuffled order; normally the newest entry continues the current path, but
            /// on the first step, and whenever the neighbour checks since the last restart reach a
            /// fresh threshold of 5 plus Random.Range(0, 5), that is 5 to 9, the oldest entry is
            /// taken. Node types are not used, so only the union-find test keeps the passages free
            /// of loops. Closed walls go to m_result_walls.
            /// </summary>
            void Recursive_backtracker()
            {
                
                List<MazeNode> searcher = new List<MazeNode>();
                MazeNode node;
                List<int> visitOrder = new List<int>();
                searcher.Clear();
                int rx, ry;
                for (int i = 0; i < m_rows * m_cols; i++)
                {
                    if (m_nodes[i].m_edge_neighbors.Count > 0)
                        searcher.Add(m_nodes[i]);
                }
                ListExtention.Shuffle(searcher);
                int num = 5;
                int ss = 0;
                while (searcher.Count > 0)
                {
                    if (ss >= (num+Random.Range(0,num)) || ss == 0)
                    {
                        node = searcher[0];
                        searcher.RemoveAt(0);
                        ss = 0;
                    }
                    else
                    {
                        node = searcher[searcher.Count - 1];
                        searcher.RemoveAt(searcher.Count - 1);
                    }
                    node.m_visited = 1;
                    visitOrder.Clear();
                    for (int i = 0; i < node.m_edge_neighbors.Count; i++) visitOrder.Add(i);
                    ListExtention.Shuffle(visitOrder);
                    for (int k = 0; k < visitOrder.Count; k++)
                    {
                        ss++;
                        rx = base_op(node.m_index);
                        ry = base_op(node.m_edge_neighbors[visitOrder[k]].m_index);
                        if (rx != ry)
                        {
                            searcher.Add(node);
                            node.m_subwalls.Add(node.m_edges[visitOrder[k]]);
                            node.m_edge_neighbors[visitOrder[k]].m_subwalls.Add(node.m_edges[visitOrder[k]]);
                            for (int i = 0; i < node.m_edges[visitOrder[k]].Count; i++)
                            {
                                node.m_edges[visitOrder[k]][i].m_bDelete = true;
                            }
                            unify_op(rx, ry);
                            searcher.Add(node.m_edge_neighbors[visitOrder[k]]);
                            break;
                        }
                    }
                }
                for (int i = 0; i < m_walls.Count; i++)
                {
                    if (m_walls[i].m_bDelete) continue;
                    m_result_walls.Add(m_walls[i]);
                }
            }
            /// <summary>
            /// Kruskal-style carve: gathers every node's edge lists, so each interior list appears
            /// once per side, orders them by shuffle and a noisy weight key, then takes them from
            /// the end. A list already marked, or an outer wall, is skipped, which also discards
            /// the second copy of each interior list. A wall is kept when its cells are already in
            /// one set, or when both labels are 0 or more and differ; otherwise it is opened and
            /// its cells join one set. With the labels construct_from_grids assigns, 0 or -1, only
            /// the same-set test applies.
            /// </summary>
            void Union_find()
            {
                
                List<List<MazeWall>> l1 = new List<List<MazeWall>>();
                List<List<MazeWall>> l2 = new List<List<MazeWall>>();
                List<MazeWall> wall=new List<MazeWall>();
                int rx, ry;
                List<Csort_wall> sorter = new List<Csort_wall>();
                l1.Clear();
                for (int i = 0; i < m_nodes.Count; i++)
                {
                    l1.AddRange(m_nodes[i].m_edges.GetRange(0, m_nodes[i].m_edges.Count));
                }
                float w;
                ListExtention.Shuffle(l1); 
                ListExtention.Shuffle(l1); 
                ListExtention.Shuffle(l1);
                sorter.Clear(); l2.Clear();
                for (int i = 0; i < l1.Count; i++)
                {
                    // Key 2 - r * weight with r in [0.1, 1]; with zero weights every key is 2.
                    w = 2-Random.Range(0.1f, 1)*l1[i][0].m_weight;
                    sorter.Add(new Csort_wall(w, i));
                }
                sorter.Sort();
                for (int i = 0; i < sorter.Count; i++)
                {
                    l2.Add(l1[sorter[i].m_index]);
                }
                l1 = l2;
                while (l1.Count > 0)
                {
                    // get last wall;
                    wall = l1[l1.Count - 1];
                    l1.RemoveAt(l1.Count - 1);
                    // the two neightbouring cells of this wall;
                    if (wall[0].m_bDelete || wall[0].m_higher == -1)
                    {
                        continue;
                    }
                    rx = base_op(wall[0].m_lower);
                    ry = base_op(wall[0].m_higher);
                    // if neighbors of this state are all reachable from the start cell,
                    // then this wall can't be destroyed;
                    if (
                        ((m_nodes[wall[0].m_lower].m_label >= 0 &&
                        m_nodes[wall[0].m_higher].m_label >= 0 &&
                        m_nodes[wall[0].m_lower].m_label != m_nodes[wall[0].m_higher].m_label)
                        || rx == ry))
                    {
                        m_result_walls.AddRange(wall.GetRange(0, wall.Count));
                        for (int i = 0; i < wall.Count; i++)
                            wall[i].m_bDelete = true;
                    }
                    else
                    {
                        for (int i = 0; i < wall.Count; i++)
                            wall[i].m_bDelete = true;
                        unify_op(rx, ry);
                        m_nodes[wall[0].m_lower].m_subwalls.Add(wall);
                        m_nodes[wall[0].m_higher].m_subwalls.Add(wall);
                    }
                }
            }
            /// <summary>
            /// Wall-maze carving used by create_maze. It uses the same growing-tree scheme as
            /// depth_first_search_tile, without the neighbour-count rule or target preference, and
            /// the start node is not marked TRIANGLE; the union-find test still keeps the passages
            /// a tree. Cells left out of the mask, and open cells not joined to the start through
            /// other open cells, are never carved.
            /// </summary>
            void depth_first_search()
            {
                List<MazeNode> searcher = new List<MazeNode>();
                List<MazeNode> start_nodes = new List<MazeNode>();
                MazeNode node;
                int rx, ry;
                List<int> order=new List<int>();
                // Same run cap as the tile version: max(2, rows * cols / 8).
                int max = Mathf.Max(2, m_cols * m_rows / 8);
                start_nodes.Clear(); start_nodes.Add(m_start_maze_node);
                while (start_nodes.Count > 0)
                {
                    searcher.Clear();
                    int s = Random.Range(0, start_nodes.Count);
                    searcher.Add(start_nodes[s]); start_nodes.RemoveAt(s);
                    start_nodes.Add(searcher[0]);
                    while (searcher.Count > 0 && searcher.Count < max)
                    {
                        node = searcher[searcher.Count - 1];
                        searcher.RemoveAt(searcher.Count - 1);
                        start_nodes.RemoveAt(start_nodes.Count - 1);
                        node.m_visited = 1;
                        order = select_an_edge(node);
                        for (int k = 0; k < order.Count; k++)
                        {
                            rx = base_op(node.m_index);
                            ry = base_op(node.m_edge_neighbors[order[k]].m_index);
                            if (node.m_edge_neighbors[order[k]].m_type != TRIANGLE && rx != ry)
                            {
                                searcher.Add(node);
                                start_nodes.Add(node);
                                node.m_subwalls.Add(node.m_edges[order[k]]);
                                node.m_edge_neighbors[order[k]].m_subwalls.Add(node.m_edges[order[k]]);
                                for (int i = 0; i < node.m_edges[order[k]].Count; i++)
                                {
                                    node.m_edges[order[k]][i].m_bDelete = true;
                                }
                                unify_op(rx, ry);
                                node.m_edge_neighbors[order[k]].m_type = TRIANGLE;
                                searcher.Add(node.m_edge_neighbors[order[k]]);
                                start_nodes.Add(node.m_edge_neighbors[order[k]]);
                                break;
                            }
                        }
                    }
                }
                for (int i = 0; i < m_walls.Count; i++)
                {
                    if (m_walls[i].m_bDelete) continue;
                    m_result_walls.Add(m_walls[i]);
                }
            }
            /// <summary>
            /// Node types act as states here: the start becomes RECT, a cell joining the maze
            /// becomes TRIANGLE, and its NODE neighbours become RECT and are inserted at random
            /// queue positions. A cell still RECT after its turn is put back at the front of the
            /// queue.
            /// </summary>
            void Prim()
            {
                List<MazeNode> searcher = new List<MazeNode>();
                MazeNode node;
                List<int> visitOrder=new List<int>();
                m_start_maze_node.m_type = RECT;
                searcher.Clear();
                for (int i = 0; i < m_rows*m_cols; i++)
                {
                    // Only cells with one to three interior neighbours are queued at first; on a
                    // full grid of at least 2 x 2 cells these are the cells along the outer edge.
                    if (m_nodes[i].m_edge_neighbors.Count > 0 && m_nodes[i].m_edge_neighbors.Count < 4)
                        searcher.Add(m_nodes[i]);
                }
                ListExtention.Shuffle(searcher);
                Debug.Log("Prim: #:" + searcher.Count);
                while (searcher.Count > 0)
                {
                    node = searcher[searcher.Count - 1];
                    searcher.RemoveAt(searcher.Count - 1);
                    visitOrder = select_an_edge(node);
                    for (int k = 0; k < visitOrder.Count; k++)
                    {
                        if (node.m_edge_neighbors[visitOrder[k]].m_type == TRIANGLE)
                        {
                            node.m_subwalls.Add(node.m_edges[visitOrder[k]]);
                            node.m_edge_neighbors[visitOrder[k]].m_subwalls.Add(node.m_edges[visitOrder[k]]);
                            for (int i = 0; i < node.m_edges[visitOrder[k]].Count; i++)
                            {
                                node.m_edges[visitOrder[k]][i].m_bDelete = true;
                            }
                            node.m_type = TRIANGLE;
                            for (int i = 0; i < node.m_edge_neighbors.Count; i++)
                            {
                                if (node.m_edge_neighbors[i].m_type == NODE)
                                {
                                    node.m_edge_neighbors[i].m_type = RECT;
                                    searcher.Insert(Random.Range(0, searcher.Count), node.m_edge_neighbors[i]);
                                }
                            }
                            break;
                        }
                    }
                    if (node.m_type == RECT)
                        searcher.Insert(0, node);
                }
                for (int i = 0; i < m_walls.Count; i++)
                {
                    if (m_walls[i].m_bDelete) continue;
                    m_result_walls.Add(m_walls[i]);
                }
            }
            /// <summary>
            /// Depth-first walk over opened passages from node_seed, after resetting every node's
            /// visited flag so repeated calls work. visitOrder mirrors the current branch: a node
            /// is appended when it first reaches the top and removed when it is popped with no
            /// unvisited passage left, so on reaching node_target it holds the path from seed to
            /// target. Example: passages 0-1 and 1-2 with seed 0 and target 2 give [0, 1, 2].
            /// Returns an empty list when the target is unreachable.
            /// </summary>
            public List<int> solve_maze(MazeNode node_seed, MazeNode node_target)
            {
                List<MazeNode> searcher = new List<MazeNode>();
                MazeNode node;
                List<int> visitOrder = new List<int>();
                for (int i = 0; i < m_nodes.Count; i++)
                    m_nodes[i].m_visited = 0;
                searcher.Clear(); searcher.Add(node_seed);
                while (searcher.Count > 0)
                {
                    node = searcher[searcher.Count - 1];
                    if (node.m_visited == 0) 
                    { 
                        visitOrder.Add(node.m_index);
                        node.m_visited = 1;
                    }
                    if (node == node_target) break;
                    bool b = false;
                    // Pushes every unvisited neighbour across a passage, taking whichever end of
                    // the wall is not this node. Exit openings added by set_exits have m_higher -1
                    // and m_lower equal to this node, so both tests fail and they are skipped.
                    for (int i = 0; i < node.m_subwalls.Count; i++)
                    {
                        int a = node.m_subwalls[i][0].m_higher;
                        int r = node.m_subwalls[i][0].m_lower;
                        if (a != node.m_index && a != -1 && m_nodes[a].m_visited == 0)
                        {
                            searcher.Add(m_nodes[a]);
                            b = true;
                        }
                        else if (r != node.m_index && r != -1 && m_nodes[r].m_visited == 0)
                        {
                            searcher.Add(m_nodes[r]);
                            b = true;
                        }
                    }
                    if (!b)
                    {
                        searcher.RemoveAt(searcher.Count - 1);
                        visitOrder.RemoveAt(visitOrder.Count - 1);
                    }
                }
                searcher.Clear();
                return visitOrder;
            }
            /// <summary>
            /// Dispatches on the maze type: tile mazes use depth_first_search_tile and any other
            /// type uses depth_first_search. Start and end nodes must be set first.
            /// </summary>
            public void create_maze()
            {
                if (m_maze_type == MAZE_TYPE_TILE)
                    depth_first_search_tile();
                else
                    depth_first_search();

            }
            /// <summary>
            /// Turns the passage graph into a rooted tree below n, recursively: each unvisited cell
            /// across a passage becomes a kid. An already visited node returns 0, so no node is
            /// added twice and the recursion ends. m_visited must be cleared beforehand, since
            /// solve_maze leaves it set on the nodes it visited.
            /// </summary>
            public int build_tree(MazeNode n)
            {
                if (n.m_visited == 1) return 0;
                n.m_visited = 1;
                n.m_kids.Clear();
				int index;
                for (int i = 0; i < n.m_subwalls.Count; i++)
                {
					index=n.m_subwalls[i][0].m_lower==n.m_index?n.m_subwalls[i][0].m_higher:n.m_subwalls[i][0].m_lower;
                    if (build_tree(m_nodes[index]) != 0)
                        n.m_kids.Add(m_nodes[index]);
                }
                return 1;
            }
            /// <summary>
            /// Start node if one is set, otherwise the first cell.
            /// </summary>
            public MazeNode get_first_node()
            {
                if (m_start_maze_node != null) return m_start_maze_node;
                return m_nodes[0];
            }
            /// <summary>
            /// Post-order pass over the tree from build_tree. m_distance is the largest kid
            /// distance plus the number of kids, and m_furthest is the furthest node under that
            /// kid. m_length, m_first and m_second take the longer of the best path inside one
            /// kid's subtree and the path through this node joining its two farthest kids. Example:
            /// a node with one leaf kid gets distance 1 and, since (0 + 1) + (0 + 1) = 2 &gt; 0,
            /// length 2 from the leaf to the node itself.
            /// </summary>
            public void analyse_tree(MazeNode n)
            {
                MazeNode ptr;
                int i = n.m_kids.Count;
                int dt2, dt1; dt2 = dt1 = 0;
                int Lt2 = 0;
                MazeNode dFn, Ln, Fn;
                dFn = Ln = Fn = null;
                if (i == 0)
                {
                    n.m_first = n.m_second = n.m_furthest = n;
                    n.m_length = n.m_distance = 0;
                    return;
                }
                // Kids are visited last to first and the >= tests let later ones win, so ties go
                // to the kid with the lowest index.
                while ((i = i - 1) >= 0)
                {
                    ptr = n.m_kids[i];
                    analyse_tree(ptr);
                    if (ptr.m_length >= Lt2)
                    {
                        Lt2 = ptr.m_length;
                        Fn = ptr;
                    }
                    if (ptr.m_distance >= dt2)
                    {
                        dt1 = dt2;
                        Ln = dFn;
                        dt2 = ptr.m_distance;
                        dFn = ptr;
                    }
                    else if (ptr.m_distance >= dt1)
                    {
                        dt1 = ptr.m_distance;
                        Ln = ptr;
                    }
                }
                dt2 += n.m_kids.Count;
                dt1 += n.m_kids.Count;
                n.m_distance = dt2;
                n.m_furthest = dFn.m_furthest;
                if (dt2 + dt1 > Lt2)
                {
                    n.m_length = dt2 + dt1;
                    n.m_first = dFn.m_furthest;
                    n.m_second = (Ln != null) ? Ln.m_furthest : n;
                }
                else
                {
                    n.m_length = Lt2;
                    n.m_first = Fn.m_first;
                    n.m_second = Fn.m_second;
                }
            }
            /// <summary>
            /// For each exit, with the cell index in x and the side code in y, collects the cell's
            /// outer walls into slots: 0 is the xLeft wall, 1 the xRight wall, 2 the yTop wall and
            /// 3 the yBottom wall. It opens the slot named by the side code, or a random filled
            /// slot when the code is negative or that slot is empty. Opening removes the wall from
            /// m_result_walls and adds its edge list to the cell's passages. Side codes must lie in
            /// -1 to 3.
            /// </summary>
            public void set_exits(List<Vector2> elabel)
            {
                float xLeft=float.PositiveInfinity, xRight=float.NegativeInfinity, 
                    yTop=float.PositiveInfinity, yBottom=float.NegativeInfinity;
				for(int i=0;i<elabel.Count;i++)		
				{
					int index=(int)Mathf.Round(elabel[i].x);
					int type=(int)Mathf.Round(elabel[i].y);
					List<MazeWall> list=new List<MazeWall>();
	                // Corners come back as (xLeft, yTop), (xLeft, yBottom), (xRight, yBottom),
	                // (xRight, yTop); for cells from AUMaze.create_maze, yTop is the smaller y.
	                // Each variable receives two corners that share that coordinate, so the last
	                // write leaves the right value.
	                m_grids[index].get_gridcell(ref xLeft, ref yTop,
		                                        ref xLeft, ref yBottom,
		                                        ref xRight, ref yBottom,
		                                        ref xRight, ref yTop);
					for(int j=0;j<4;j++)
					{
						list.Add(null);
					}
					for(int i2=0;i2<m_result_walls.Count;i2++)
					{
     		     		if(m_result_walls[i2].m_higher==-1&&m_result_walls[i2].m_lower==index)
						{
							MazeWall w=m_result_walls[i2];
                       		if ((w.m_start_x == xLeft && w.m_start_y == yTop &&
	                            w.m_end_x == xLeft && w.m_end_y == yBottom) ||
	                             (w.m_start_x == xLeft && w.m_start_y == yBottom &&
	                               w.m_end_x == xLeft && w.m_end_y == yTop)
	                            )
								list[0]=w;
							else if ((w.m_start_x == xRight && w.m_start_y == yTop &&
                            	w.m_end_x == xRight && w.m_end_y == yBottom) ||
                             	(w.m_start_x == xRight && w.m_start_y == yBottom &&
                               	w.m_end_x == xRight && w.m_end_y == yTop)
                            	)
								list[1]=w;
							else if ((w.m_start_x == xLeft && w.m_start_y == yTop &&
                            	w.m_end_x == xRight && w.m_end_y == yTop) ||
                             	(w.m_start_x == xRight && w.m_start_y == yTop &&
                               	w.m_end_x == xLeft && w.m_end_y == yTop)
                            	)
								list[2]=w;
							else if ((w.m_start_x == xLeft && w.m_start_y == yBottom &&
                            	w.m_end_x == xRight && w.m_end_y == yBottom) ||
                             	(w.m_start_x == xRight && w.m_start_y == yBottom &&
                               	w.m_end_x == xLeft && w.m_end_y == yBottom)
                            	)
								list[3]=w;
						}
					}
					// The type < 0 test runs first, so list[-1] is never read; ReferenceEquals
					// avoids MazeWall's == operator, which reads both operands' fields.
					if(type<0||ReferenceEquals(list[type], null))
					{
						for (int i2 = 0; i2 < list.Count; i2++)
                    	{
                        	if (ReferenceEquals(list[i2], null))
                        	{
                            	list.RemoveAt(i2);
                            	i2--;
                        	}
                    	}
                    	// A cell with no outer wall, one surrounded by open cells, cannot be
                    	// opened; the method then returns, and any later exits in the list are not
                    	// processed.
                    	if (list.Count == 0)
                        	return;
                    	// A random index into the compacted list, so it no longer follows the slot
                    	// numbering.
                    	type = Random.Range(0, list.Count);
					}
					for(int i2=0;i2<m_nodes[index].m_edges.Count;i2++)
					{
						// Matches by endpoints through MazeWall's ==, which compares coordinates
						// rather than references.
						if(m_nodes[index].m_edges[i2][0]==list[type])
						{
                    		m_nodes[index].m_subwalls.Add(m_nodes[index].m_edges[i2]);
							break;
						}
					}
					m_result_walls.Remove(list[type]);
                }
            }
            /// <summary>
            /// Writes an EPS drawing to the user data folder. Every cell is filled white, solution
            /// cells are filled red, cell outlines are stroked white at width 0.1, then walls are
            /// drawn black, outer walls at width 1 and interior walls at 0.5. region[0] and
            /// region[1] give the bounding box. File.CreateText overwrites any existing file of
            /// that name.
            /// </summary>
            public void output_postscript(string fname, List<Vector2> region)
            {
                string full_name = PageManager.Instance.userDataDir+"/" + fname;
                using (StreamWriter ss = File.CreateText(full_name))
                {
                    ss.WriteLine("%!PS-Adobe-2.0 EPSF-2.0\n%%Title: Maze\n%%Creator: Sam Rivers");
                    ss.WriteLine("%%BoundingBox: " + region[0].x + " " + region[0].y + " " + region[1].x + " " + region[1].y);
                    int c;
                    float x1, y1, x2, y2;
                    for (int i=0; i<m_nodes.Count;i++)
                    {
                        c = m_nodes[i].m_label;
                        if (c == -1) c = 19;
                        ss.WriteLine("1 1 1 setrgbcolor");
                        for (int j = 0;  j< m_nodes[i].m_boundary.Count; j++)
                        {
                            m_nodes[i].m_boundary[j].get_line(out x1, out y1, out x2, out y2);
                            if (j == 0)
                                ss.WriteLine(x1 + " " + y1 + " moveto");
                            ss.WriteLine(x2 + " " + y2 + " lineto");
                        }
                        ss.WriteLine("closepath");
                        ss.WriteLine("fill");
                    }

                    ss.WriteLine("1 0 0 setrgbcolor");
                    for (int i = 0; i < m_solution.Count; i++)
                    {
                        for (int j = 0; j < m_nodes[m_solution[i]].m_boundary.Count; j++)
                        {
                            m_nodes[m_solution[i]].m_boundary[j].get_line(out x1, out y1, out x2, out y2);
                            if (j == 0)
                                ss.WriteLine(x1 + " " + y1 + " moveto");
                            ss.WriteLine(x2 + " " + y2 + " lineto");
                        }
                        ss.WriteLine("closepath");
                        ss.WriteLine("fill");
                    }
                    ss.WriteLine("1.0 setgray");
                    ss.WriteLine("0.1 setlinewidth");
                    for (int i = 0; i < m_nodes.Count; i++)
                    {
                        for (int j = 0; j < m_nodes[i].m_boundary.Count; j++)
                        {
                            m_nodes[i].m_boundary[j].get_line(out x1, out y1, out x2, out y2);
                            if (j == 0)
                                ss.WriteLine(x1 + " " + y1 + " moveto");
                            ss.WriteLine(x2 + " " + y2 + " lineto");
                        }
                        ss.WriteLine("stroke");
                    }
                    #region output wall
                    ss.WriteLine("0.0 setgray");
                    for (int i = 0; i < m_result_walls.Count; i++)
                    {
                        if (m_result_walls[i].m_higher == -1)
                            ss.WriteLine("1 setlinewidth");
                        else
                            ss.WriteLine("0.5 setlinewidth");

                         
                        ss.WriteLine(m_result_walls[i].m_start_x + " " + m_result_walls[i].m_start_y + "  moveto");
                        ss.WriteLine(m_result_walls[i].m_end_x + " " + m_result_walls[i].m_end_y + "  lineto");
                        ss.WriteLine("stroke");
                        
                    }
                    #endregion
                    ss.WriteLine("stroke");
                    ss.WriteLine("/Symbol findfont 8 scalefont setfont");
                    ss.WriteLine("0 1 0 setrgbcolor");

                    // Each of these lines begins with %, so PostScript reads it as a comment and
                    // draws nothing.
                    ss.WriteLine("%(\\254) show %left arrow"); ss.WriteLine("%(\\255) show %up arrow"); ss.WriteLine("%(\\256) show %right arrow"); ss.WriteLine("%(\\257) show %down arrow");
                    ss.WriteLine("showpage");
                }
            }
            public List<MazeWall> getMazeWalls()
            {
				return m_result_walls;
            }
			public Rect get_maze_cell_rect(int index){
				float xLeft,yBottom,xRight,yTop;
        		m_nodes[index].m_boundary[0].get_line(out xLeft,out yBottom,out xRight,out yTop);
				float w,h;
				m_nodes[index].m_boundary[1].get_line(out xRight,out yTop,out w,out h);
		        return new Rect(xLeft,yBottom,w-xLeft,h-yBottom);
			}
			/// <summary>
			/// One rect per solution cell, in path order from start to end.
			/// </summary>
			public List<Rect> getSolutionPathRects()
			{
				List<Rect> rs=new List<Rect>();
                for (int i = 0; i < m_solution.Count; i++)
                {
                    rs.Add(get_maze_cell_rect(m_solution[i]));
                }
                return rs;
			}
            /// <summary>
            /// True when node1 and node2 share a row or column and every step between them crosses
            /// an opened passage; false for the same cell or for cells differing in both row and
            /// column. With is_neighbor set, the cells must also be adjacent. Example with 10
            /// columns: cells 3 and 23 share column 3, so the walk checks passages 3-13 and 13-23.
            /// </summary>
            public bool is_two_node_straight_arrivalable(int node1, int node2,bool is_neighbor)
            {
                int col1 = node1 % m_cols;
                int row1 = node1 / m_cols;
                int col2 = node2 % m_cols;
                int row2 = node2 / m_cols;
                int a= 0;
                int n0 = node1;
                int n1;
                int region_num=0;
                if (col1 == col2 && row1 == row2) 
                    return false;
                if (col1 != col2 && row1 != row2)
                    return false;
                if (col1 == col2)
                {
                    a = row1 < row2 ? m_cols : -m_cols; region_num = Mathf.Abs(row1 - row2);
                }
                else if (row1 == row2)
                {
                    a = col1 < col2 ? 1 : -1; region_num = Mathf.Abs(col1 - col2);
                }
                if (is_neighbor && region_num != 1)
                    return false;
                n1 = n0 + a;
                for (int i = 0; i < region_num; i++)
                {
                    bool found = false;
                    for(int j=0;j<m_nodes[n0].m_subwalls.Count;j++)
                    {
                        // A passage matches in either order of its lower and higher cells.
                        if ((m_nodes[n0].m_subwalls[j][0].m_lower == n0 && m_nodes[n0].m_subwalls[j][0].m_higher ==n1) ||
                            (m_nodes[n0].m_subwalls[j][0].m_higher == n0 && m_nodes[n0].m_subwalls[j][0].m_lower == n1))
                        {
                            found = true;
                            n0 = n1; n1 = n0 + a; break;
                        }
                    }
                    if (!found)
                        return false;
                }
                return true;
            }
            public int get_start_cell_index()
            {
                if (m_solution.Count < 1) return -1;
                return m_solution[0];
            }
            public int get_end_cell_index()
            {
                if (m_solution.Count < 2) return -1;
                return m_solution[m_solution.Count - 1];
            }
            /// <summary>
            /// Closes up to rows * cols / 10 dead ends, 10 on a 10 x 10 grid. A candidate is a
            /// carved cell with exactly one passage that is neither start nor end. Its passage
            /// walls go back to m_result_walls, the cell returns to NODE, and the passage is
            /// removed from both cells; the neighbour becomes a candidate if that leaves it a dead
            /// end, so whole branches can shrink. Cells inside the solved path keep their two path
            /// passages, so the path in m_solution stays open.
            /// </summary>
            void FillTileRandom()
            {
                int c = m_cols * m_rows / 10;
                int i = 0;
              
                List<MazeNode> selector = new List<MazeNode>();
                for (int j = 0; j < m_nodes.Count; j++)
                {
                    if (m_nodes[j].m_subwalls.Count == 1 && 
                        m_nodes[j].m_type == TRIANGLE &&
                        m_nodes[j] != m_start_maze_node && 
                        m_nodes[j] != m_end_maze_node)
                        selector.Add(m_nodes[j]);
                }
                while (i < c && selector.Count > 0)
                {
                    int j = Random.Range(0, selector.Count);
                    MazeNode node = selector[j];
                    selector.RemoveAt(j);
                    node.m_type = NODE;
                    // The cell at the other end of the only passage.
                    int index = node.m_subwalls[0][0].m_higher == node.m_index ? node.m_subwalls[0][0].m_lower : node.m_subwalls[0][0].m_higher;
                    MazeNode new_node = m_nodes[index];

                    for (int k = 0; k < node.m_subwalls[0].Count; k++)
                    {
                        node.m_subwalls[0][k].m_bDelete = false;
                        m_result_walls.Add(node.m_subwalls[0][k]);
                    }
                    // Both cells hold the same list object in m_subwalls, so Remove finds it by
                    // reference.
                    new_node.m_subwalls.Remove(node.m_subwalls[0]);
                    node.m_subwalls.RemoveAt(0);
                    if (new_node.m_subwalls.Count == 1 && 
                        new_node.m_type == TRIANGLE && 
                        new_node !=m_start_maze_node && 
                        new_node != m_end_maze_node)
                    {
                        selector.Add(new_node);
                    }
                    i++;
                }
            }

            /// <summary>
            /// Joins walls into polylines. It takes outer walls and interior walls beside a
            /// TRIANGLE cell, then grows each chain from its first wall by attaching any remaining
            /// wall that shares an endpoint with either end. Each added vertex is moved at random
            /// by up to 10% of the cell size per axis, while sp and ep keep the exact coordinates
            /// so endpoint matching stays exact; the first wall's two points are not moved. At a
            /// junction a chain takes the first matching wall, and the others join only a chain
            /// that later ends there.
            /// </summary>
            public List<List<AUPathMesh.VertexData>> get_connected_maze_walls()
            {
                float MAZE_WIDTH = 4f;
                List<List<AUPathMesh.VertexData>> all_walls = new List<List<AUPathMesh.VertexData>>();
                Vector3 sp, ep;
                List<MazeWall> removed_walls=new List<MazeWall>();
                for (int i = 0; i < m_result_walls.Count; i++)
                {
                    if (m_result_walls[i].m_higher == -1 || 
                        (m_result_walls[i].m_higher!=-1 && 
                    (m_nodes[m_result_walls[i].m_higher].m_type == TRIANGLE ||
                    m_nodes[m_result_walls[i].m_lower].m_type == TRIANGLE)))
                    {
                        removed_walls.Add(m_result_walls[i]);
                    }
                }
                // Jitter bounds: a 136.6 x 76.8 cell allows up to ±13.66 in x and ±7.68 in y.
                float jx=m_cell_width*0.1f,jy=m_cell_height*0.1f;
                while (removed_walls.Count > 0)
                {
                    List<AUPathMesh.VertexData> walls = new List<AUPathMesh.VertexData>();
                    MazeWall mw = removed_walls[0]; removed_walls.RemoveAt(0);
                    sp = new Vector3(mw.m_start_x, mw.m_start_y, 0);
                    ep = new Vector3(mw.m_end_x, mw.m_end_y, 0);
                    walls.Add(new AUPathMesh.VertexData(sp, MAZE_WIDTH));
                    walls.Add(new AUPathMesh.VertexData(ep, MAZE_WIDTH));
                    while (true)
                    {
                        bool bChanged = false;
                        for (int j = 0; j < removed_walls.Count; j++)
                        {
                            // A match at the chain start extends it backwards by inserting at
                            // index 0; j-- with continue rechecks the wall that RemoveAt moved
                            // into slot j.
                            if (removed_walls[j].m_start_x == sp.x && removed_walls[j].m_start_y == sp.y)
                            {
                                sp.x = removed_walls[j].m_end_x;
                                sp.y = removed_walls[j].m_end_y;
                                walls.Insert(0, new AUPathMesh.VertexData(sp + 
                                    new Vector3(Random.Range(-jx,jx),Random.Range(-jy,jy),0), MAZE_WIDTH));
                                removed_walls.RemoveAt(j);
                                bChanged = true; j--;
                                continue;
                            }
                            if (removed_walls[j].m_end_x == sp.x && removed_walls[j].m_end_y == sp.y)
                            {
                                sp.x = removed_walls[j].m_start_x;
                                sp.y = removed_walls[j].m_start_y;
                                walls.Insert(0, new AUPathMesh.VertexData(sp + 
                                    new Vector3(Random.Range(-jx,jx),Random.Range(-jy,jy),0), MAZE_WIDTH));
                                removed_walls.RemoveAt(j);
                                bChanged = true; j--;
                                continue;
                            }
                            if (removed_walls[j].m_start_x == ep.x && removed_walls[j].m_start_y == ep.y)
                            {
                                ep.x = removed_walls[j].m_end_x;
                                ep.y = removed_walls[j].m_end_y;
                                walls.Add(new AUPathMesh.VertexData(ep + 
                                    new Vector3(Random.Range(-jx,jx),Random.Range(-jy,jy),0), MAZE_WIDTH));
                                removed_walls.RemoveAt(j);
                                bChanged = true; j--;
                                continue;
                            }
                            if (removed_walls[j].m_end_x == ep.x && removed_walls[j].m_end_y == ep.y)
                            {
                                ep.x = removed_walls[j].m_start_x;
                                ep.y = removed_walls[j].m_start_y;
                                walls.Add(new AUPathMesh.VertexData(ep + 
                                    new Vector3(Random.Range(-jx,jx),Random.Range(-jy,jy),0), MAZE_WIDTH));
                                removed_walls.RemoveAt(j);
                                bChanged = true; j--;
                                continue;
                            }
                        }
                        // Stops when a full pass attaches nothing.
                        if (!bChanged) break;
                    }
                    all_walls.Add(walls);
                }
                Debug.Log("exit ConnectMazeWalls: " + all_walls.Count);
                return all_walls;
            }
        }
    }
}
