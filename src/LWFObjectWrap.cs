/*
 * Wraps LWF animation players as Unity components and manages all of them through shared static
 * lists. Add creates a GameObject under one root, loads the movie and registers it. AllUpdate runs
 * once per frame: it applies queued front and back moves, restacks every object in depth, then
 * updates each instance from the front of the list to the back, so a focused instance masks button
 * input for those behind it. Removal is deferred: Remove only flags an instance, and AllDestroy
 * destroys it and reassigns the shared dimming dialog plane. Each instance also keeps loop and
 * stop commands and a frame-label driven button state machine that run inside its update, while
 * static screen-fitting sets the anchor rectangle used to pin corner movies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LWFObjectWrap : LWFObject {
    //--------------------------------------------------

    static int sm_uniqID = 0;

    /// <summary>
    /// Every managed object, LWF instances and draw planes alike. ForeFront appends here and
    /// SendToBack inserts at index 0. SetZBias gives the last entry the smallest z and each earlier
    /// entry a larger one. Entries may be destroyed objects, so most readers skip nulls.
    /// </summary>
    static List<GameObject> sm_instanceList = new List<GameObject>();

    /// <summary>
    /// Reorder queues filled by ForeFront and SendToBack. AllUpdate applies and clears them at the
    /// start of its next run, so a reorder takes effect one AllUpdate later, with fronts applied
    /// before backs.
    /// </summary>
    static List<GameObject> sm_foreFrontInstanceList = new List<GameObject>();

    static List<GameObject> sm_sendToBackInstanceList = new List<GameObject>();

    /// <summary>
    /// Parent of every created object, created lazily by whichever of Add, AddPlane or
    /// AddDialogPlane runs first.
    /// </summary>
    static GameObject sm_lwfRootObject = null;

    /// <summary>
    /// Resets the id counter, the instance and reorder lists, and the root reference. It destroys
    /// no GameObjects and leaves the dialog plane, the dialog stack and the saved materials as they
    /// are.
    /// </summary>
    public static void Initialize() {
        sm_uniqID = 0;
        sm_instanceList.Clear();
        sm_foreFrontInstanceList.Clear();
        sm_sendToBackInstanceList.Clear();
        sm_lwfRootObject = null;
    }

    //--------------------------------------------------

    public int LwfId {
        get { return m_lwfId; }
    }

    /// <summary>
    /// Id taken from sm_uniqID; it is also the prefix of the GameObject name and the key of this
    /// instance's init callback.
    /// </summary>
    int m_lwfId;

    /// <summary>
    /// Movies attached through AttachMovie minus those detached. SetZBias widens the depth gap
    /// behind this instance by sm_zRange2 for each one.
    /// </summary>
    int m_attachNum = 0;

    /// <summary>
    /// Set to 1 by SetDrawPrioHigh(true), which makes SetZBias place the instance in a separate
    /// band starting at z 1 instead of in the stacked order.
    /// </summary>
    int m_drawPrio = 0;

    /// <summary>
    /// Optional source of the frame tick for all instances; when unset, GetGlobalTick falls back to
    /// Time.deltaTime.
    /// </summary>
    static System.Func<float> sm_globalTickFunc = null;

    /// <summary>
    /// Per-instance tick source. When set, it overrides the global tick for this instance and for
    /// the children it updates.
    /// </summary>
    System.Func<float> m_tickFunc = null;

    /// <summary>
    /// Read only once, when the static fields initialise sm_zTop, so changing it later does not
    /// move the stack.
    /// </summary>
    public static float FadeZ = 100.0f;

    //--------------------------------------------------
    public LWFObjectWrap() {
        // Default layer id, which InitCallbackGUI and AllDestroy apply to objects; SetLayerId
        // replaces it.
        mLayerId = 5;
    }
    public void SetDrawPrioHigh(bool isHigh) {
        m_drawPrio = isHigh ? 1 : 0;
    }
    /// <summary>
    /// Queues this object by reference; AllUpdate later moves it to the end of sm_instanceList.
    /// </summary>
    public void ForeFront() {
        sm_foreFrontInstanceList.Add(this.gameObject);
    }
    public static void ForeFront(GameObject o) {
        sm_foreFrontInstanceList.Add(o);
    }
    public void SendToBack() {
        sm_sendToBackInstanceList.Add(this.gameObject);
    }
    public static void SendToBack(GameObject o) {
        sm_sendToBackInstanceList.Add(o);
    }
    public static void SetGlobalTickFunc(System.Func<float> func) {
        sm_globalTickFunc = func;
    }
    public void SetTickFunc(System.Func<float> func) {
        m_tickFunc = func;
    }
    /// <summary>
    /// Returns the custom global tick if one is set, else Time.deltaTime; AllUpdate then maps a
    /// result of 0 to -1.
    /// </summary>
    static float GetGlobalTick() {
        if(sm_globalTickFunc != null) {
            return sm_globalTickFunc();
        }
        return Time.deltaTime;
    }
    /// <summary>
    /// A non-negative layer makes every LocalUpdate reapply it recursively to this object and all
    /// of its descendants; -1 leaves layers alone.
    /// </summary>
    public void SetCameraLayer(int layer) {
        m_cameraLayer = layer;
    }
    /// <summary>
    /// Creates, loads and registers a new instance. When dialogPlane is true, the shared plane is
    /// added or reused before the new object joins the list, so the plane sits behind it; the
    /// instance is then pushed on the dialog stack and queued to the front. initCallback is stored
    /// to run once, after the first LocalUpdate.
    /// </summary>
    public static LWFObjectWrap Add(
            string path,
            string texturePrefix = "",
            string fontPrefix = "",
            float zOffset = 0,
            float zRate = 1,
            int renderQueueOffset = 0,
            Camera camera = null,

            System.Func<LWF.Data, bool> lwfDataCallback = null,
            System.Action<LWFObject> lwfLoadCallback = null,
            System.Action<LWFObject> lwfDestroyCallback = null,
            System.Func<string, byte[]> lwfDataLoader = null,
            System.Func<string, Texture2D> textureLoader = null,
            System.Action<Texture2D> textureUnloader = null,
            System.Action<int> initCallback = null,
            bool dialogPlane = false)
    {
        if(dialogPlane) {
            AddDialogPlane(camera);
        }

        // An empty prefix defaults to the directory of path plus a slash. "UI/Home/home.lwf" gives
        // "UI/Home/", while "home.lwf" has an empty directory and keeps "".
        if(texturePrefix == string.Empty) {
            texturePrefix = System.IO.Path.GetDirectoryName(path);
            if(texturePrefix.Length > 0) {
                texturePrefix += "/";
            }
        }
        if(fontPrefix == string.Empty) {
            fontPrefix = System.IO.Path.GetDirectoryName(path);
            if(fontPrefix.Length > 0) {
                fontPrefix += "/";
            }
        }

        // Wrap the shared counter so ids stay below 10,000,000; AddGUI relies on that bound for
        // the key of its second init callback.
        if(sm_uniqID >= 10000000) {
            sm_uniqID = 0;
        }
        int uniqID = sm_uniqID++;
        // The name is the id, an underscore and the path, e.g. "42_UI/Home/home.lwf".
        // Remove(string) and the reorder fallback in AllUpdate look objects up by this name.
        string gameObjectName = string.Empty + uniqID + "_" + path;
        GameObject newObject = new GameObject(gameObjectName);
        LWFObjectWrap lwf = newObject.AddComponent<LWFObjectWrap>();
        lwf.m_lwfId = uniqID;
        lwf.Load(
                path,
                texturePrefix,
                fontPrefix,
                zOffset,
                zRate,
                renderQueueOffset,
                camera,
                camera,
                true,
                false,
                lwfDataCallback,
                lwfLoadCallback,
                lwfDestroyCallback,
                lwfDataLoader,
                textureLoader,
                textureUnloader
                );

        // The first Add to run creates the root and attaches LWFManager to it.
        if(sm_lwfRootObject == null) {
            sm_lwfRootObject = new GameObject("LWFManager");
            sm_lwfRootObject.AddComponent<LWFManager>();
        }
        newObject.transform.parent = sm_lwfRootObject.transform;

        sm_instanceList.Add(newObject);

        // Keyed by id, so the callback later receives the id as its argument.
        lwf.m_initCallbackList.Add(uniqID, initCallback);

        // Pins movies with these fixed instance names to the corners and edges of the anchor
        // rectangle. FitForScreenWidth or FitForScreenHeight must have set that rectangle first;
        // with the initial zero Rect, every anchor is at (0,0).
        lwf.MoveToLeftTop("left_top");
        lwf.MoveToCenterTop("center_top");
        lwf.MoveToRightTop("right_top");
        lwf.MoveToLeftMiddle("left_middle");
        lwf.MoveToRightMiddle("right_middle");
        lwf.MoveToLeftBottom("left_bottom");
        lwf.MoveToCenterBottom("center_bottom");
        lwf.MoveToRightBottom("right_bottom");

        // The dialog is registered after the plane, so AllDestroy can pop dialogs in reverse order
        // and slide the plane behind the previous one.
        if(dialogPlane) {
            sm_dialogStack.Push(lwf.gameObject);
            lwf.m_hasDialogPlane = true;
            lwf.ForeFront();
        }

        return lwf;
    }

    /// <summary>
    /// Only flags the instance; AllDestroy performs the destroy and the dialog bookkeeping.
    /// </summary>
    public static void Remove(LWFObjectWrap lwf) {
        lwf.m_isDestroy = true;
    }

    /// <summary>
    /// Destroys the first listed object with this name and drops it from sm_instanceList. When no
    /// such object exists, it logs an error and does nothing.
    /// </summary>
    static void Remove(string gameObjectName) {
        GameObject destroyInstance = null;
        for(int i = 0; i < sm_instanceList.Count; i++) {
            if(sm_instanceList[i] == null) {
                continue;
            }
            if(sm_instanceList[i].name == gameObjectName) {
                destroyInstance = sm_instanceList[i];
                break;
            }
        }
        if(destroyInstance == null) {
            Debug.LogError("LWFObjectWrap.Remove()");
            return;
        }
        sm_instanceList.Remove(destroyInstance);
        GameObject.Destroy(destroyInstance);
    }

    /// <summary>
    /// Assigns z depths on every AllUpdate. Normal entries are walked from the end: the last gets
    /// sm_zTop (200 with the default fields), and each earlier one gets a larger z, stepping by
    /// sm_zRange plus sm_zRange2 for each movie attached to the one just placed. E.g. a last entry
    /// with 2 attached movies sits at 200 and the entry before it at 200 + 100 + 10 = 310.
    /// </summary>
    static void SetZBias() {
        List<GameObject> drawPrioList = new List<GameObject>();

        float z = sm_zTop;
        for(int i = sm_instanceList.Count - 1; i >= 0; i--) {
            GameObject o = sm_instanceList[i];
            if(o == null) {
                continue;
            }
            LWFObjectWrap lwf = o.GetComponent<LWFObjectWrap>();
            if(lwf != null && lwf.m_drawPrio > 0) {
                drawPrioList.Add(o);
                continue;
            }
            Vector3 pos = o.transform.position;
            pos = new Vector3(pos.x, pos.y, z);
            o.transform.position = pos;
            z += sm_zRange + sm_zRange2 * (lwf != null ? lwf.m_attachNum : 0);
        }

        // Draw-priority instances get their own band starting at z 1, in the order they were
        // collected, which is from the end of the list. Two such instances with no attached movies
        // land at 1 and 101.
        z = 1.0f;
        for(int i = 0; i < drawPrioList.Count; i++) {
            GameObject o = drawPrioList[i];
            LWFObjectWrap lwf = o.GetComponent<LWFObjectWrap>();
            if(lwf == null) {
                continue;
            }
            Vector3 pos = o.transform.position;
            pos = new Vector3(pos.x, pos.y, z);
            o.transform.position = pos;
            z += sm_zRange + sm_zRange2 * (lwf != null ? lwf.m_attachNum : 0);
        }
    }

    /// <summary>
    /// Attaches through the root movie and counts the attachment, so SetZBias keeps depth room for
    /// it.
    /// </summary>
    public LWF.Movie AttachMovie(
            string linkageName,
            string attachName,
            int attachDepth = -1,
            bool reorder = false,
            System.Action<LWF.Movie> load = null,
            System.Action<LWF.Movie> postLoad = null,
            System.Action<LWF.Movie> unload = null,
            System.Action<LWF.Movie> enterFrame = null,
            System.Action<LWF.Movie> update = null,
            System.Action<LWF.Movie> render = null
            )
    {
        LWF.Movie movie = this.lwf.rootMovie.AttachMovie(
                linkageName,
                attachName,
                attachDepth,
                reorder,
                load,
                postLoad,
                unload,
                enterFrame,
                update,
                render);

        m_attachNum++;

        return movie;
    }
    /// <summary>
    /// Drops any loop command with the same name before detaching. The attach count is decremented
    /// even when no LWF is loaded.
    /// </summary>
    public void DetachMovie(string attachName) {
        this.RemoveLoopCommand(attachName);
        if(this.lwf != null) {
            this.lwf.rootMovie.DetachMovie(attachName);
        }
        m_attachNum--;
    }
    /// <summary>
    /// A dotted name starting with _root is resolved one segment at a time from the root movie:
    /// "_root.menu.icon" finds menu, then icon inside it, and a missing segment logs and yields
    /// null. Any other name is passed whole to a single search from the root.
    /// </summary>
    public LWF.Movie SearchMovieInstance(string instanceName) {
        LWF.Movie movie = null;
        string[] instanceNames = instanceName.Split('.');
        if(instanceNames[0] == "_root") {
            movie = this.lwf.rootMovie;
            for(int i = 1; i < instanceNames.Length; i++) {
                movie = movie.SearchMovieInstance(instanceNames[i], true);
                if(movie == null) {
                    Debug.Log("not found: " + instanceNames[i]);
                    break;
                }
            }
        } else {
            movie = this.lwf.rootMovie.SearchMovieInstance(instanceName, true);
        }
        return movie;
    }
    /// <summary>
    /// Returns -1 when the movie is not found; AddButton treats any negative result as a missing
    /// label.
    /// </summary>
    public int SearchFrame(string instanceName, string label) {
        LWF.Movie movie = this.SearchMovieInstance(instanceName);
        if(movie == null) {
            return -1;
        }
        return this.lwf.SearchFrame(movie, label);
    }
    /// <summary>
    /// Like SearchMovieInstance, but the last segment of a _root path names a button inside the
    /// movie reached by the other segments: "_root.menu.ok" looks for button ok inside menu.
    /// "_root" alone searches the root for a button named "_root".
    /// </summary>
    public LWF.Button SearchButtonInstance(string instanceName) {
        LWF.Movie movie = null;
        LWF.Button button = null;
        string[] instanceNames = instanceName.Split('.');
        if(instanceNames[0] == "_root") {
            movie = this.lwf.rootMovie;
            for(int i = 1; i < instanceNames.Length - 1; i++) {
                movie = movie.SearchMovieInstance(instanceNames[i], true);
                if(movie == null) {
                    Debug.Log("not found: " + instanceNames[i]);
                    break;
                }
            }
            button = movie != null ? movie.SearchButtonInstance(instanceNames[instanceNames.Length - 1], true) : null;
        } else {
            button = this.lwf.rootMovie.SearchButtonInstance(instanceName, true);
        }
        return button;
    }

    /// <summary>
    /// Replaces any existing command for this name, since Dictionary.Add throws on a duplicate key.
    /// SetLoopMovieLate applies the command on the next LocalUpdate.
    /// </summary>
    public void SetLoopMovie(string instanceName, bool loop, System.Action<LWF.Movie> callback = null) {
        LoopWork work;
        if(m_loopCommand.TryGetValue(instanceName, out work)) {
            m_loopCommand.Remove(instanceName);
        }
        LoopWork work2 = new LoopWork();
        work2.loop = loop;
        work2.stopFrame = -1;
        work2.callback = callback;
        m_loopCommand.Add(instanceName, work2);
    }
    /// <summary>
    /// A non-looping command that holds the movie at frame and then calls back; a frame below 0
    /// means the movie's last frame.
    /// </summary>
    public void SetStopFrameMovie(string instanceName, int frame, System.Action<LWF.Movie> callback = null) {
        LoopWork work;
        if(m_loopCommand.TryGetValue(instanceName, out work)) {
            m_loopCommand.Remove(instanceName);
        }
        LoopWork work2 = new LoopWork();
        work2.loop = false;
        work2.stopFrame = frame;
        work2.callback = callback;
        m_loopCommand.Add(instanceName, work2);
    }
    /// <summary>
    /// Swaps any stop command for a loop command, which SetLoopMovieLate plays once and then
    /// removes.
    /// </summary>
    public void ResetStopFrameMovie(string instanceName) {
        LoopWork work;
        if(m_loopCommand.TryGetValue(instanceName, out work)) {
            m_loopCommand.Remove(instanceName);
        }
        LoopWork work2 = new LoopWork();
        work2.loop = true;
        work2.stopFrame = -1;
        work2.callback = null;
        m_loopCommand.Add(instanceName, work2);
    }
    /// <summary>
    /// Only meaningful while a command exists for the name. Without one, or when the movie is
    /// missing, it logs and returns false. A stop frame below 0 is compared against totalFrames.
    /// </summary>
    public bool IsLastFrameMovie(string instanceName) {
        LoopWork work;
        if(m_loopCommand.TryGetValue(instanceName, out work)) {
            LWF.Movie movie = this.SearchMovieInstance(instanceName);
            if(movie != null) {
                int stopFrame = work.stopFrame;
                if(stopFrame < 0) {
                    stopFrame = movie.totalFrames;
                }
                if(movie.currentFrame >= stopFrame) {
                    return true;
                }
            } else {
                Debug.LogError("IsLastFrameMovie: cannot find instance " + instanceName);
            }
        } else {
            Debug.LogError("IsLastFrameMovie is need to set loop-false. instanceName=" + instanceName);
        }
        return false;
    }

    /// <summary>
    /// Runs after UpdateLWF in each LocalUpdate. Loop commands restart their movie and are removed
    /// after one pass. Stop commands stay, so once the current frame reaches the stop frame, the
    /// movie is held there and the callback is called on every update while that holds. Names whose
    /// movie is not found are skipped and kept for later updates.
    /// </summary>
    void SetLoopMovieLate() {
        List<string> destroyList = new List<string>();
        foreach(KeyValuePair<string, LoopWork> loop_pair in m_loopCommand) {
            LWF.Movie movie = this.SearchMovieInstance(loop_pair.Key);
            if(movie == null) {
                continue;
            }
            LoopWork work = loop_pair.Value;
            if(!work.loop) {
                int stopFrame = work.stopFrame;
                if(stopFrame < 0) {
                    stopFrame = movie.totalFrames;
                }
                if(movie.currentFrame >= stopFrame) {
                    movie.GotoAndStop(stopFrame);
                    if(work.callback != null) {
                        work.callback(movie);
                    }
                }
            } else {
                movie.Play();
                destroyList.Add(loop_pair.Key);
            }
        }
        // Removal waits until after the loop because the dictionary cannot be changed while it is
        // being enumerated.
        foreach(string destroyKey in destroyList) {
            m_loopCommand.Remove(destroyKey);
        }
    }

    void RemoveLoopCommand(string instanceName) {
        LoopWork work;
        if(m_loopCommand.TryGetValue(instanceName, out work)) {
            m_loopCommand.Remove(instanceName);
        }
    }

    //---

    class LoopWork {
        /// <summary>
        /// True means play once and drop the command; false means stop at stopFrame, where a value
        /// below 0 stands for totalFrames.
        /// </summary>
        public bool loop;
        public int stopFrame;
        public System.Action<LWF.Movie> callback;
    }

    /// <summary>
    /// Keyed by the instance name string as given, which SetLoopMovieLate resolves again on every
    /// update.
    /// </summary>
    Dictionary<string, LoopWork> m_loopCommand = new Dictionary<string, LoopWork>();

    /// <summary>
    /// Stays -1 until SetCameraLayer or SetLayerId gives a layer.
    /// </summary>
    private int m_cameraLayer = -1;
            

    //---
       
    public static UIDrawPlane AddPlane(
        Color? color = null,
        Camera camera = null)
    {
        // Shares the id counter with Add, so the plane's name prefix is distinct among managed
        // objects.
        if(sm_uniqID >= 10000000) {
            sm_uniqID = 0;
        }
        int uniqID = sm_uniqID++;

        // The default colour is black at half alpha.
        if(color == null) {
            color = new Color(0, 0, 0, 0.5f);
        }
        GameObject newObject = UIDrawPlane.Add(color, camera);
        newObject.name = string.Empty + uniqID + "_UIDrawPlane";

        if(sm_lwfRootObject == null) {
            sm_lwfRootObject = new GameObject("LWFWrap");
        }
        newObject.transform.parent = sm_lwfRootObject.transform;

        // Planes join the stacking list, so SetZBias spaces them like an instance with no attached
        // movies.
        sm_instanceList.Add(newObject);

        return newObject.GetComponent<UIDrawPlane>();
    }

    /// <summary>
    /// Removal is by name, which carries the id prefix.
    /// </summary>
    public static void RemovePlane(UIDrawPlane plane) {
        Remove(plane.gameObject.name);
    }

    //---

    static UIDrawPlane sm_dialogPlane = null;

    /// <summary>
    /// +1 fades the dialog plane in, -1 fades it out, and 0 holds it; AllUpdate applies this only
    /// after the wait below.
    /// </summary>
    static float sm_dialogPlaneAlphaSpeed = 0.0f;

    /// <summary>
    /// Seconds since the last fade request; the fade starts only once this reaches 1/6 s.
    /// </summary>
    static float sm_dialogPlaneAlphaWait = 0.0f;

    /// <summary>
    /// Dialog instances in the order they were added with a plane; AllDestroy pops it to decide
    /// where the plane goes next.
    /// </summary>
    static Stack<GameObject> sm_dialogStack = new Stack<GameObject>();

    /// <summary>
    /// Set by Add when the instance was created with dialogPlane; only such instances touch the
    /// dialog stack when destroyed.
    /// </summary>
    bool m_hasDialogPlane = false;

    /// <summary>
    /// Base depth step between stacked objects.
    /// </summary>
    static float sm_zRange = 100.0f;

    /// <summary>
    /// Extra depth added per attached movie.
    /// </summary>
    static float sm_zRange2 = 5.0f;

    /// <summary>
    /// Initialised once from FadeZ: 100 + 100 = 200 with the default values.
    /// </summary>
    static float sm_zTop = FadeZ + sm_zRange;

    /// <summary>
    /// Creates one shared, fully transparent plane on first use, and later calls reuse it. In both
    /// cases the fade restarts toward alpha 0.5 after the wait.
    /// </summary>
    public static void AddDialogPlane(Camera camera = null) {
        if(sm_dialogPlane == null) {
            if(sm_uniqID >= 10000000) {
                sm_uniqID = 0;
            }
            int uniqID = sm_uniqID++;
            GameObject newObject = UIDrawPlane.Add(new Color(0, 0, 0, 0), camera);
            newObject.name = string.Empty + uniqID + "_UIDrawPlane";
            if(sm_lwfRootObject == null) {
                sm_lwfRootObject = new GameObject("LWFWrap");
            }
            newObject.transform.parent = sm_lwfRootObject.transform;
            sm_instanceList.Add(newObject);
            sm_dialogPlane = newObject.GetComponent<UIDrawPlane>();
        } else {
            sm_dialogPlane.ForeFront();
        }
        sm_dialogPlaneAlphaSpeed = 1.0f;
        sm_dialogPlaneAlphaWait = 0.0f;
    }

    /// <summary>
    /// Starts the fade-out. AllUpdate removes the plane once its alpha reaches 0, and the plane
    /// keeps its place until then.
    /// </summary>
    public static void RemoveDialogPlane() {
        sm_dialogPlaneAlphaSpeed = -1.0f;
        sm_dialogPlaneAlphaWait = 0.0f;
    }

    //---

    private class MaterialInfo {
        public Shader shader;
        public Texture texture;
        /// <summary>
        /// Number of SaveMaterial calls not yet matched by LoadMaterial.
        /// </summary>
        public int refCount;
    }

    /// <summary>
    /// Original shader and main texture per cached texture name, recorded so that replaced
    /// materials can be restored.
    /// </summary>
    static Dictionary<string, MaterialInfo> sm_materialInfoList = new Dictionary<string, MaterialInfo>();

    /// <summary>
    /// Records the cached material's current shader and main texture the first time a name is
    /// saved, and counts every call; later saves keep the first snapshot. Pair each call with
    /// LoadMaterial. When log is set, every cache key is printed first.
    /// </summary>
    public static void SaveMaterial(string texture_name, bool log = false) {
        var cache = LWF.UnityRenderer.ResourceCache.SharedInstance().textureCache;
        if(cache != null) {

            if(log) {
                foreach(string s in cache.Keys) {
                    Debug.Log("SaveMaterial:cache_name=" + s);
                }
            }

            if(cache.ContainsKey(texture_name)) {
                LWF.UnityRenderer.CacheItem<LWF.UnityRenderer.TextureContext> cache_item = cache[texture_name];
                LWF.UnityRenderer.TextureContext texture_context = cache_item.Entity();

                MaterialInfo info;
                if(!sm_materialInfoList.TryGetValue(texture_name, out info)) {
                    info = new MaterialInfo();
                    info.shader = texture_context.material.shader;
                    info.texture = texture_context.material.mainTexture;
                    info.refCount = 0;
                    sm_materialInfoList.Add(texture_name, info);
                }

                // E.g. Save, Save, ReplaceMaterial, Load leaves the count at 1 and the replacement
                // in place; a second Load then restores the snapshot.
                info.refCount++;

                return;
            }
        }
        Debug.LogError("SaveMaterial: cannot find texture:" + texture_name);
    }
    /// <summary>
    /// Decrements the count and, when it reaches 0, writes the saved shader and texture back into
    /// the cached material and forgets the entry. A missing cache entry or a missing save only
    /// logs.
    /// </summary>
    public static void LoadMaterial(string texture_name, bool log = false) {

        if(log) {
            foreach(string s in sm_materialInfoList.Keys) {
                Debug.Log("LoadMaterial:texture_name=" + s);
            }
        }

        var cache = LWF.UnityRenderer.ResourceCache.SharedInstance().textureCache;
        if(cache != null) {
            if(cache.ContainsKey(texture_name)) {
                LWF.UnityRenderer.CacheItem<LWF.UnityRenderer.TextureContext> cache_item = cache[texture_name];
                LWF.UnityRenderer.TextureContext texture_context = cache_item.Entity();

                MaterialInfo info;
                if(sm_materialInfoList.TryGetValue(texture_name, out info)) {
                    info.refCount--;
                    if(info.refCount <= 0) {
                        texture_context.material.shader = info.shader;
                        texture_context.material.mainTexture = info.texture;
                        sm_materialInfoList.Remove(texture_name);
                    }
                } else {
                    Debug.LogWarning("LoadMaterial: not found save-key:" + texture_name);
                }
            } else {
                Debug.LogWarning("LoadMaterial: not load texture:" + texture_name);
            }
        } else {
            Debug.LogError("LoadMaterial: cache is null");
        }
    }
    /// <summary>
    /// Copies only the shader and main texture into the cached material, so every user of that
    /// cache entry sees the change while the material's other settings stay.
    /// </summary>
    public static void ReplaceMaterial(string texture_name, Material material) {
        var cache = LWF.UnityRenderer.ResourceCache.SharedInstance().textureCache;
        if(cache != null && cache.ContainsKey(texture_name)) {
            LWF.UnityRenderer.CacheItem<LWF.UnityRenderer.TextureContext> cache_item = cache[texture_name];
            LWF.UnityRenderer.TextureContext texture_context = cache_item.Entity();

            texture_context.material.shader = material.shader;
            texture_context.material.mainTexture = material.mainTexture;
        } else {
            Debug.LogError("ReplaceMaterial: cannot find texture:" + texture_name);
        }
    }
    /// <summary>
    /// Changes only the main texture of the cached material for that name.
    /// </summary>
    public static void ReplaceTexture(string texture_name, Texture2D texture) {
        var cache = LWF.UnityRenderer.ResourceCache.SharedInstance().textureCache;
        if(cache != null && cache.ContainsKey(texture_name)) {
            LWF.UnityRenderer.CacheItem<LWF.UnityRenderer.TextureContext> cache_item = cache[texture_name];
            LWF.UnityRenderer.TextureContext texture_context = cache_item.Entity();

            texture_context.material.mainTexture = texture;
        } else {
            Debug.LogError("ReplaceTexture: cannot find texture:" + texture_name);
        }
    }

    //---

    // Use this for initialization
    void Start() {
    }

    /// <summary>
    /// Counts Update calls up to 2.
    /// </summary>
    int m_startCounter = 0;

    /// <summary>
    /// Does not call the base Update; the LWF is advanced by LocalUpdate, which AllUpdate drives.
    /// For the first two calls it sets the renderers of direct children: disabled on the first
    /// call, enabled on the second, and never touched again afterwards.
    /// </summary>
    public override void Update() {
        int needFirstCount = 2;
        if(m_startCounter < needFirstCount) {
            int childMax = this.transform.childCount;
            for(int i = 0; i < childMax; i++) {
                GameObject o = this.transform.GetChild(i).gameObject;
                o.renderer.enabled = m_startCounter == (needFirstCount - 1) ? true : false;
            }
            m_startCounter++;
        }
    }

    System.Action m_myUpdate = null;

    /// <summary>
    /// Optional hook that AllUpdate or ChildUpdate calls just before this instance's LocalUpdate.
    /// </summary>
    public System.Action MyUpdate {
        get { return m_myUpdate; }
        set { m_myUpdate = value; }
    }

    /// <summary>
    /// Instances updated right after this one, depth first, instead of from the main loop of
    /// AllUpdate.
    /// </summary>
    List<LWFObjectWrap> m_childUpdate = new List<LWFObjectWrap>();

    /// <summary>
    /// Set while registered as a child; AllUpdate then skips the instance in its own loop.
    /// </summary>
    bool m_isChild = false;

    /// <summary>
    /// Set by Remove; AllDestroy destroys the flagged instances.
    /// </summary>
    bool m_isDestroy = false;

    /// <summary>
    /// The child also follows this object's active state through ChildSetActive.
    /// </summary>
    public void AddChildUpdate(LWFObjectWrap lwf) {
        lwf.m_isChild = true;
        m_childUpdate.Add(lwf);
    }

    public void RemoveChildUpdate(LWFObjectWrap lwf) {
        lwf.m_isChild = false;
        m_childUpdate.Remove(lwf);
    }

    /// <summary>
    /// Advances one instance. It reads Fire1 only when the LWF is interactive and input is not
    /// masked, and maps the pointer into local LWF space while it is held. It then updates and runs
    /// the one-shot init callbacks, button animation, loop commands and layer fix-up, in that
    /// order. Nothing runs when callUpdate is false or no LWF is loaded.
    /// </summary>
    public void LocalUpdate(float tick = 0, bool buttonMask = false) {
        if(!this.callUpdate || this.lwf == null) {
            return;
        }

        // int.MinValue marks the absence of a pointer position, used while nothing is held or
        // while input is masked.
        int mouseX = int.MinValue;
        int mouseY = int.MinValue;
        bool isPressStart = false;
        bool isPressEnd = false;

        if(this.lwf.interactive && !buttonMask) {
            bool isPress = Input.GetButton("Fire1");
            isPressStart = Input.GetButtonDown("Fire1");
            isPressEnd = Input.GetButtonUp("Fire1");
            if(isPress) {
                Vector3 mousePosition = Input.mousePosition;
                Vector3 globalPoint = factory.inputCamera.ScreenToWorldPoint(mousePosition);
                Matrix4x4 worldToLocal = this.gameObject.transform.worldToLocalMatrix;
                Vector3 localPoint = worldToLocal.MultiplyPoint(globalPoint);
                // Local y is negated because LWF's y grows downward while Unity's grows upward.
                // The casts truncate toward zero: a local x of 12.7 gives 12, and a local y of
                // -3.4 gives -(-3) = 3.
                mouseX = (int)localPoint.x;
                mouseY = -(int)localPoint.y;
            }
        }
        this.UpdateLWF(tick, mouseX, mouseY, isPressStart, isPressEnd);

        // Init callbacks run once, after the first UpdateLWF, and the list is then cleared; the
        // extra entry that AddGUI adds runs here too.
        foreach(KeyValuePair<int, System.Action<int>> initCallback in m_initCallbackList) {
            if(initCallback.Value != null) {
                initCallback.Value(initCallback.Key);
            }
        }
        m_initCallbackList.Clear();

        ButtonAnimation();

        SetLoopMovieLate();

        if(m_cameraLayer >= 0) {
            SetLayer(this.gameObject);
        }
    }

    /// <summary>
    /// Recursive: applies the layer to the object and to every descendant.
    /// </summary>
    void SetLayer(GameObject o) {
        o.layer = m_cameraLayer;

        int childMax = o.transform.childCount;
        for(int i = 0; i < childMax; i++) {
            SetLayer(o.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Per-frame driver for every instance. It applies queued reorders, restacks depths, updates
    /// active non-child instances from the end of the list to the start, and then steps the dialog
    /// plane fade. Remove requests are carried out only by AllDestroy.
    /// </summary>
    public static void AllUpdate() {
        float tick = GetGlobalTick();

        // A zero tick is passed on as -1, so UpdateLWF never receives 0; per-instance tick
        // functions get the same mapping.
        if(tick == 0.0f) {
            tick = -1.0f;
        }

        if(sm_foreFrontInstanceList.Count > 0) {
            for(int i = 0; i < sm_foreFrontInstanceList.Count; i++) {
                // Moves by reference first. If the queued reference is not in the list, it falls
                // back to the first entry with the same name, and logs when there is none.
                if(sm_instanceList.Remove(sm_foreFrontInstanceList[i])) {
                    sm_instanceList.Add(sm_foreFrontInstanceList[i]);
                } else {
                    GameObject destObject = null;
                    string destName = sm_foreFrontInstanceList[i].name;
                    for(int ii = 0; ii < sm_instanceList.Count; ii++) {
                        string sourceName = sm_instanceList[ii].name;
                        if(destName == sourceName) {
                            destObject = sm_instanceList[ii];
                            break;
                        }
                    }
                    if(destObject != null) {
                        sm_instanceList.Remove(destObject);
                        sm_instanceList.Add(destObject);
                    } else {
                        Debug.LogError("ForeFront miss ... " + sm_foreFrontInstanceList[i].name);
                    }
                }
            }
            sm_foreFrontInstanceList.Clear();
        }

        if(sm_sendToBackInstanceList.Count > 0) {
            for(int i = 0; i < sm_sendToBackInstanceList.Count; i++) {
                if(sm_instanceList.Remove(sm_sendToBackInstanceList[i])) {
                    // Inserting at index 0 puts the object at the back; when two objects are sent
                    // in one frame, the later one ends up at index 0.
                    sm_instanceList.Insert(0, sm_sendToBackInstanceList[i]);
                } else {
                    GameObject destObject = null;
                    string destName = sm_sendToBackInstanceList[i].name;
                    for(int ii = 0; ii < sm_instanceList.Count; ii++) {
                        string sourceName = sm_instanceList[ii].name;
                        if(destName == sourceName) {
                            destObject = sm_instanceList[ii];
                            break;
                        }
                    }
                    if(destObject != null) {
                        sm_instanceList.Remove(destObject);
                        sm_instanceList.Insert(0, destObject);
                    } else {
                        Debug.LogError("SendToBack miss ... " + sm_sendToBackInstanceList[i].name);
                    }

                }
            }
            sm_sendToBackInstanceList.Clear();
        }

        SetZBias();

        bool buttonMask = false;

        // From the end of the list to the start: once an instance with focus has been updated,
        // buttonMask stays true for every later, further-back instance.
        for(int i = sm_instanceList.Count - 1; i >= 0; i--) {
            if(sm_instanceList[i] == null) {
                continue;
            }
            LWFObjectWrap lwf = sm_instanceList[i].GetComponent<LWFObjectWrap>();
            if(lwf == null) {
                continue;
            }

            // Children take the parent's active state before an inactive parent is skipped.
            ChildSetActive(lwf.m_childUpdate, lwf.gameObject.activeSelf);

            if(!lwf.gameObject.activeSelf) {
                continue;
            }

            // Children are updated only through ChildUpdate, right after their parent and with the
            // parent's tick.
            if(!lwf.m_isChild) {
                float objTick = tick;
                if(lwf.m_tickFunc != null) {
                    objTick = lwf.m_tickFunc();
                    if(objTick == 0.0f) {
                        objTick = -1.0f;
                    }
                }

                if(lwf.MyUpdate != null) {
                    lwf.MyUpdate();
                }

                // An instance that holds focus always reads input, even behind another focused
                // screen. One whose movie failed to load has no LWF and no focus.
                lwf.LocalUpdate(objTick, lwf.lwf != null && lwf.lwf.focus != null ? false : buttonMask);
                if(lwf.lwf != null && lwf.lwf.focus != null) {
                    buttonMask = true;
                }
                buttonMask = ChildUpdate(lwf.m_childUpdate, objTick, buttonMask);
            }
        }

        //---

        if(sm_dialogPlane != null) {
            // Waits 1/6 s after a fade request before changing alpha.
            if(sm_dialogPlaneAlphaWait < (1 / 6.0f)) {
                sm_dialogPlaneAlphaWait += Time.deltaTime;
            } else {
                bool destroyPane = false;

                Color c = sm_dialogPlane.GetColor();
                float a = c.a;
                // Alpha moves 0.1 per 1/30 s, scaled by deltaTime. At 30 fps that is 0.1 per
                // frame, so a fade from 0 reaches the 0.5 cap in 5 frames; at 60 fps it is 0.05
                // per frame, taking 10 frames.
                a += sm_dialogPlaneAlphaSpeed * 0.1f * Time.deltaTime / (1.0f / 30.0f);
                if(sm_dialogPlaneAlphaSpeed > 0 && a >= 0.5f) {
                    a = 0.5f;
                    sm_dialogPlaneAlphaSpeed = 0;
                } else if(sm_dialogPlaneAlphaSpeed < 0 && a <= 0) {
                    a = 0;
                    sm_dialogPlaneAlphaSpeed = 0;
                    destroyPane = true;
                }
                c.a = a;
                sm_dialogPlane.SetColor(c);

                // A completed fade-out removes the plane, and the next AddDialogPlane creates a
                // new one.
                if(destroyPane) {
                    LWFObjectWrap.RemovePlane(sm_dialogPlane);
                    sm_dialogPlane = null;
                }
            }
        }
    }

    /// <summary>
    /// Depth-first update of a child list. buttonMask is threaded through, so a focused child masks
    /// every later sibling and descendant, and the returned mask carries on to the further-back
    /// instances in AllUpdate.
    /// </summary>
    static bool ChildUpdate(List<LWFObjectWrap> childList, float tick, bool buttonMask) {
        for(int j = 0; j < childList.Count; j++) {
            LWFObjectWrap c = childList[j];
            if(c.MyUpdate != null) {
                c.MyUpdate();
            }

            c.LocalUpdate(tick, c.lwf.focus != null ? false : buttonMask);
            if(c.lwf.focus != null) {
                buttonMask = true;
            }
            buttonMask = ChildUpdate(c.m_childUpdate, tick, buttonMask);
        }

        return buttonMask;
    }
    /// <summary>
    /// Sets every child and every deeper descendant to the given active state.
    /// </summary>
    static void ChildSetActive(List<LWFObjectWrap> childList, bool active) {
        for(int j = 0; j < childList.Count; j++) {
            childList[j].gameObject.SetActive(active);
            ChildSetActive(childList[j].m_childUpdate, active);
        }
    }

    /// <summary>
    /// Destroys every instance flagged by Remove and repositions the dialog plane. For each
    /// destroyed dialog instance the stack is popped. If the popped object is not that instance, or
    /// the stack is now empty, the plane fades out and the stack is cleared. Otherwise the plane
    /// moves directly behind the dialog now on top of the stack and takes its layer. A fade-out
    /// decision from any destroyed instance wins over a move.
    /// </summary>
    public static void AllDestroy() {
        GameObject nextDialogObj = null;
        bool backToMax = false;

        for(int i = sm_instanceList.Count - 1; i >= 0; i--) {
            if(sm_instanceList[i] == null) {
                continue;
            }
            LWFObjectWrap lwf = sm_instanceList[i].GetComponent<LWFObjectWrap>();
            if(lwf == null) {
                continue;
            }
            if(lwf.m_isDestroy) {

                if(lwf.m_hasDialogPlane) {
                    GameObject del = sm_dialogStack.Count > 0 ? sm_dialogStack.Pop() : null;
                    if(del != lwf.gameObject) {
                        backToMax = true;
                        nextDialogObj = null;
                    } else {
                        if(sm_dialogStack.Count == 0) {
                            backToMax = true;
                            nextDialogObj = null;
                        } else {
                            nextDialogObj = sm_dialogStack.Peek();
                        }
                    }
                }

                Remove(lwf.gameObject.name);
            }
        }

        if(backToMax) {
            RemoveDialogPlane();
            sm_dialogStack.Clear();
        } else if(nextDialogObj != null) {
            // Inserting at the dialog's index puts the plane just before it in the list, which
            // SetZBias turns into a depth just behind it.
            sm_instanceList.Remove(sm_dialogPlane.gameObject);
            int idx = sm_instanceList.IndexOf(nextDialogObj);
            sm_instanceList.Insert(idx, sm_dialogPlane.gameObject);
            Const.SetObjectLayer(sm_dialogPlane.gameObject, nextDialogObj.GetComponent<LWFObjectWrap>().mLayerId);
        }
    }

    //---

    public enum ButtonCallbackType {
        /// <summary>
        /// Reported to the callback when a press starts.
        /// </summary>
        PRESS,
        /// <summary>
        /// Reported on release, and when a back button registered with RegistBackButton is
        /// triggered.
        /// </summary>
        RELEASE,
        /// <summary>
        /// Reported once, when the release animation reaches release_end.
        /// </summary>
        RELEASE_PLAYEND
    }
    /// <summary>
    /// States of a movie's button animation. RELEASE_PLAYEND holds the end of the release until a
    /// reset, and ButtonAnimation has no case for DISABLE.
    /// </summary>
    enum ButtonPlayType {
        NORMAL,
        PRESS,
        RELEASE,
        RELEASE_PLAYEND,
        ROLLOUT,
        DISABLE
    }

    /// <summary>
    /// Per-movie button state: start and end frames per label, looked up when the button is added,
    /// plus the callback and flags. Several button instances inside the same movie share one
    /// object.
    /// </summary>
    private class ButtonWork {
        public int frame_normal_s;
        public int frame_normal_e;
        public int frame_press_s;
        public int frame_press_e;
        public int frame_release_s;
        public int frame_release_e;
        public int frame_rollout_s;
        public int frame_rollout_e;
        public int frame_disable_s;
        public int frame_disable_e;
        public System.Action<string, ButtonCallbackType> callback;
        /// <summary>
        /// Makes RELEASE_PLAYEND be reported only once per release.
        /// </summary>
        public bool releasePlayEndCalled;
        public string instanceName;
        public LWF.Movie instanceNameMovie;
        public ButtonPlayType playType;
        /// <summary>
        /// Nesting count from PushButtonSleepAllLWF; the button ignores input while it is above 0.
        /// </summary>
        public int sleepCounter;
        public bool enable;
        /// <summary>
        /// True only when the movie has a "disable" label.
        /// </summary>
        public bool existDisableAnimation;
        /// <summary>
        /// Set by RegistBackButton; allows InputMan.IsAndroidBackButton() to trigger a release
        /// while the button is in NORMAL.
        /// </summary>
        public bool backButton;
    }

    /// <summary>
    /// Keyed by the button's full name, with one entry per registered LWF button.
    /// </summary>
    Dictionary<string, ButtonWork> m_buttonList = new Dictionary<string, ButtonWork>();

    /// <summary>
    /// Shared by all instances. It holds the game object name followed by the full name of the
    /// button being held, so only one button across every LWF can be held at a time; it is null
    /// when none is held.
    /// </summary>
    static string sm_activeButtonName;

    /// <summary>
    /// Registers a button. It reuses or builds the frame table for the movie instanceName, resolves
    /// btnInstanceName to its full name, and hooks press, release and roll-out handlers. Missing
    /// start labels default to frame 1 and missing end labels to their start, so no "press" and no
    /// "press_end" gives frames 1 to 1. A button that cannot be found logs and registers nothing,
    /// and registering the same button twice makes Dictionary.Add throw.
    /// </summary>
    public void AddButton(string instanceName, string btnInstanceName, System.Action<string, ButtonCallbackType> callback) 
    {
        ButtonWork work = null;
        foreach(ButtonWork w in m_buttonList.Values) {
            if(w.instanceName == instanceName) {
                work = w;
                break;
            }
        }

        if(work == null) {
            work = new ButtonWork();
            work.frame_normal_s = this.SearchFrame(instanceName, "normal");
            work.frame_normal_e = this.SearchFrame(instanceName, "normal_end");
            work.frame_press_s = this.SearchFrame(instanceName, "press");
            work.frame_press_e = this.SearchFrame(instanceName, "press_end");
            work.frame_release_s = this.SearchFrame(instanceName, "release");
            work.frame_release_e = this.SearchFrame(instanceName, "release_end");
            work.frame_rollout_s = this.SearchFrame(instanceName, "rollout");
            work.frame_rollout_e = this.SearchFrame(instanceName, "rollout_end");
            work.frame_disable_s = this.SearchFrame(instanceName, "disable");
            work.frame_disable_e = this.SearchFrame(instanceName, "disable_end");
            if(work.frame_normal_s < 0) {
                work.frame_normal_s = 1;
            }
            if(work.frame_normal_e < 0) {
                work.frame_normal_e = work.frame_normal_s;
            }
            if(work.frame_press_s < 0) {
                work.frame_press_s = 1;
            }
            if(work.frame_press_e < 0) {
                work.frame_press_e = work.frame_press_s;
            }
            if(work.frame_release_s < 0) {
                work.frame_release_s = 1;
            }
            if(work.frame_release_e < 0) {
                work.frame_release_e = work.frame_release_s;
            }
            if(work.frame_rollout_s < 0) {
                work.frame_rollout_s = 1;
            }
            if(work.frame_rollout_e < 0) {
                work.frame_rollout_e = work.frame_rollout_s;
            }
            if(work.frame_disable_s < 0) {
                work.frame_disable_s = 1;
                work.existDisableAnimation = false;
            } else {
                work.existDisableAnimation = true;
            }
            if(work.frame_disable_e < 0) {
                work.frame_disable_e = work.frame_disable_s;
            }

            work.callback = callback;
            work.instanceName = instanceName;
            // Cached here; ButtonAnimation searches for the movie again while this is null.
            work.instanceNameMovie = this.SearchMovieInstance(work.instanceName);
            work.playType = ButtonPlayType.NORMAL;
            work.sleepCounter = 0;
            work.enable = true;
            work.backButton = false;

            // 参考に使う1枚絵（異様に短い）は0フレーム表示が目的なのでFirstFrame。
            if(work.frame_normal_e - work.frame_normal_s < 3) {
                // 1枚絵
                GotoAndStopMovie(instanceName, work.frame_normal_s, false);
            }
        }

        LWF.Button button = this.SearchButtonInstance(btnInstanceName);
        if(button != null) {
            btnInstanceName = button.GetFullName();
        } else {
            Debug.LogError("AddButton:" + btnInstanceName + " is not found.");
            return;
        }
        m_buttonList.Add(btnInstanceName, work);

        this.SetButtonEventHandler(btnInstanceName, null, null, null, null, null,
            (LWF.Button btn) => { this.ButtonPressCallback(btn); },
            (LWF.Button btn) => { this.ButtonReleaseCallback(btn); },
            null,
            (LWF.Button btn) => { this.ButtonRollOutCallback(btn); },
            null,
            null
            );

        sm_activeButtonName = null;
    }

    /// <summary>
    /// Collects every registered button whose ButtonWork belongs to the movie instanceName, and
    /// logs when there are none.
    /// </summary>
    Dictionary<string, ButtonWork> SearchButtonWork(string instanceName) {
        Dictionary<string, ButtonWork> result = new Dictionary<string, ButtonWork>();
        foreach(KeyValuePair<string, ButtonWork> pair in m_buttonList) {
            if(pair.Value.instanceName == instanceName) {
                result.Add(pair.Key, pair.Value);
            }
        }
        if(result.Count == 0) {
            Debug.LogError("SearchButtonWork: cannot find button instance " + instanceName);
        }
        return result;
    }

    /// <summary>
    /// Removes all buttons that share the movie, clearing their event handlers first.
    /// </summary>
    public void RemoveButton(string instanceName) {
        Dictionary<string, ButtonWork> dic = this.SearchButtonWork(instanceName);
        foreach(KeyValuePair<string, ButtonWork> pair in dic) {
            string pairKey = pair.Key;
            this.ClearButtonEventHandler(pairKey);
            m_buttonList.Remove(pairKey);
        }
    }

    /// <summary>
    /// Also clears the shared held-button name, as DisableButtonAll and ResetButtonAll do.
    /// </summary>
    public void RemoveButtonAll() {
        sm_activeButtonName = null;
        foreach(KeyValuePair<string, ButtonWork> pair in m_buttonList) {
            string pairKey = pair.Key;
            this.ClearButtonEventHandler(pairKey);
        }
        m_buttonList.Clear();
    }

    /// <summary>
    /// Blocks input. The disable animation plays only when the movie has a disable label; otherwise
    /// the visible state is unchanged.
    /// </summary>
    public void DisableButton(string instanceName) {
        Dictionary<string, ButtonWork> dic = this.SearchButtonWork(instanceName);
        foreach(KeyValuePair<string, ButtonWork> pair in dic) {
            ButtonWork pairValue = pair.Value;
            pairValue.enable = false;
            if(pairValue.existDisableAnimation) {
                pairValue.playType = ButtonPlayType.DISABLE;
                this.GotoAndPlayMovie(pairValue.instanceName, pairValue.frame_disable_s, false);
            }
        }
    }

    /// <summary>
    /// Re-enables input and, when a disable label exists, returns to the normal loop from
    /// frame_normal_s.
    /// </summary>
    public void EnableButton(string instanceName) {
        Dictionary<string, ButtonWork> dic = this.SearchButtonWork(instanceName);
        foreach(KeyValuePair<string, ButtonWork> pair in dic) {
            ButtonWork pairValue = pair.Value;
            pairValue.enable = true;
            if(pairValue.existDisableAnimation) {
                pairValue.playType = ButtonPlayType.NORMAL;
                this.GotoAndPlayMovie(pairValue.instanceName, pairValue.frame_normal_s, false);
            }
        }
    }

    /// <summary>
    /// Blocks input without playing any disable animation.
    /// </summary>
    public void DisableButtonAll() {
        sm_activeButtonName = null;
        foreach(ButtonWork work in m_buttonList.Values) {
            work.enable = false;
        }
    }

    public void EnableButtonAll() {
        foreach(ButtonWork work in m_buttonList.Values) {
            work.enable = true;
        }
    }

    /// <summary>
    /// Any pressed or released state plays the roll-out, which ButtonAnimation ends by returning to
    /// NORMAL.
    /// </summary>
    public void ResetButton(string instanceName) {
        Dictionary<string, ButtonWork> dic = this.SearchButtonWork(instanceName);
        foreach(KeyValuePair<string, ButtonWork> pair in dic) {
            ButtonWork pairValue = pair.Value;
            if(pairValue.playType == ButtonPlayType.PRESS) {
                this.GotoAndPlayMovie(pairValue.instanceName, pairValue.frame_rollout_s, false);
                pairValue.playType = ButtonPlayType.ROLLOUT;
            } else if(pairValue.playType == ButtonPlayType.RELEASE || pairValue.playType == ButtonPlayType.RELEASE_PLAYEND) {
                this.GotoAndPlayMovie(pairValue.instanceName, pairValue.frame_rollout_s, false);
                pairValue.playType = ButtonPlayType.ROLLOUT;
            }
        }
    }

    public void ResetButtonAll() {
        sm_activeButtonName = null;
        foreach(ButtonWork work in m_buttonList.Values) {
            if(work.playType == ButtonPlayType.PRESS) {
                this.GotoAndPlayMovie(work.instanceName, work.frame_rollout_s, false);
                work.playType = ButtonPlayType.ROLLOUT;
            } else if(work.playType == ButtonPlayType.RELEASE || work.playType == ButtonPlayType.RELEASE_PLAYEND) {
                this.GotoAndPlayMovie(work.instanceName, work.frame_rollout_s, false);
                work.playType = ButtonPlayType.ROLLOUT;
            }
        }
    }

    public void RegistBackButton(string instanceName) {
        Dictionary<string, ButtonWork> dic = this.SearchButtonWork(instanceName);
        foreach(KeyValuePair<string, ButtonWork> pair in dic) {
            ButtonWork pairValue = pair.Value;
            pairValue.backButton = true;
        }
    }

    /// <summary>
    /// Affects the buttons of every listed instance and skips planes, which carry no LWFObjectWrap.
    /// </summary>
    public static void DisableButtonAllLWF() {
        for(int i = 0; i < sm_instanceList.Count; i++) {
            GameObject o = sm_instanceList[i];
            LWFObjectWrap lwf = o.GetComponent<LWFObjectWrap>();
            if(lwf == null) {
                continue;
            }
            foreach(KeyValuePair<string, ButtonWork> pair in lwf.m_buttonList) {
                var pairValue = pair.Value;
                pairValue.enable = false;
            }
        }
    }

    public static void EnableButtonAllLWF() {
        for(int i = 0; i < sm_instanceList.Count; i++) {
            GameObject o = sm_instanceList[i];
            LWFObjectWrap lwf = o.GetComponent<LWFObjectWrap>();
            if(lwf == null) {
                continue;
            }
            foreach(KeyValuePair<string, ButtonWork> pair in lwf.m_buttonList) {
                var pairValue = pair.Value;
                pairValue.enable = true;
            }
        }
    }

    /// <summary>
    /// Sleep nests: each push must be matched by PopButtonSleepAllLWF. Two pushes then one pop
    /// leave every counter at 1, and buttons still ignore input. Pop clamps at 0 with a warning.
    /// </summary>
    public static void PushButtonSleepAllLWF() {
        for(int i = 0; i < sm_instanceList.Count; i++) {
            GameObject o = sm_instanceList[i];
            if(o == null) {
                continue;
            }
            LWFObjectWrap lwf = o.GetComponent<LWFObjectWrap>();
            if(lwf == null) {
                continue;
            }

            foreach(KeyValuePair<string, ButtonWork> pair in lwf.m_buttonList) {
                var pairValue = pair.Value;
                pairValue.sleepCounter++;
            }
        }
    }

    public static void PopButtonSleepAllLWF() {
        for(int i = 0; i < sm_instanceList.Count; i++) {
            GameObject o = sm_instanceList[i];
            if(o == null) {
                continue;
            }
            LWFObjectWrap lwf = o.GetComponent<LWFObjectWrap>();
            if(lwf == null) {
                continue;
            }

            foreach(KeyValuePair<string, ButtonWork> pair in lwf.m_buttonList) {
                var pairValue = pair.Value;
                pairValue.sleepCounter--;
                if(pairValue.sleepCounter < 0) {
                    Debug.LogWarning("PopButtonSleep: too much.");
                    pairValue.sleepCounter = 0;
                }
            }
        }
    }

    /// <summary>
    /// Starts a press unless the button is asleep, disabled, or another button is held. The held
    /// name is claimed before the RELEASE check, so a button already in RELEASE keeps playing its
    /// release but still becomes the held button.
    /// </summary>
    void ButtonPressCallback(LWF.Button button) {
        ButtonWork buttonWork = m_buttonList[button.GetFullName()];
        if(buttonWork.sleepCounter > 0) {
            return;
        }
        if(!buttonWork.enable) {
            return;
        }
        var buttonGameObjectFullName = this.gameObject.name + button.GetFullName();
        if(sm_activeButtonName != null && sm_activeButtonName != buttonGameObjectFullName) {
            return;
        }
        sm_activeButtonName = buttonGameObjectFullName;

        if(buttonWork.playType != ButtonPlayType.RELEASE) {
            this.GotoAndPlayMovie(buttonWork.instanceName, buttonWork.frame_press_s, false);
            // RELEASE や ROLLOUT に遷移中でも PRESS に戻す
            buttonWork.callback(buttonWork.instanceName, ButtonCallbackType.PRESS);
            buttonWork.playType = ButtonPlayType.PRESS;
        }
    }

    /// <summary>
    /// Only a press in progress turns into a release. A sleeping or disabled button just clears the
    /// held name, and a different held button leaves everything unchanged.
    /// </summary>
    void ButtonReleaseCallback(LWF.Button button) {
        ButtonWork buttonWork = m_buttonList[button.GetFullName()];
        if(buttonWork.sleepCounter > 0 || !buttonWork.enable) {
            sm_activeButtonName = null;
            return;
        }
        var buttonGameObjectFullName = this.gameObject.name + button.GetFullName();
        if(sm_activeButtonName != null && sm_activeButtonName != buttonGameObjectFullName) {
            return;
        }

        if(buttonWork.playType == ButtonPlayType.PRESS) {
            this.GotoAndPlayMovie(buttonWork.instanceName, buttonWork.frame_release_s, false);
            buttonWork.callback(buttonWork.instanceName, ButtonCallbackType.RELEASE);
            buttonWork.playType = ButtonPlayType.RELEASE;
            buttonWork.releasePlayEndCalled = false;
        }

        sm_activeButtonName = null;
    }

    /// <summary>
    /// Plays the roll-out only from PRESS, then frees the held name unless another button holds it.
    /// </summary>
    void ButtonRollOutCallback(LWF.Button button) {
        ButtonWork buttonWork = m_buttonList[button.GetFullName()];
        if(buttonWork.sleepCounter > 0 || !buttonWork.enable) {
            sm_activeButtonName = null;
            return;
        }
        var buttonGameObjectFullName = this.gameObject.name + button.GetFullName();
        if(sm_activeButtonName != null && sm_activeButtonName != buttonGameObjectFullName) {
            return;
        }

        if(buttonWork.playType == ButtonPlayType.PRESS) {
            // 押下中以外にロールアウトが発生することがあるため、明示的に指示された時のみロールアウトする
            this.GotoAndPlayMovie(buttonWork.instanceName, buttonWork.frame_rollout_s, false);
            buttonWork.playType = ButtonPlayType.ROLLOUT;
        }

        sm_activeButtonName = null;
    }

    /// <summary>
    /// Runs in each LocalUpdate and advances every registered button by its frame. NORMAL loops
    /// between its labels and checks the back key; PRESS and RELEASE halt at their end frame;
    /// RELEASE then reports RELEASE_PLAYEND once; and a finished ROLLOUT returns to NORMAL.
    /// </summary>
    void ButtonAnimation() {
        foreach(KeyValuePair<string, ButtonWork> pair in m_buttonList) {
            ButtonWork pairValue = pair.Value;
            LWF.Movie movie = pairValue.instanceNameMovie;

            if(movie == null) {
                movie = this.SearchMovieInstance(pairValue.instanceName);
                if(movie != null) {
                    pairValue.instanceNameMovie = movie;
                }
            }
            if(movie == null) {
                Debug.LogError("ButtonAnimation:cannot find instance " + pairValue.instanceName);
                continue;
            }

            if(pairValue.playType == ButtonPlayType.NORMAL) {
                // A one-frame normal range, with start equal to end, jumps back on every update
                // and so holds that frame.
                if(movie.currentFrame >= pairValue.frame_normal_e) {
                    movie.GotoAndPlay(pairValue.frame_normal_s);
                    continue;
                }
                // 戻る機能
                else if(sm_activeButtonName == null) {
                    // The back key acts only when no button is held and the button is awake,
                    // enabled and registered with RegistBackButton; it then takes the same path as
                    // a release.
                    if(pairValue.sleepCounter == 0 && pairValue.enable && pairValue.backButton) {
                        if(InputMan.IsAndroidBackButton()) {
                            this.GotoAndPlayMovie(pairValue.instanceName, pairValue.frame_release_s, false);
                            pairValue.callback(pairValue.instanceName, ButtonCallbackType.RELEASE);
                            pairValue.playType = ButtonPlayType.RELEASE;
                            pairValue.releasePlayEndCalled = false;
                        }
                    }
                }
                continue;
            }

            if(pairValue.playType == ButtonPlayType.PRESS && movie.currentFrame >= pairValue.frame_press_e) {
                // GotoAndStop is called only while the movie is playing, so the end frame is set
                // once.
                if(movie.playing) {
                    movie.GotoAndStop(pairValue.frame_press_e);
                }

                continue;
            }

            if(pairValue.playType == ButtonPlayType.RELEASE && movie.currentFrame >= pairValue.frame_release_e) {
                if(movie.playing) {
                    movie.GotoAndStop(pairValue.frame_release_e);
                }

                if(!pairValue.releasePlayEndCalled) {
                    pairValue.callback(pairValue.instanceName, ButtonCallbackType.RELEASE_PLAYEND);
                    pairValue.releasePlayEndCalled = true;

                    // 完了
                    sm_activeButtonName = null;
                    // Stays in RELEASE_PLAYEND until ResetButton or ResetButtonAll starts a
                    // roll-out.
                    pairValue.playType = ButtonPlayType.RELEASE_PLAYEND;
                }
                continue;
            }

            if(pairValue.playType == ButtonPlayType.ROLLOUT && movie.currentFrame >= pairValue.frame_rollout_e) {
                movie.GotoAndPlay(pairValue.frame_normal_s);
                pairValue.playType = ButtonPlayType.NORMAL;

                // 完了
                sm_activeButtonName = null;
                continue;
            }
        }
    }

    //---

    static Rect sm_screenRectLWF = new Rect(0, 0, 0, 0);
    static Rect sm_stageRectLWF = new Rect(0, 0, 0, 0);
    static float sm_orthographicSize = 0.0f;
    static Camera sm_camera = null;
    /// <summary>
    /// Rectangle that the MoveTo helpers pin to: the visible screen area in portrait, and the stage
    /// in landscape.
    /// </summary>
    static Rect sm_anchorRectLWF = new Rect(0, 0, 0, 0);

    public static Rect ScreenRectLWF {
        get { return sm_screenRectLWF; }
    }
    public static Rect StageRectLWF {
        get { return sm_stageRectLWF; }
    }
    public static Rect AnchorRectLWF {
        get { return sm_anchorRectLWF; }
    }

    public static Camera ScreenCamera {
        get { return sm_camera; }
    }

    /// <summary>
    /// Makes the camera orthographic so the stage width fills the screen width, centred on the
    /// stage with y negated for LWF's downward axis. E.g. a 640x960 stage on a 1080x1920 screen
    /// gives orthographicSize 640/1080*1920/2 ≈ 568.9, so the visible y range is -88.9 to 1048.9 in
    /// LWF units. Call it before Add, because Add's corner pinning reads the anchor rectangle set
    /// here.
    /// </summary>
    public static Rect FitForScreenWidth(
        Camera camera,
        float stage_width,
        float stage_height
        )
    {
        camera.orthographic = true;
        camera.transform.position = new Vector3(stage_width / 2, -stage_height / 2, 0);
        camera.orthographicSize = stage_width / Screen.width * Screen.height / 2;
        sm_orthographicSize = camera.orthographicSize;

        sm_stageRectLWF = new Rect(0, 0, stage_width, stage_height);

        sm_screenRectLWF = new Rect(0, stage_height / 2 - camera.orthographicSize, stage_width, camera.orthographicSize * 2);
        if(Screen.width < Screen.height) {
            // 縦長(ほとんどの場合こちらが適用されるはず)
            sm_anchorRectLWF = sm_screenRectLWF;
        } else {
            // 横長
            sm_anchorRectLWF = sm_stageRectLWF;
        }

        sm_camera = camera;

        return sm_screenRectLWF;
    }
    /// <summary>
    /// Fits the stage height to the screen and derives the visible width from the aspect ratio.
    /// E.g. a 640x960 stage on a 1536x2048 screen gives a width of 960*0.75 = 720, so the screen
    /// rect starts at x (640-720)/2 = -40.
    /// </summary>
    public static Rect FitForScreenHeight(
        Camera camera,
        float stage_width,
        float stage_height
        )
    {
        // wide には非対応

        camera.orthographic = true;
        camera.transform.position = new Vector3(stage_width / 2, -stage_height / 2, 0);
        camera.orthographicSize = stage_height / 2;
        sm_orthographicSize = camera.orthographicSize;

        // The cast keeps Screen.width / Screen.height from being an integer division, which would
        // give 0 on any portrait screen.
        float width = stage_height * ((float)Screen.width / Screen.height);
        sm_stageRectLWF = new Rect(0, 0, stage_width, stage_height);

        sm_screenRectLWF = new Rect((stage_width - width) / 2, 0, width, stage_height);
        if(Screen.width < Screen.height) {
            // 縦長
            sm_anchorRectLWF = sm_screenRectLWF;
        } else {
            // 横長
            sm_anchorRectLWF = sm_stageRectLWF;
        }

        sm_camera = camera;

        return sm_screenRectLWF;
    }
    /// <summary>
    /// Screen-space rectangle of a button. Its LWF corners go through the button matrix, have y
    /// negated, and then pass to world space and to screen space through the input camera. Using
    /// -bottom for the first corner makes it the lower edge, so the rect starts at the bottom-left,
    /// matching Unity's screen origin, with a positive height.
    /// </summary>
    public Rect GetButtonRect_MouseCoordinate(string instanceName) {
        LWF.Button button = this.SearchButtonInstance(instanceName);

        LWF.Matrix buttonMat = button.matrix;
        float width = button.width;
        float height = button.height;

        float left, top;
        LWF.Utility.CalcMatrixToPoint(out left, out top, 0.0f, 0.0f, buttonMat);

        float right, bottom;
        LWF.Utility.CalcMatrixToPoint(out right, out bottom, width, height, buttonMat);

        Vector3 buttonPosLT = new Vector3((float)left, -(float)bottom, 0);
        Vector3 buttonPosRB = new Vector3((float)right, -(float)top, 0);

        Matrix4x4 localToWorld = this.gameObject.transform.localToWorldMatrix;
        Vector3 buttonPosWorldLT = localToWorld.MultiplyPoint(buttonPosLT);
        Vector3 buttonPosWorldRB = localToWorld.MultiplyPoint(buttonPosRB);

        Vector3 buttonPosScreenLT = factory.inputCamera.WorldToScreenPoint(buttonPosWorldLT);
        Vector3 buttonPosScreenRB = factory.inputCamera.WorldToScreenPoint(buttonPosWorldRB);

        return new Rect(
            buttonPosScreenLT.x,
            buttonPosScreenLT.y,
            buttonPosScreenRB.x - buttonPosScreenLT.x,
            buttonPosScreenRB.y - buttonPosScreenLT.y);
    }

    /// <summary>
    /// The same corners in world space, but here the first corner uses -top, so y is the top edge
    /// and the height is negative for a button whose bottom lies below its top.
    /// </summary>
    public Rect GetButtonRect_WorldCoordinate(string instanceName) {
        LWF.Button button = this.SearchButtonInstance(instanceName);

        LWF.Matrix buttonMat = button.matrix;
        float width = button.width;
        float height = button.height;

        float left, top;
        LWF.Utility.CalcMatrixToPoint(out left, out top, 0.0f, 0.0f, buttonMat);

        float right, bottom;
        LWF.Utility.CalcMatrixToPoint(out right, out bottom, width, height, buttonMat);

        Vector3 buttonPosLT = new Vector3((float)left, -(float)top, 0);
        Vector3 buttonPosRB = new Vector3((float)right, -(float)bottom, 0);

        Matrix4x4 localToWorld = this.gameObject.transform.localToWorldMatrix;
        Vector3 buttonPosWorldLT = localToWorld.MultiplyPoint(buttonPosLT);
        Vector3 buttonPosWorldRB = localToWorld.MultiplyPoint(buttonPosRB);

        return new Rect(
            buttonPosWorldLT.x,
            buttonPosWorldLT.y,
            buttonPosWorldRB.x - buttonPosWorldLT.x,
            buttonPosWorldRB.y - buttonPosWorldLT.y);
    }

    /// <summary>
    /// Rectangle in the LWF's own y-down units, before any Unity transform.
    /// </summary>
    public Rect GetButtonRect_LWFCoordinate(string instanceName) {
        LWF.Button button = this.SearchButtonInstance(instanceName);

        LWF.Matrix buttonMat = button.matrix;
        float width = button.width;
        float height = button.height;

        float left, top;
        LWF.Utility.CalcMatrixToPoint(out left, out top, 0.0f, 0.0f, buttonMat);

        float right, bottom;
        LWF.Utility.CalcMatrixToPoint(out right, out bottom, width, height, buttonMat);

        return new Rect(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Inverse of LwfCoordinate2MouseCoordinate: screen to world through the input camera, world to
    /// this object's local space, then y negated. Unlike LocalUpdate, fractions are kept.
    /// </summary>
    public Vector3 MouseCoordinate2LwfCoordinate(Vector3 mousePos) {
        Vector3 globalPoint = factory.inputCamera.ScreenToWorldPoint(mousePos);
        Matrix4x4 worldToLocal = this.gameObject.transform.worldToLocalMatrix;
        Vector3 lwfPos = worldToLocal.MultiplyPoint(globalPoint);
        return new Vector3(lwfPos.x, -lwfPos.y, lwfPos.z);
    }

    public Vector2 LwfCoordinate2MouseCoordinate(Vector2 lwfPos) {
        return LwfCoordinate2MouseCoordinate(new Vector3(lwfPos.x, lwfPos.y, 0.0f));
    }

    /// <summary>
    /// Negates y back into Unity space, then goes from local to world to screen; the returned
    /// Vector3 screen point narrows to x and y.
    /// </summary>
    public Vector2 LwfCoordinate2MouseCoordinate(Vector3 lwfPos) {
        lwfPos = new Vector3(lwfPos.x, -lwfPos.y, lwfPos.z);
        Matrix4x4 localToWorld = this.gameObject.transform.localToWorldMatrix;
        Vector3 buttonPosWorld = localToWorld.MultiplyPoint(lwfPos);
        Vector3 buttonPosScreen = factory.inputCamera.WorldToScreenPoint(buttonPosWorld);
        return buttonPosScreen;
    }

    /// <summary>
    /// Reused origin point for LocalToGlobal.
    /// </summary>
    static readonly LWF.Point sm_point0 = new LWF.Point(0, 0);

    /// <summary>
    /// インスタンス名を指定し、絶対座標を取得する.
    /// </summary>
    /// <param name="instanceName"></param>
    /// <returns></returns>
    public Vector2 GetPosition(string instanceName) {
        LWF.Movie movie = this.SearchMovieInstance(instanceName);
        if(movie == null) {
            Debug.LogError("bad instanceName:" + instanceName);
            return new Vector2(0, 0);
        }

        // The global position of the movie's local origin.
        LWF.Point p = movie.LocalToGlobal(sm_point0);
        return new Vector2(p.x, p.y);
    }

    /// <summary>
    /// 親のLWFインスタンス名を指定し、その親を原点とした座標を取得する.
    /// </summary>
    /// <param name="instanceName"></param>
    /// <param name="instanceNameParent"></param>
    /// <returns></returns>
    public Vector2 GetRelativePosition(string instanceName, string instanceNameParent) {
        // Maps the child's origin to global space and then into the parent's local space.
        LWF.Movie movie = this.SearchMovieInstance(instanceName);
        LWF.Movie movieParent = this.SearchMovieInstance(instanceNameParent);

        LWF.Point p = movie.LocalToGlobal(new LWF.Point(0, 0));
        LWF.Point p2 = movieParent.GlobalToLocal(p);

        return new Vector2(p2.x, p2.y);
    }

    /// <summary>
    /// The instance-name versions go through MoveToMovie, and the static versions below move a
    /// given movie directly. Both read sm_anchorRectLWF, whose y grows downward, so Top uses yMin
    /// and Bottom uses yMax.
    /// </summary>
    public void MoveToLeftTop(string instanceName) {
        this.MoveToMovie(instanceName, sm_anchorRectLWF.xMin, sm_anchorRectLWF.yMin, false);
    }
    public void MoveToCenterTop(string instanceName) {
        this.MoveToMovie(instanceName, sm_anchorRectLWF.center.x, sm_anchorRectLWF.yMin, false);
    }
    public void MoveToRightTop(string instanceName) {
        this.MoveToMovie(instanceName, sm_anchorRectLWF.xMax, sm_anchorRectLWF.yMin, false);
    }
    public void MoveToLeftMiddle(string instanceName) {
        this.MoveToMovie(instanceName, sm_anchorRectLWF.xMin, sm_anchorRectLWF.center.y, false);
    }
    public void MoveToCenterMiddle(string instanceName) {
        this.MoveToMovie(instanceName, sm_anchorRectLWF.center.x, sm_anchorRectLWF.center.y, false);
    }
    public void MoveToRightMiddle(string instanceName) {
        this.MoveToMovie(instanceName, sm_anchorRectLWF.xMax, sm_anchorRectLWF.center.y, false);
    }
    public void MoveToLeftBottom(string instanceName) {
        this.MoveToMovie(instanceName, sm_anchorRectLWF.xMin, sm_anchorRectLWF.yMax, false);
    }
    public void MoveToCenterBottom(string instanceName) {
        this.MoveToMovie(instanceName, sm_anchorRectLWF.center.x, sm_anchorRectLWF.yMax, false);
    }
    public void MoveToRightBottom(string instanceName) {
        this.MoveToMovie(instanceName, sm_anchorRectLWF.xMax, sm_anchorRectLWF.yMax, false);
    }

    public static void MoveToLeftTop(LWF.Movie movie) {
        movie.MoveTo(sm_anchorRectLWF.xMin, sm_anchorRectLWF.yMin);
    }
    public static void MoveToCenterTop(LWF.Movie movie) {
        movie.MoveTo(sm_anchorRectLWF.center.x, sm_anchorRectLWF.yMin);
    }
    public static void MoveToRightTop(LWF.Movie movie) {
        movie.MoveTo(sm_anchorRectLWF.xMax, sm_anchorRectLWF.yMin);
    }
    public static void MoveToLeftMiddle(LWF.Movie movie) {
        movie.MoveTo(sm_anchorRectLWF.xMin, sm_anchorRectLWF.center.y);
    }
    public static void MoveToCenterMiddle(LWF.Movie movie) {
        movie.MoveTo(sm_anchorRectLWF.center.x, sm_anchorRectLWF.center.y);
    }
    public static void MoveToRightMiddle(LWF.Movie movie) {
        movie.MoveTo(sm_anchorRectLWF.xMax, sm_anchorRectLWF.center.y);
    }
    public static void MoveToLeftBottom(LWF.Movie movie) {
        movie.MoveTo(sm_anchorRectLWF.xMin, sm_anchorRectLWF.yMax);
    }
    public static void MoveToCenterBottom(LWF.Movie movie) {
        movie.MoveTo(sm_anchorRectLWF.center.x, sm_anchorRectLWF.yMax);
    }
    public static void MoveToRightBottom(LWF.Movie movie) {
        movie.MoveTo(sm_anchorRectLWF.xMax, sm_anchorRectLWF.yMax);
    }

    public GameObject DebugDraw_ButtonRect(string instanceName) {
        return DebugDrawRect.Create(this, new string[] {instanceName}, 0f);
    }
    public GameObject DebugDraw_ButtonRect(string[] instanceNames) {
        return DebugDrawRect.Create(this, instanceNames, 0f);
    }


    int mLayerId;

    /// <summary>
    /// Stores the id used by InitCallbackGUI and by the dialog plane move in AllDestroy, and makes
    /// every LocalUpdate apply it to the whole hierarchy.
    /// </summary>
    public void SetLayerId(int layer_id) {
        mLayerId = layer_id;

        this.SetCameraLayer(layer_id);
        return;
    }

    /// <summary>
    /// One-shot callbacks that are run and cleared after the first LocalUpdate. The keys are the
    /// instance id and, for GUI instances, also the id plus 10,000,000.
    /// </summary>
    Dictionary<int, System.Action<int>> m_initCallbackList = new Dictionary<int, System.Action<int>>();

    /// <summary>
    /// Calls Add with the GUI camera and ResourceManager-based loaders. Because ids stay below
    /// 10,000,000, LwfId + 10,000,000 never equals the key Add already used, so both callbacks can
    /// be stored; id 42 uses keys 42 and 10000042.
    /// </summary>
    public static LWFObjectWrap AddGUI(
        string path,
        string texturePrefix = "",
        string fontPrefix = "UI/Font/",
        float zOffset = 0,
        float zRate = 1,
        int renderQueueOffset = 0,

        System.Func<LWF.Data, bool> lwfDataCallback = null,
        System.Action<LWFObject> lwfLoadCallback = null,
        System.Action<LWFObject> lwfDestroyCallback = null,
        System.Action<int> initCallback = null,
        bool dialogPlane = false)
    {
        LWFObjectWrap lwf = LWFObjectWrap.Add(
                path,
                texturePrefix,
                fontPrefix,
                zOffset,
                zRate,
                renderQueueOffset,
                Const.guiCamera.camera,

                lwfDataCallback,
                lwfLoadCallback,
                lwfDestroyCallback,
                LwfDataLoaderGUI,
                TextureLoaderGUI,
                TextureUnloaderGUI,

                initCallback,
                dialogPlane);
        lwf.m_initCallbackList.Add(lwf.LwfId + 10000000, lwf.InitCallbackGUI);
        return lwf;
    }

    /// <summary>
    /// Puts this object and the shared dialog plane on this instance's layer, after the first
    /// update.
    /// </summary>
    public void InitCallbackGUI(int lwfId) {
        Const.SetObjectLayer(this.gameObject, mLayerId);
        if(sm_dialogPlane != null) {
            Const.SetObjectLayer(sm_dialogPlane.gameObject, mLayerId);
        }
    }

    /// <summary>
    /// Expects the resource to load as a TextAsset.
    /// </summary>
    static byte[] LwfDataLoaderGUI(string filename) {
        var ta = ResourceManager.Load(filename) as TextAsset;
        return ta.bytes;
    }

    static Texture2D TextureLoaderGUI(string filename) {
        Texture2D texture = ResourceManager.Load(filename) as Texture2D;
        return texture;
    }

    /// <summary>
    /// Unloads only in builds run outside the editor, never in the editor.
    /// </summary>
    static void TextureUnloaderGUI(Texture2D texture) {
        // MEMO: like 0xDDDDDDDD の対応。端末側のクラッシュ再現は確認していない。
        if(!Application.isEditor) {
            Resources.UnloadAsset(texture);
        }
    }
}
