/*
 * Builds and edits flat ribbon meshes for drawn hair strands, where each strand is a list of
 * VertexData samples. generate turns every sample into a triple of mesh vertices (offset edge,
 * center, opposite edge) and joins neighbouring triples with four triangles. New strands pass
 * through CorrectInputData for thinning and smoothing, then ComputeLengthRatio for the texture v
 * coordinate, then CreateMeshFromPath. The Apply methods take HitInfo indices into parallel lists
 * of paths and GameObjects. They either rewrite the chosen paths and push the new vertices into
 * the meshes, or only change renderer materials. Strands are saved as XML, and static fields hold
 * shared tuning values.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay {
public class AUPathMesh
{
    public AUPathMesh()
    {
    }

    /// <summary>
    /// Number of smoothing passes that CreateMesh, both loaders and the drag-based ApplyCombHair
    /// hand to CorrectInputData. Each pass doubles the sample count of the path it receives.
    /// </summary>
    public static int   m_iterations = 2;

    // about 25 units of deviation
	public static float m_simplify_tolerance = 625; 
	/// <summary>
	/// CorrectInputData drops an interior sample whose squared distance to the sample before it is
	/// below this value. When segments are colinear, LinesIntersect also compares a vertex's
	/// unsquared _length against it.
	/// </summary>
	public static float m_min_distance = 1 ;
	/// <summary>
	/// Extra squared-distance threshold that CorrectInputData applies only to the second sample.
	/// That sample is dropped only when it is closer than both this value and m_min_distance.
	/// </summary>
	public static float m_init_distance = 1;
    public static float m_sample_interval = 10;

    /// <summary>
    /// LinesIntersect rejects a crossing whose interpolated _length along the strand is below this,
    /// so crossings that close to the root are ignored.
    /// </summary>
    public static float m_min_cut_length = 20;

    /// <summary>
    /// Writes the running arc length into each sample's _length, with 0 at the first sample, and
    /// returns the total. For samples at (0,0), (3,4), (3,10) the lengths are 0, 5, 11 and the
    /// result is 11.
    /// </summary>
    private static float ComputePathLength(List<VertexData> v)
    {
        float total_length = 0;
        for(int i = 0; i < v.Count; ++i)
        {
            if(i > 0)
            {
                total_length += Vector3.Distance(v[i-1]._pos, v[i]._pos);
            }
            v[i]._length = total_length;
        }

        return total_length;
    }

    /// <summary>
    /// Turns the running lengths into fractions of the total, 0 at the root and 1 at the tip; the
    /// example above gives 0, 5/11 and 1. If every position coincides, the total is 0 and each
    /// ratio comes out NaN. Must run after any step that creates new samples, because those start
    /// with zero lengths and generate reads the ratio for UVs.
    /// </summary>
    public static void ComputeLengthRatio(List<VertexData> v)
    {
        float total = ComputePathLength(v);
        for(int i = 0 ; i < v.Count; ++i)
        {
            v[i]._length_ratio = v[i]._length/total;
        }
    }

    /// <summary>
    /// One sample of a strand: center position, half of the ribbon width, running length and its
    /// 0–1 ratio, vertex color, and an index into the caller's material list. It is a class, so
    /// lists built from the same samples share instances, and an edit made through one list shows
    /// in the others.
    /// </summary>
    public class VertexData
    {
        /// <summary>
        /// Full form, used by the rigid-rotation Apply methods to rebuild samples while keeping
        /// every attribute.
        /// </summary>
        public VertexData(Vector3 pos, float half_width, float length_ratio, float length, Color32 color, int material_index)
        {
            this._pos = pos;
            this._half_width = half_width;
            this._length_ratio = length_ratio;
            this._length = length;

            this._color = color;
            this._material_index = material_index;
        }

        /// <summary>
        /// The overloads that take no color set white and material index 0. Any length fields they
        /// do not take stay 0 until ComputeLengthRatio runs.
        /// </summary>
        public VertexData(Vector3 pos, float half_width, float length_ratio, float length)
        {
            this._pos = pos;
            this._half_width = half_width;
            this._length_ratio = length_ratio;

            this._length = length;

            this._color = new Color32(255, 255, 255, 255);
            this._material_index = 0;
        }

        public VertexData(Vector3 pos, float half_width, float length_ratio)
        {
            this._pos = pos;
            this._half_width = half_width;
            this._length_ratio = length_ratio;
            this._color = new Color32(255, 255, 255, 255);
            this._material_index = 0;
        }

        public VertexData(Vector3 pos, float half_width)
        {
            this._pos = pos;
            this._half_width = half_width;
            this._color = new Color32(255, 255, 255, 255);
            this._material_index = 0;
        }

        /// <summary>
        /// Parameterless form, which XmlSerializer needs in order to create samples while loading.
        /// The loaded field values then replace these defaults.
        /// </summary>
        public VertexData()
        {
            this._pos = Vector3.zero;
            this._half_width = 1.0f;
            this._color = new Color32(255, 255, 255, 255);
            this._material_index = 0;
        }

        /// <summary>
        /// Form used by smooth and by the grow, trim and drag-comb code. Length fields stay 0 and
        /// the material index is 0, so only a reused root sample keeps its material index.
        /// </summary>
        public VertexData(Vector3 pos, float half_width, Color32 color)
        {
            this._pos = pos;
            this._half_width = half_width;
            this._color = color;
            this._material_index = 0;
        }

        /// <summary>
        /// Copies every field into a new instance, so later edits to one do not reach the other.
        /// CreateMazeHintPath uses it to detach the input samples, and CutPathMesh uses it for the
        /// cut point.
        /// </summary>
        public VertexData(VertexData copy)
        {
            this._pos = copy._pos;
            this._half_width = copy._half_width;
            this._length_ratio = copy._length_ratio;
            this._length = copy._length;
            this._color = copy._color;
            this._material_index = copy._material_index;
        }

        public Vector3 _pos;
        public Color32 _color;

        public float _half_width;
        public float _length_ratio;
        public float _length;

        public int _material_index;
    }

    /// <summary>
    /// Returns a unit direction that splits the corner between the way back (prev_vec) and the way
    /// forward (cur_vec), turned to the side of cur_vec_norm; generate offsets the ribbon edges
    /// along it. Example: with the previous point to the left and the next one above, the rays are
    /// (-1,0) and (0,1). Their average normalizes to about (-0.71,0.71), and its dot with the
    /// normal (-1,0) is positive, so it is kept.
    /// </summary>
    private static Vector3 BiSector(Vector3 prev_vec, Vector3 cur_vec, Vector3 cur_vec_norm)
    {
        Vector3 bi_sector;
        Vector3 ray1 = prev_vec.normalized;
        Vector3 ray2 = cur_vec.normalized;

        // obtain bi_sector
        bi_sector = (ray1 + ray2) / 2;
        // On a straight run the two rays are opposite and average to nearly zero, so cur_vec's
        // direction is rotated a quarter turn in xy instead. Rays (-1,0) and (1,0) give (0,1).
        if (bi_sector.magnitude < 0.001f)
        {
            bi_sector.x = -ray2.y;
            bi_sector.y = ray2.x;
            bi_sector.z = ray2.z;
        }
        else
        {
            bi_sector = bi_sector.normalized;
        }

        // The flip test uses only x and y, so the side is chosen in the drawing plane.
        if (bi_sector.x * cur_vec_norm.x + bi_sector.y * cur_vec_norm.y < 0.0f)
        {
            bi_sector = -bi_sector;
        }

        return bi_sector;
    }

    /// <summary>
    /// Cleans a raw strand. It keeps the first and last samples, drops interior samples that sit
    /// too close to the sample before them, then simplifies and smooths through ResolveData. The
    /// defaults match the static tuning fields. The list must hold at least one sample, and a
    /// single sample comes out listed twice. Kept samples are the caller's own instances, so the
    /// returned root is the caller's v[0].
    /// </summary>
    public static List<VertexData> CorrectInputData(List<VertexData> v, float min_distance = 1, float init_distance = 1, int iterations = 2, float simplify_tolerance = 625.0f)
    {
        List<VertexData> filtered_data = new List<VertexData>();

        //remove vertex if the distance between two vertices is too close.
        filtered_data.Add(v[0]);
        for (int i = 1; i < v.Count - 1; ++i)
        {
            // Distance is measured to the previous input sample, not to the last kept one, so a
            // run of closely spaced samples can lose every interior member. With threshold 1 and
            // samples 0.5 apart, each squared gap is 0.25 and all interior samples go.
            float sqr_dist_to_last = (v[i - 1]._pos - v[i]._pos).sqrMagnitude;
            // For i == 1 the sample must also be closer than init_distance to be dropped. Later
            // samples need only the min_distance test.
            if (sqr_dist_to_last < min_distance 
                    && (i > 1 || sqr_dist_to_last < init_distance))
            {
                continue;
            }
            filtered_data.Add(v[i]);
        }
        // The last sample is appended even when it sits on top of its neighbour, so the tip does
        // not move.
        filtered_data.Add(v[v.Count - 1]);

        return ResolveData(filtered_data, iterations, simplify_tolerance);
    }

    /// <summary>
    /// Simplifies once, then smooths iterations times; with 0 or fewer iterations the simplified
    /// list is returned as it is. Each smoothing pass turns n samples into 2n, so 2 passes on 10
    /// simplified samples give 40.
    /// </summary>
    private static List<VertexData> ResolveData(List<VertexData> input, int iterations, float simplify_tolerance)
    {
        List<VertexData> simplified = new List<VertexData>();
        List<VertexData> smoothed = new List<VertexData>();

        smoothed.Clear();

        // Zero or one sample is returned as a new list without processing, because simplify and
        // smooth both need neighbours.
        if (input.Count <= 1)
        {
            smoothed.AddRange(input);
            return smoothed;
        }

        // simplify vertexdata
        if (simplify_tolerance > 0 && input.Count >= 2)
        {
            // simplify fills the separate simplified list, and input is pointed at it, so the
            // caller's list is left unchanged.
            simplify(input, simplify_tolerance, simplified);
            input = simplified;
        }

        if (iterations <= 0)
        {
            smoothed.AddRange(input);
        }
        else
        {
            // apply smoothing.
            if (iterations == 1)
            {
                smooth(input, smoothed);
            }
            else
            {
                // smooth clears its output before reading its input, so the two must be different
                // lists. Each round copies the result back into simplified and reads from there
                // while smoothed is refilled.
                for (int i = iterations; i > 0; --i)
                {
                    smooth(input, smoothed);
                    simplified.Clear();
                    simplified.AddRange(smoothed);
                    input = simplified;
                }
            }
        }
        return smoothed;
    }

    /// <summary>
    /// Corner-cutting pass. It keeps only the two end samples and replaces every segment with two
    /// new samples at 1/4 and 3/4 along it, interpolating half width and color the same way;
    /// segment (0,0)–(4,0) yields (1,0) and (3,0). New samples get zero lengths and material index
    /// 0, so ComputeLengthRatio must follow. The root sample is reused unchanged.
    /// </summary>
    private static void smooth(List<VertexData> input, List<VertexData> output)
    {
        output.Clear();

        output.Add(input[0]);
        for (int i = 0; i < input.Count - 1; ++i)
        {
            Vector3 p1 = input[i]._pos;
            Vector3 p2 = input[i + 1]._pos;

            Vector3 q1 = Vector3.Lerp(p1, p2, 0.25f);
            Vector3 q2 = Vector3.Lerp(p1, p2, 0.75f);

            float hw1 = Mathf.Lerp(input[i]._half_width, input[i+1]._half_width, 0.25f);
            float hw2 = Mathf.Lerp(input[i]._half_width, input[i+1]._half_width, 0.75f);

            Color32 c1 = Color32.Lerp(input[i]._color, input[i+1]._color, 0.25f);
            Color32 c2 = Color32.Lerp(input[i]._color, input[i+1]._color, 0.75f);

            output.Add(new VertexData(q1, hw1, c1));
            output.Add(new VertexData(q2, hw2, c2));
        }
        output.Add(input[input.Count - 1]);
    }

    /// <summary>
    /// Radial-distance simplification: a sample is kept only when its squared distance from the
    /// last kept sample exceeds sqTolerance. With 625 and samples at x = 0, 10, 30, 40, the 10 is
    /// dropped (100), the 30 is kept (900) and the 40 is dropped (100). The 40 is then re-added as
    /// the end.
    /// </summary>
    private static void simplify(List<VertexData> points, float sqTolerance, List<VertexData> output)
    {
        int len = points.Count;

        VertexData point = points[0];
        VertexData prevPoint = points[0];

        output.Clear();
        output.Add(prevPoint);

        for (int i = 1; i < len; ++i)
        {
            point = points[i];
            if ((point._pos - prevPoint._pos).sqrMagnitude > sqTolerance)
            {
                output.Add(point);
                prevPoint = point;
            }
        }

        // Re-adds the final sample when it was dropped, so the tip survives. The position test
        // stops the tip from being added twice when it was already kept.
        if (prevPoint._pos != point._pos)
            output.Add(point);
    }

    /// <summary>
    /// Fills mesh arrays for a strand of at least two samples. Each sample gets three vertices: the
    /// +offset edge at 3i, the center at 3i+1 and the -offset edge at 3i+2. Each segment gets
    /// twelve triangle indices, so 3 samples give 9 vertices and 24 indices. The flags skip
    /// vertices with colors, UVs, or triangles; skipped arrays are still allocated and stay
    /// zero-filled.
    /// </summary>
    private static void generate(List<VertexData> input, float repeat_uvs,
            out Vector3[] verts, out Vector2[] uvs, out int[] tris, out Color32[] colors,
            bool should_update_verts = true, bool should_update_uvs = true, bool should_update_triangles = true, float uv_offset = 0)
    {
        int total_verts = 3 * input.Count;

        verts = new Vector3[total_verts];
        uvs = new Vector2[total_verts];
        tris = new int[4 * 3 * (input.Count - 1)];  //each rect have 4 triangles, and each triangle consists of 3 indices.
        colors = new Color32[total_verts]; 

        int index = 0;
        int vert_index = 0;

        while (index < input.Count)
        {
            int top_index = vert_index + 1;
            int bottom_index = vert_index + 2;

            if (should_update_verts)
            {
                Vector3 d0;
                Vector3 d1;
                // d0 points to the next sample and d1 to the previous one. An end sample has only
                // one neighbour, so the missing direction mirrors the other in x and y, keeping z.
                // When z does not change, BiSector then treats the end as a straight run and
                // offsets square to the segment.
                if (index == 0)
                {
                    d0 = input[index + 1]._pos - input[index]._pos;
                    d1 = -d0;
                    d1.z = d0.z;
                }
                else if (index == input.Count - 1)
                {
                    d1 = input[index - 1]._pos - input[index]._pos;
                    d0 = -d1;
                    d0.z = d1.z;
                }
                else
                {
                    d1 = input[index - 1]._pos - input[index]._pos;
                    d0 = input[index + 1]._pos - input[index]._pos;
                }

                // Left normal of the outgoing direction: d0 rotated a quarter turn in xy, with z
                // carried over.
                Vector3 tang = new Vector3(-d0.y, d0.x, d0.z);
                tang = tang.normalized;

                Vector3 min = input[index]._half_width * BiSector(d1, d0, tang);
                Vector3 miter;
                // The dot of the offset with that normal is how far the bisector offset reaches
                // sideways from the outgoing segment. Dividing the half width by it scales the
                // offset so each edge stays half_width from the segment, forming a miter join. On
                // a straight run the dot equals half_width and the factor is 1; at a right-angle
                // corner the factor is about 1.41.
                float miterLen = Vector3.Dot(min, tang);

                if (miterLen < float.Epsilon)   //For genreral.  Dot(v1, nv1) will be 0.0f
                {
                    miterLen = 2.0f;
                }
                else
                {
                    // The cap of 2 keeps very sharp turns from pushing an edge far out.
                    miterLen = Mathf.Min(2, input[index]._half_width / miterLen);
                }

                miter = miterLen * min;

                // All three vertices of the triple share the sample's color.
                verts[vert_index] = input[index]._pos + miter;
                verts[top_index] = input[index]._pos;
                verts[bottom_index] = input[index]._pos - miter;

                colors[vert_index] = input[index]._color;
                colors[top_index] = input[index]._color;
                colors[bottom_index] = input[index]._color;
            }

            if (should_update_uvs)
            {
                // Example: ratio 0.5, repeat_uvs 4 and offset 0 give v = 2 for all three vertices,
                // while u runs 0, 0.5, 1 across the ribbon. The texture therefore repeats
                // repeat_uvs times from root to tip.
                float v = uv_offset + input[index]._length_ratio * repeat_uvs;
                uvs[vert_index] = new Vector2(0.0f, v);
                uvs[top_index] = new Vector2(0.5f, v);
                uvs[bottom_index] = new Vector2(1.0f, v);
            }

            if (should_update_triangles)
            {
                // Each segment owns twelve indices starting at 12 × its first sample, and they are
                // written when its second sample is reached, so the first sample writes none. The
                // quad between the previous triple and this one is split into two triangles on the
                // +offset side of the center line and two on the -offset side.
                int ti = 12 * index;
                if(index > 0)
                {
                    tris[ti - 12] = vert_index - 3;
                    tris[ti - 11] = vert_index + 1;
                    tris[ti - 10] = vert_index - 2;

                    tris[ti - 9] = vert_index - 3;
                    tris[ti - 8] = vert_index;
                    tris[ti - 7] = vert_index + 1;

                    tris[ti - 6] = vert_index - 2;
                    tris[ti - 5] = vert_index + 2;
                    tris[ti - 4] = vert_index - 1;

                    tris[ti - 3] = vert_index - 2;
                    tris[ti - 2] = vert_index + 1;
                    tris[ti - 1] = vert_index + 2;
                }
            }

            ++index;
            vert_index += 3;
        }
    }

    /// <summary>
    /// For a strand of at least two samples, builds a new GameObject with its own MeshFilter,
    /// MeshRenderer and Mesh; fewer samples return null. The renderer gets a new Material copied
    /// from the given one, so later texture or color changes to one strand leave the others alone.
    /// When ref_go is given, vertex colors are copied from its mesh starting at vertex start_index,
    /// and generated colors past the end of that array are kept.
    /// </summary>
    public static GameObject CreateMeshFromPath(List<VertexData> path, float repeat_uvs, Material material, GameObject ref_go = null, int start_index = 0, float uv_offset = 0)
    {
        if (path.Count < 2)
        {
            return null;
        }

        //Create base mesh
        GameObject one_path = new GameObject();
        one_path.name = "OnePathMesh";

        MeshFilter meshFilter = one_path.AddComponent<MeshFilter>();
        MeshRenderer renderer = one_path.AddComponent<MeshRenderer>();

        renderer.material = new Material(material);

        Mesh mesh = new Mesh();
        meshFilter.mesh = mesh;

        Vector3[] tmp_verts;
        Vector2[] tmp_uvs;
        int[] tmp_tris;
        Color32[] tmp_colors;

        generate(path, repeat_uvs, out tmp_verts, out tmp_uvs, out tmp_tris, out tmp_colors, true, true, true, uv_offset);

        // Vertices are assigned before triangles because Unity rejects triangle indices that point
        // past the current vertex array.
        mesh.vertices = tmp_verts;
        mesh.triangles = tmp_tris;
        mesh.uv = tmp_uvs;

        mesh.colors32 = tmp_colors;

        // Triple i of the new mesh takes the colors of reference triple start_index / 3 + i.
        // CutPathMesh passes 0 for the remaining piece and 3 × the split index for the cut piece,
        // so each piece lines up with the original strand.
        if (ref_go != null)
        {
            tmp_colors = mesh.colors32;

            Color32[] ref_colors = ref_go.GetComponent<MeshFilter>().mesh.colors32;

            for (int i = 0; i < tmp_colors.Length; ++i)
            {
                if (start_index + i < ref_colors.Length)
                {
                    tmp_colors[i] = ref_colors[start_index + i];
                }
            }

            mesh.colors32 = tmp_colors;
        }

        // Bounds are refreshed after the final vertices are in place, so culling uses the new
        // extent.
        mesh.RecalculateBounds();

        return one_path;
    }

    /// <summary>
    /// Rewrites only vertex positions and leaves UVs, colors and triangles as they were. The path
    /// must therefore have the same sample count as when the mesh was built; the rigid-rotation,
    /// grow, trim and bend methods keep that count.
    /// </summary>
    private static void UpdateGameObjectVertex(List<VertexData> path, float repeat_uvs, GameObject go)
    {
        if (path.Count < 2)
        {
            return;
        }

        Mesh mesh = go.GetComponent<MeshFilter>().mesh;

        Vector3[] tmp_verts;
        Vector2[] tmp_uvs;
        int[] tmp_tris;
        Color32[] tmp_colors;

        generate(path, repeat_uvs, out tmp_verts, out tmp_uvs, out tmp_tris, out tmp_colors, true, false, false, 0);
        mesh.vertices = tmp_verts;
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Like UpdateGameObjectVertex but also rewrites UVs, for edits that change the length ratios
    /// while keeping the sample count.
    /// </summary>
    private static void UpdateGameObjectVertexAndUV(List<VertexData> path, float repeat_uvs, GameObject go)
    {
        if (path.Count < 2)
        {
            return;
        }

        Mesh mesh = go.GetComponent<MeshFilter>().mesh;

        Vector3[] tmp_verts;
        Vector2[] tmp_uvs;
        int[] tmp_tris;
        Color32[] tmp_colors;

        generate(path, repeat_uvs, out tmp_verts, out tmp_uvs, out tmp_tris, out tmp_colors, true, true, false, 0);
        mesh.vertices = tmp_verts;
        mesh.uv = tmp_uvs;
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Rebuilds the whole mesh for a path whose sample count may have changed, as after the drag
    /// comb resamples a strand. Clearing first drops the old triangles, so a shorter vertex array
    /// can be assigned without indices pointing past it.
    /// </summary>
    private static void UpdateGameObjectVertexAndUVAndTriangles(List<VertexData> path, float repeat_uvs, GameObject go)
    {
        if (path.Count < 2)
        {
            return;
        }

        Mesh mesh = go.GetComponent<MeshFilter>().mesh;

        Vector3[] tmp_verts;
        Vector2[] tmp_uvs;
        int[] tmp_tris;
        Color32[] tmp_colors;

        generate(path, repeat_uvs, out tmp_verts, out tmp_uvs, out tmp_tris, out tmp_colors, true, true, true, 0);

        mesh.Clear();

        mesh.vertices = tmp_verts;
        mesh.uv = tmp_uvs;
        mesh.colors32 = tmp_colors;
        mesh.triangles = tmp_tris;
    }


    // path data for helper mark collection
    public static GameObject CreateMazeHintPath(List<VertexData> v, List<Material> material, out Vector3[] pos, out Vector2[] uv, ref List<VertexData> path, float uv_offset, bool apply_repeat_uv = true, bool apply_random_uv = true, int iterations = 4, float simplify_tolerance = 16.0f)
    {
        // Builds one textured hint strand from v, using a material picked at random from the list.
        // Returns its GameObject plus copies of its vertex and UV arrays, which HideMazeHintPath
        // later reads as the untouched reference; path receives the corrected samples. With fewer
        // than two samples it returns null with pos and uv null and leaves path as it was. With
        // iterations of 0 or less, the samples are neither simplified nor smoothed.
        if (v.Count < 2)
        {
            pos = null;
            uv = null;
            return null;
        }

        // deep copy path data
        path = new List<VertexData>();
        // Samples are copied so the length writes below, and any later edits, do not reach the
        // caller's list.
        for (int i = 0; i < v.Count; ++i)
        {
            path.Add(new VertexData(v[i]));
        }

        // correct data. find the path of center line. and after correction, path is a path of center of a shape.
        if (iterations > 0)
        {
            path = CorrectInputData(path, m_min_distance, m_init_distance, iterations: iterations, simplify_tolerance: simplify_tolerance);
        }

        // compute relationship of vertex points for uv mapping
        ComputeLengthRatio(path);

        // randomly select material and apply uv transform for giving variation.
        Material material_selected = material[UnityEngine.Random.Range(0, material.Count)];

        float repeat_uv;
        if (apply_repeat_uv)
        {

            // local_repeat gives one texture repeat per texture height of path length. A 512-unit
            // path with a 256-pixel-high texture gives 2, and the random branch then picks a value
            // between 1 and 4.
            float local_repeat = path[path.Count - 1]._length / material_selected.mainTexture.height;
            if (apply_random_uv)
            {
                repeat_uv = UnityEngine.Random.Range(0.5f * local_repeat, 2.0f * local_repeat);
            }
            else
            {

                // Keeps the texture's aspect ratio across the ribbon: repeats = length × width /
                // (height × full ribbon width), using the tip sample's half width. A 400-unit
                // path, a 128×256 texture and half width 10 give 400 × 128 / (256 × 20) = 10.
                repeat_uv = (path[path.Count - 1]._length * material_selected.mainTexture.width) / (material_selected.mainTexture.height * path[path.Count - 1]._half_width * 2.0f);
            }
        }
        else
        {
            repeat_uv = 1.0f;
        }

        GameObject new_go = CreateMeshFromPath(path, repeat_uv, material_selected, null, 0, uv_offset);

        // mesh.vertices and mesh.uv return copies, so pos and uv keep the first-built values after
        // HideMazeHintPath edits the mesh.
        Mesh mesh = new_go.GetComponent<MeshFilter>().mesh;
        pos = mesh.vertices;
        uv = mesh.uv;

        return new_go;
    }


    /// <summary>
    /// Hides a hint strand step by step from the root. Triple cur_index slides toward triple
    /// cur_index + 1 by ratio, and triples prev_index up to cur_index − 1 get zero alpha. The slide
    /// is interpolated from the untouched orig arrays, so repeated calls do not compound; ratio 0.5
    /// puts the triple halfway along its segment. UVs move with the vertices, and uv_offset returns
    /// the v of the moved triple. cur_index + 1 must still be a valid sample.
    /// </summary>
    public static void HideMazeHintPath(int prev_index, int cur_index, float ratio, Vector3[] orig_verts, Vector2[] orig_uvs, ref GameObject go, out float uv_offset)
    {
        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        Vector3[] pos = mesh.vertices;
        Vector2[] uv = mesh.uv;

        // first interpolate between (input_index, input_index + 1) and input_index index which is changing dynamically
        // input_index is a small line to be interpolated.
        // input_index + 1 is the end vertex of the path
        int bottom_index_cur = 3 * cur_index;
        int top_index_cur = bottom_index_cur + 1;
        int vert_index_cur = bottom_index_cur + 2;

        int bottom_index_next = 3 * (cur_index + 1);
        int top_index_next = bottom_index_next + 1 ;
        int vert_index_next = bottom_index_next + 2;

        pos[bottom_index_cur] = Vector3.Lerp(orig_verts[bottom_index_cur], orig_verts[bottom_index_next], ratio);
        pos[top_index_cur] = Vector3.Lerp(orig_verts[top_index_cur], orig_verts[top_index_next], ratio);
        pos[vert_index_cur] = Vector3.Lerp(orig_verts[vert_index_cur], orig_verts[vert_index_next], ratio);
        mesh.vertices = pos;

        uv[bottom_index_cur] = Vector2.Lerp(orig_uvs[bottom_index_cur], orig_uvs[bottom_index_next], ratio);
        uv[top_index_cur] = Vector2.Lerp(orig_uvs[top_index_cur], orig_uvs[top_index_next], ratio);
        uv[vert_index_cur] = Vector2.Lerp(orig_uvs[vert_index_cur], orig_uvs[vert_index_next], ratio);
        mesh.uv = uv;

        uv_offset = uv[bottom_index_cur].y;

        Color32[] colors = mesh.colors32;
        // Nothing is hidden when prev_index is not below cur_index.
        for (int i = prev_index, index = 3 * prev_index; i < cur_index; ++i, index += 3)
        {
            // a is alpha for transparency. set 0 for invisible
            colors[index].a = 0;
            colors[index + 1].a = 0;
            colors[index + 2].a = 0;
        }
        mesh.colors32 = colors;
    }

    /// <summary>
    /// Builds a mesh from the samples as given, with no cleanup or smoothing, and writes their
    /// length fields. The material is picked at random from the list rather than by
    /// _material_index. The texture repeat count uses the same two formulas as CreateMazeHintPath.
    /// </summary>
    public static GameObject CreateMeshWithoutSmooth(List<VertexData> v, List<Material> material, bool apply_random_uv = true)
    {
        if (v.Count < 2)
        {
            return null;
        }

        // compute relationship of vertex points for uv mapping
        ComputeLengthRatio(v);

        // randomly select material and apply uv transform for giving variation.
        Material material_selected = material[UnityEngine.Random.Range(0, material.Count)];

        float local_repeat = v[v.Count - 1]._length / material_selected.mainTexture.height;
        float repeat_uv;
        if (apply_random_uv)
        {
            repeat_uv = UnityEngine.Random.Range(0.5f * local_repeat, 2.0f * local_repeat);
        }
        else
        {
            repeat_uv = (v[v.Count - 1]._length * material_selected.mainTexture.width) / (material_selected.mainTexture.height * v[v.Count - 1]._half_width * 2.0f);
        }

        return CreateMeshFromPath(v, repeat_uv, material_selected, null, 0, 0);
    } 

    // create mesh from vertex points
    public static GameObject CreateMesh(List<VertexData> v, float repeat_uvs, List<Material> material, bool is_finish_input, out List<VertexData> path)
    {
        // Cleans and smooths v with the static tuning values, fills the length ratios and builds
        // the mesh. The material comes from the root sample's _material_index, which survives
        // smoothing because the root instance is carried through unchanged. That instance is also
        // the caller's v[0], so its length fields are written too. With fewer than two samples,
        // path is an empty list and null is returned.
        path = new List<VertexData>();
        if (v.Count < 2)
        {
            return null;
        }

        path = CorrectInputData(v, m_min_distance, m_init_distance, iterations: m_iterations, simplify_tolerance: m_simplify_tolerance);

        ComputeLengthRatio(path);

        return CreateMeshFromPath(path, repeat_uvs, material[path[0]._material_index]);
    }

    // interpolate between p1 and p2 and find a point at p.
    // p0 and p3 are used for computing t at time 0 and 1, which proceeds the shape between p1 and p2 smoothly.
    // p = C + t * B + t^2 * A + t^3 * D, where t = [0, 1)
    private static void UniformCatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t, out Vector3 p)
    {
        // At t = 0 this gives p1 and at t = 1 it gives p2, because the p0 and p3 terms cancel. The
        // slope at p1 is half of p2 − p0, so neighbouring spans meet smoothly.
        p = 0.5f * (2 * p1 + (-p0 + p2) * t +
                (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * t +
                (-p0 + 3 * p1 - 3 * p2 + p3) * t * t * t);
    }

    // divide the shape between p1 and p2 to have equal distance
    private static List<VertexData> DeriveCatmullRomSamples(VertexData p0, VertexData p1, VertexData p2, VertexData p3, float brush_radius)
    {
        // Samples the span p1–p2 about every brush_radius / 2 units. Half width rides in the z
        // coordinate, so the spline interpolates width along with position. The distance uses only
        // x and y, because converting to Vector2 drops z. For distance 10 and radius 4, n = 5 and
        // t = 0, 0.2, …, 0.8, so p2 itself is not produced; coincident p1 and p2 give an empty
        // list. Output samples take z from p0 and are white.
        List<VertexData> v = new List<VertexData>();
        float segment_length = brush_radius /2;

        Vector3 v0 = new Vector3(p0._pos.x, p0._pos.y, p0._half_width);
        Vector3 v1 = new Vector3(p1._pos.x, p1._pos.y, p1._half_width);
        Vector3 v2 = new Vector3(p2._pos.x, p2._pos.y, p2._half_width);
        Vector3 v3 = new Vector3(p3._pos.x, p3._pos.y, p3._half_width);

        float dist = Vector2.Distance(v1, v2);
        int n = Mathf.CeilToInt(dist / segment_length);

        Vector3 point;
        float t;
        for (int i = 0; i < n; i++)
        {
            t = (float)i / n;
            UniformCatmullRom(v0, v1, v2, v3, t, out point);
            v.Add(new VertexData(new Vector3(point.x, point.y, p0._pos.z), point.z));
        }
        return v;
    }

    /// <summary>
    /// Returns the index of the first segment of points crossed by the stroke a–b, with the
    /// crossing in inter_pt, or −1 and null when none counts. A segment that shares an endpoint
    /// with the stroke does not count, and neither does a crossing nearer the root than
    /// m_min_cut_length.
    /// </summary>
    public static int IntersectsExistingLines(List<VertexData> points, Vector3 a, Vector3 b, out VertexData inter_pt)
    {
        for (int i = 0; i < points.Count - 1; ++i)
        {
            if (LinesIntersect(a, b, points[i], points[i + 1], out inter_pt))
            {
                return i;
            }
        }

        inter_pt = null;
        return -1;
    }

    // Find out the intersected point of two lines
    private static bool LinesIntersect(Vector3 point1, Vector3 point2, VertexData vt1, VertexData vt2, out VertexData inter_pt)
    { 
        // Segment test in x and y. ua_t becomes the fraction along point1→point2 and ub_t the
        // fraction along a→b, both over the shared denominator u_b; when both lie in [0, 1] the
        // segments cross, and ub_t places the new sample. Example: a = (0,0), b = (10,0) and
        // stroke (5,−5)→(5,5) give −50 / −100 for both, so the point is (5,0). Its width, ratio,
        // length and color are taken halfway between vt1 and vt2.
        Vector3 a = vt1._pos;
        Vector3 b = vt2._pos;

        // check if two end points are the same. Every line will have shared n-1 vertices.
        if (point1 == a || point1 == b || point2 == a || point2 == b)
        {
            inter_pt = null;
            return false;
        }

        float ua_t = (b.x - a.x) * (point1.y - a.y) - (b.y - a.y) * (point1.x - a.x);
        float ub_t = (point2.x - point1.x) * (point1.y - a.y) - (point2.y - point1.y) * (point1.x - a.x);
        float u_b = (b.y - a.y) * (point2.x - point1.x) - (b.x - a.x) * (point2.y - point1.y);

        // A near-zero denominator means the lines are parallel. If both numerators are also near
        // zero the lines overlap, and vt1 itself (not a copy) is returned, counting only when its
        // _length is at least m_min_distance. Parallel lines that do not overlap return false.
        if (Mathf.Abs(u_b) <= 0.00001f)
        {
            if (Mathf.Abs(ua_t) <= 0.00001f && Mathf.Abs(ub_t) <= 0.00001f)
            {
                // they are colinear, or the same object
                // return point1 and point2 are the same and share the same index, so check the index to make sure they aren't the same
                inter_pt = vt1;
                if (vt1._length < m_min_distance)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        else
        {
            ua_t /= u_b;
            ub_t /= u_b;

            if (0 <= ua_t && ua_t <= 1 && 0 <= ub_t && ub_t <= 1)
            {
                // If p1 and p2 are not overlaps between p3 and p4.
                inter_pt = new VertexData(Vector3.Lerp(a, b, ub_t), Mathf.Lerp(vt1._half_width, vt2._half_width, ub_t));
                inter_pt._length_ratio = Mathf.Lerp(vt1._length_ratio, vt2._length_ratio, ub_t);
                inter_pt._length = Mathf.Lerp(vt1._length, vt2._length, ub_t);
                inter_pt._color = (Color32)Color.Lerp(vt1._color, vt2._color, ub_t);
                // inter_pt is set even when false is returned; IntersectsExistingLines overwrites
                // it on the next segment.
                if (inter_pt._length < m_min_cut_length)
                {
                    return false;
                }
                return true;
            }
        }
        inter_pt = null;
        return false;
    }

    /// <summary>
    /// Splits a strand at inter_pt, which lies on the segment from split_vertex_index to
    /// split_vertex_index + 1. The remaining piece is samples 0..split plus inter_pt; the cut piece
    /// is a copy of inter_pt followed by the later samples. Both become new meshes that take vertex
    /// colors from orig_obj. The cut piece also gets a Rigidbody and is thrown along the stroke
    /// from start_pt to end_pt.
    /// </summary>
    public static void CutPathMesh(List<VertexData> input_path, float repeat_uvs, Material material, int split_vertex_index, VertexData inter_pt,
            Vector3 start_pt, Vector3 end_pt, 
            out List<VertexData> remain_path, out GameObject remain_obj, out GameObject cut_obj, GameObject orig_obj)
    {
        // remaing path
        remain_path = new List<VertexData>();
        // GetRange copies references, so the remaining piece shares samples with input_path, and
        // ComputeLengthRatio below rewrites their length fields in input_path too.
        remain_path = input_path.GetRange(0, split_vertex_index + 1);
        remain_path.Add(inter_pt);

        //cut path
        List<VertexData> cut_path = new List<VertexData>();
        cut_path = input_path.GetRange(split_vertex_index + 1, input_path.Count - split_vertex_index - 1);
        // When split_vertex_index names the last sample nothing follows it, so the tip is added to
        // give the cut piece two samples.
        if (cut_path.Count == 0)
        {
            cut_path.Add(input_path[input_path.Count - 1]);
        }
        // The cut piece starts with a copy, so the length fields rewritten for the remaining
        // piece's end do not change it. The cut piece's ratios are not recomputed, so its UVs
        // continue from where they were on the whole strand.
        cut_path.Insert(0, new VertexData(inter_pt));


        ComputeLengthRatio(remain_path);
        remain_obj = CreateMeshFromPath(remain_path, repeat_uvs, material, orig_obj, 0);
        cut_obj = CreateMeshFromPath(cut_path, repeat_uvs, material, orig_obj, 3*split_vertex_index);
        if (cut_obj != null)
        {
            Rigidbody rb = cut_obj.AddComponent<Rigidbody>();
            rb.mass = 200;
            rb.drag = 0.0f;
            rb.angularDrag = 0.0f;
            rb.centerOfMass = cut_path[0]._pos;

            // Adjust the effect of the gravity
            float gravity = 500.0f;                       
            Vector3 extra_force = Vector3.up * 100;
            // Physics.gravity is the scene-wide setting, so this changes gravity for every
            // Rigidbody, not only the cut piece.
            Physics.gravity = new Vector3(0, -gravity, 0);

            // Compute 'throw' velocity
            Vector3 end_to_start =  end_pt - start_pt;

            // Throw speed is ten times the stroke length, clamped to 30–150, then scaled by a
            // random 0.2–1.2. A 5-unit stroke gives 50, so the speed lands between 10 and 60, plus
            // 100 upward.
            float speed = Mathf.Clamp(10*end_to_start.magnitude, 30, 150);
            Vector3 cut_to_speed = end_to_start.normalized * UnityEngine.Random.Range(0.2f*speed, 1.2f*speed);

            // Set the velocity of the cut
            Vector3 velocity = cut_to_speed + extra_force;

            rb.useGravity = true;
            // TransformDirection treats the velocity as local to the cut object and turns it into
            // world space.
            rb.velocity = cut_obj.transform.TransformDirection(velocity);
            // With int arguments Random.Range excludes the maximum, so the spin is −2, −1, 0 or 1.
            rb.angularVelocity = new Vector3(0, 0, UnityEngine.Random.Range(-2, 2));           
        }
    }

    // randomly create path
    public static void RandomCreatePaths(float repeat_uvs, List<Material> material, int num_of_path, Rect reg, float half_width, out List<List<VertexData>> paths, out List<GameObject> gos)
    {
        // Generates num_of_path random strands. Each starts at a random point in reg, with y
        // shifted down by 768. It takes 10 to 29 further steps of 10 to 20 units, with a random
        // first heading and later turns of at most π/8 either way. The root's random material
        // index picks the material in CreateMesh, and paths and gos end up in the same order.
        paths = new List<List<VertexData>>();
        gos = new List<GameObject>();

        for (int i = 0; i < num_of_path; ++i)
        {
            List<VertexData> v = new List<VertexData>();
            List<VertexData> path;
            Vector3 cur = new Vector3(UnityEngine.Random.Range(reg.xMin, reg.xMax), UnityEngine.Random.Range(reg.yMin, reg.yMax) - 768, 0);
            v.Add(new VertexData(cur, half_width));
            v[0]._material_index = UnityEngine.Random.Range(0, material.Count);

            // randomly create points from a starting point
            int num_of_point = UnityEngine.Random.Range(10, 30);

            Vector3 next; float theta = 0;
            for (int j = 0; j < num_of_point; ++j)
            {
                float length_next = UnityEngine.Random.Range(10.0f, 20.0f);
                if (j == 0)
                {
                    theta = UnityEngine.Random.Range(0, 2 * Mathf.PI);
                    next = cur + new Vector3(length_next * Mathf.Cos(theta), length_next * Mathf.Sin(theta), 0);

                }
                else
                {
                    theta = theta + UnityEngine.Random.Range(-Mathf.PI / 8, Mathf.PI / 8);
                    next = cur + new Vector3(length_next * Mathf.Cos(theta), length_next * Mathf.Sin(theta), 0);
                }
                cur = next;
                v.Add(new VertexData(cur, half_width));
            }

            gos.Add(CreateMesh(v, repeat_uvs, material, true, out path));
            // Clearing v does not affect path, which is a separate list returned by
            // CorrectInputData.
            v.Clear();
            paths.Add(path);
        }
    }

    // serialization to save into the file
    private static void Serialize(string path, System.Type type, object o)
    {
        // Writes o as XML with XmlSerializer to path, creating the folder first if it does not
        // exist. StreamWriter overwrites an existing file.
        string full_path = path;
        string file_name = System.IO.Path.GetFileName(full_path);
        string path_dir = full_path.Replace(file_name, string.Empty);

        DirectoryInfo directory = new DirectoryInfo(path_dir);
        if (!directory.Exists)
        {
            directory.Create();
        }

        XmlSerializer serializer = new XmlSerializer(type);
        TextWriter w = new StreamWriter(full_path);
        serializer.Serialize(w, o);
        w.Close();
    }

    // deserialization to load from file
    private static object Deserialize(string path, System.Type type)
    {
        // Returns null when the file does not exist; otherwise the caller casts the result to
        // type.
        string full_path = path;
        if (!File.Exists(full_path))
            return null;
        XmlSerializer serializer = new XmlSerializer(type);
        TextReader r = new StreamReader(full_path);
        object o = serializer.Deserialize(r);
        r.Close();

        return o;
    }

    /// <summary>
    /// Root object for the XML file. XmlSerializer writes public fields, so each VertexData is
    /// stored through its public fields and rebuilt through its parameterless constructor.
    /// </summary>
    public struct AUPathMeshData
    {
        public List<List<VertexData>> m_mesh_data;
    }

    /// <summary>
    /// Stores the strands as given under the user data folder. LoadPathData runs each one through
    /// CorrectInputData again, so stored strands that were already smoothed are simplified and
    /// smoothed once more.
    /// </summary>
    public static void SavePathData(string name, List<List<VertexData>> data)
    {
        AUPathMeshData o = new AUPathMeshData();
        o.m_mesh_data = data;
        Serialize(PageManager.Instance.userDataDir + "/" + name, typeof(AUPathMeshData), o);
    }

    /// <summary>
    /// Reads strands saved by SavePathData and cleans each one with the static tuning values. It
    /// then fills the length ratios and builds one GameObject per strand, using the root's material
    /// index. A missing file leaves both outputs as empty lists, and each stored strand must hold
    /// at least one sample.
    /// </summary>
    public static void LoadPathData(string name, float repeat_uvs, List<Material> material, out List<List<VertexData>> out_mesh, out List<GameObject> out_gos)
    {
        string data_file = PageManager.Instance.userDataDir + "/" + name;

        out_mesh = new List<List<VertexData>>();
        out_gos = new List<GameObject>();

        if (File.Exists(data_file))
        {
            object o = Deserialize(data_file, typeof(AUPathMeshData));
            if (o != null)
            {
                out_mesh = ((AUPathMeshData)o).m_mesh_data;

                out_gos = new List<GameObject>();
                for (int i = 0; i < out_mesh.Count; ++i)
                {
                    out_mesh[i] = CorrectInputData(out_mesh[i], m_min_distance, m_init_distance, iterations: m_iterations, simplify_tolerance: m_simplify_tolerance);
                    ComputeLengthRatio(out_mesh[i]);
                    GameObject go = CreateMeshFromPath(out_mesh[i], repeat_uvs, material[out_mesh[i][0]._material_index]);
                    out_gos.Add(go);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as LoadPathData, but takes a full file path and logs the call and any missing
    /// file.
    /// </summary>
    public static void LoadDefaultPathData(string data_file, float repeat_uvs,
            List<Material> material, out List<List<VertexData>> out_mesh, out List<GameObject> out_gos)
    {
        out_mesh = new List<List<VertexData>>();
        out_gos = new List<GameObject>();

        Debug.Log("call LoadDefaultPathData:" + data_file);
        if (File.Exists(data_file))
        {
            object o = Deserialize(data_file, typeof(AUPathMeshData));
            if (o != null)
            {
                out_mesh = ((AUPathMeshData)o).m_mesh_data;

                out_gos = new List<GameObject>();
                for (int i = 0; i < out_mesh.Count; ++i)
                {
                    out_mesh[i] = CorrectInputData(out_mesh[i], m_min_distance, m_init_distance, iterations: m_iterations, simplify_tolerance: m_simplify_tolerance);
                    ComputeLengthRatio(out_mesh[i]);
                    GameObject go = CreateMeshFromPath(out_mesh[i], repeat_uvs, material[out_mesh[i][0]._material_index]);
                    out_gos.Add(go);
                }
            }
        }
        else
        {
            Debug.Log(data_file + " is not exits");
        }
    }

    /// <summary>
    /// DestroyImmediate removes each collider at once rather than at the end of the frame.
    /// </summary>
    public static void RemoveMeshCollider(ref List<GameObject> gos)
    {
        for (int i = 0; i < gos.Count; ++i)
        {
            UnityEngine.Object.DestroyImmediate(gos[i].GetComponent(typeof(MeshCollider)));
        }
    }

    /// <summary>
    /// Adds a MeshCollider built from each object's current mesh, skipping objects that already
    /// have one.
    /// </summary>
    public static void AddMeshCollider(ref List<GameObject> gos)
    {
        for (int i = 0; i < gos.Count; ++i)
        {
            if (gos[i].GetComponent(typeof(MeshCollider)) == null)
            {
                MeshCollider mc = gos[i].AddComponent<MeshCollider>();
                // Assigning null before the mesh makes the collider take the mesh again even when
                // it is the same instance, so edited vertices reach the collider. The Apply
                // methods repeat this after each geometry change.
                mc.sharedMesh = null;
                mc.sharedMesh = gos[i].GetComponent<MeshFilter>().mesh;
            }
        }
    }

    //hair's main axis direction
    // find the average vector from the starting point.
    private static Vector3 ComputeMainAxis(List<VertexData> points)
    {
        // Averages all sample positions in x and y and returns the unit direction from the root to
        // that centroid, with z set to 0. For samples (0,0), (3,0), (6,3) the centroid is (3,1)
        // and the result is about (0.95, 0.32).
        float x = 0; float y = 0;
        for (int i = 0; i < points.Count; ++i)
        {
            x += points[i]._pos.x;
            y += points[i]._pos.y;
        }
        return new Vector3(x / points.Count - points[0]._pos.x, y / points.Count - points[0]._pos.y, 0).normalized;
    }

    /// <summary>
    /// Turns each non-empty strand rigidly about its root so its root-to-centroid direction points
    /// away from the drier position, plus a random tilt of up to 10 degrees. Samples after the root
    /// are rebuilt with their old attributes and the root's z. out_mesh receives new lists while
    /// in_mesh stays as it was, and objects in out_gos get new vertex positions only.
    /// </summary>
    public static void ApplyDrierHair(float repeat_uvs, List<Material> material, Vector3 position, List<List<VertexData>> in_mesh, out List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        // blow in a drier hair
        List<List<VertexData>> tmp_mesh = in_mesh;

        out_mesh = new List<List<VertexData>>();
        for (int i = 0; i < tmp_mesh.Count; ++i)
        {
            if (tmp_mesh[i].Count > 0)
            {
                List<VertexData> one_path = new List<VertexData>();
                one_path.Add(tmp_mesh[i][0]);

                // drier direction
                Vector3 main_axis = (tmp_mesh[i][0]._pos - position).normalized;
                Vector3 mass_center_axis = ComputeMainAxis(tmp_mesh[i]);

                // Only the cos and sin of this angle are used, so it needs no wrapping. Example: a
                // root-to-centroid heading of 0 and a drier heading of π/2 give a counterclockwise
                // quarter turn.
                float signed_angle = (Mathf.Atan2(main_axis.y, main_axis.x) - Mathf.Atan2(mass_center_axis.y, mass_center_axis.x)) + UnityEngine.Random.Range(-Mathf.PI / 18.0f, Mathf.PI / 18.0f);

                // rotation matrix
                float cos_t = Mathf.Cos(signed_angle);
                float sin_t = Mathf.Sin(signed_angle);

                for (int j = 1; j < tmp_mesh[i].Count; ++j)
                {
                    Vector3 p_old = tmp_mesh[i][j]._pos - tmp_mesh[i][0]._pos;
                    // 2D rotation of the sample's offset from the root by signed_angle.
                    Vector3 pos = new Vector3(tmp_mesh[i][0]._pos.x + p_old.x * cos_t - p_old.y * sin_t,
                                tmp_mesh[i][0]._pos.y + p_old.x * sin_t + p_old.y * cos_t,
                                tmp_mesh[i][0]._pos.z);
                    one_path.Add(new VertexData(pos, tmp_mesh[i][j]._half_width, tmp_mesh[i][j]._length_ratio, tmp_mesh[i][j]._length,
                                tmp_mesh[i][j]._color, tmp_mesh[i][j]._material_index));
                }
                out_mesh.Add(one_path);
            }
        }

        // out_gos is matched to out_mesh by position in the list. Strands past the end of out_gos
        // are not drawn.
        for (int i = 0; i < out_mesh.Count; ++i)
        {
            if (out_gos.Count > i)
            {
                UpdateGameObjectVertex(out_mesh[i], repeat_uvs, out_gos[i]);
            }
        }
    }

    // apply comb hair at position
    public static void ApplyCombHair(float repeat_uvs, List<Material> material, Vector3 position, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        // Turns each hit strand rigidly about its root toward the comb position by a share of the
        // angle set by the hit's weight. Weight 0 leaves the strand alone, and 1 aligns its
        // root-to-centroid direction with the root-to-position direction. With the centroid along
        // +x, the position along +y and weight 0.5, the turn is π/4. Hit objects must already
        // carry a MeshCollider, which is refreshed with the new mesh.
        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            if (out_mesh[index].Count > 0)
            {
                List<VertexData> one_path = new List<VertexData>();
                one_path.Add(out_mesh[index][0]);

                // comb direction
                Vector3 main_axis = (position - out_mesh[index][0]._pos).normalized;
                Vector3 mass_center_axis = ComputeMainAxis(out_mesh[index]);

                float signed_angle = (Mathf.Atan2(main_axis.y, main_axis.x)
                        - Mathf.Atan2(mass_center_axis.y, mass_center_axis.x));
                // Wrapping above π sends the turn the short way. LerpAngle wraps again, so angles
                // below −π are handled there.
                if (signed_angle > Mathf.PI)
                {
                    signed_angle -= 2 * Mathf.PI;
                }
                signed_angle = LerpAngle(0.0f, signed_angle, hit_mesh[i].m_weight);

                // rotation matrix
                float cos_t = Mathf.Cos(signed_angle);
                float sin_t = Mathf.Sin(signed_angle);

                for (int j = 1; j < out_mesh[index].Count; ++j)
                {
                    Vector3 p_old = out_mesh[index][j]._pos - out_mesh[index][0]._pos;
                    Vector3 pos = new Vector3(out_mesh[index][0]._pos.x + p_old.x * cos_t - p_old.y * sin_t,
                                out_mesh[index][0]._pos.y + p_old.x * sin_t + p_old.y * cos_t,
                                out_mesh[index][0]._pos.z);
                    one_path.Add(new VertexData(pos, out_mesh[index][j]._half_width, out_mesh[index][j]._length_ratio,
                                out_mesh[index][j]._length, out_mesh[index][j]._color, out_mesh[index][j]._material_index));
                }
                // The new list replaces the old one in out_mesh, though the root instance is
                // shared between them.
                out_mesh[index] = one_path;

                if (out_gos.Count > index)
                {
                    UpdateGameObjectVertex(out_mesh[index], repeat_uvs, out_gos[index]);
                    MeshCollider mc = out_gos[index].GetComponent<MeshCollider>();
                    mc.sharedMesh = null;
                    mc.sharedMesh = out_gos[index].GetComponent<MeshFilter>().mesh;
                }
            }
        }
    }

    // distance is mapped from (high distance, low weight) to (low distance, high weight) using a second order polynomial
    // high distance and low weighting etc...
    private static float ComputeFallOffWeight(float distance)
    {
        // Example values: d = 0 gives 1, d = 0.5 gives 0.25 and d = 1 gives 0.
        float fall_off = 1.0f - distance;

        return fall_off * fall_off;
    }

    // the shortest distance vector from a target point to a line (made of two input points). not interval
    // Return squared length form the point to the line. Not just distance because the length is used for weights which can be saturated in some area.
    private static float PointToLineSqrDistance(Vector3 l1, Vector3 l2, Vector3 pt)
    {
        // The closest point is clamped to the ends, so this is the squared distance to the segment
        // l1–l2. For l1 = (0,0) and l2 = (10,0), pt (5,3) gives 9, and pt (15,3) gives 34,
        // measured to l2. Coincident ends fall back to the distance to l1.
        Vector3 diff = l2 - l1;
        float length = diff.sqrMagnitude;

        if (length == 0)
        {
            return (pt - l1).sqrMagnitude;
        }

        // dot product. a.dot(b) = |a| |b| cos(angle between a and b)
        float u = Vector3.Dot(pt - l1, diff)/length;

        // u is the fraction along l1→l2 of the foot of the perpendicular; values outside 0–1 fall
        // beyond an end.
        if (u < 0)
        {
            return (pt - l1).sqrMagnitude;
        }
        else if (u > 1)
        {
            return (pt - l2).sqrMagnitude;
        }

        Vector3 intersection = l1 + u * diff;

        return (pt - intersection).sqrMagnitude;
    }
    // If you put a and b, and t between 0 and 1, it will return a from a distance, and it will return b from t. not straight lerping.
    private static float LerpAngle(float a, float b, float t)
    {
        // Wraps b − a into (−π, π] so the blend takes the shorter way round, and clamps t to 0–1.
        // Example: a = 0 and b = 3π/2 wrap to −π/2, and t = 0.5 returns −π/4.
        float d = Mathf.Repeat((b - a), 2 * Mathf.PI);
        if (d > Mathf.PI)
        {
            d -= 2 * Mathf.PI;
        }
        return a + d * Mathf.Clamp01(t);
    }

    // move the path away from the point
    // Vector from prev_position to the position. multiple value depends on amount of movement
    // weighting value(fowl-off) depends on distance between the point to any path, k = 400
    public static void ApplyCombHair(float repeat_uvs, List<Material> material, Vector3 position, Vector3 prev_position, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        // Bends hit strands along the drag from prev_position to position. scale grows with drag
        // length and reaches 1 at 20 units. Each sample within 20 units of the drag segment turns
        // everything after it about itself toward the drag heading, weighted by
        // ComputeFallOffWeight. The strand is then resampled with CorrectInputData and stretched
        // back to its stored length. The mesh is rebuilt in full because the sample count changes.
        Vector3 dragVec = position - prev_position;
        float scale = Mathf.Clamp(dragVec.magnitude / 20.0f, 0,1);        
        float k = 400.0f;
        float dir = Mathf.Atan2(dragVec.y, dragVec.x);

        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            if (out_mesh[index].Count > 0)
            {
                // copy one path
                List<VertexData> one_path = new List<VertexData>();
                // Only references are copied, so the rotations below move the same VertexData
                // instances that out_mesh[index] holds.
                for (int j = 0; j < out_mesh[index].Count; ++j)
                {
                    one_path.Add(out_mesh[index][j]);
                }

                for (int j = 0; j < out_mesh[index].Count - 1; ++j)
                {
                    float sqr_distance = PointToLineSqrDistance(prev_position, position, one_path[j]._pos);
                    // Example: a sample 10 units from the drag has squared distance 100, so d =
                    // 0.25 and the weight is 0.5625 × scale. At 20 units or more the sample is
                    // skipped.
                    float distance = Mathf.Clamp(sqr_distance / k, 0, 1);

                    if (distance >= 1)
                        continue;

                    // in the near line between p_j, p_j+1 compute the angle
                    float weights = ComputeFallOffWeight(distance) * scale;

                    Vector3 original_vector = (one_path[j + 1]._pos - one_path[j]._pos);
                    float orig_dir = Mathf.Atan2(original_vector.y, original_vector.x);
                    // The angle between the segment's heading and the drag heading is blended from
                    // 0, so weight 1 turns the segment fully onto the drag direction.
                    float signed_angle = LerpAngle(0.0f, dir - orig_dir, weights);

                    for (int k1 = j + 1; k1 < one_path.Count; ++k1)
                    {
                        Vector3 p_old = one_path[k1]._pos - one_path[j]._pos;

                        float cos_t = Mathf.Cos(signed_angle);
                        float sin_t = Mathf.Sin(signed_angle);

                        one_path[k1]._pos.x = one_path[j]._pos.x + p_old.x * cos_t - p_old.y * sin_t;
                        one_path[k1]._pos.y = one_path[j]._pos.y + p_old.x * sin_t + p_old.y * cos_t;
                    }
                }

                // after apply combing path, reinterpolate the length vector respect to original length
                float prev_length = one_path[one_path.Count-1]._length;
                // prev_length is the _length stored before this call. Smoothing cuts corners and
                // shortens the strand, so the ratio that follows stretches every segment to
                // restore that length: 200 before and 180 after gives about 1.11.
                one_path = CorrectInputData(one_path, m_min_distance, m_init_distance, iterations: m_iterations, simplify_tolerance: m_simplify_tolerance);
                ComputeLengthRatio(one_path);
                float ratio = prev_length / one_path[one_path.Count - 1]._length;
                
                // interpolate to original length
                List<VertexData> root_path = new List<VertexData>();
                root_path.Add(one_path[0]);
                // Each segment keeps its direction and is scaled by ratio, with positions rebuilt
                // from the root outward. The new samples have zero lengths until
                // ComputeLengthRatio runs.
                for (int j = 1; j < one_path.Count; ++j)
                {
                    Vector3 diff = one_path[j]._pos - one_path[j - 1]._pos;
                    Vector3 expand_pos = root_path[root_path.Count - 1]._pos + diff * ratio;
                    root_path.Add(new VertexData(expand_pos, one_path[j]._half_width, one_path[j]._color));
                }
                ComputeLengthRatio(root_path);
 
                out_mesh[index] = root_path;
                if (out_gos.Count > index)
                {
                    UpdateGameObjectVertexAndUVAndTriangles(out_mesh[index], repeat_uvs, out_gos[index]);
                    MeshCollider mc = out_gos[index].GetComponent<MeshCollider>();
                    // A collider is added here when missing, whereas the other geometry-changing
                    // Apply methods expect one to exist.
                    if (mc == null)
                    {
                        mc = out_gos[index].AddComponent<MeshCollider>();
                    }
                    mc.sharedMesh = null;
                    mc.sharedMesh = out_gos[index].GetComponent<MeshFilter>().mesh;
                }
            }
        }
    }

    // apply water hair at position
    public static void ApplyWaterHair(float repeat_uvs, List<Material> material, Vector3 position, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        // Turns each hit strand rigidly about its root so its root-to-centroid direction points
        // straight down (−y), whatever the position or weight. Hit objects must already carry a
        // MeshCollider, which is refreshed afterwards.
        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            if (out_mesh[index].Count > 0)
            {
                List<VertexData> one_path = new List<VertexData>();
                one_path.Add(out_mesh[index][0]);

                // water direction
                Vector3 main_axis = Vector3.down;
                Vector3 mass_center_axis = ComputeMainAxis(out_mesh[index]);

                float signed_angle = (Mathf.Atan2(main_axis.y, main_axis.x) - Mathf.Atan2(mass_center_axis.y, mass_center_axis.x));
                // rotation matrix
                float cos_t = Mathf.Cos(signed_angle);
                float sin_t = Mathf.Sin(signed_angle);

                for (int j = 1; j < out_mesh[index].Count; ++j)
                {
                    Vector3 p_old = out_mesh[index][j]._pos - out_mesh[index][0]._pos;
                    Vector3 pos = new Vector3(out_mesh[index][0]._pos.x + p_old.x * cos_t - p_old.y * sin_t,
                                out_mesh[index][0]._pos.y + p_old.x * sin_t + p_old.y * cos_t,
                                out_mesh[index][0]._pos.z);
                    one_path.Add(new VertexData(pos, out_mesh[index][j]._half_width, out_mesh[index][j]._length_ratio, out_mesh[index][j]._length,
                                out_mesh[index][j]._color, out_mesh[index][j]._material_index));
                }
                out_mesh[index] = one_path;

                if (out_gos.Count > index)
                {
                    UpdateGameObjectVertex(out_mesh[index], repeat_uvs, out_gos[index]);
                    MeshCollider mc = out_gos[index].GetComponent<MeshCollider>();
                    mc.sharedMesh = null;
                    mc.sharedMesh = out_gos[index].GetComponent<MeshFilter>().mesh;
                }
            }
        }
    }

    // apply curl hair at position
    public static void ApplyCurlerHair(float repeat_uvs, List<Material> material, Vector3 position, Texture2D curl_hair_texutre, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        // Swaps the main texture on each hit strand's material and leaves the geometry unchanged.
        // Renderer.material returns this renderer's own material instance, so other strands keep
        // theirs. Indices must be within out_gos, and null entries are skipped.
        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            {
                if (out_gos[index] != null)
                {
                    MeshRenderer mesh_renderer = out_gos[index].GetComponent<MeshRenderer>();
                    mesh_renderer.material.mainTexture = curl_hair_texutre;
                }
            }
        }
    }

    // apply band hair at position
    public static void ApplyBandHair(float repeat_uvs, List<Material> material, Vector3 position, Texture2D band_hair_texture, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        // Same as ApplyCurlerHair, with the band texture.
        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            {
                if (out_gos[index] != null)
                {
                    MeshRenderer mesh_renderer = out_gos[index].GetComponent<MeshRenderer>();
                    mesh_renderer.material.mainTexture = band_hair_texture;
                }
            }
        }
    }

    // apply straight hair at position
    public static void ApplyStraightenerHair(float repeat_uvs, List<Material> material, Vector3 position, Texture2D staright_hair_texture, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        // Same as ApplyCurlerHair, with the straight texture.
        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            {
                if (out_gos[index] != null)
                {
                    MeshRenderer mesh_renderer = out_gos[index].GetComponent<MeshRenderer>();
                    mesh_renderer.material.mainTexture = staright_hair_texture;
                }
            }
        }
    }

    // apply color to the whole hair
    public static void ApplyColorHair(float repeat_uvs, List<Material> material, Color color, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        // Tints the whole material of each hit strand. The position-based overload further down
        // paints vertex colors near a point instead.
        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            {
                if (out_gos[index] != null)
                {
                    MeshRenderer mesh_renderer = out_gos[index].GetComponent<MeshRenderer>();
                    mesh_renderer.material.color = color;
                }
            }
        }
    }

    // apply grow hair at position
    public static void ApplyGrowHair(float repeat_uvs, List<Material> material, Vector3 position, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        // Lengthens by about 10 units each hit strand that has at least two samples and is shorter
        // than 400 units. Every segment keeps its direction and is scaled by 1 + 10 / L, so a
        // 100-unit strand gets ratio 1.1 and becomes 110. The renderer is switched back on,
        // undoing ApplyTrimHair's hiding, and a MeshCollider must be present.
        float max_length = 400;
        float vert_length = 10.0f;
        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            // The ratio is read before the sample-count check, so every hit strand needs at least
            // one sample.
            float ratio = 1 + vert_length / out_mesh[index][out_mesh[index].Count - 1]._length;
            if (out_mesh[index].Count > 1 && out_mesh[index][out_mesh[index].Count - 1]._length < max_length)
            {
                List<VertexData> one_path = new List<VertexData>();
                one_path.Add(out_mesh[index][0]);
                for (int j = 1; j < out_mesh[index].Count; ++j)
                {
                    Vector3 diff = out_mesh[index][j]._pos - out_mesh[index][j - 1]._pos;
                    Vector3 expand_pos = one_path[one_path.Count - 1]._pos + diff * ratio;
                    one_path.Add(new VertexData(expand_pos, out_mesh[index][j]._half_width, out_mesh[index][j]._color));
                }
                ComputeLengthRatio(one_path);
                out_mesh[index] = one_path;
                if (out_gos.Count > index)
                {
                    UpdateGameObjectVertex(out_mesh[index], repeat_uvs, out_gos[index]);
                    out_gos[index].GetComponent<MeshRenderer>().enabled = true;
                    MeshCollider mc = out_gos[index].GetComponent<MeshCollider>();
                    mc.sharedMesh = null;
                    mc.sharedMesh = out_gos[index].GetComponent<MeshFilter>().mesh;
                }
            }
        }
    }

    // apply trim hair at position
    public static void ApplyTrimHair(float repeat_uvs, List<Material> material, Vector3 position, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos, out List<GameObject> cut_gos)
    {
        // For each hit strand longer than 0.2 units, spawns a full-size copy as a falling cut
        // piece with the original's colors and material. The strand itself shrinks to a total
        // length of 0.1, keeping each segment's direction, and its renderer is switched off.
        // ApplyGrowHair can later grow it back from that stub.
        float vert_length = 0.1f;

        cut_gos = new List<GameObject>();
        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            // Example: length 200 gives ratio 0.0005, so a 50-unit segment becomes 0.025 and the
            // whole strand 0.1.
            float ratio = vert_length / out_mesh[index][out_mesh[index].Count - 1]._length;
            if (out_mesh[index].Count > 1 && out_mesh[index][out_mesh[index].Count - 1]._length > 2 * vert_length)
            {
                List<VertexData> remain_path = new List<VertexData>();
                List<VertexData> cut_path = new List<VertexData>();

                remain_path.Add(out_mesh[index][0]);
                cut_path.Add(out_mesh[index][0]);
                for (int j = 1; j < out_mesh[index].Count; ++j)
                {
                    // cut_path reuses the original sample instances, and its length fields are not
                    // recomputed.
                    cut_path.Add(out_mesh[index][j]);

                    Vector3 diff = (out_mesh[index][j]._pos - out_mesh[index][j - 1]._pos).normalized;
                    float len = out_mesh[index][j]._length - out_mesh[index][j - 1]._length;
                    Vector3 expand_pos = remain_path[remain_path.Count - 1]._pos + diff * ratio * len;
                    remain_path.Add(new VertexData(expand_pos, out_mesh[index][j]._half_width, out_mesh[index][j]._color));
                }

                ComputeLengthRatio(remain_path);

                // ref_go is the original object with start index 0, so the cut piece's colors
                // match the strand vertex for vertex.
                GameObject cut = CreateMeshFromPath(cut_path, repeat_uvs, out_gos[index].GetComponent<MeshRenderer>().material, out_gos[index]);
                if (cut != null)
                {
                    Rigidbody rb = cut.AddComponent<Rigidbody>();
                    rb.mass = 200;
                    rb.drag = 0.0f;
                    rb.angularDrag = 0.0f;
                    rb.centerOfMass = cut_path[0]._pos;

                    // Adjust the effect of the gravity
                    float gravity = 500.0f;
                    Vector3 extra_force = Vector3.up * 100;
                    // Sets gravity for the whole scene, as CutPathMesh does.
                    Physics.gravity = new Vector3(0, -gravity, 0);

                    // Compute 'throw' velocity
                    Vector3 x_direction = Vector3.right;
                    // Integer Random.Range gives a sideways speed from −200 to 199, and 100 upward
                    // is added below.
                    x_direction *= UnityEngine.Random.Range(-200, 200);

                    // Set the velocity of the cut
                    Vector3 velocity = x_direction + extra_force;

                    rb.useGravity = true;
                    rb.velocity = cut.transform.TransformDirection(velocity);
                    rb.angularVelocity = new Vector3(0, 0, UnityEngine.Random.Range(-2, 2));

                    cut_gos.Add(cut);
                }

                out_mesh[index] = remain_path;
                if (out_gos.Count > index)
                {
                    UpdateGameObjectVertex(out_mesh[index], repeat_uvs, out_gos[index]);
                    // The object stays in out_gos as a hidden stub that ApplyGrowHair can enable
                    // again.
                    out_gos[index].GetComponent<MeshRenderer>().enabled = false;
                    MeshCollider mc = out_gos[index].GetComponent<MeshCollider>();
                    mc.sharedMesh = null;
                    mc.sharedMesh = out_gos[index].GetComponent<MeshFilter>().mesh;
                }
            }
        }
    }

    /// <summary>
    /// Paints with color every mesh vertex within 20 units of position (squared distance up to
    /// 400). It also stores the color on path samples within that radius, so rebuilds that generate
    /// from the path keep the paint.
    /// </summary>
    private static void UpdateGameObjectColor(Color32 color, Vector3 position, GameObject go, List<VertexData> path)
    {
        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        Vector3[] verts = mesh.vertices;
        Color32[] colors = mesh.colors32;

        float k = 400;
        for (int i = 0; i < colors.Length; i++)
        {
            if ((verts[i] - position).sqrMagnitude <= k)
            {
                colors[i] = color;
            }
        }
        mesh.colors32 = colors;

        for (int i = 0; i < path.Count; ++i)
        {
            if ((path[i]._pos - position).sqrMagnitude <= k)
            {
                path[i]._color = color;
            }
        }
    }

    /// <summary>
    /// Brush painting: runs UpdateGameObjectColor on each hit strand whose object is not null.
    /// </summary>
    public static void ApplyColorHair(float repeat_uvs, List<Material> material, Color32 color, Vector3 position, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos)
    {
        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            if (out_gos[index] != null)
            {
                UpdateGameObjectColor(color, position, out_gos[index], out_mesh[index]);
            }
        }
    }

    /// <summary>
    /// Bends hit strands sideways along the drag and records each joint's turn in bend_angles, so
    /// BendHairPostProcess can spring them back. Drag length is capped at 10, which gives
    /// angle_scale up to 1. bend_angles[index] needs an entry for every segment of the strand.
    /// Rotations move the shared VertexData instances in place, and a MeshCollider must be present.
    /// </summary>
    public static void ApplyBendHair(float repeat_uvs, List<Material> material, Vector3 position, Vector3 prev_position, List<HitInfo> hit_mesh, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos, ref List<List<BendAngleInfo>> bend_angles)
    {
        Vector3 drag = position - prev_position;
        float scale = Mathf.Min(10.0f, drag.magnitude);
        drag.Normalize();

        float angle_scale = 0.1f * scale;

        for (int i = 0; i < hit_mesh.Count; ++i)
        {
            int index = hit_mesh[i].m_index;
            if (out_mesh[index].Count > 0)
            {
                // copy one path
                List<VertexData> one_path = new List<VertexData>();

                float rand_scale = UnityEngine.Random.Range(0.5f, 1.0f);

                // Make a copy vertex points of the original one.
                for (int j = 0; j < out_mesh[index].Count; ++j)
                {
                    one_path.Add(out_mesh[index][j]);
                }

                for (int j = 0; j < out_mesh[index].Count - 1; ++j)
                {
                    // cross product with drag and normalized vector 
                    Vector3 null_vector = (one_path[j + 1]._pos - one_path[j]._pos);
                    null_vector.Normalize();
                    // For a segment and drag in the xy plane, cross.magnitude is |sin θ| and its z
                    // is sin θ, where θ is the turn from segment to drag. Their product keeps the
                    // sign of the turn and is largest when the drag is square to the segment.
                    Vector3 cross = Vector3.Cross(null_vector, drag);

                    // compute of responding angle respect to weightings
                    // small change near the starting root. big change near the end root.
                    // 0.1 * factor4 sec,  factor1 randomness,  factor2 different scale due to orientation, factor 3 smaller effect near torts
                    float angle = rand_scale * angle_scale * cross.magnitude * Vector3.Dot(cross, Vector3.forward)
                        * (1.0f - one_path[j + 1]._length_ratio) * (1.0f - one_path[j + 1]._length_ratio);

                    float p = one_path[j + 1]._length_ratio * one_path[j + 1]._length_ratio;
                    // With r as the next sample's length ratio, the angle carries (1 − r)² and
                    // then r². The turn is therefore 0 at root and tip and peaks at r = 0.5 with
                    // factor 1/16. Example: rand 1, angle_scale 1, a square drag and r = 0.5 give
                    // 0.0625 radians.
                    float signed_angle = p * angle;

                    // The turn adds to the joint's net bend, and the swing to unwind starts from
                    // that total.
                    bend_angles[index][j].m_init_angle = bend_angles[index][j].m_init_angle + signed_angle;
                    bend_angles[index][j].m_cur_angle = bend_angles[index][j].m_init_angle;

                    // prepare rotation matrix
                    for (int k = j + 1; k < one_path.Count; ++k)
                    {
                        Vector3 p_old = one_path[k]._pos - one_path[j]._pos;

                        float cos_t = Mathf.Cos(signed_angle);
                        float sin_t = Mathf.Sin(signed_angle);

                        // rotation matrix
                        one_path[k]._pos.x = one_path[j]._pos.x + p_old.x * cos_t - p_old.y * sin_t;
                        one_path[k]._pos.y = one_path[j]._pos.y + p_old.x * sin_t + p_old.y * cos_t;
                    }
                }

                out_mesh[index] = one_path;

                // update game object 
                if (out_gos.Count > index)
                {
                    UpdateGameObjectVertex(out_mesh[index], repeat_uvs, out_gos[index]);
                    MeshCollider mc = out_gos[index].GetComponent<MeshCollider>();
                    mc.sharedMesh = null;
                    mc.sharedMesh = out_gos[index].GetComponent<MeshFilter>().mesh;
                }
            }
        }
    }

    /*
     *  Ping-pong bounce bend effect
     */
    public static bool BendHairPostProcess(float repeat_uvs, List<Material> material, ref List<List<VertexData>> out_mesh, ref List<GameObject> out_gos,
            ref List<List<BendAngleInfo>> bend_angles)
    {
        // Runs one step of a damped swing back to rest for each strand whose bend_angles list
        // matches its sample count and holds a nonzero current angle. Returns false when the outer
        // list sizes differ. Otherwise it returns true while any strand still had motion at the
        // start of the call, so it can be called each frame until it returns false.
        if (bend_angles.Count != out_mesh.Count)
        {
            return false;
        }

        bool run = false;
        for (int i = 0; i < out_mesh.Count; ++i)
        {
            if (out_mesh[i].Count > 0 && out_mesh[i].Count == bend_angles[i].Count)
            {
                // copy one path
                List<VertexData> one_path = new List<VertexData>();

                bool need_update = false;
                for (int j = 0; j < out_mesh[i].Count; ++j)
                {
                    one_path.Add(out_mesh[i][j]);
                    if (Mathf.Abs(bend_angles[i][j].m_cur_angle) > 0)
                    {
                        need_update = true;
                        run = true;
                    }
                }

                if (!need_update)
                {
                    continue;
                }

                for (int j = 0; j < out_mesh[i].Count - 1; ++j)
                {
                    float angle;

                    // Small swings snap back: the joint turns by −cur and both angles reset to 0.
                    if (Mathf.Abs(bend_angles[i][j].m_cur_angle) < 0.01f)
                    {
                        angle = -bend_angles[i][j].m_cur_angle;

                        bend_angles[i][j].m_init_angle = 0.0f;
                        bend_angles[i][j].m_cur_angle = 0.0f;
                    }
                    else
                    {
                        // Otherwise the joint turns by −1.8 × cur, which carries it past rest to
                        // −0.8 × cur, and m_init_angle tracks that net offset. Example: 0.1 turns
                        // by −0.18 to −0.08, then by 0.144 to 0.064, shrinking each step until it
                        // falls below 0.01.
                        angle = -1.8f * bend_angles[i][j].m_cur_angle;

                        bend_angles[i][j].m_init_angle += angle;
                        bend_angles[i][j].m_cur_angle = -0.8f * bend_angles[i][j].m_cur_angle;
                    }


                    if (Mathf.Abs(angle) > 0)
                    {
                        for (int k = j + 1; k < one_path.Count; ++k)
                        {
                            Vector3 p_old = one_path[k]._pos - one_path[j]._pos;

                            float cos_t = Mathf.Cos(angle);
                            float sin_t = Mathf.Sin(angle);

                            one_path[k]._pos.x = one_path[j]._pos.x + p_old.x * cos_t - p_old.y * sin_t;
                            one_path[k]._pos.y = one_path[j]._pos.y + p_old.x * sin_t + p_old.y * cos_t;
                        }
                    }
                }

                out_mesh[i] = one_path;

                if (out_gos.Count > i)
                {
                    // The sample count is unchanged, so a positions-only update is enough, and a
                    // MeshCollider must be present.
                    UpdateGameObjectVertex(out_mesh[i], repeat_uvs, out_gos[i]);
                    MeshCollider mc = out_gos[i].GetComponent<MeshCollider>();
                    mc.sharedMesh = null;
                    mc.sharedMesh = out_gos[i].GetComponent<MeshFilter>().mesh;
                }
            }
        }
        return run;
    }

    // index and the weightings(0~1)
    public struct HitInfo
    {
        /// <summary>
        /// index selects the entry in both out_mesh and out_gos. weight is read only by the
        /// position-only ApplyCombHair.
        /// </summary>
        public HitInfo(int index, float weight)
        {
            this.m_index = index;
            this.m_weight = weight;
        }

        public int m_index;
        public float m_weight;
    }

    public class MeshPointData
    {
        public MeshPointData(Vector3 pos, Vector2 uv, Color32 color)
        {
            _pos = pos;
            _uv = uv;
            _color = color;
        }
        public Vector3 _pos;
        public Color32 _color;
        public Vector2 _uv;
    }

    public class BendAngleInfo
    {
        /// <summary>
        /// Per-joint state for the bend swing: m_init_angle is the net turn applied at the joint
        /// and m_cur_angle the swing still to unwind. BendHairPostProcess needs one entry per
        /// sample.
        /// </summary>
        public BendAngleInfo(float init_angle) { m_init_angle = m_cur_angle = init_angle; }

        public float m_init_angle;
        public float m_cur_angle;
    }

    public struct HairMaterial
    {
        public Material m_straight_material;
        public Material m_curl_material;
    }
}

}/// NAMESPACE
