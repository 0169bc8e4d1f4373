/*
 * Builds and runs a tap-to-walk maze page. Awake starts loading the hint, solution and wall
 * materials. Start launches a scripted walk animation and polls until a wall material has arrived,
 * then CreateMaze builds a new AUMaze, turns its walls and solution into meshes and resets the
 * character. Touches and the solve button build a hint path of cell centres, which
 * m_character_navigation_anim walks the character along while erasing the drawn hint line. Update
 * advances all three AUBasicAnim instances by hand and picks the facing animation from
 * frame-to-frame movement. Reaching the end cell starts the move-out animation, and when it ends
 * the scene changes.
 */
using Calmenia.BookEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay
{
    /// <summary>
    /// Implements the framework listener interfaces so it is called back when an animation ends, a
    /// button is released, the scene changes or the layer is touched; all three handled touch
    /// phases lead into DetectNavigation.
    /// </summary>
    public class DalviZaCrazyHairDay_MazeGame : MonoBehaviour, AUBasicAnimListener, AUButtonListener, AUSceneListener, AUTouchListener
    {
        /// <summary>
        /// Template copied into a new Material for each mesh built by CreateMazeWallGameObject.
        /// </summary>
        private Material m_maze_wall_material;
        /// <summary>
        /// Loaded in Awake and copied into a new Material for the solution mesh of each maze.
        /// </summary>
        private Material m_maze_solution_material;
        /// <summary>
        /// Solution mesh of the current maze; it is parented under the maze root and created
        /// inactive.
        /// </summary>
        private GameObject m_maze_solution_go;
        /// <summary>
        /// Maze model for the current round, rebuilt by each CreateMaze; it is null until the first
        /// build, which DetectNavigation checks before using it.
        /// </summary>
        private AUMaze m_maze_creator;
        /// <summary>
        /// First holds the generator's solutionPath; StartSolve replaces it with the path from the
        /// character's current cell to the end cell.
        /// </summary>
        private List<Rect> m_maze_solution;
        private List<AUMaze.MazeWall> m_maze_walls;
        /// <summary>
        /// Found by name in Awake; every animation in this class moves, scales or re-animates this
        /// object.
        /// </summary>
        private GameObject m_maze_character;
        private int m_maze_solve_index;
        /// <summary>
        /// Centre of the start cell at the character's depth; it seeds the hint path.
        /// </summary>
        private Vector3 m_character_position;
        /// <summary>
        /// Set once the solve button starts the automatic walk and cleared only by CreateMaze;
        /// while set, touches are ignored and the solve button does nothing.
        /// </summary>
        private bool m_start_solve;
        /// <summary>
        /// Cell the current walk is heading to; OnBasicAnimEnded compares it with the end cell to
        /// decide whether the maze is finished.
        /// </summary>
        private int m_character_cur_index;
        /// <summary>
        /// Passed to every AUAssetLoader call so the loads run as coroutines on this component.
        /// </summary>
        private CoroutineManager m_coroutine_manager;
        /// <summary>
        /// Gate for touch input; it becomes true when the move-in animation ends or when
        /// playMoveInAnim skips the entrance.
        /// </summary>
        private bool m_character_movable;
        /// <summary>
        /// Hint line mesh object; CreateHintLine replaces it and the end of each walk destroys it.
        /// </summary>
        private GameObject m_hintline_go;
        private GameObject m_maze_root;
        /// <summary>
        /// Cell at the tip of the planned hint path; new taps must be reachable in a straight line
        /// from this cell rather than from the character.
        /// </summary>
        private int m_curreint_hint_cell_index;
        /// <summary>
        /// Set when the move-out starts so no further touches are accepted.
        /// </summary>
        private bool m_maze_is_solved;
        /// <summary>
        /// Index into m_smooth_hint_path of the segment the character was on last frame; the
        /// per-frame search starts here, so segments are only scanned forward.
        /// </summary>
        private int m_previous_hint_path_index;
        /// <summary>
        /// Original vertex positions and UVs of the hint mesh, written by CreateMazeHintPath and
        /// handed back to HideMazeHintPath each frame.
        /// </summary>
        private Vector3[] m_orig_hint_pos;
        private Vector2[] m_orig_hint_uv;
        /// <summary>
        /// Written by HideMazeHintPath and passed into the next CreateMazeHintPath call; CreateMaze
        /// resets it to zero.
        /// </summary>
        private float m_hint_path_uv_offset;
        /// <summary>
        /// World position of the character on the previous frame of a walk; Update compares against
        /// it to choose the facing direction.
        /// </summary>
        private Vector3 _previousPos;

        /// <summary>
        /// Column and row counts are stored as text and parsed with int.Parse at each use, so "09"
        /// gives 9; text that is not a number makes CreateMaze throw a FormatException.
        /// </summary>
        private string m_maze_cols = "09";
        private string m_maze_rows = "09";
        private string m_show_solution = "show";
        /// <summary>
        /// Units per second along the hint path; CreateMaze overwrites it from the grid size.
        /// </summary>
        private float m_character_speed = 100.0f;

        /// <summary>
        /// Drives a walk as progress from 0 to 1 along the length of the path; its targets and
        /// listener are rebuilt for every new walk.
        /// </summary>
        private AUBasicAnim<float> m_character_navigation_anim
            = new AUBasicAnim<float>();
        private List<Material> m_handdrawn_mazewall_material
            = new List<Material>();
        private List<Material> m_maze_hint_material
            = new List<Material>();

        /// <summary>
        /// Entrance and exit animations; x and y carry the local position and z carries the uniform
        /// scale.
        /// </summary>
        private AUBasicAnim<Vector3> m_character_move_in_anim = new AUBasicAnim<Vector3>();
        private AUBasicAnim<Vector3> m_character_move_out_anim = new AUBasicAnim<Vector3>();

        /// <summary>
        /// Uniform scale that fits the character into one cell; CreateMaze computes it.
        /// </summary>
        private float m_character_scale = 1.0f;
        /// <summary>
        /// Local position of the character before the page starts; playMoveInAnim compares x and y
        /// against it to decide whether to play the entrance, and its z is reused as the
        /// character's depth everywhere.
        /// </summary>
        private Vector3 m_init_character_position = new Vector3(401.8f, 131.5f, -5);
        /// <summary>
        /// Local position the character moves to when the maze is finished.
        /// </summary>
        private Vector3 m_finish_character_position = new Vector3(1036.0f, 635.75f, -5);

        /// <summary>
        /// Static, so the value outlives each instance of this page; the next button increments it.
        /// </summary>
        private static int m_transit_type = 0;

        /// <summary>
        /// Coarse path of points: entry 0 is where the walk starts and later entries are cell
        /// centres still to be reached.
        /// </summary>
        private List<AUPathMesh.VertexData> m_hint_path = new List<AUPathMesh.VertexData>();
        /// <summary>
        /// Smoothed version of the hint path, filled by CreateMazeHintPath through its ref
        /// argument; the navigation animation moves the character along this list, not the coarse
        /// one.
        /// </summary>
        private List<AUPathMesh.VertexData> m_smooth_hint_path = new List<AUPathMesh.VertexData>();

        /// <summary>
        /// Minimum world-space movement in one frame that counts as a direction; smaller steps
        /// leave the current walk animation playing.
        /// </summary>
        float m_thresold_DirectionChange = 0.15f;
        private Direction m_currentMovingDirection = Direction.NONE;

        /// <summary>
        /// Facing states for Update; NONE after a reset makes the first real movement restart the
        /// animation, whatever its direction.
        /// </summary>
        private enum Direction
        {
            UP,
            LEFT,
            RIGHT,
            DOWN,
            NONE
        };


        private void Awake()
        {
            // Created before the loads because each AUAssetLoader call needs it.
            m_coroutine_manager = new CoroutineManager(this);
            // Loads finish asynchronously and the callbacks fill the fields; CreateMazeCoroutine
            // waits only for the wall material list to be non-empty.
            AUAssetLoader.LoadResources(m_coroutine_manager,
                                        PageManager.Instance.ResourceAssetBundleURL,
                                        (int)AUAssetLoader.ResourceType.Material,
                                        "DalviZaCrazyHairDay_maze_hint_mat",
                                        (UnityEngine.Object val) =>
                                        {
                                            m_maze_hint_material.Add((Material)val);
                                        });

            AUAssetLoader.LoadResources(m_coroutine_manager, 
                                        PageManager.Instance.ResourceAssetBundleURL,
                                        (int)AUAssetLoader.ResourceType.Material,
                                        "DalviZaCrazyHairDay_maze_solution_mat",
                                        (UnityEngine.Object val) => 
                                        {
                                            m_maze_solution_material = (Material)val;
                                        });

            AUAssetLoader.LoadResources(m_coroutine_manager,
                                        PageManager.Instance.ResourceAssetBundleURL,
                                        (int)AUAssetLoader.ResourceType.Material,
                                        "DalviZaCrazyHairDay_maze_wall_handdrawn_mat",
                                        (UnityEngine.Object val) =>
                                        {
                                            m_handdrawn_mazewall_material.Add((Material)val);
                                        });

            // Kept hidden until playMoveInAnim shows it.
            m_maze_character = GameObject.Find("3_mazegame_character");
            m_maze_character.renderer.enabled = false;
            // Parent of every mesh built for a maze; CreateMaze destroys all its children on each
            // rebuild.
            m_maze_root = GameObject.Find("4_mazegame_maze_root");

            m_character_movable = false;
            // Seeds the previous-position check so the first walk frame compares against the real
            // starting point.
            _previousPos = m_maze_character.transform.position;
        }

        /// <summary>
        /// Polls once a second until a hand-drawn wall material has loaded, then builds the maze
        /// once; each retry starts a new coroutine instead of looping, so one waiting chain runs
        /// per call.
        /// </summary>
        private IEnumerator CreateMazeCoroutine()
        {
            if (m_handdrawn_mazewall_material.Count > 0)
            {
                CreateMaze();
                yield return null;
            }
            else
            {
                yield return new WaitForSeconds(1.0f);
                StartCoroutine(CreateMazeCoroutine());
            }
        }

        /// <summary>
        /// Resets all walk and hint state, destroys the previous maze meshes, builds a new AUMaze
        /// in a fixed 619 by 514 rect at (369, 103), creates wall and hidden solution meshes,
        /// computes speed and scale from the grid size, and restarts the entrance or snaps the
        /// character to the start cell.
        /// </summary>
        private void CreateMaze()
        {
            // Stops any walk in progress so an old navigation cannot keep moving the character
            // through the new maze.
            m_maze_character.GetComponent<AUAnimations>().StopAndResetAllAnims();
            m_currentMovingDirection = Direction.NONE;
            m_character_navigation_anim.Stop();
            m_previous_hint_path_index = 0;
            m_hint_path_uv_offset = 0.0f;

            m_show_solution = "show";
            AULayer new_play_maze_root_layer = m_maze_root.GetComponent<AULayer>();
            // Every child of the maze root must carry a MeshFilter, or reading .mesh throws;
            // meshes made at runtime are not freed with their GameObject, so each one is destroyed
            // first.
            foreach(Transform child in m_maze_root.transform)
            {
                UnityEngine.Object.Destroy(child.gameObject.GetComponent<MeshFilter>().mesh);
                UnityEngine.Object.Destroy(child.gameObject);
            }
            Resources.UnloadUnusedAssets();
            m_maze_creator = null;

            m_maze_creator = new AUMaze(new Rect(369.0f, 103.0f, 619.0f, 514.0f),
                                        int.Parse(m_maze_cols),
                                        int.Parse(m_maze_rows),
                                        (Texture2D)null);
            // decide navigation speed
            m_character_speed = 1000.0f / Mathf.Max(int.Parse(m_maze_cols), int.Parse(m_maze_rows));

            // Init Navigation
            List<Vector3> exits = new List<Vector3>();
            // Points just inside the minimum and maximum corners of the maze rect (369 + 619 =
            // 988, 103 + 514 = 617).
            exits.Add(new Vector3(369.5f, 103.5f, 0.0f));
            exits.Add(new Vector3(987.5f, 616.5f, 1.0f));
            m_maze_creator.update_exits(exits);

            // create_maze must run before the connected walls, solution path, start rect and cell
            // indices are read from the generator below.
            m_maze_walls = m_maze_creator.create_maze();
            List<List<AUPathMesh.VertexData>> connected_maze_walls
                = m_maze_creator.get_connected_maze_walls();
            // One mesh per connected run of walls; runs that produce no object are skipped.
            List<GameObject> maze_wall_gos = CreateHanddrawnMazeWallGameObject(connected_maze_walls);
            foreach (GameObject go in maze_wall_gos)
            {
                go.transform.parent = m_maze_root.transform;
                // Depths under the maze root: walls at -1.5, solution at 0 and the hint line at 5.
                go.transform.localPosition = new Vector3(0, 0, -1.5f);
            }
            m_maze_solution = m_maze_creator.solutionPath;
            m_maze_solution_go = CreateMazeSolutionGameObject(m_maze_solution);
            m_maze_solution_go.transform.parent = m_maze_root.transform;
            m_maze_solution_go.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            // This class never activates the solution mesh.
            m_maze_solution_go.SetActive(false);

            Rect start_position = m_maze_creator.startPostion;
            m_start_solve = false;
            // For 9 by 9: min(619 / 9 ≈ 68.78, 514 / 9 ≈ 57.11) × 0.9 / 118 ≈ 0.436.
            m_character_scale
                = (Mathf.Min(619.0f / int.Parse(m_maze_cols),
                             514.0f / int.Parse(m_maze_rows))) * 0.9f / 118.0f;
            m_character_position = new Vector3(start_position.center.x,
                                               start_position.center.y,
                                               m_init_character_position.z);
            // The character's target and the hint tip both start at the start cell.
            m_curreint_hint_cell_index = m_character_cur_index
                = m_maze_creator.get_start_cell_index();

            // The hint path restarts with the start-cell centre as its only point.
            m_hint_path.Clear();
            m_hint_path.Add(new AUPathMesh.VertexData(m_character_position, 4));

            m_maze_is_solved = false;

            StartCoroutine(playMoveInAnim());
        }

        /// <summary>
        /// Compares the character's local x and y exactly with the initial position: if they match,
        /// the entrance plays; otherwise the character is snapped to the start cell and touches are
        /// enabled at once. Pressing reset before any walk leaves the position unchanged, so the
        /// entrance plays again.
        /// </summary>
        private IEnumerator playMoveInAnim()
        {
            if (m_maze_character.transform.localPosition.x == m_init_character_position.x &&
                m_maze_character.transform.localPosition.y == m_init_character_position.y)
            {
                // Waits for the walk object's scripted animation to finish before removing it and
                // showing the maze character.
                if (GameObject.Find("_20_pg06_stanley_walk") != null)
                {
                    yield return new WaitForSeconds(GameObject.Find("_20_pg06_stanley_walk").GetComponent<AUScalarAnimations>().duration);
                    UnityEngine.Object.Destroy(GameObject.Find("_20_pg06_stanley_walk"));
                }
                m_maze_character.renderer.enabled = true;
                // Removing before adding keeps one registration when this runs again after a
                // reset.
                m_character_move_in_anim.RemoveListener(this);
                m_character_move_in_anim.AddListener(this);

                float m_character_scale1
                = (Mathf.Min(619.0f / int.Parse(m_maze_cols),
                             514.0f / int.Parse(m_maze_rows))) * 0.9f / 255.0f;
                // From and to are the same point, so for 0.1 s the character is held at the
                // initial spot at scale 0.2; the real effect comes at the end, when
                // OnBasicAnimEnded enables touches and applies the cell scale.
                m_character_move_in_anim.fromValue = new Vector3(m_init_character_position.x, m_init_character_position.y, 0.2f);
                m_character_move_in_anim.toValue = new Vector3(m_init_character_position.x, m_init_character_position.y, 0.2f);
                m_character_move_in_anim.duration = 0.1f;
                // Loops the default sprite animation while the entrance holds.
                m_maze_character.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
                m_character_move_in_anim.AddTarget((Vector3 val) =>
                {
                    m_maze_character.transform.localScale = new Vector3(val.z, val.z, 1);
                    m_maze_character.transform.localPosition
                        = new Vector3(val.x, val.y, m_init_character_position.z);
                });
                m_character_move_in_anim.Play(true);
            }
            else
            {
                // Waits one frame, then places the character directly; no end callback will come
                // on this path, so movement is enabled here.
                yield return null;
                m_maze_character.transform.localScale = new Vector3(m_character_scale, m_character_scale, 1);
                m_maze_character.transform.localPosition = m_character_position;
                m_character_movable = true;
            }
        }

        /// <summary>
        /// Builds one hand-drawn mesh per connected wall run and returns only the objects that were
        /// created.
        /// </summary>
        private List<GameObject> CreateHanddrawnMazeWallGameObject(List<List<AUPathMesh.VertexData>> connected_maze_walls)
        {
            List<GameObject> go = new List<GameObject>();
            for (int i = 0; i < connected_maze_walls.Count; i++)
            {
                GameObject new_go = AUPathMesh.CreateMeshWithoutSmooth(connected_maze_walls[i],
                                                                       m_handdrawn_mazewall_material,
                                                                       true);
                if (new_go != null)
                {
                    go.Add(new_go);
                }
            }
            return go;
        }

        /// <summary>
        /// Replaces the hint mesh. CreateMazeHintPath fills m_smooth_hint_path and the original
        /// position and UV arrays used when erasing it, and continues the texture from the last UV
        /// offset. The search index is reset because the smoothed list now starts from a new first
        /// point.
        /// </summary>
        private void CreateHintLine(List<AUPathMesh.VertexData> hint_line)
        {
            if (m_hintline_go != null)
            {
                UnityEngine.Object.Destroy(m_hintline_go);
            }
            m_hintline_go = AUPathMesh.CreateMazeHintPath(hint_line,
                                                          m_maze_hint_material,
                                                          out m_orig_hint_pos,
                                                          out m_orig_hint_uv,
                                                          ref m_smooth_hint_path,
                                                          m_hint_path_uv_offset,
                                                          true,
                                                          false,
                                                          4,
                                                          16.0f);
            m_previous_hint_path_index = 0;

            if (m_hintline_go != null)
            {
                m_hintline_go.transform.parent = m_maze_root.transform;
                m_hintline_go.transform.localPosition = new Vector3(0.0f, 0.0f, 5.0f);
            }
        }

        /// <summary>
        /// Builds one quad per wall, split into meshes of at most 60000 vertices, below the
        /// 65535-vertex limit of 16-bit mesh indices. For example, 20000 walls give 80000 vertices,
        /// so ceil(80000 / 60000) = 2 meshes of 60000 and 20000 vertices.
        /// </summary>
        private List<GameObject> CreateMazeWallGameObject(List<AUMaze.MazeWall> maze_walls)
        {
            int vertex_count = 4 * maze_walls.Count;
            int num_sp = Mathf.CeilToInt(vertex_count / 60000.0f);

            List<GameObject> gos = new List<GameObject>();

            int n = vertex_count;
            int ri = 0;
            for (int sp_index = 0; sp_index < num_sp; sp_index++)
            {                
                GameObject go = new GameObject();
                go.name = "2_mazegame_cur_maze_walls_" + sp_index;
                MeshFilter filter = go.AddComponent<MeshFilter>();
                MeshRenderer renderer = go.AddComponent<MeshRenderer>();
                renderer.material = new Material(m_maze_wall_material);

                Mesh mesh = new Mesh();
                filter.mesh = mesh;

                // n counts the vertices not yet placed; vertex_count is reused below as the number
                // of quads in this chunk.
                int max = Mathf.Min(60000, n);
                n -= max;

                vertex_count = max / 4;
                Vector3[] vert = new Vector3[max];
                Vector2[] uv = new Vector2[max];
                int[] tris = new int[6 * vertex_count];

                int k = 0, n_vert = 0, n_tris = 0;

                for (; k < vertex_count; k++)
                {
                    int n_vert1 = n_vert + 1;
                    int n_vert2 = n_vert + 2;
                    int n_vert3 = n_vert + 3;

                    // ri carries on across chunks, so each wall is used exactly once.
                    Rect rect = maze_walls[ri].rect();
                    vert[n_vert] = new Vector3(rect.xMin, rect.yMin, 0.0f);
                    vert[n_vert1] = new Vector3(rect.xMin, rect.yMax, 0.0f);
                    vert[n_vert2] = new Vector3(rect.xMax, rect.yMax, 0.0f);
                    vert[n_vert3] = new Vector3(rect.xMax, rect.yMin, 0.0f);

                    // The biggest between (rect.width / rect.height) ,1.0f
                    uv[n_vert] = new Vector2(0.0f, 0.0f);
                    // A 40 by 8 wall gets U up to max(1, 5) = 5 and V up to max(1, 0.2) = 1, so
                    // the texture repeats along the long side instead of stretching.
                    uv[n_vert1] = new Vector2(0.0f, Mathf.Max(1, (rect.height / rect.width)));
                    uv[n_vert2] = new Vector2(Mathf.Max(1, (rect.width / rect.height)), Mathf.Max(1, (rect.height / rect.width)));
                    uv[n_vert3] = new Vector2(Mathf.Max(1, (rect.width / rect.height)), 0.0f);

                    // Two triangles per quad, (0, 3, 1) and (2, 1, 3), both with the same winding.
                    tris[n_tris] = n_vert;
                    tris[n_tris + 1] = n_vert + 3;
                    tris[n_tris + 2] = n_vert + 1;

                    tris[n_tris + 3] = n_vert + 2;
                    tris[n_tris + 4] = n_vert + 1;
                    tris[n_tris + 5] = n_vert + 3;
                    n_vert += 4;
                    n_tris += 6;
                    ri++;
                }

                mesh.Clear();
                mesh.vertices = vert;
                mesh.triangles = tris;
                mesh.uv = uv;

                vert = null;
                tris = null;
                uv = null;

                mesh.RecalculateBounds();

                gos.Add(go);
            }

            return gos;
        }

        /// <summary>
        /// Builds a single mesh with one quad per path rect and full 0 to 1 UVs on each; quad i
        /// uses vertices 4i to 4i+3 and indices 6i to 6i+5, so 3 rects give 12 vertices and 18
        /// indices.
        /// </summary>
        private GameObject CreateMazeSolutionGameObject(List<Rect> maze_paths)
        {
            GameObject go = new GameObject();
            go.name = "2_mazegame_cur_maze_solution";

            MeshFilter filter = go.AddComponent<MeshFilter>();
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.material = new Material(m_maze_solution_material);

            Mesh mesh = new Mesh();
            filter.mesh = mesh;

            int vertex_count = 4 * maze_paths.Count;
            Vector3[] vert = new Vector3[vertex_count];
            Vector2[] uv = new Vector2[vertex_count];
            int[] tris = new int[6 * maze_paths.Count];

            int i = 0;
            int n_vert = 0;
            while (i < maze_paths.Count)
            {
                int n_vert1 = n_vert + 1;
                int n_vert2 = n_vert + 2;
                int n_vert3 = n_vert + 3;

                Rect rect = maze_paths[i];
                vert[n_vert] = new Vector3(rect.xMin, rect.yMin, 0.0f);
                vert[n_vert1] = new Vector3(rect.xMin, rect.yMax, 0.0f);
                vert[n_vert2] = new Vector3(rect.xMax, rect.yMax, 0.0f);
                vert[n_vert3] = new Vector3(rect.xMax, rect.yMin, 0.0f);

                uv[n_vert] = new Vector2(0.0f, 0.0f);
                uv[n_vert1] = new Vector2(0.0f, 1.0f);
                uv[n_vert2] = new Vector2(1.0f, 1.0f);
                uv[n_vert3] = new Vector2(1.0f, 0.0f);

                int n_tris = 6 * i;
                tris[n_tris] = n_vert;
                tris[n_tris + 1] = n_vert + 3;
                tris[n_tris + 2] = n_vert + 1;

                tris[n_tris + 3] = n_vert + 2;
                tris[n_tris + 4] = n_vert + 1;
                tris[n_tris + 5] = n_vert + 3;

                i++;
                n_vert += 4;
            }

            mesh.vertices = vert;
            mesh.triangles = tris;
            mesh.uv = uv;
            mesh.RecalculateBounds();

            return go;
        }

        /// <summary>
        /// Starts the automatic walk to the exit. The route runs from the cell under the character
        /// to the end cell; the hint path is seeded with the start-cell centre followed by each
        /// route cell's centre, and a fresh navigation animation follows it.
        /// </summary>
        private void StartSolve()
        {
            m_character_navigation_anim.Stop();
            if (m_hintline_go != null)
            {
                m_hintline_go.SetActive(false);
            }
            // The character's local x and y pick the starting node for the route.
            m_maze_solution
                = m_maze_creator.get_maze_path(m_maze_creator.get_position_node(new Vector2(m_maze_character.transform.localPosition.x,
                                                                                            m_maze_character.transform.localPosition.y)),
                                               m_maze_creator.get_end_cell_index());

            m_maze_solve_index = 0;
            Rect start_position = m_maze_creator.startPostion;
            m_character_position = new Vector3(start_position.center.x,
                                               start_position.center.y,
                                               m_init_character_position.z);

            m_hint_path.Clear();
            m_hint_path.Add(new AUPathMesh.VertexData(m_character_position, 4));
            for (int i = 0; i < m_maze_solution.Count; i++)
            {
                Vector3 pos = new Vector3(m_maze_solution[i].center.x, m_maze_solution[i].center.y, m_character_position.z);
                m_hint_path.Add(new AUPathMesh.VertexData(pos, 5));
            }
            // Fills the cumulative length and length-ratio values read below; the last point's
            // _length is the total path length used for the duration.
            AUPathMesh.ComputeLengthRatio(m_hint_path);
            m_previous_hint_path_index = 0;

            m_character_navigation_anim.Stop();
            m_maze_character.GetComponent<AUAnimations>().StopAndResetAllAnims();
            m_character_navigation_anim.ClearListener();
            m_character_navigation_anim.AddListener(this);
            m_character_navigation_anim.RemoveAllTargets();
            // Runs on each animation step with progress val from 0 to 1. It finds the smoothed
            // segment whose ratios bracket val, places the character by linear interpolation
            // inside it and erases the walked part of the hint line. With ratios 0, 0.4, 1.0 and
            // val 0.5, segment 1 is chosen and ratio = (0.5 − 0.4) / 0.6 ≈ 0.167. The check is
            // strict at the upper end, so val equal to the last ratio matches no segment and the
            // position stays where the previous step put it.
            m_character_navigation_anim.AddTarget((float val) =>
            {
                for (int i = m_previous_hint_path_index; i < m_smooth_hint_path.Count - 1; i++)
                {
                    if (val >= m_smooth_hint_path[i]._length_ratio
                     && val < m_smooth_hint_path[i + 1]._length_ratio)
                    {
                        float ratio
                            = (val - m_smooth_hint_path[i]._length_ratio) / (m_smooth_hint_path[i + 1]._length_ratio - m_smooth_hint_path[i]._length_ratio);

                        m_maze_character.transform.localPosition
                            = Vector3.Lerp(m_smooth_hint_path[i]._pos, m_smooth_hint_path[i + 1]._pos, ratio);


                        AUPathMesh.HideMazeHintPath(m_previous_hint_path_index,
                                                    i,
                                                    ratio,
                                                    m_orig_hint_pos,
                                                    m_orig_hint_uv,
                                                    ref m_hintline_go,
                                                    out m_hint_path_uv_offset);
                        m_previous_hint_path_index = i;
                        break;
                    }
                }
                // Drops the coarse points the character has already passed, so the list begins at
                // its current segment; DetectNavigation later replaces entry 0 with the
                // character's position.
                for (int i = 0; i < m_hint_path.Count - 1; i++)
                {
                    if (val >= m_hint_path[i]._length_ratio
                     && val < m_hint_path[i + 1]._length_ratio)
                    {
                        if (i != 0)
                        {
                            m_hint_path.RemoveRange(0, i);
                        }
                        break;
                    }
                }
            });

            // For example, a 500-unit path at 111.1 units per second lasts 4.5 s; the no-easing
            // function keeps the speed constant.
            m_character_navigation_anim.duration = m_hint_path[m_hint_path.Count - 1]._length / m_character_speed;
            m_character_navigation_anim.easingFunc
                = new AUBasicAnim.EasingFunc(AUBasicAnim.EaseNone);
            m_character_navigation_anim.fromValue = 0.0f;
            m_character_navigation_anim.toValue = 1.0f;

            // Set to the end cell before the walk starts, so its completion counts as finishing
            // the maze.
            m_character_cur_index = m_maze_creator.get_end_cell_index();
            // Built before Play because the target reads m_smooth_hint_path, which this call
            // fills.
            CreateHintLine(m_hint_path);
            m_character_navigation_anim.Play(true);
            m_start_solve = true;
        }

        /// <summary>
        /// The AUBasicAnim instances are advanced here each frame. During a walk the world-space
        /// movement since the last frame chooses a facing: left, right, up, then down are tested in
        /// that order, so diagonal moves face sideways. Image animation indices are 3 left, 0
        /// right, 1 up and 2 down. The animation restarts only when the direction changes or
        /// nothing is playing; moves of at most 0.15 units keep the current state, and x going from
        /// 10.0 to 9.8 counts as left because 9.8 &lt; 9.85.
        /// </summary>
        private void Update()
        {
            if (m_character_move_in_anim.isPlaying)
                m_character_move_in_anim.Update();

            if (m_character_move_out_anim.isPlaying)
                m_character_move_out_anim.Update();


            if (m_character_navigation_anim.isPlaying)
            {
                m_character_navigation_anim.Update();

                if (m_maze_character.transform.position.x < _previousPos.x - m_thresold_DirectionChange)
                {
                    if (!m_maze_character.GetComponent<AUAnimations>().isPlayingAnim || m_currentMovingDirection != Direction.LEFT)
                    {
                        m_maze_character.GetComponent<AUAnimations>().StopAndResetAllAnims();
                        m_maze_character.GetComponent<AUAnimations>().defaultImageAnimIndex = 3;
                        m_maze_character.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
                    }
                    m_currentMovingDirection = Direction.LEFT;
                }
                else if (m_maze_character.transform.position.x > _previousPos.x + m_thresold_DirectionChange)
                {
                    if (!m_maze_character.GetComponent<AUAnimations>().isPlayingAnim || m_currentMovingDirection != Direction.RIGHT)
                    {
                        m_maze_character.GetComponent<AUAnimations>().StopAndResetAllAnims();
                        m_maze_character.GetComponent<AUAnimations>().defaultImageAnimIndex = 0;
                        m_maze_character.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
                    }
                    m_currentMovingDirection = Direction.RIGHT;
                }
                else if (m_maze_character.transform.position.y > _previousPos.y + m_thresold_DirectionChange)
                {
                    if (!m_maze_character.GetComponent<AUAnimations>().isPlayingAnim || m_currentMovingDirection != Direction.UP)
                    {
                        m_maze_character.GetComponent<AUAnimations>().StopAndResetAllAnims();
                        m_maze_character.GetComponent<AUAnimations>().defaultImageAnimIndex = 1;
                        m_maze_character.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
                    }
                    m_currentMovingDirection = Direction.UP;
                }
                else if (m_maze_character.transform.position.y < _previousPos.y - m_thresold_DirectionChange)
                {
                    if (!m_maze_character.GetComponent<AUAnimations>().isPlayingAnim || m_currentMovingDirection != Direction.DOWN)
                    {
                        m_maze_character.GetComponent<AUAnimations>().StopAndResetAllAnims();
                        m_maze_character.GetComponent<AUAnimations>().defaultImageAnimIndex = 2;
                        m_maze_character.GetComponent<AUAnimations>().PlayDefault(AUAnimations.AnimationType.Loop);
                    }
                    m_currentMovingDirection = Direction.DOWN;
                }

                // Updated only while a walk plays, so after a stop it still holds the last
                // position from that walk.
                _previousPos = m_maze_character.transform.position;
            }
        }

        /// <summary>
        /// Negative results mean the point is in no cell; DetectNavigation ignores them.
        /// </summary>
        private int GetTouchMazeNodeIndex(Vector2 pos)
        {
            return m_maze_creator.get_position_node(pos);
        }

        /// <summary>
        /// Extends or shortens the planned route from a touch point and restarts the walk along it.
        /// It ignores input until the character may move, a maze exists, the maze is unsolved and
        /// no automatic solve is running. The tapped cell must be reachable in a straight line from
        /// the current hint tip.
        /// </summary>
        private void DetectNavigation(Vector2 pos)
        {
            if (!m_character_movable
             || m_maze_creator == null
             || m_maze_is_solved
             || m_start_solve)
            {
                return;
            }
            int new_index = GetTouchMazeNodeIndex(pos);
            if (new_index >= 0
             && m_maze_creator.is_two_node_straight_arrivalable(m_curreint_hint_cell_index,
                                                                new_index,
                                                                true))
            {
                Rect new_rect = m_maze_creator.get_maze_cell_rect(new_index);
                Vector3 new_hint_pos = new Vector3(new_rect.center.x,
                                                   new_rect.center.y,
                                                   m_maze_character.transform.localPosition.z);

                // Searches from the tip backwards; if the tapped centre is already on the path,
                // everything after its latest occurrence is dropped, so tapping an earlier cell
                // shortens the route before the centre is appended again below.
                for (int i = m_hint_path.Count - 1; i >= 0; i--)
                {
                    if (m_hint_path[i]._pos == new_hint_pos)
                    {
                        m_hint_path.RemoveRange(i + 1, m_hint_path.Count - 1 - i);
                        break;
                    }
                }

                // The current walk stops and a new one starts from progress 0 along the edited
                // path, beginning where the character stands.
                m_character_navigation_anim.Stop();
                m_maze_character.GetComponent<AUAnimations>().StopAndResetAllAnims();
                m_hint_path.Add(new AUPathMesh.VertexData(new_hint_pos, 5));
                m_curreint_hint_cell_index = new_index;

                // Entry 0 becomes the character's actual position, so a walk interrupted
                // mid-segment continues from that point.
                m_hint_path[0] = new AUPathMesh.VertexData(m_maze_character.transform.localPosition, 5);
                // With only the character's point and one cell, nothing more happens: the walk
                // stays stopped and no hint line is built until a later tap makes the path longer.
                if (m_hint_path.Count <= 2)
                {
                    return;
                }

                AUPathMesh.ComputeLengthRatio(m_hint_path);

                m_character_navigation_anim.ClearListener();
                m_character_navigation_anim.AddListener(this);
                m_character_navigation_anim.RemoveAllTargets();
                // Same per-step positioning, hint erasing and coarse-path trimming as the
                // automatic solve.
                m_character_navigation_anim.AddTarget((float val) =>
                {
                    for (int i = m_previous_hint_path_index; i < m_smooth_hint_path.Count - 1; i++)
                    {
                        if (val >= m_smooth_hint_path[i]._length_ratio
                         && val < m_smooth_hint_path[i + 1]._length_ratio)
                        {
                            float ratio
                                        = (val - m_smooth_hint_path[i]._length_ratio)
                                          / (m_smooth_hint_path[i + 1]._length_ratio - m_smooth_hint_path[i]._length_ratio);

                            m_maze_character.transform.localPosition
                                = Vector3.Lerp(m_smooth_hint_path[i]._pos,
                                               m_smooth_hint_path[i + 1]._pos,
                                               ratio);

                            AUPathMesh.HideMazeHintPath(m_previous_hint_path_index,
                                                        i,
                                                        ratio,
                                                        m_orig_hint_pos,
                                                        m_orig_hint_uv,
                                                        ref m_hintline_go,
                                                        out m_hint_path_uv_offset);
                            m_previous_hint_path_index = i;
                            break;
                        }
                    }
                    for (int i = 0; i < m_hint_path.Count - 1; i++)
                    {
                        if (val >= m_hint_path[i]._length_ratio
                         && val < m_hint_path[i + 1]._length_ratio)
                        {
                            if (i != 0)
                            {
                                m_hint_path.RemoveRange(0, i);
                            }
                            break;
                        }
                    }
                });
                m_character_navigation_anim.duration = m_hint_path[m_hint_path.Count - 1]._length / m_character_speed;
                m_character_navigation_anim.easingFunc
                    = new AUBasicAnim.EasingFunc(AUBasicAnim.EaseNone);
                m_character_navigation_anim.fromValue = 0.0f;
                m_character_navigation_anim.toValue = 1.0f;
                // The walk targets the tapped cell; finishing it triggers the exit only when that
                // cell is the end cell.
                m_character_cur_index = new_index;
                CreateHintLine(m_hint_path);
                m_character_navigation_anim.Play(true);
            }
        }

        /// <summary>
        /// The walk object must exist in the scene, or the first Find throws. Its start and end
        /// positions and end scale are set before it plays, then the maze wait begins.
        /// </summary>
        private void Start()
        {
            GameObject.Find("_20_pg06_stanley_walk").GetComponent<AUScalarAnimations>().start_pos = new Vector3(0f, 0f, 21.0f);
            GameObject.Find("_20_pg06_stanley_walk").GetComponent<AUScalarAnimations>().end_pos = new Vector3(88.0f, -254.0f, 21.0f);
            GameObject.Find("_20_pg06_stanley_walk").GetComponent<AUScalarAnimations>().end_scale = new Vector3(-0.8f, -0.8f, 0f);
            GameObject.Find("_20_pg06_stanley_walk").GetComponent<AUScalarAnimations>().enabled = true;
            GameObject.Find("_20_pg06_stanley_walk").GetComponent<AUScalarAnimations>().play();
            StartCoroutine(CreateMazeCoroutine());
        }

        public bool OnLayerTouchBegan(AULayer layer, AUTouchEvent evt)
        {
            // Each handled touch phase runs the same check, so dragging across cells adds them one
            // by one while each is reachable from the tip.
            DetectNavigation(evt.pos);
            return false;
        }

        public bool OnLayerTouchMoved(AULayer layer, AUTouchEvent evt)
        {
            DetectNavigation(evt.pos);
            return false;
        }

        public bool OnLayerTouchEnded(AULayer layer, AUTouchEvent evt)
        {
            DetectNavigation(evt.pos);
            return false;
        }

        /// <summary>
        /// Canceled touches are ignored and leave the path and the walk as they are.
        /// </summary>
        public void OnLayerTouchCanceled(AULayer layer, AUTouchEvent evt)
        {
        }

        /// <summary>
        /// Marks the maze solved first so touches stop, then animates the character from its
        /// current position and cell scale to the finish point at scale 0.5 over 0.5 s; the z
        /// channel carries the scale.
        /// </summary>
        private void RunMoveOutAnimation()
        {
            m_maze_is_solved = true;
            m_character_move_out_anim.RemoveListener(this);
            m_character_move_out_anim.AddListener(this);
            m_character_move_out_anim.fromValue = new Vector3(m_maze_character.transform.localPosition.x,
                                                              m_maze_character.transform.localPosition.y,
                                                              m_character_scale);
            m_character_move_out_anim.toValue = new Vector3(m_finish_character_position.x,
                                                            m_finish_character_position.y,
                                                            0.5f);
            m_character_move_out_anim.duration = 0.5f;
            m_character_move_out_anim.AddTarget((Vector3 val) =>
            {
                m_maze_character.transform.localScale = new Vector3(val.z, val.z, 1);
                m_maze_character.transform.localPosition
                    = new Vector3(val.x, val.y, m_init_character_position.z);
            });
            m_character_move_out_anim.Play(true);
        }

        /// <summary>
        /// Handles the end of each animation. A finished walk always loses its hint line; the maze
        /// counts as done only if the walk was heading to the end cell. The move-in end enables
        /// touches and applies the final sprite image and scale, and the move-out end changes the
        /// scene.
        /// </summary>
        public void OnBasicAnimEnded(AUBasicAnim anim)
        {
            if (anim == m_character_navigation_anim)
            {
                UnityEngine.Object.Destroy(m_hintline_go);
                if (m_character_cur_index == m_maze_creator.get_end_cell_index())
                {
                    RunMoveOutAnimation();
                }
            }
            else if (anim == m_character_move_in_anim)
            {
                m_character_movable = true;
                m_maze_character.GetComponent<AUAnimations>().StopAndResetAllAnims();
                m_maze_character.GetComponent<AUSprite>().SetImage("mg_stanley_east_01");
                m_maze_character.transform.localScale = new Vector3(m_character_scale, m_character_scale, 1);
            }
            else if (anim == m_character_move_out_anim)
            {
                AUScene.ChangeScene("DalviZaCrazyHairDay_Page07",
                                    AUSceneTransition.TransitionType.BothMoveLeft);
            }
        }

        public void OnButtonDown(AUButton button)
        {
        }

        /// <summary>
        /// Reset restores the idle sprite image and rebuilds the maze, next leaves the page and
        /// increments the static counter, and solve starts the automatic walk only if one is not
        /// already running.
        /// </summary>
        public void OnButtonUp(AUButton button)
        {
            if (button.name == "10_mazegame_reset_button")
            {
                m_maze_character.GetComponent<AUSprite>().SetImage("mg_stanley_east_01");
                CreateMaze();
            }
            else if (button.name == "11_mazegame_next_button")
            {

                AUScene.ChangeScene("DalviZaCrazyHairDay_Page07",
                                    AUSceneTransition.TransitionType.PageCurlForward);
                m_transit_type++;
            }
            else if (button.name == "7_mazegame_solve_button")
            {
                if (!m_start_solve)
                    StartSolve();
            }
        }

        /// <summary>
        /// Removes the walk object before the page changes, in case the entrance wait has not
        /// removed it yet.
        /// </summary>
        public void OnSceneWillChange(AUScene scene)
        {
            UnityEngine.Object.Destroy(GameObject.Find("_20_pg06_stanley_walk"));
        }

        public void OnSceneReadyForChange(AUScene scene)
        {
        }

        public void OnSceneTransitionEnded(AUScene scene)
        {
        }

        /// <summary>
        /// Only clears references and list entries; it destroys none of the meshes, materials or
        /// GameObjects.
        /// </summary>
        private void OnDestroy()
        {
            m_maze_wall_material = null;
            m_maze_solution_material = null;
            m_maze_solution_go = null;
            m_maze_creator = null;
            m_maze_solution = null;
            m_maze_walls = null;
            m_maze_character = null;
            m_character_navigation_anim = null;
            m_coroutine_manager = null;

            for (int i = 0; i < m_handdrawn_mazewall_material.Count; i++)
            {
                m_handdrawn_mazewall_material[i] = null;
            }
            m_handdrawn_mazewall_material = null;

            for (int i = 0; i < m_maze_hint_material.Count; i++)
            {
                m_maze_hint_material[i] = null;
            }
            m_maze_hint_material = null;
            m_character_move_in_anim = null;
            m_character_move_out_anim = null;
            m_hintline_go = null;
            m_maze_root = null;
            m_hint_path = null;
            m_smooth_hint_path = null;
        }
    }
}
