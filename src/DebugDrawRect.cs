/*
 * Draws flat colored quads over named buttons of an LWF object. Create builds a GameObject at the
 * given depth and stores the object, names and color. Start loads a shared white texture and
 * shader, then adds a renderer, mesh and filter. Update rebuilds the mesh every frame from the
 * buttons' current world rectangles, so the quads follow the buttons as they move. OnDestroy
 * releases this instance's material and mesh.
 */
using UnityEngine;

public class DebugDrawRect : MonoBehaviour
{
    LWFObjectWrap m_lwfObject;
    
    string[] m_instanceNames;
    
    Color m_color;
    
    MeshRenderer m_meshRenderer;
    
    Mesh m_mesh;
    
    /// <summary>
    /// Shared by all instances; it is loaded together with sm_shader by the first Start that finds
    /// it unset.
    /// </summary>
    static Texture2D sm_texture = null;
    
    static Shader sm_shader;
    
    MeshFilter m_meshFilter;
    
    public static GameObject Create(LWFObjectWrap lwfObject, string[] instanceNames, float z, Color? color = null)
    {
        GameObject gameObject = new GameObject("LWFDebugDrawRect");
        DebugDrawRect dr = gameObject.AddComponent<DebugDrawRect>();
        dr.m_lwfObject = lwfObject;
        dr.m_instanceNames = instanceNames;
        dr.m_color = color.HasValue ? color.Value : Color.black;
        // Only z is set, because the vertices already carry the rects' world x and y.
        gameObject.transform.position = new Vector3(0, 0, z);
        return gameObject;
    }
    
    void Start()
    {
        if (sm_texture == null) {
            sm_texture = Resources.Load("UI/white") as Texture2D;
            sm_shader = Resources.Load("LWFShaders/LWFNormal") as Shader;
        }
        
        m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
        
        // Each instance gets its own material, so its color does not change other overlays;
        // OnDestroy destroys it.
        m_meshRenderer.material = new Material(sm_shader);
        m_meshRenderer.material.mainTexture = sm_texture;
        m_meshRenderer.material.color = m_color; 
        m_meshRenderer.castShadows = false;
        m_meshRenderer.receiveShadows = false;
        
        m_mesh = new Mesh();
        
        // The mesh is filled before it is given to the filter, so the first frame already shows
        // the rects.
        SetMesh();
        
        m_meshFilter = gameObject.AddComponent<MeshFilter>();
        m_meshFilter.mesh = m_mesh;
    }
    
    void Update()
    {
        SetMesh();
    }

    void OnDestroy()
    {
        if (m_meshRenderer != null) {
            Destroy(m_meshRenderer.material);
            Destroy(m_mesh);
        }
    }
    
    void SetMesh()
    {
        // One rect per instance name, queried again on each call.
        Rect[] rects = new Rect[m_instanceNames.Length];
        for (var i = 0; i < m_instanceNames.Length; ++i) {
            rects[i] = m_lwfObject.GetButtonRect_WorldCoordinate(m_instanceNames[i]);           
        }        
        
        // Four corners per rect, in the order bottom-left, bottom-right, top-left, top-right, all
        // at local z 0.
        Vector3[] vertices = new Vector3[rects.Length * 4];
        for (var j = 0; j < rects.Length; ++j) {
            float x1 = rects[j].xMin;
            float y1 = rects[j].yMin;
            float x2 = rects[j].xMax;
            float y2 = rects[j].yMax;

            vertices[j * 4] =  new Vector3(x1, y1, 0);
            vertices[j * 4 + 1] =  new Vector3(x2, y1, 0);
            vertices[j * 4 + 2] =  new Vector3(x1, y2, 0);
            vertices[j * 4 + 3] =  new Vector3(x2, y2, 0);
        }
            
        var triangles = new int[rects.Length*6];
        for (var k = 0; k < rects.Length; ++k) {
            // Two triangles per quad, (1,0,2) and (1,2,3), offset by k*4; for the second rect
            // (k=1) this gives 5,4,6 and 5,6,7.
            triangles[k * 6 + 0] = k * 4 + 1;
            triangles[k * 6 + 1] = k * 4 + 0;
            triangles[k * 6 + 2] = k * 4 + 2;
            triangles[k * 6 + 3] = k * 4 + 1;
            triangles[k * 6 + 4] = k * 4 + 2;
            triangles[k * 6 + 5] = k * 4 + 3;
        }

        Vector2[] uvs = new Vector2[rects.Length * 4];
        for (var l = 0; l < rects.Length; ++l) {
            uvs[l * 4 + 0] = new Vector2(0, 0);  
            uvs[l * 4 + 1] = new Vector2(1, 0);  
            uvs[l * 4 + 2] = new Vector2(0, 1);  
            uvs[l * 4 + 3] = new Vector2(1, 1);  
        }

        // Vertices and uvs are assigned before triangles, since Unity checks triangle indices
        // against the current vertex count.
        m_mesh.vertices = vertices;
        m_mesh.uv = uvs;
        m_mesh.triangles = triangles;    
    }
}
