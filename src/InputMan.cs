/*
 * Wraps Unity's Input in a singleton with static accessors. Each frame Update picks one pointer
 * position, stores the current and previous button-0 samples for press and release edges, and adds
 * up how long the button has been held. Screen points become world points by casting a camera ray
 * onto a ground plane. CreateInstance must run first, and Setup must then supply the camera and
 * plane before any ground-projection query. Without an instance, most queries return zero, false
 * or true instead of failing.
 */
using UnityEngine;



// ■InputManager
public class InputMan : MonoBehaviour
{
	static InputMan   sInstance;
	float             mPushTime;
	bool              mIsTouch;
	bool              mIsTouchPrev;
	GameObject        mCamera;
	Plane             mGroundPlane = new Plane();
	CamRayStabilizer  mStabilizer = new CamRayStabilizer();
	public   static InputMan Instance { get{ return sInstance; } }
	
	static GameObject sGameObject = null;

	// G.Mouseposition.xとyを再定義
	static Vector3 sNowInputMousePosition = Vector3.zero;
	public static Vector3 mousePosition { get{ return sNowInputMousePosition; } }


	//------------------------------------
	void UpdateInputMouseButton(){
		// Picks, from the mouse position and every touch, the point nearest to last frame's chosen
		// position, so the reported position keeps following one finger. For example, with the
		// last position at (100,100), the mouse at (300,300) and a touch at (105,100), the touch
		// wins at distance 5.
		Vector3   inp      = Input.mousePosition;
		float     distance = Vector3.Distance(inp, sNowInputMousePosition);
		for(int i=0; i < Input.touches.Length;++i){
			Vector3   tuc       = Input.touches[i].position;
			float     dis       = Vector3.Distance(tuc, sNowInputMousePosition);
			if(distance>dis){
				inp = tuc;
				distance = dis;
			}
		}
		sNowInputMousePosition = inp;
	}

	/// <summary>
	/// Intersects a ray from the camera through the screen point with the ground plane. When the
	/// plane is not hit in front of the ray, the result is Vector3.zero, which is also what a real
	/// hit at the origin returns.
	/// </summary>
	public static Vector3 GetLocalPosition(Camera cam, Vector3 mouse_position, Plane ground, CamRayStabilizer stabilizer = null) {
		Ray   ray;
		if(stabilizer!=null){
			ray = stabilizer.ScreenPointToRay(cam, mouse_position);
		}else{
			ray = cam.camera.ScreenPointToRay(mouse_position);
		}
		float enter;
		if (ground.Raycast(ray, out enter)) {
			return ray.GetPoint(enter);
		}
		return Vector3.zero;
	}
	
	public static Vector3 GetLocalMousePosition(Camera cam, Plane ground, CamRayStabilizer stabilizer) {
	    return GetLocalPosition(cam, mousePosition, ground, stabilizer);
	}
	

	/// <summary>
	/// Projects the given screen position rather than the tracked one, and asserts that Setup has
	/// stored a camera with a camera component.
	/// </summary>
	public static Vector3 GetLocalMousePosition(Vector3 mouse_position) {
        if(Instance!=null){
			D.Assert(Instance.mCamera!=null, "CameraObject no Set");
			D.Assert(Instance.mCamera.camera!=null, "CameraBehaviour no Set");
			return GetLocalPosition(Instance.mCamera.camera, mouse_position, Instance.mGroundPlane, Instance.mStabilizer);
		}
		return Vector3.zero;
	}

	public static Vector3 GetLocalMousePosition() {
		if(Instance!=null){
			D.Assert(Instance.mCamera!=null, "CameraObject no Set");
			D.Assert(Instance.mCamera.camera!=null, "CameraBehaviour no Set");
			return GetLocalMousePosition(Instance.mCamera.camera, Instance.mGroundPlane, Instance.mStabilizer);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Tests the box against the projected ground-plane point; with no instance it returns true for
	/// any box.
	/// </summary>
	public static bool IsInAABB(AABB aabb) {
		if (Instance != null) {
            return aabb.IsHit(GetLocalMousePosition());
		}
		return true;
	}
	
	public static int GetTouchCount() {
		return Input.touchCount;
	}
	
	/// <summary>
	/// Projects touch points without the stabilizer; an index outside the current touches gives
	/// Vector3.zero.
	/// </summary>
	public static Vector3 GetLocalTouchPosition(int id, Camera cam, Plane ground) {
		if (id >= 0 && id < Input.touches.Length) {
			return GetLocalPosition(cam, Input.touches[id].position, ground);
		}
		return Vector3.zero;
	}
	
	public static Vector3 GetLocalTouchPosition(int id) {
		if (Instance != null) {
			return GetLocalTouchPosition(id, Instance.mCamera.camera, Instance.mGroundPlane);
		}
		return Vector3.zero;
	}
	
	public static bool IsInAABBTouch(AABB aabb, int id) {
		if (Instance != null) {
			return aabb.IsHit(GetLocalTouchPosition(id));
		}
		return true;
	}
	
	/// <summary>
	/// True while the touch is in the Began, Moved or Stationary phase, and false once it has Ended
	/// or been Canceled.
	/// </summary>
	public static bool  GetTouchButton(int id) {
		return Input.touches[id].phase == TouchPhase.Began || Input.touches[id].phase == TouchPhase.Stationary || Input.touches[id].phase == TouchPhase.Moved;
	}
	
	/// <summary>
	/// Creates the GameObject and component only on the first call; later calls return the same
	/// object.
	/// </summary>
	public static GameObject CreateInstance() {
		// シーンにGameObjectがなければ生成する(SceneSequenceのため)
		if (sGameObject == null) {
			// ゲームオブジェクトの生成
			sGameObject = new GameObject("InputMan");
			// スクリプト(コンポーネント)追加
			sGameObject.AddComponent<InputMan>();
			// static変数に代入
			sInstance = sGameObject.GetComponent<InputMan>();
		}
		return sGameObject;
	}

	public static bool GetMouseButton(int id=0) {
		return Input.GetMouseButton(id);
	}
	/// <summary>
	/// Unlike IsInAABB, tests the box against the screen-space pointer position, and only while the
	/// button is held.
	/// </summary>
	public static bool GetMouseButton(AABB scren_mouse_aabb,int id=0) {
		bool flag = GetMouseButton(id);
		if(flag){
			return scren_mouse_aabb.IsHit(mousePosition);
		}
		return flag;
	}
	/// <summary>
	/// Compares the two button-0 samples taken in Update, so it is true only on the first frame of
	/// a press, whatever id is passed.
	/// </summary>
	public static bool GetMouseButtonDown(int id=0) {
		if(Instance!=null){
			return Instance.mIsTouch && !Instance.mIsTouchPrev;
		}
		return false;
	}
	public static bool GetMouseButtonDown(AABB scren_mouse_aabb,int id=0) {
		bool flag = GetMouseButtonDown(id);
		if(flag){
			return scren_mouse_aabb.IsHit(mousePosition);
		}
		return flag;
	}
	public static int GetMultiTouchBeganId() {
		for(int i = 0; i < Input.touches.Length; ++i ){
			if (Input.touches[i].phase==TouchPhase.Began) {
				return i;
			}
		}
		return -1;
	}
	public static bool GetMouseButtonRelease(int id=0) {
		if(Instance!=null){
			return (!Instance.mIsTouch) && Instance.mIsTouchPrev;
		}
		return false;
	}
	public static bool IsTouch2() {
		if(Input.touchCount>=2){
			return true;
		}
		if(Input.GetKey("2")){
			return true;
		}
		return false;
	}
	public static bool GetMouseButtonRelease(AABB scren_mouse_aabb,int id=0) {
		bool flag = GetMouseButtonRelease(id);
		if(flag){
			return scren_mouse_aabb.IsHit(mousePosition);
		}
		return flag;
	}
	float GetMouseButtonPushTime_() {
		return mPushTime;
	}
	public static float GetMouseButtonPushTime() {
		if(Instance!=null){
			return Instance.GetMouseButtonPushTime_();
		}
		return 0;
	}
	// InputManagerの更新
	void Update() {
		// The pointer is chosen first, then the previous sample is saved before the new one is
		// read; in the other order both samples would always match and no press or release edge
		// would fire. Push time grows by the game-time delta while the button is held and drops to
		// zero on the first frame without it.
		UpdateInputMouseButton();

		mIsTouchPrev = mIsTouch;
		mIsTouch = Input.GetMouseButton(0);
		if(mIsTouch){
			mPushTime += TimeMan.GetDeltaTime(TimeMan.ELevel.GameTime);
		}
		else{
			mPushTime = 0;
		}
	}
	public static bool IsAndroidBackButton() {
		return Input.GetKey("escape");
	}

    public static void SetGroundPlane(Plane ground_plane) {
        if (Instance != null) {
			Instance.mGroundPlane = ground_plane;
		}
	}
    public static Plane GetGroundPlane() {
        if (Instance != null) {
			return Instance.mGroundPlane;
		}
		return new Plane(Vector3.up, new Vector3(0, 0, 0));
	}

	/// <summary>
	/// Does nothing before CreateInstance; otherwise it also points the stabilizer at the given
	/// camera.
	/// </summary>
	public static void Setup(GameObject cam, Plane ground_plane) {
		if (Instance != null) {
			Instance.mCamera = cam;
			Instance.mGroundPlane = ground_plane;
			Instance.mStabilizer.Set(cam.camera);
		}
	}
    public static void SyncCameraStabilizer() {
        if (Instance != null) {
			Instance.mStabilizer.Set(Instance.mCamera.camera);
		}
	}
}
