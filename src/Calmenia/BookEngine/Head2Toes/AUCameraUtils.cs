/*
 * Fits content to the screen and moves geometry between two cameras. ComputePixelRect letterboxes
 * or pillarboxes a target aspect inside the screen. The remap methods send each world point
 * through the source camera's viewport and back out of the target camera, so a point keeps its
 * place on screen. The mesh versions then move the transform and rewrite the vertices relative to
 * it.
 */
using UnityEngine;

namespace Calmenia.BookEngine.Head2Toes
{
public static class AUCameraUtils 
{
    public static Rect ComputePixelRect(float aspect)
    {           
        float current_aspect = ( float ) Screen.width / ( float ) Screen.height;
        
        float width;
        float height;
        
        // When the screen is wider than the target, the height is kept and the width shrinks.
        // Example: a 1024x768 screen (1.333) with aspect 0.75 gives height 768, width 576 and an x
        // offset of 224.
        if (current_aspect > aspect)
        {
            height = Screen.height;
            width  = height * aspect;
        }
        else
        {
            // When the screen is narrower or equal, the width is kept and the height follows from
            // the aspect. A 768x1024 screen with aspect 0.75 fills exactly, with offset 0.
            width  = Screen.width;
            height = width  / aspect;            
        }
        
        return new Rect((Screen.width - width) / 2, (Screen.height - height) / 2, width, height);
    }
    
    public static Vector3 FromOrigCameraToTargetCameraPoint( Camera orig_cam, Camera target_cam, Vector3 pt )
    {
        // Viewport z is the distance from the source camera, and it is reused unchanged as the
        // distance from the target camera.
        Vector3 pos = orig_cam.WorldToViewportPoint( pt );
        Vector3 pt_dst = target_cam.ViewportToWorldPoint( pos );
        
        return pt_dst;
    }

    public static void FromOrigCameraToTargetCamera( Camera orig_cam, Camera target_cam, AUSprite sprite )
    {
        AULayer layer = sprite.GetComponent<AULayer>();
        Vector3 [] vertices = new Vector3[4];
        // Exactly four vertices are read and then written back, which matches a quad mesh.
        for ( int i=0; i < 4; ++i)
        {
            Vector3 pt = layer.LocalToWorld(layer.mesh.vertices[i]);
            // Depth is forced to the layer's z, so all four corners are mapped at the same
            // distance.
            pt.z = layer.transform.position.z;
            vertices[i] = FromOrigCameraToTargetCameraPoint(orig_cam, target_cam, pt);
        }
        
        // The vertices are computed in world space for the target camera, the transform is then
        // moved to the anchor point, and the vertices are stored relative to it.

        //Reset the sprite's position
        Vector3 new_pos;
        // The top and bottom variants pick the same vertices here: TopLeft matches BottomLeft, and
        // TopCenter matches BottomCenter.
        switch (layer.anchor)
        {
        case AULayer.Anchor.Center:        
            // Center is the midpoint of vertices 0 and 3.
            new_pos = (vertices[0] + vertices[3])/2;
            break;
        case AULayer.Anchor.BottomLeft:    
            new_pos = vertices[0];
            break;
        case AULayer.Anchor.TopLeft:       
            new_pos = vertices[0];
            break;
        case AULayer.Anchor.BottomCenter:  
            new_pos = (vertices[0]+vertices[1])/2;
            break;
        case AULayer.Anchor.TopCenter:     
            new_pos = (vertices[0]+vertices[1])/2;
            break;
        default:
            new_pos = vertices[0];
            break;
        }

        layer.transform.position = new_pos;        
        // InverseTransformPoint runs after the move, so the stored vertices are relative to the
        // new anchor position; swapping the order would offset them.
        for ( int i=0; i < 4; ++i)
            vertices[i] = layer.transform.InverseTransformPoint(vertices[i]);
        layer.mesh.vertices = vertices;
        layer.mesh.RecalculateBounds();
    }
    
    public static void FromOrigCameraToTargetCamera( Camera orig_cam, Camera target_cam, GameObject obj )
    {
        Mesh mesh = obj.GetComponent<MeshFilter>().mesh;
        Vector3 [] vertices_org = mesh.vertices;
        Vector3 [] vertices_dst = new Vector3[vertices_org.Length];
        
        for ( int i=0; i < vertices_org.Length; ++i)
        {
            // The vertices are mapped through world space, and are stored back relative to obj's
            // transform after this.
            Vector3 pt_local = obj.transform.localToWorldMatrix.MultiplyPoint(vertices_org[i]);
            vertices_dst[i] = FromOrigCameraToTargetCameraPoint(orig_cam, target_cam, pt_local);
        }

        // This uses the object's world position directly.
        Vector3 offset_pt = obj.transform.position;
        offset_pt = FromOrigCameraToTargetCameraPoint(orig_cam, target_cam, offset_pt);
        obj.transform.position = offset_pt;      
        for ( int i=0; i < vertices_dst.Length; ++i)
            vertices_dst[i] = obj.transform.InverseTransformPoint(vertices_dst[i]);
        mesh.vertices = vertices_dst;
        mesh.RecalculateBounds();
    }
}
}
