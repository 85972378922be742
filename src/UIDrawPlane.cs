/*
 * Covers a camera's orthographic view with one colored quad. Add creates the GameObject in front
 * of the camera at z 1. Start builds the material and a quad sized to the camera's visible area.
 * Remove destroys the object and drops a shared white texture once its reference count reaches
 * zero. The color can be read or changed through the material after Start.
 */
using UnityEngine;

public class UIDrawPlane : MonoBehaviour
{
    
    static Texture2D sm_texture = null;
    
    /// <summary>
    /// Incremented by each Start that uses sm_texture and decremented by Remove.
    /// </summary>
    static int sm_textureRef;
    
    Color m_color;
    
    Camera m_camera;
    
    MeshRenderer m_meshRenderer;
    
    public static GameObject Add(Color? color = null, Camera theCamera = null)
    {
        GameObject prim = new GameObject("UIDrawPlane");
        UIDrawPlane me = prim.AddComponent<UIDrawPlane>();
        me.m_color = color.HasValue ? color.Value : Color.black;
        
        me.m_camera = theCamera;
        // Falls back to the main camera when none is given.
        if (theCamera == null) {
            theCamera = Camera.main;
        }
        
        me.m_camera = theCamera;
        
        var p = me.m_camera.transform.position;
        // Keeps the camera's x and y but fixes z at 1.
        p.z = 1;
        prim.transform.position = p;
        return prim;
    }

    public static void Remove(GameObject o)
    {
        sm_textureRef--;
        // The texture is destroyed only when the last counted user is removed.
        if (sm_textureRef == 0) {
            Destroy(sm_texture);
            sm_texture = null;
        }
        Destroy(o);
    }
   
    public void ForeFront()
    {
        LWFObjectWrap.ForeFront(gameObject);
    }

    public Color GetColor()
    {
        // Relies on Start having created m_meshRenderer.
        return m_meshRenderer.material.color;
    }
    
    public void SetColor(Color c)
    {
        m_meshRenderer.material.color = c;
    }
    
    void OnDestroy()
    {
        if (m_meshRenderer != null) {
            Destroy(m_meshRenderer.material);
            Destroy(GetComponent<MeshFilter>().mesh);
        }
    }

    void Start()
    {
        if (sm_texture == null) {
            sm_texture = Resources.Load("UI/white") as Texture2D;
        }
        ++sm_textureRef;
        
        m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
        
        // A transparent shader lets the alpha of the color show through.
        m_meshRenderer.material = new Material(Shader.Find("Transparent/Diffuse"));
        m_meshRenderer.material.mainTexture = sm_texture;
        m_meshRenderer.material.color = m_color; 
        m_meshRenderer.castShadows = false;
        m_meshRenderer.receiveShadows = false;
        
        // Half-width of the view is the orthographic size times the aspect ratio; with size 5 at
        // 1920x1080, x is about 8.89 and y is 5, so the quad spans about 17.78 by 10 units.
        var x = m_camera.orthographicSize * m_camera.pixelWidth / m_camera.pixelHeight;
        var y = m_camera.orthographicSize;
        var mzx = -x;
        var mxx = x;
        var mzy = -y;
        var mxy = y;
        var vertices = new Vector3[]{
            new Vector3(mzx, mzy, 0),
            new Vector3(mxx, mzy, 0),
            new Vector3(mzx, mxy, 0),
            new Vector3(mxx, mxy, 0) };
        var normals = new Vector3[]{
            new Vector3(0, 0, 1),
            new Vector3(0, 0, 1),
            new Vector3(0, 0, 1),
            new Vector3(0, 0, 1) };
        // Two triangles over corners ordered bottom-left, bottom-right, top-left, top-right.
        var triangles = new int[]{1, 0, 2, 1, 2, 3};
        var uvs = new Vector2[]{
            new Vector2(0, 0),  
            new Vector2(1, 0),  
            new Vector2(0, 1),  
            new Vector2(1, 1) };
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        
        var meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;
    }
}
