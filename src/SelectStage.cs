/*
 * Runs the stage-select world map. Start first moves the saved open-area counter forward when the
 * current stage was cleared, then hands Exec to SetExec. Exec builds the UI, the background and
 * the stage and barrier buttons from a JSON list, places the user picture and picks a follow-up
 * animation from the saved progress and the last result button. It then handles the title, ending,
 * login bonus and special slot, and waits until mStartStage is set before switching to game mode.
 * User-animation sequences are queued under the single key cSeqAnimUser, and the taps that queue
 * them check IsExecSequence on that key first. The shared isSlideTouch flag lets SeqSlideTouch
 * drag the camera, and the look-at loops clear it and keep running until another step sets it true
 * again.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class SelectStage : ModeBase {

	//=========================================================================
	//UI
	private static Vector3 sLocalScale = new Vector3(0.25f, 0.25f, 0.25f);
	//プレイヤーキャラクター
	private static int cSeqAnimUser = "SeqAnimUser".GetHashCode();
	//スライド操作
	private bool isSlideTouch = true;
	//カメラ系(スライド移動)
	private AABB mCameraAABB = null;
	private CamRayStabilizer mCone = new CamRayStabilizer();
	/// <summary>
	/// Plane through z = 999 with its normal facing -forward. Every screen-to-ground conversion and
	/// view rectangle in this class is computed against it.
	/// </summary>
	private Plane mGround = new Plane(-Vector3.forward, new Vector3(0.0f, 0.0f, 999.0f));

	//現在の画面上に存在すエリアボタン
	private List<UIBtnStage>	mUIStageList   = new List<UIBtnStage>();
	//現在の画面上に存在するバリアボタン
	private List<UIBtnBarrier>	mUIBarrierList = new List<UIBtnBarrier>();

	//ステージ開始パラメータが決定された
	private Params.Stage		mStartStage = null;

	//ユーザーの画像
	private UIBtnUserPic		mUser = null;

	//世界クリア表示済み
	bool mIsBreakBarrier = true;
	/// <summary>
	/// Copied from PrefsMan in Start and cleared after the slot finishes. Movement sequences poll
	/// it through IsShowLoginBonus so they do not start under the roulette.
	/// </summary>
	bool isShowLoginBonus = false;

	/// <summary>
	/// Barrier the player is standing at or heading to. The break sequences call StartBreak on it
	/// and then wait, frame by frame, until this field becomes null.
	/// </summary>
	private UIBtnBarrier mWaitBarrier = null;

	//エンディングボタンだけど、特別処理のためだけにボタンを作ります
	private UIBtnEnding		mBtnEnding = null;

	//クリアタイミングで表示するクリアしたキャラクター
	private UIBtnFriend mClearFriend = null;

	string[] test = new string[]{
		"hoge",
		"hoge",
		"hoge",
		"hoge",
		"hoge",
		"hoge",
		"hoge",
		"hoge",
		"hoge",
		"hoge",
	};

	//=========================================================================
	private void ButtonCallback( UIBtnStage ui_stage ){
		//処理中は無視
		if( !IsExecSequence( cSeqAnimUser ) && mStartStage == null ){
			// Passes false, so a tap opens the window without the decision sound. Re-queued calls
			// from SeqGotoStage itself use the default and play it.
			AddSequence(cSeqAnimUser, SeqGotoStage( ui_stage, false ));
		}
	}
	private bool IsNextBreakBarrier(){
		// True only when the game is not cleared, a barrier is waiting and the total star count
		// reaches its starNum. For example, starNum 30 with 30 stars gives true, and with 29 stars
		// gives false.
		if( PrefsMan.isClear || mWaitBarrier == null || mWaitBarrier.starNum > Params.GetAllStarNum() ){
			return false;
		}
		return true;
	}
	public static IEnumerator ExecSpecialSlot(){
		// Runs the slot in its special form, waits for it to end, then clears the flag so it is
		// not offered again.
		LoginBonusSlot.Create(true);
		while(LoginBonusSlot.IsExec()){
			yield return null;
		}
		PrefsMan.specialSlotEnable = false;
	}
	
	private IEnumerator SeqGotoStage( UIBtnStage ui_stage , bool is_open_sound = true){
		if( is_open_sound ){
			SoundMan.Play(SndId.SE_decision);
		}
		// Opens the stage's confirmation window and polls it until it closes. Its isPlay result
		// drives both checks below.
		UIWindow8.Create(ui_stage.GetStage());//エリアに応じたメッセージ
		while(UIWindow8.IsExec()){
			yield return null;
		}
		if( UIWindow8.isPlay ){
			//ハートがない場合、、
			if( PrefsMan.heartNum <= 0 ){
				// With no hearts left, the heart window opens. Dialog 72 follows only if the heart
				// count became positive while that window was open.
				UIWindow71.Create();
				while(UIWindow71.IsExec()){
					yield return null;
				}
				if( PrefsMan.heartNum > 0 ){
					UIWindowDialog.CreateWin72();
					while(UIWindowDialog.IsExec()){
						yield return null;
					}
				}
			}
		}
		//以下プレイ可能ならゲームへ進
		if( UIWindow8.isPlay ){
			if( PrefsMan.heartNum > 0 ){
				// Setting this ends Exec's wait loop and triggers the fade into the game.
				mStartStage = ui_stage.GetStage();
			}else{
				//プレイできなければ飛ばされる演出を起動しキャンセル
				AddSequence(cSeqAnimUser, SeqGotoStage( ui_stage ));
			}
		}else{
			//飛ばされなかったらスライドを戻してあげる
			isSlideTouch = true;
		}
	}
	private bool IsShowLoginBonus(){
		// True while the slot runs, while a login bonus is still pending for this visit, or while
		// a special slot is pending.
		return LoginBonusSlot.IsExec() || isShowLoginBonus || PrefsMan.specialSlotEnable;
	}
	private IEnumerator SeqMoveBarrier(){
		//フェードが終わるまで待機
		while(FadeManager.IsExec()){
			yield return null;
		}
		// Starts the camera-follow loop alongside the walk. That loop runs until isSlideTouch is
		// set true at the end of this sequence.
		AddSequence(SeqLookAtUserPic());
		//ログインボーナスルーレットの演出待ち
		while(IsShowLoginBonus()){
			yield return null;
		}
		//いったんエリア情報を削除
		PrefsMan.playerAreaTop = -1;
		//ユーザーの設定して歩き開始
		mUser.StartMove(mWaitBarrier.GetPlayerPosition());
		while(mUser.IsMoving()){
			yield return null;
		}
		isSlideTouch = true;
	}
	private IEnumerator SeqBreakBarrierAndEnding(){
		//スライド操作をロック
		isSlideTouch = false;
		//エンディングを開いた状態に変更
		PrefsMan.isClear = true;
		//エンディングバリアは例外的に状態を変更
		Params.endingBarrier.barrierOpen = true;
		// Picks the end barrier out of the created buttons. If none is flagged, mWaitBarrier keeps
		// its earlier value.
		Params.endingBarrier.isFirstStarFill = true;
		for( int i = 0 ; i < mUIBarrierList.Count ; i++ ){
			if( mUIBarrierList[i].isEndBarrier ){
				mWaitBarrier = mUIBarrierList[i];
				break;
			}
		}
		//フェードが終わるまで待機
		while(FadeManager.IsExec()){
			yield return null;
		}
		// This sequence never sets isSlideTouch back to true, so the follow loop started here
		// keeps running after it ends until some other step does.
		AddSequence(SeqLookAtUserPic());
		//ログインボーナスルーレットの演出待ち
		while(IsShowLoginBonus()){
			yield return null;
		}
		//いったんエリア情報を削除
		if( PrefsMan.playerAreaTop >= 0 ){
			PrefsMan.playerAreaTop = -1;
			//ユーザーの設定して歩き開始
			mUser.StartMove(mWaitBarrier.GetPlayerPosition());
			while(mUser.IsMoving()){
				yield return null;
			}
		}
		{
			// TimeMan.Wait is drained by hand, one MoveNext per frame, so the wait runs inside
			// this sequence instead of as a separate one.
			IEnumerator wait = TimeMan.Wait(0.25f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext()){
				yield return null;
			}
		}
		//SE再生
		SoundMan.Play(SndId.SE_item_fly);
		//決められたバリア
		mClearFriend.transform.parent = this.transform;
		mWaitBarrier.StartBreak();
		while( mWaitBarrier != null ){
			yield return null;
		}
		//少し待つ
		{
			IEnumerator wait = TimeMan.Wait(1.0f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext()){
				yield return null;
			}
		}
		//広告表示停止
		AdManager.Instance.HideBannerAd();
		//エンディング画面
		UIEnding.Create();
		// The banner is hidden for the whole ending screen and shown again right after it closes.
		while(UIEnding.IsExec() ){
			yield return null;
		}
		//広告表示開始
		AdManager.Instance.ShowBannerSequential();
		//エンディングボタンを活性化
		mBtnEnding.SetActiveButton();
		//ボタンが一つでいいから幾らか時間つぶしになる
		yield return null;
		//ユーザーの切りとり画像が片方だけ描画されてしまうので対応
		mUser.ForeFront();
		// Both pictures are brought to the front after the ending button is activated, one frame
		// apart.
		mClearFriend.ForeFront();
		//フェードインを開始
		FadeManager.SetFadeIn(Const.cFADE_DEFAULT_SEC);
		while(FadeManager.IsExec()){
			yield return null;
		}
	}

	//バリアをこわす
	private IEnumerator SeqBreakBarrier(){
		//フェードが終わるまで待機
		while(FadeManager.IsExec()){
			yield return null;
		}
		//ログインボーナスルーレットの演出待ち
		while(IsShowLoginBonus()){
			yield return null;
		}
		// Runs only after the fade and the login roulette are over. The wait below ends when
		// mWaitBarrier becomes null.
		mWaitBarrier.StartBreak();
		while( mWaitBarrier != null ){
			yield return null;
		}
		//移動する開始ステージを取得
		int open_area_id = PrefsMan.openAreaTop;
		//startでは牛でも最後に移動していると暫定的に押せないので解除
		PrefsMan.playerAreaTop = PrefsMan.openAreaTop;
		//移動する先
		UIBtnStage stage = mUIStageList.Find(x => x.GetStage().areaListId == open_area_id );
		//すぐにまた解除
		stage.SetButtonActive();
		//ユーザーの設定して歩き開始
		mUser.StartMove(stage.GetPlayerPosition());
		while(mUser.IsMoving()){
			yield return null;
		}
		//遷移しない場合はスライドできるようにしておく
		if( UIResult.sButtonGoto != UIResult.ButtonGoto.Close ){
			AddSequence(cSeqAnimUser, SeqGotoStage( stage ));
		}else{
			isSlideTouch = true;
		}
		// Button states changed above, so every stage button's callback link is refreshed.
		SyncButtonCallback();
	}
	//移動する
	private IEnumerator SeqMove(UIBtnStage next_stage){
		//フェードが終わるまで待機
		while(FadeManager.IsExec()){
			yield return null;
		}
		// Same pattern as SeqMoveBarrier: the follow loop ends when isSlideTouch is set true after
		// the walk.
		AddSequence(SeqLookAtUserPic());
		//ログインボーナスルーレットの演出待ち
		while(IsShowLoginBonus()){
			yield return null;
		}
		//牛でも最後に移動していると暫定的に押せないので解除
		PrefsMan.playerAreaTop = PrefsMan.openAreaTop;
		//ユーザーの設定して歩き開始
		mUser.StartMove(next_stage.GetPlayerPosition());
		while(mUser.IsMoving()){
			yield return null;
		}
		isSlideTouch = true;
		if( UIResult.sButtonGoto != UIResult.ButtonGoto.Close ){
			AddSequence(cSeqAnimUser, SeqGotoStage( next_stage ));
		}
	}
	//移動する
	private IEnumerator SeqNextStage(UIBtnStage next_stage){
		//フェードが終わるまで待機
		while(FadeManager.IsExec()){
			yield return null;
		}
		//スライド操作を封印
		isSlideTouch = false;
		//移動先のステージを見渡す
		SetLookAtStage(next_stage, 0.2f);
		//ログインボーナスルーレットの演出待ち
		while(IsShowLoginBonus()){
			yield return null;
		}
		SetLimitCamera(mCone, Const.mainCamera, SelectStageBG.Instance.aabb, mGround);
		yield return null;
		//スライド操作を解除
		isSlideTouch = true;
		AddSequence(cSeqAnimUser, SeqGotoStage( next_stage ));
	}

	private void ButtonBarrier( UIBtnBarrier ui_barrier ){
		//処理中は無視
		if( mWaitBarrier == ui_barrier && !IsExecSequence( cSeqAnimUser ) ){
			AddSequence(cSeqAnimUser, SeqBreakBarrier());
		}
	}
	/// <summary>
	/// Replays the ending from the ending button with slide locked, then fades back in and unlocks
	/// slide.
	/// </summary>
	private IEnumerator SeqShowEnding(){
		//スライド操作を封印
		isSlideTouch = false;
		//広告表示停止
		AdManager.Instance.HideBannerAd();
		//エンディング画面
		UIEnding.Create();
		while(UIEnding.IsExec() ){
			yield return null;
		}
		//広告表示開始
		AdManager.Instance.ShowBannerSequential();
		//フェードを解除
		FadeManager.SetFadeIn(Const.cFADE_DEFAULT_SEC);
		while(FadeManager.IsExec()){
			yield return null;
		}
		//スライド操作を解除
		isSlideTouch = true;
	}
	private void ButtonEnding(){
		// Unlike the stage and barrier taps, this does not check IsExecSequence before queuing.
		AddSequence(cSeqAnimUser, SeqShowEnding());
	}

	/// <summary>
	/// Projects the camera view onto the ground as a box, asks the field for the nearest allowed
	/// box, and shifts the camera's x and y by the difference between the two centres while keeping
	/// z. For example, a view centred at y 50 clamped to y 40 moves the camera down by 10.
	/// </summary>
	static void SetLimitCamera(CamRayStabilizer cone, Camera camera, AABB field, Plane ground ){
		//四隅点
		AABB cone_aabb = cone.GetCameraLookAABB(camera, ground);
		AABB limit_aabb = field.GetLimitAABB(cone_aabb);
		Vector3 sabun = limit_aabb.center - cone_aabb.center;
		Vector3 cam_pos = camera.transform.position;
		float cam_pos_z = cam_pos.z;
		cam_pos += sabun;
		cam_pos.z = cam_pos_z;
		camera.transform.position = cam_pos;
	}
	private IEnumerator SeqLookAtStage( UIBtnStage stage ){
		isSlideTouch = false;
		// Recentres and clamps every frame until another sequence sets isSlideTouch to true, which
		// is how the walk sequences stop it.
		while(!isSlideTouch){
			SetLookAtStage(stage, 0.2f);
			SetLimitCamera(mCone, Const.mainCamera, SelectStageBG.Instance.aabb, mGround);
			yield return null;
		}
		isSlideTouch = true;
	}
	private IEnumerator SeqLookAtUserPic(){
		isSlideTouch = false;
		while(!isSlideTouch){
			SetLookAtUserPic(0.2f);
			SetLimitCamera(mCone, Const.mainCamera, SelectStageBG.Instance.aabb, mGround);
			yield return null;
		}
		isSlideTouch = true;
	}
	
	/// <summary>
	/// Runs for the rest of the mode. It has an idle phase that applies decaying inertia and a drag
	/// phase that follows the finger, and on release it builds an inertia velocity from the last
	/// four screen positions.
	/// </summary>
	private IEnumerator SeqSlideTouch(Camera camera, AABB field, float dump_rate = 0.9f, float max_speed = 7000){
		//ReSetup
		CamRayStabilizer cone = mCone;
		{
			Vector3 cam_pos = camera.transform.position;
			// Camera depth is forced to 100 here and in the look-at helpers, so the view box keeps
			// a fixed size.
			cam_pos.z = 100.0f;
			camera.transform.position = cam_pos;
			
		}
		AABB cam_aabb = new AABB();
		//Do
		cone.Set(camera);
		Plane ground = mGround;
		// Keeps the four newest screen positions, which are used to measure the release speed.
		HistoryQueue<Vector3> touch_history = new HistoryQueue<Vector3>(4, Vector3.zero);
		Vector3 now_touch_pos = Vector3.zero;
		Vector3 move_lerp = Vector3.zero;
		for(;;){
			//スライド中メインに切り替わったらリセット
			while(!InputMan.GetMouseButton(0) || (!UIWorld.IsScrollEnable() && !isSlideTouch) ){
				// Damping is applied per frame and not per second. At 0.9, the speed falls to
				// about 35 percent after 10 frames.
				move_lerp *= dump_rate;
				Vector3 cam_pos = camera.transform.position;
				//やすり仕様だったらスライドしないように
				float cam_pos_z = cam_pos.z;
				cam_pos.y += move_lerp.y * TimeMan.deltaGameTime;
				cam_pos.z = cam_pos_z;
				camera.transform.position = cam_pos;
				
				SetLimitCamera(cone, camera, field, ground);
				yield return null;
			}
			// Cleared on each new press, so the release speed only uses samples from this drag.
			touch_history.Clear();
			Vector3 touch_pos = cone.GetLocalPosition(camera, Input.mousePosition, ground);
			while(InputMan.GetMouseButton(0) && UIWorld.IsScrollEnable() && isSlideTouch ){
				//スライド中のカメラ位置
				now_touch_pos = cone.GetLocalPosition(camera, Input.mousePosition, ground);
				touch_history.Push(Input.mousePosition);
				// Offset from the ground point under the finger at press time to the current one.
				// Only its y part moves the camera, so the map scrolls vertically only.
				Vector3 sabun = touch_pos - now_touch_pos;
				Vector3 cam_pos = camera.transform.position;
				float cam_pos_z = 100.0f;
				//やすり仕様だったらスライドしないように
				cam_pos.y += sabun.y;
				camera.transform.position = cam_pos;
				SetLimitCamera(cone, camera, field, ground);
				yield return null;
			}
			//ここで最後の移動方向を作り出す
			Vector3 lerp_dir = Vector3.zero;
			// Compares the newest sample with older ones until one differs by more than cEPS.
			// Speed is distance divided by the frame time, capped at max_speed. For example, 35
			// units in 0.016 s gives about 2188, which is under 7000 and kept. With fewer than two
			// samples, move_lerp keeps its previous value.
			if( touch_history.Count >= 2 ){
				Vector3 now_pos = cone.GetLocalPosition(camera, touch_history.GetTop(0), ground);
				Vector3 prev_pos = cone.GetLocalPosition(camera, touch_history.GetTop(1), ground);
				lerp_dir = prev_pos - now_pos;
				for( int i = 2 ; i < touch_history.Count ; i++ ){
					if( lerp_dir.magnitude < MathUtil.cEPS ){
						prev_pos = cone.GetLocalPosition(camera, touch_history.GetTop(i), ground);
						lerp_dir = prev_pos - now_pos;
					}else{
						break;
					}
				}
				//速度補正
				float speed = lerp_dir.magnitude;
				if( TimeMan.deltaGameTime > MathUtil.cEPS ){
					speed = Mathf.Min(speed / TimeMan.deltaGameTime, max_speed);
					move_lerp = lerp_dir.normalized * speed;
				}else{
					move_lerp = Vector3.zero;
					speed = 0.0f;
				}
			}
			//スライド解除天
			if( !UIWorld.IsScrollEnable() ){
				move_lerp = Vector3.zero;
			}
			//次フレームへ
			yield return null;
		}
	}

	//スクリーンの上のUIで見た場合、座標を見る予定のオブジェクトがいまどこにあるか
	private void SetLookAtUserPic(float screen_height_rate = 0.2f){
		// Dead zone: the camera moves only when the user is outside a band of height size.y times
		// rate around the camera's y, and then only enough to put the user on the band edge. For
		// example, size.y 1000 and rate 0.2 give a half-width of 100, so with the camera at y 0
		// and the user at y 250 the camera moves to y 150.
		Camera camera = Const.mainCamera;
		Vector3 position = mUser.GetPosition();
		Vector3 size = mCameraAABB.size;
		float cam_pos_y_hwidth = size.y * screen_height_rate * 0.5f;
		Vector3 cam_pos = camera.transform.position;
		cam_pos.x = 0.0f;
		cam_pos.z = 100.0f;
		if( (cam_pos.y - cam_pos_y_hwidth) > position.y ){
			cam_pos.y = position.y + cam_pos_y_hwidth;
		}
		if( (cam_pos.y + cam_pos_y_hwidth) < position.y ){
			cam_pos.y = position.y - cam_pos_y_hwidth;
		}
		camera.transform.position = cam_pos;
	}
	private void SetLookAtStage(UIBtnStage stage, float screen_height_rate = 0.2f){
		// Same dead-zone rule as SetLookAtUserPic, applied to the stage button's own position.
		Camera camera = Const.mainCamera;
		Vector3 position = stage.transform.position;
		Vector3 size = mCameraAABB.size;
		float cam_pos_y_hwidth = size.y * screen_height_rate * 0.5f;
		Vector3 cam_pos = camera.transform.position;
		cam_pos.x = 0.0f;
		cam_pos.z = 100.0f;
		if( (cam_pos.y - cam_pos_y_hwidth) > position.y ){
			cam_pos.y = position.y + cam_pos_y_hwidth;
		}
		if( (cam_pos.y + cam_pos_y_hwidth) < position.y ){
			cam_pos.y = position.y - cam_pos_y_hwidth;
		}
		camera.transform.position = cam_pos;
	}

	/**
	 * セーブデータより再構築
	 * 現在プレイヤーのステージ計算
	 * 
	 * ゲームから戻ってきた直後に、すでにできたか、位置のみ移動するのかを検索し位置を適正位置に設定する。
	 */
	private IEnumerator ExecSetupPlayerPos(){
		//プレイヤーのステージIDを取得
		int player_id = PrefsMan.playerAreaTop;
		// Places the user on the saved area's button, or at the open area's barrier or the end
		// barrier when the saved area is -1. It then points the camera there and queues a walk if
		// the open area has moved past the player.
		int open_area_id = PrefsMan.openAreaTop;
		Vector3 player_pos = Vector3.zero;
		Vector3 raw_player_pos = Vector3.zero;
		//開いた個所をうわわまっていたら、一番トップにおく
		if( player_id > open_area_id ){
			// A saved area beyond the open top is clamped down to it. For example, area 5 with
			// open top 3 places the player on 3.
			player_id = open_area_id;
		}
		//どこか開けた部分の上にいる場合
		if( player_id >= 0 ){
			UIBtnStage stage = mUIStageList.Find(x => x.GetStage().areaListId == player_id );
			//座標取得
			player_pos		= stage.GetPlayerPosition();
			raw_player_pos	= stage.GetPlayerPositionRaw();
			//ユーザーの設置
			GameObject obj = UIBtnUserPic.Create(player_pos, sLocalScale );
			obj.transform.parent = this.transform;
			mUser = obj.GetComponent<UIBtnUserPic>();
		}
		//エリアを開けてない場合このエリアのバリアを見る。
		else{
			UIBtnBarrier	barrier = null;
			//もし、エンディングエリアだったら、そこに労う
			if( Params.endingBarrier.barrierOpen || PrefsMan.isClearEndStage ){
				barrier = mUIBarrierList.Find(x => x.GetBarrier().isEndBarrier );
			}else{
				barrier = mUIBarrierList.Find(x => x.GetBarrier().areaListId == open_area_id );
			}
			//座標取得
			player_pos		= barrier.GetPlayerPosition();
			raw_player_pos	= barrier.GetPlayerPositionRaw();
			//ユーザーの設置
			GameObject obj = UIBtnUserPic.Create(player_pos, sLocalScale );
			obj.transform.parent = this.transform;
			mUser = obj.GetComponent<UIBtnUserPic>();
			mWaitBarrier = barrier;
		}
		//カメラはこちらで。。
		Camera camera = Const.mainCamera;
		// The camera uses the raw position with x forced to 0 and depth 100, matching the look-at
		// helpers.
		Vector3 cam_pos = raw_player_pos;
		cam_pos.x = 0.0f;
		cam_pos.z = 100.0f;
		camera.transform.position = cam_pos;
		
		//クリア済みから戻ってきているパターン
		if( player_id >= 0 ){//プレイヤーは開いた部分のどこかにいる
			//最後に開けた部分だったら・・エフェクト
			if( player_id != open_area_id ){
				yield return null;
				yield return null;
				//次に開けるステージ
				UIBtnStage next_stage = mUIStageList.Find(x => x.GetStage().areaListId == open_area_id );
				UIBtnBarrier barrier = mUIBarrierList.Find(x => x.GetBarrier().areaListId == open_area_id );
				//バリアの方があるときプレイアップデート
				if( barrier != null ){
					mWaitBarrier = barrier;
					if( next_stage != null ){
						next_stage.SetButtonNone();
					}
					AddSequence(cSeqAnimUser, SeqMoveBarrier());
				}else if( next_stage != null ){
					//ステージへのエフェクトは２パターンある、バリアの種類によって
					AddSequence(cSeqAnimUser, SeqMove(next_stage));
				}
			}else{
				//エンディングエリア
				if( PrefsMan.isClearEndStage ){
					UIBtnBarrier barrier = mUIBarrierList.Find(x => x.GetBarrier().isEndBarrier );
					mWaitBarrier = barrier;
					AddSequence(cSeqAnimUser, SeqMoveBarrier());
				}
			}
		}
	}
	
	private IEnumerator ExecSetupStageAndBarrier(){
		//JSONファイルを読み込んで、配置
		TextAsset text = ResourceManager.Load("worldbg/stage_list.json") as TextAsset;
		JSONArray array = JSON.Parse(text.text).AsArray;
		// Walks the list from last entry to first, so buttons are created and added to the lists
		// in reverse file order.
		for( int i = array.Count-1 ; i >= 0 ; i-- ){
			//バリアでない=ステージ
			if( !array[i]["isBarrier"].AsBool ){
				GameObject obj = UIBtnStage.Create(array[i], sLocalScale, ButtonCallback);
				obj.transform.parent = this.transform;
				mUIStageList.Add( obj.GetComponent<UIBtnStage>() );
			}
			//バリア
			else{
				string id = (string)array[i]["name"];
				//エンディング用バリアだったら
				if( Params.barrier[id].isEndBarrier ){
					GameObject ending = UIBtnEnding.Create(array[i], sLocalScale, ButtonEnding);
					ending.transform.parent = this.transform;
					mBtnEnding = ending.GetComponent<UIBtnEnding>();
				}
				//通常バリアの処理
				GameObject obj = UIBtnBarrier.Create(array[i], sLocalScale, ButtonBarrier);
				obj.transform.parent = this.transform;
				mUIBarrierList.Add( obj.GetComponent<UIBtnBarrier>() );
				//エンディング用バリアならクリア後に表示する
				if( Params.barrier[id].isEndBarrier ){
					// The clear-friend picture is parented under the barrier button. It is moved
					// off it later, in SeqBreakBarrierAndEnding.
					GameObject clear_friend = UIBtnFriend.Create(array[i], sLocalScale, true);
					clear_friend.transform.parent = obj.transform;
					mClearFriend = clear_friend.GetComponent<UIBtnFriend>();
				}
			}
		}
		yield return null;
	}

	private void SyncButtonCallback(){
		// Collects every stage button in this object's child hierarchy, which includes the ones
		// parented here at setup.
		UIBtnStage[] stage_array = GetComponentsInChildren<UIBtnStage>();
		foreach( UIBtnStage stage in stage_array ){
			stage.SyncActiveAddButton();
		}
	}
	
	private IEnumerator Exec(){
		//UIの作成・・おそらく必要
		UIWorld.Create();
		yield return null;
		UIPartsLife.SetVisible(true, Const.cGUILayer);
		//カメラ位置を強制的に画面中央へ移動させます。
		Vector3 pos = Const.mainCameraObject.transform.position;
		pos.y = 0.0f;
		Const.mainCameraObject.transform.position = pos;
		//カメラの設定をステージの地面から横幅を180度見えるように横幅基準で設定
		Const.SetFitScreen(Const.mainCameraObject, true, DataMan.GetF(EId.InGameFieldWidth), 1000000.0f, 0.1f, 0.0f, -1.0f, 60.0f );
		yield return null;
		//セーブデータをロードする
		GameResource.LoadUserData();
		yield return null;
		//ステージセレクトの背景を作成する
		SelectStageBG.Create();
		//ロードを開始してないと、カメラとの関係が崩れるので、表示されるまでは待機
		yield return null;
		//ロードはされているのに描画されてないだと・・、
		SelectStageBG.Instance.gameObject.transform.parent = this.transform;
		// The background has to be drawn before the camera box is measured. Otherwise the camera
		// and map relationship is wrong.
		while(SelectStageBG.IsVisible() == false){
			yield return null;
		}
		//カメラスタビライザーの設定 -> スライド操作のため
		mCone = new CamRayStabilizer();
		mCone.Set(Const.mainCamera );
		//Z = 0.0を平面として見たカメラ範囲を取得
		mCameraAABB = mCone.GetCameraLookAABB(Const.mainCamera, mGround);
		//LocalScale保存
		sLocalScale = SelectStageBG.Instance.gameObject.transform.localScale;
		{
			// Setup helpers run inline by draining their enumerators, so the player is placed only
			// after all buttons exist.
			IEnumerator exec = ExecSetupStageAndBarrier();
			while(exec.MoveNext()){
				yield return null;
			}
		}
		//プレイヤーの位置情報を保存
		{
			IEnumerator exec = ExecSetupPlayerPos();
			while(exec.MoveNext()){
				yield return null;
			}
		}
		//ゲームを始めてすぐだったら、すぐに移動
		if( PrefsMan.isGameStart ){
			//次ステージへ移動
			UIBtnStage next_stage = mUIStageList.Find(x => x.GetStage().areaListId == 0 );
			if( next_stage != null ){
				AddSequence(cSeqAnimUser, SeqNextStage(next_stage));
			}
			//開始した状態を解除
			PrefsMan.isGameStart = false;
		}
		//演出前に結果を見て分岐
		else if( Params.IsNowClear() ){
			SetLookAtUserPic(0.2f);
			SetLimitCamera(mCone, Const.mainCamera, SelectStageBG.Instance.aabb, mGround);
		}else if( IsNextBreakBarrier() ){
			//バリアを開けれる時は、開けるまでエフェクトを行う・・・つもり・・・
			//自分で処理なので何もしません・・
		}else if( !IsExecSequence(cSeqAnimUser) ){
			int player_id = PrefsMan.playerAreaTop;
			// Skips the move when the player stands at a barrier (-1), the target is at or past
			// the open top, and the game is not cleared. For example, area -1, open top 4 and
			// target 4 with no clear does nothing.
			bool is_move_last = PrefsMan.openAreaTop <= UIResult.nextStartStageId;
			bool is_clear = PrefsMan.isClear;
			switch(UIResult.sButtonGoto){
			//次へ進む
			case UIResult.ButtonGoto.NextStage:
				//ぬるゲームを防止するための処理
				if( player_id >= 0 || !is_move_last || is_clear ){
					//次ステージへ移動
					UIBtnStage next_stage = mUIStageList.Find(x => x.GetStage().areaListId == UIResult.nextStartStageId );
					if( next_stage != null ){
						AddSequence(cSeqAnimUser, SeqNextStage(next_stage));
					}
				}
				break;
			//もとに戻る
			case UIResult.ButtonGoto.Close:
				//ぬるゲームを防止するための処理
				if( player_id >= 0 || !is_move_last || is_clear ){
					UIBtnStage next_stage = mUIStageList.Find(x => x.GetStage().areaListId == UIResult.nextStartStageId );
					if( next_stage != null ){
						SetLookAtStage(next_stage, 0.2f );
					}
					SetLimitCamera(mCone, Const.mainCamera, SelectStageBG.Instance.aabb, mGround);
				}
				break;
			}
		}
		//描画されるまで待機
		yield return null;
		//てまえにもってくる。
		UIWorld.ForeFront();
		//スライド操作の更新命令
		AddSequence(SeqSlideTouch(Const.mainCamera, SelectStageBG.Instance.aabb, 0.9f, 7000f));
		
		//最初の起動なら
		bool is_exec_title = false;
		yield return null;
		// When the title is showing, the map waits for the title to end, fades out, removes it,
		// then fades back in.
		if( UITitle.IsExec() ){
			is_exec_title = true;
			//スキップを表示
			UITitle.SetVisibleSkip(true);
			while(!UITitle.IsEnd()){
				yield return null;
			}
			//フェードアウトを開始
			FadeManager.SetFadeOut(Const.cFADE_DEFAULT_SEC, true);
			while(FadeManager.IsExec()){
				yield return null;
			}
			UITitle.DestroyAll();
			//エンディングOPEN処理・・・タイトルをスキップできたらクリア状態をみて処理を行う。
			if( PrefsMan.isClear ){
				//エンディングボタンを活性化
				mBtnEnding.SetActiveButton();
				//ボタンが一つでいいから幾らか時間つぶしになる
				yield return null;
				//ユーザーの切りとり画像が片方だけ描画されてしまうので対応
				mUser.ForeFront();
				mClearFriend.ForeFront();
			}
			//フェードインを開始
			FadeManager.SetFadeIn(Const.cFADE_DEFAULT_SEC);
			while(FadeManager.IsExec()){
				yield return null;
			}
			AdManager.Instance.ShowBannerSequential();
		}else{
			//エンディングOPEN処理
			if( PrefsMan.isClear ){
				//エンディングボタンを活性化
				mBtnEnding.SetActiveButton();
				//ボタンが一つでいいから幾らか時間つぶしになる
				yield return null;
				//ユーザーの切りとり画像が片方だけ描画されてしまうので対応
				mUser.ForeFront();
				mClearFriend.ForeFront();
			}
			//フェードインを開始
			FadeManager.SetFadeIn(Const.cFADE_DEFAULT_SEC);
			while(FadeManager.IsExec()){
				yield return null;
			}
			AdManager.Instance.ShowBannerSequential();
		}

		//クリア演出が終わるのを待つ
		if( Params.IsNowClear() ){
			// Queued after the fade-in, so the barrier break and the ending play on a visible map.
			AddSequence(cSeqAnimUser, SeqBreakBarrierAndEnding());
		}
		//BGMをワールドマップの音に設定
		SoundMan.PlayBGM( SndId.BGM_worldmap, true, false, 1.0f );

		//もしタイトルムービーを表示しないのであれば
		if( !is_exec_title && !IsExecSequence(cSeqAnimUser) && UIResult.sButtonGoto == UIResult.ButtonGoto.Close && PrefsMan.isShowSequentialAd ){
			AdManager.Instance.ShowPopupSequential();
			//広告表示日時を取得
			PrefsMan.sequentialAdShowDateTime = System.DateTime.Now;
			yield return null;
		}

		//ログインボーナスを表示するとなっている場合
		if( isShowLoginBonus ){
			//スライド操作を封印
			isSlideTouch = false;
			//画面の全てのドットマトリクスを停止
			LWFObjectWrap.PushButtonSleepAllLWF();
			IEnumerator wait = TimeMan.Wait(0.25f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext()){
				yield return null;
			}
			//見てからスライドするようにセットする
			bool prev_slide_touch = isSlideTouch;
			LoginBonusSlot.Create(false);
			while(LoginBonusSlot.IsExec()){
				yield return null;
			}
			isSlideTouch = prev_slide_touch;
			//最終ログインボーナス取得日時を更新
			PrefsMan.loginBonusDateTime = System.DateTime.Now;
			isShowLoginBonus = false;
			//画面の全てのドットマトリクスを再開
			LWFObjectWrap.PopButtonSleepAllLWF();
		}
		//スペシャルルーレットを開始する状態だったら開始する
		if( PrefsMan.specialSlotEnable ){
			//画面の全てのドットマトリクスを停止
			LWFObjectWrap.PushButtonSleepAllLWF();
			//スライド操作を封印
			isSlideTouch = false;
			IEnumerator wait = TimeMan.Wait(0.25f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext()){
				yield return null;
			}
			//見てからスライドするようにセットする
			bool prev_slide_touch = isSlideTouch;
			IEnumerator exec = ExecSpecialSlot();
			while(exec.MoveNext()){
				yield return null;
			}
			LWFObjectWrap.PopButtonSleepAllLWF();
			//フラグを解除
			isShowLoginBonus = false;
		}

		//解放がおわってないのであれば、ここでまつ
		while(IsExecSequence(cSeqAnimUser)){
			yield return null;
		}
		isSlideTouch = true;
		//バリアに星がはまってない場合、星を表示し
		if( mWaitBarrier != null && mWaitBarrier.starNum <= Params.GetAllStarNum() && !mWaitBarrier.isFirstStarFill ){
			SoundMan.Play(SndId.SE_decision);
			//バリアに必要な星がない場合
			IEnumerator exec_win = UIWindowDialog.ExecWin92(mWaitBarrier.starNum);
			while(exec_win.MoveNext()){
				yield return null;
			}
			mWaitBarrier.isFirstStarFill = true;		//いったんフィルフラグを戻す
			if( mWaitBarrier.isEndBarrier ){
				AddSequence(cSeqAnimUser, SeqBreakBarrierAndEnding());
			}else{
				AddSequence(cSeqAnimUser, SeqBreakBarrier());
			}
		}
		//ボタンからコールバックのリンク情報を更新
		SyncButtonCallback();
		//該当ボタンでこわれるのを待つ行動 もしくは アニメーションで開始を待つ
		while( mStartStage == null ){
			yield return null;
		}
		SoundMan.StopBGM();
		FadeManager.SetFadeOut(Const.cFADE_DEFAULT_SEC, false);
		while(FadeManager.IsExec()){
			yield return null;
		}
		UIWorld.DestroyAll();
		UIPartsLife.SetVisible(false, Const.cGUIUpperLayer);
		//ゲーム画面へ遷移する
		PrefsMan.nowStageId = mStartStage.roundId - 1;
		//サーバーのゲームスタートチェック
		ServerManager.Instance.GamesStart();
		Main.ChangeMode(Mode.Game);
		yield return null;
	}
	private IEnumerator ExecWin(){
		IEnumerator exec = UIWindowDialog.ExecWinLocal("hoge", Const.cGUIUpperLayer);
		while(exec.MoveNext()){
			yield return null;
		}
	}

	private void Start(){
		//このモードを開始時点でのログインボーナス状態を検索・・フェードが終わったらルーレットがあるかどうか・・
		isShowLoginBonus = PrefsMan.isShowLoginBonus;
		//タイトルの場合は、BGMはタイトルで再生済みなのでスキップ
		if( !UITitle.IsExec() ){
			SoundMan.StopBGM();
		}
		//到着したので、アイテムとロッカー経験値を保存する
		PrefsMan.ClearGetItemAndAddExp();
		//現在ステージがクリアされている場合、次のステージの検索を行いカウンタを進める。
		if( Params.stage[PrefsMan.nowStageId].stageStar > 0 ){
			int n = Params.stage[PrefsMan.nowStageId].areaListId;
			if( ((n + 1) > PrefsMan.openAreaTop) ){
				PrefsMan.openAreaTop = (n + 1);
			}
			if( PrefsMan.openAreaTop > (Params.areaList.Count-1) ){
				PrefsMan.openAreaTop = (Params.areaList.Count-1);
			}
			PrefsMan.SyncStageData();
		}
		// Exec starts only after the progress update above, so ExecSetupPlayerPos sees the new
		// open top.
		SetExec(Exec());
	}
}
