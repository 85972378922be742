/*
 * Runs a turn-based grid battle: a Field keeps flat arrays indexed x + y * width for terrain,
 * player actors and enemy actors, plus a queue of enemy waves, fire mountains and item drops. One
 * turn is two calls: MovePlayer stages every player and rail-riding enemy into nextPlayer and
 * nextEnemy, then the coroutine Sync commits those arrays, resolves battles, holes and spikes,
 * brings in enemy waves, fires the mountains and records a JSON snapshot. SyncAnimationRate and
 * ResetMovePlayer work on the staged arrays, so they belong between those two calls. Actor, Field
 * and FireMountain keep their numbers in a MemShuffle store through GetI and SetI, created with
 * the static Field.isSimulation flag. FieldTurn copies a Field, plays one move with a synchronous
 * Sync and scores the result for a TurnSolver search.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;

public class GameEngine
{
	public GameEngine(){ 

	}
	
	public static void Load()
	{
	}
	
	public static void Save()
	{
	}
	
	/// <summary>
	/// One unit on the grid, either a player character (charaId set) or an enemy (enemyId set).
	/// Numeric state lives in slots of the inherited memory store, indexed by EMem, while the ids
	/// and the scene object are plain fields.
	/// </summary>
	public class Actor : HasMemShuffleSerializeObj
	{
		/// <summary>
		/// Slot indices into the memory store; the constructors size the store from the number of
		/// names here, and IsValid checks against the same count, so every slot property has to use
		/// a member of this enum.
		/// </summary>
		enum EMem
		{
			UID,
			HP,
			PrevHP,
			MaxHP,
			RecoverHP,
			IsAction,
			PosX,
			PosY,
			PrevPosX,
			PrevPosY,
			NextPosX,
			NextPosY,
			PlayerMoveX,
			PlayerMoveY,
			MoveDir,
			PrevMoveDir,
			IsExecRolling,
		}
		
		/// <summary>
		/// Scene object for this unit; null in simulation, after a death animation has taken it
		/// over, or before CreateViewObject runs. The copy constructor shares this reference
		/// instead of creating a new object.
		/// </summary>
		public Character viewObject;
		
		/// <summary>
		/// Bit flags from the character table (tested against Params.SpecialEffect in the Field);
		/// enemies always report 0, so no enemy gets any special effect.
		/// </summary>
		public int special{
			get{
				if(string.IsNullOrEmpty(enemyId))
				{
					return Params.character[charaId].special;
				}
				return 0;
			}
		}
		
		/// <summary>
		/// The Params lookups below treat null and empty alike through IsNullOrEmpty, so an actor
		/// restored from a snapshot, where a null id comes back as an empty string, still resolves
		/// to the same table.
		/// </summary>
		public string enemyId;
		public string charaId;
		
		/// <summary>
		/// Each description property picks the character table when enemyId is empty and the enemy
		/// table otherwise; enemies get the fixed icon name "enemy" and an empty explanation.
		/// </summary>
		public string modelName{ get{
				if(string.IsNullOrEmpty(enemyId))
				{
					return Params.character[charaId].modelName;
				}
				return Params.enemy[enemyId].modelName;
			}
		}
		public string iconName{ get{
				if(string.IsNullOrEmpty(enemyId))
				{
					return Params.character[charaId].iconName;
				}
				return "enemy";
			}
		}
		public string name{ get{
				if(string.IsNullOrEmpty(enemyId))
				{
					return Params.character[charaId].name;
				}
				return Params.enemy[enemyId].name;
			}
		}
		public string explanation{ get{
				if(string.IsNullOrEmpty(enemyId))
				{
					return Params.character[charaId].explanation;
				}
				return string.Empty;
			}
		}
		
		public int uid{
			get{ return GetI((int)EMem.UID); }
			set{ SetI((int)EMem.UID, value); }
		}
		public int maxHp{
			get{ return GetI((int)EMem.MaxHP); }
			set{ SetI((int)EMem.MaxHP, value); }
		}
		public int recoverHp{
			get{ return GetI((int)EMem.RecoverHP); }
			set{ SetI((int)EMem.RecoverHP, value); }
		}
		public bool isAction
		{
			get{ return GetB((int)EMem.IsAction); }
			set{ SetB((int)EMem.IsAction, value); }
		}
		/// <summary>
		/// Every write first copies the old posX into prevPosX, so one assignment shifts the
		/// history by one step: posX 3 set to 4 leaves prevPosX 3. Code that needs prevPosX equal
		/// to posX has to set it after posX.
		/// </summary>
		public int posX{
			get{ return GetI((int)EMem.PosX); }
			set{
				prevPosX = posX;
				SetI((int)EMem.PosX, value); }
		}
		public int posY{
			get{ return GetI((int)EMem.PosY); }
			set{
				prevPosY = posY;
				SetI((int)EMem.PosY, value); }
		}
		public int prevPosX{
			get{ return GetI((int)EMem.PrevPosX); }
			set{ SetI((int)EMem.PrevPosX, value); }
		}
		public int prevPosY{
			get{ return GetI((int)EMem.PrevPosY); }
			set{ SetI((int)EMem.PrevPosY, value); }
		}
		public int nextPosX{
			get{ return GetI((int)EMem.NextPosX); }
			set{ SetI((int)EMem.NextPosX, value); }
		}
		public int nextPosY{
			get{ return GetI((int)EMem.NextPosY); }
			set{ SetI((int)EMem.NextPosY, value); }
		}
		public int playerMoveX{
			get{ return GetI((int)EMem.PlayerMoveX); }
			set{ SetI((int)EMem.PlayerMoveX, value); }
		}
		public int playerMoveY{
			get{ return GetI((int)EMem.PlayerMoveY); }
			set{ SetI((int)EMem.PlayerMoveY, value); }
		}
		public int moveDir{
			get{ return GetI((int)EMem.MoveDir); }
			set{ SetI((int)EMem.MoveDir, value); }
		}
		public int prevMoveDir{
			get{ return GetI((int)EMem.PrevMoveDir); }
			set{ SetI((int)EMem.PrevMoveDir, value); }
		}
		/// <summary>
		/// The setter caps hp at maxHp but puts no lower bound on it, so spike damage and battle
		/// subtraction can leave it negative. With maxHp 5, assigning 7 stores 5; this is why
		/// constructors and AddPlayerHp set maxHp before hp.
		/// </summary>
		public int hp{
			get{ return GetI((int)EMem.HP); }
			set{
				if(maxHp < value)
				{
					SetI((int)EMem.HP, maxHp);
				}
				else
				{
					SetI((int)EMem.HP, value);
				}
			}
		}
		public int prevHp{
			get{ return GetI((int)EMem.PrevHP); }
			set{ SetI((int)EMem.PrevHP, value); }
		}
		
		/// <summary>
		/// Float division, so maxHp 3 and hp 2 gives about 0.667; a maxHp of 0 gives infinity or
		/// NaN.
		/// </summary>
		public float hpRate{ get{ return (float)hp / (float)maxHp; } }
		
		public bool isExecRolling{
			get{ return GetB((int)EMem.IsExecRolling); }
			set{ SetB((int)EMem.IsExecRolling, value); }
		}
		
		/// <summary>
		/// Returns 1 while a death animation is still playing and 0 otherwise, so dead units can be
		/// ordered by that state.
		/// </summary>
		public int deadPlayerSortKey{
			get {
				if(isExecRolling)
				{
					return 1;
				}
				return 0;
			}
		}
		
		public Actor()
		{
			InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
			enemyId = null;
			charaId = null;
		}
		public Actor(string serialize)
		{
			InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
			Deserialize(serialize);
		}
		/// <summary>
		/// The enemy constructor sets maxHp before hp because the hp setter clamps against maxHp; x
		/// and y default to -1, which AddEnemy reads as a request for a random free cell.
		/// </summary>
		public Actor(Params.Enemy enemy, int x = -1, int y = -1)
		{
			InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
			
			enemyId = enemy.id;
			charaId = null;
			maxHp = enemy.hp;
			hp = enemy.hp;
			prevHp = hp;
			recoverHp = enemy.recoverHp;
			isAction = false;
			posX = x;
			posY = y;
		}
		public Actor(Params.Character chara, int x = -1, int y = -1)
		{
			InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
			
			enemyId = null;
			charaId = chara.id;
			maxHp = chara.hp;
			hp = chara.hp;
			prevHp = hp;
			recoverHp = 1;
			isAction = false;
			posX = x;
			posY = y;
		}
		/// <summary>
		/// Copies the memory slots and ids and shares the scene object, so a copy made for
		/// simulation points at the same Character as its source; Sync and the Field only touch
		/// that object when isSimulation is false.
		/// </summary>
		public Actor(Actor actor)
		{
			InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
			
			enemyId = actor.enemyId;
			charaId = actor.charaId;
			actor.mMemShuffle.CopyTo(mMemShuffle, GameEngine.isNoShuffle);
			viewObject = actor.viewObject;
		}
		/// <summary>
		/// Writes JSON by hand. A null id is concatenated as an empty string, so it is saved as ""
		/// and reads back as empty.
		/// </summary>
		public override string Serialize()
		{
			string ret = "{";
			ret += "\"mem\":" + mMemShuffle.Serialize() + ",";
			ret += "\"enemyId\":" + "\"" + enemyId + "\"" + ",";
			ret += "\"charaId\":" + "\"" + charaId + "\"";
			ret += "}";
			return ret;
		}
		
		/// <summary>
		/// Replaces the whole memory store with the stored one. A missing id key becomes an empty
		/// string, which the id-based properties treat like null.
		/// </summary>
		public override void Deserialize(string str)
		{
			JSONNode jn = JSON.Parse(str);
			mMemShuffle = MemShuffle.Deserialize(jn["mem"].ToString());
			if(jn.ContainsKey("enemyId")){
				enemyId = (string)jn["enemyId"];
			}
			else{
				enemyId = string.Empty;
			}
			if(jn.ContainsKey("charaId")){
				charaId = (string)jn["charaId"];
			}
			else{
				charaId = string.Empty;
			}
		}
		/// <summary>
		/// Passes the slot count of EMem to the store's own check.
		/// </summary>
		public override bool IsValid()
		{
			return mMemShuffle.IsValid(System.Enum.GetNames(typeof(EMem)).Length);
		}

		public void SetAnim(Character.Anim anim)
		{
			if(viewObject != null)
			{
				viewObject.SetAnim(anim);
			}
		}
		/// <summary>
		/// Ends a turn for one actor. It returns false when hp is 0 or below, and outside
		/// simulation it tells the view to play its death. A living actor that did not act gains
		/// recoverHp, capped by the hp setter: hp 3, maxHp 5, recoverHp 1 gives 4. Outside
		/// simulation it also redraws position and HP and stores prevHp and prevMoveDir as the
		/// baseline that ResetMovePlayer returns to.
		/// </summary>
		public bool Sync(bool is_recover = true)
		{
			if(hp <= 0)
			{
				//dead
				if(viewObject != null && !GameEngine.Field.isSimulation)
				{
					viewObject.CallDead();
				}
				return false;
			}
			else
			{
				
				//Action
				if(isAction)
				{
					// Acting this turn (a battle, a spike hit or a hole) skips regeneration once
					// and clears the flag for the next turn.
					isAction = false;
				}
				else
				{
					if(is_recover)
					{
						hp += recoverHp;
					}
				}
				
				if(viewObject != null && !GameEngine.Field.isSimulation)
				{
					viewObject.UpdatePosition(posX, posY);
				}
				
				// In simulation none of the following runs, so prevMoveDir and prevHp keep their
				// older values in copied fields.
				if(!GameEngine.Field.isSimulation)
				{
					prevMoveDir = moveDir;
					
					if(viewObject != null)
					{
						// When the view is in its Lose pose and a positive delay is configured,
						// the switch back to the idle pose is delayed by that many seconds;
						// otherwise it happens at once.
						if(viewObject.GetAnimId() != Character.Anim.Lose || DataMan.GetF(EId.DelaySpikeAnimSec, 0) <= 0)
						{
							SetAnim(Character.Anim.Idol);
						}
						else
						{
							//かくんとならないように
							viewObject.SetAnimWithDelay(Character.Anim.Idol, DataMan.GetF(EId.DelaySpikeAnimSec, 0));
						}
					}
					// prevHp is updated only here, after regeneration, so ResetMovePlayer restores
					// the HP that was shown at the start of the next move.
					prevHp = hp;
					
					SyncHP();
				}
				return true;
			}
		}
		
		/// <summary>
		/// Undoes a staged move that was not committed: it restores hp, which MovePlayer lowers for
		/// spike hits, and moveDir, which rail movement rewrites. Positions need no undo because
		/// staging only writes nextPos and playerMove.
		/// </summary>
		public void ResetMovePlayer()
		{
			if(viewObject != null)
			{
				viewObject.ResetRateMover();
			}
			isAction = false;
			hp = prevHp;
			moveDir = prevMoveDir;
			SetAnim(Character.Anim.Idol);
		}
		
		/// <summary>
		/// Hands the view the current cell, the staged cell and the cell the player tried to enter,
		/// together with the given rate, so the view can place the unit part-way along the move.
		/// </summary>
		public void SyncAnimationRate(float rate)
		{
			if(viewObject != null)
			{
				viewObject.SyncAnimationRate(rate,
				                             posX, posY,
				                             nextPosX, nextPosY,
				                             playerMoveX, playerMoveY);
			}
		}
		
		/// <summary>
		/// Does nothing if a view already exists. Characters use the "_1" number sprite set and
		/// actors without a charaId use "_2". hp is reset to maxHp before the view is built, so the
		/// view always starts at full health.
		/// </summary>
		public void CreateViewObject(Transform trans, TerrainLoader terrain)
		{
			if(viewObject == null)
			{
				string model_name = modelName;
				string model_prefix = "num_hp_1_";
				string model_suffix = "_1";
				if(string.IsNullOrEmpty(charaId))
				{
					model_prefix = "num_hp_2_";
					model_suffix = "_2";
				}
				hp = maxHp;
				GameObject obj = Character.Create(trans, model_name, terrain, 
				                                  posX, posY, false, 
				                                  hp, maxHp, model_prefix, model_suffix);
				viewObject = obj.GetComponent<Character>();
				
				SyncHP();
			}
		}
		
		/// <summary>
		/// Builds the view for a dead player without touching hp, passes its index in deadPlayer to
		/// SetDeadIn, and moves the object far outside the camera.
		/// </summary>
		public void CreateViewObjectDead(int id, Transform trans, TerrainLoader terrain)
		{
			if(viewObject == null)
			{
				string model_name = modelName;
				string model_prefix = "num_hp_1_";
				string model_suffix = "_1";
				if(string.IsNullOrEmpty(charaId))
				{
					model_prefix = "num_hp_2_";
					model_suffix = "_2";
				}
				GameObject obj = Character.Create(trans, model_name, terrain, 
				                                  posX, posY, false, 
				                                  hp, maxHp, model_prefix, model_suffix);
				viewObject = obj.GetComponent<Character>();
				viewObject.SetDeadIn(id, maxHp);
				Vector3 pos = viewObject.transform.position;
				pos.x = -1000000;
				pos.y = -1000000;
				viewObject.transform.position = pos;
			}
		}
		
		public void SyncHP()
		{
			if(viewObject != null)
			{
				viewObject.SetHP(hp, maxHp);
			}
		}
	}
	
	/// <summary>
	/// Actor and FireMountain stores are created with the simulation flag, so the flag has to be
	/// set before a simulated Field copy is built.
	/// </summary>
	static bool isNoShuffle{ get{ return GameEngine.Field.isSimulation; } }

	/// <summary>
	/// The whole board and turn logic. The grid arrays terrain, notPlace, terrainObj, smokeObj,
	/// player and enemy all have width * height entries and share the index from ConvId. Stamina,
	/// the wave timer and the combo count are kept in the memory store.
	/// </summary>
	public class Field : HasMemShuffleSerializeObj
	{
		/// <summary>
		/// A drop waiting to be shown: the item and the cell index it came from, which Sync uses to
		/// order the icons and place them.
		/// </summary>
		class ItemObj
		{
			public Item itemId;
			public int posId = -1;
			
			public ItemObj(Item item_id = Item.None, int pos_id = -1)
			{
				itemId = item_id;
				posId = pos_id;
			}
			
			/// <summary>
			/// Converts the cell center to a GUI camera position and creates the icon under
			/// playerTop in slot box_id.
			/// </summary>
			public GameObject CreateDropItem(TerrainLoader terrain, GameObject playerTop, int ix, int iy, int box_id)
			{
				Vector2 pos = Const.ConvGUICamPos(Character.ConvCenterPosFromId(terrain, ix, iy));
				
				return ItemIcon.Create(playerTop.transform, 
				                       itemId,
				                       pos,
				                       box_id);
			}
			
			/// <summary>
			/// Creates an icon directly in slot box_id without a source cell, as used when
			/// restoring or expanding the item stack.
			/// </summary>
			public static GameObject CreateDropItemImmidiate(TerrainLoader terrain, GameObject playerTop, Item item_id, int box_id)
			{
				
				return ItemIcon.CreateImmidiate(playerTop.transform, 
				                                item_id,
				                                box_id);
			}
		}
		/// <summary>
		/// Countdown state for one fire mountain: the cell it sits on, its firing direction (0
		/// means all four directions in SyncFire), the reload length and the turns left.
		/// </summary>
		public class FireMountain : HasMemShuffleSerializeObj
		{
			public FireMountain(int terrain_id, int shot_dir, int turn_max, int turn_left)
			{
				InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
				terrainId = terrain_id;
				shotDir = shot_dir;
				turnMax = turn_max;
				turnLeft = turn_left;
			}
			
			/// <summary>
			/// Reads the keys "id", "shotDir", "turnMax" and "turnLeft" from a JSON node; the
			/// string constructor instead uses the inherited Deserialize.
			/// </summary>
			public FireMountain(JSONNode node)
			{
				InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
				
				terrainId = node["id"].AsInt;
				shotDir = node["shotDir"].AsInt;
				turnMax = node["turnMax"].AsInt;
				turnLeft = node["turnLeft"].AsInt;
			}
			
			public FireMountain(FireMountain mt)
			{
				InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
				
				terrainId = mt.terrainId;
				shotDir = mt.shotDir;
				turnMax = mt.turnMax;
				turnLeft = mt.turnLeft;
			}
			
			public FireMountain(string str)
			{
				InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
				Deserialize(str);
			}
			
			private enum EMem
			{
				TerrainId,
				ShotDir,
				TurnMax,
				TurnLeft,
			}
			
			public int terrainId{
				get{ return GetI((int)EMem.TerrainId); }
				set{ SetI((int)EMem.TerrainId, value); }
			}
			public int shotDir{
				get{ return GetI((int)EMem.ShotDir); }
				set{ SetI((int)EMem.ShotDir, value); }
			}
			public int turnMax{
				get{ return GetI((int)EMem.TurnMax); }
				set{ SetI((int)EMem.TurnMax, value); }
			}
			public int turnLeft{
				get{ return GetI((int)EMem.TurnLeft); }
				set{ SetI((int)EMem.TurnLeft, value); }
			}

			/// <summary>
			/// Counts down one turn. When turnLeft reaches 0 or below, it reloads to turnMax and
			/// returns true to signal a shot: turnMax 3 and turnLeft 1 gives a shot and turnLeft 3,
			/// while turnLeft 2 gives 1 and no shot. With turnMax 0 or less it fires on every call.
			/// </summary>
			public bool Sync()
			{
				turnLeft --;
				if(turnLeft <= 0)
				{
					turnLeft = turnMax;
					//一回り
					return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Memory slots of the Field itself; the constructors size the store from this enum.
		/// </summary>
		enum EMem
		{
			Stamina,
			UpdateLeftTurn,
			Combo,
		}
		
		/// <summary>
		/// Next uid to hand out. The copy constructor carries it over, so actors added in a
		/// simulated copy keep numbering from the source.
		/// </summary>
		int mUID;
		
		public AABB fieldAABB;
		public Plane fieldPlane;
		
		public int startEnemyNum;
		/// <summary>
		/// Enemy waves still to come. Index 0 is the next wave, and each actor keeps the
		/// coordinates from the stage data, or -1 for a random cell.
		/// </summary>
		public List<List<Actor>> leftEnemySet;
		/// <summary>
		/// item and itemObj run in parallel: itemObj[i] is the icon for item[i], which RecoverData
		/// and IsMisMatchItemObj depend on.
		/// </summary>
		public List<Item> item = new List<Item>();
		public List<GameObject> itemObj = new List<GameObject>();
		public GameObject top;
		public TerrainLoader terrainLoader;
		public GameObject enemyTop;
		public GameObject playerTop;
		public GameObject terrainObjTop;
		public GameObject smokeObjTop;
		
		/// <summary>
		/// Players that have died, in the order they died; the list index doubles as the slot
		/// passed to the dead-player views. livePlayer is rebuilt from the board by
		/// SyncAllDeckRefPlayer.
		/// </summary>
		public List<Actor> deadPlayer = new List<Actor>();
		public List<Actor> livePlayer = new List<Actor>();
		
		public bool isMovePlayer;
		
		public int width;
		public int height;
		public int stageId;
		public List<FireMountain> fireMt;
		/// <summary>
		/// notPlace holds NotPlaceState bits per cell, set by marker tiles; terrainObj and smokeObj
		/// hold the scene objects for a cell or null.
		/// </summary>
		public FieldObject[] terrain;
		public int[] notPlace;
		public GameObject[] terrainObj;
		public GameObject[] smokeObj;
		/// <summary>
		/// nextPlayer and nextEnemy are the staged board produced by MovePlayer; Sync moves them
		/// into player and enemy and sets them to null, so they exist only between those two calls.
		/// </summary>
		public Actor[] player;
		public Actor[] nextPlayer;
		public Actor[] enemy;
		public Actor[] nextEnemy;
		
		/// <summary>
		/// JSON array of board snapshots, one per recorded turn, which RecoverData can roll back to
		/// and Save writes to prefs.
		/// </summary>
		public JSONArray recordData;
		
		/// <summary>
		/// Static, so it applies to every Field and FieldTurn at once; when true, turns run with no
		/// scene objects, sounds, waits or prefs writes.
		/// </summary>
		public static bool isSimulation = false;

		/// <summary>
		/// Copies rule state for a simulation. Actors, waves and fire mountains are deep copied,
		/// scene roots and the loader are shared, and terrainObj and smokeObj stay unset while
		/// deadPlayer, item and itemObj start as new empty lists. The simulated path of Sync does
		/// not read any of those.
		/// </summary>
		public Field(Field field)
		{
			InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
			
			mUID = field.mUID;
			
			terrainLoader = field.terrainLoader;
			enemyTop = field.enemyTop;
			playerTop = field.playerTop;
			terrainObjTop = field.terrainObjTop;
			smokeObjTop = field.smokeObjTop;
			stageId = field.stageId;
			width = field.width;
			height = field.height;
			
			terrain = new FieldObject[field.terrain.Length];
			notPlace = new int[terrain.Length];
			for(int i = 0;i < terrain.Length;i ++)
			{
				terrain[i] = field.terrain[i];
				notPlace[i] = field.notPlace[i];
			}
			
			// Each actor is copied so that simulated battles change only the copy's HP; empty
			// cells stay null.
			player = new Actor[field.player.Length];
			for(int i = 0;i < player.Length;i ++)
			{
				if(field.player[i] != null)
				{
					player[i] = new Actor(field.player[i]);
				}
				else
				{
					player[i] = null;
				}
			}
			
			enemy = new Actor[field.enemy.Length];
			for(int i = 0;i < enemy.Length;i ++)
			{
				if(field.enemy[i] != null)
				{
					enemy[i] = new Actor(field.enemy[i]);
				}
				else
				{
					enemy[i] = null;
				}
			}
			stamina = field.stamina;
			combo = field.combo;
			
			updateLeftTurn = field.updateLeftTurn;
			// Waves are copied actor by actor because AddFromLeftEnemySet places these same
			// objects on the board and changes their positions.
			leftEnemySet = new List<List<Actor>>();
			foreach(List<Actor> na in field.leftEnemySet)
			{
				List<Actor> ns = new List<Actor>();
				foreach(Actor a in na)
				{
					ns.Add(new Actor(a));
				}
				leftEnemySet.Add(ns);
			}
			
			fireMt = new List<FireMountain>();
			foreach(FireMountain f in field.fireMt)
			{
				fireMt.Add(new FireMountain(f));
			}
		}
		
		/// <summary>
		/// The store has to be created before Init, because Init writes stamina and updateLeftTurn.
		/// </summary>
		public Field(TerrainLoader terrain_loader, int stage_id)
		{
			InitMemShuffle(System.Enum.GetNames(typeof(EMem)).Length, GameEngine.isNoShuffle);
			
			Init(terrain_loader, stage_id);
		}
		
		/// <summary>
		/// Key that groups the beam coroutines, so SyncFire can wait until every beam of a turn is
		/// done.
		/// </summary>
		static int cExecFireOne = "cExecFireOne".GetHashCode();
		
		/// <summary>
		/// Returns the current counter and then increments it, so uids start at the counter's
		/// initial value and rise by one per call.
		/// </summary>
		int CreateUID()
		{
			int ret = mUID;
			mUID ++;
			return ret;
		}
		
		/// <summary>
		/// Brings the enemy root to the insert offset in depth and keeps terrain and players at
		/// normal depth; bushes over cells that hold an enemy move to the fade depth and all other
		/// bushes to normal depth. SetPlayerUp and SetObjectUp do the same for players and for
		/// cells with a terrain object.
		/// </summary>
		public void SetEnemyUp()
		{
			enemyTop.transform.position = new Vector3(0, 0, Const.cINSERT_FADE_CHARA_OFFSET_Z);
			terrainObjTop.transform.position = new Vector3(0, 0, Const.cNORMAL_TERRAIN_OFFSET_Z);
			playerTop.transform.position = new Vector3(0, 0, Const.cNORMAL_CHARA_OFFSET_Z);
			for(int i = 0;i < smokeObj.Length;i ++)
			{
				if(smokeObj[i] != null)
				{
					if(enemy[i] != null)
					{
						Vector3 pos = smokeObj[i].transform.position;
						pos.z = Const.cFADE_SMOKE_OFFSET_Z;
						smokeObj[i].transform.position = pos;
					}
					else
					{
						Vector3 pos = smokeObj[i].transform.position;
						pos.z = Const.cNORMAL_SMOKE_OFFSET_Z;
						smokeObj[i].transform.position = pos;
					}
				}
			}
		}
		public void SetPlayerUp()
		{
			enemyTop.transform.position = new Vector3(0, 0, Const.cNORMAL_CHARA_OFFSET_Z);
			terrainObjTop.transform.position = new Vector3(0, 0, Const.cNORMAL_TERRAIN_OFFSET_Z);
			playerTop.transform.position = new Vector3(0, 0, Const.cINSERT_FADE_CHARA_OFFSET_Z);
			for(int i = 0;i < smokeObj.Length;i ++)
			{
				if(smokeObj[i] != null)
				{
					if(player[i] != null)
					{
						Vector3 pos = smokeObj[i].transform.position;
						pos.z = Const.cFADE_SMOKE_OFFSET_Z;
						smokeObj[i].transform.position = pos;
					}
					else
					{
						Vector3 pos = smokeObj[i].transform.position;
						pos.z = Const.cNORMAL_SMOKE_OFFSET_Z;
						smokeObj[i].transform.position = pos;
					}
				}
			}
		}
		public void SetObjectUp()
		{
			enemyTop.transform.position = new Vector3(0, 0, Const.cNORMAL_CHARA_OFFSET_Z);
			terrainObjTop.transform.position = new Vector3(0, 0, Const.cINSERT_FADE_CHARA_OFFSET_Z);
			playerTop.transform.position = new Vector3(0, 0, Const.cNORMAL_CHARA_OFFSET_Z);
			for(int i = 0;i < smokeObj.Length;i ++)
			{
				if(smokeObj[i] != null)
				{
					if(terrainObj[i] != null)
					{
						Vector3 pos = smokeObj[i].transform.position;
						pos.z = Const.cFADE_SMOKE_OFFSET_Z;
						smokeObj[i].transform.position = pos;
					}
					else
					{
						Vector3 pos = smokeObj[i].transform.position;
						pos.z = Const.cNORMAL_SMOKE_OFFSET_Z;
						smokeObj[i].transform.position = pos;
					}
				}
			}
		}
		/// <summary>
		/// Puts all roots and bushes back to their normal depth; the player root uses its own
		/// player constant rather than the shared chara offset.
		/// </summary>
		public void ResetUp()
		{
			enemyTop.transform.position = new Vector3(0, 0, Const.cNORMAL_CHARA_OFFSET_Z);
			terrainObjTop.transform.position = new Vector3(0, 0, Const.cNORMAL_TERRAIN_OFFSET_Z);
			playerTop.transform.position = new Vector3(0, 0, Const.cNORMAL_PLAYER_CHARA_OFFSET_Z);
			for(int i = 0;i < smokeObj.Length;i ++)
			{
				if(smokeObj[i] != null)
				{
					Vector3 pos = smokeObj[i].transform.position;
					pos.z = Const.cNORMAL_SMOKE_OFFSET_Z;
					smokeObj[i].transform.position = pos;
				}
			}
		}
		
		/// <summary>
		/// Interior cells always get a scene object. On the outer ring only holes, fire mountains
		/// and spike rocks do, so ring rocks from the map data are not drawn by this code.
		/// </summary>
		bool IsDrawableFieldObject(int ix, int iy)
		{
			//目を隠す岩を外周に置く用
			if(1 <= ix && ix < width - 1
				&& 1 <= iy && iy < height - 1)
				{
				return true;
			}
			
			FieldObject obj = terrain[ConvId(ix, iy)];
			
			switch(obj)
			{
			case FieldObject.Hole:
			case FieldObject.FireMountain:
			case FieldObject.SpikeRock:
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Spike rocks use a 3D model moved 28 units down on y; every other type is a sprite cut
		/// from the atlas.
		/// </summary>
		GameObject CreatePlaceObject(FieldObject obj, AtlasLoader atlas, UVData uv_data, Vector3 pos)
		{
			switch(obj)
			{
			case FieldObject.SpikeRock:
				return PlaceObject.CreateModel("chara/obj01", pos + new Vector3(0, -28, 0));
			}
			return PlaceObject.Create(atlas, uv_data, pos);
		}
		
		/// <summary>
		/// Builds a board from the map JSON and the stage table. The first graphic layer sets the
		/// size and allocates every grid array, and all layers then fill cells from their data
		/// entries. After that the ring is closed with rocks, fixed and random content is placed,
		/// and the wave timer is set. The order of placement decides which cells the random picks
		/// can still use.
		/// </summary>
		public void Init(TerrainLoader terrain_loader, int stage_id)
		{
			terrainLoader = terrain_loader;
			top = terrainLoader.GetTerrainLayer().GetTop();
			JSONNode terrain_data_node = terrainLoader.GetNode();
			
			enemyTop = new GameObject("enemy");
			enemyTop.transform.parent = top.transform;
			
			playerTop = new GameObject("player");
			playerTop.transform.parent = top.transform;
			
			terrainObjTop = new GameObject("terrainobj");
			terrainObjTop.transform.parent = top.transform;
			
			smokeObjTop = new GameObject("smokeobj");
			smokeObjTop.transform.parent = top.transform;
			smokeObjTop.transform.localPosition = Vector3.zero;
			
			fireMt = new List<FireMountain>();
			
			stageId = stage_id;
			stamina = maxStamina;
			
			bool is_first_graphic_layer = true;
			// Only the first uv table is used; a cell's uv number selects an entry there, and that
			// entry's pngName decides what the cell becomes.
			JSONArray uv_array = terrain_data_node["uv"].AsArray[0]["uv"].AsArray;
			foreach(JSONNode g_node in terrain_data_node["graphic_layer"].AsArray)
			{
				if(is_first_graphic_layer)
				{
					// Only the first layer's width and height are used; later layers write into
					// the same arrays, so a later layer can overwrite the terrain of an earlier
					// one.
					width = g_node["width"].AsInt;
					height = g_node["height"].AsInt;
					terrain = new FieldObject[width * height];
					terrainObj = new GameObject[terrain.Length];
					smokeObj = new GameObject[terrain.Length];
					notPlace = new int[terrain.Length];
					
					for(int i = 0;i < terrain.Length;i ++)
					{
						terrain[i] = FieldObject.Empty;
						terrainObj[i] = null;
						smokeObj[i] = null;
						notPlace[i] = 0;
					}
					
					player = new Actor[terrain.Length];
					for(int i = 0;i < player.Length;i ++)
					{
						player[i] = null;
					}
					enemy = new Actor[terrain.Length];
					for(int i = 0;i < enemy.Length;i ++)
					{
						enemy[i] = null;
					}
					
					is_first_graphic_layer = false;
				}
				
				foreach(JSONNode d_node in g_node["data"].AsArray)
				{
					JSONNode array = d_node.AsArray;
					// Each entry is [x, y, uv number + 1]; a value of 0 marks a blank cell and is
					// skipped, so uv number 1 maps to uv_array[0].
					if(array[2].AsInt != 0)
					{
						int ix = array[0].AsInt;
						int iy = array[1].AsInt;
						int uv_id = array[2].AsInt - 1;
						string png_name = (string)uv_array[uv_id]["pngName"];
						bool is_placed = false;
						bool is_marker = false;
						switch(png_name)
						{
						case "field.png":
							is_placed = true;
							break;
						case "rock.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rock;
							break;
						case "hole.png":
							terrain[ConvId(ix, iy)] = FieldObject.Hole;
							break;
						case "igarock.png":
							terrain[ConvId(ix, iy)] = FieldObject.SpikeRock;
							break;
						case "rail22.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail22;
							is_placed = true;
							break;
						case "rail88.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail88;
							is_placed = true;
							break;
						case "rail82.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail82;
							is_placed = true;
							break;
						case "rail46.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail46;
							is_placed = true;
							break;
						case "rail44.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail44;
							is_placed = true;
							break;
						case "rail66.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail66;
							is_placed = true;
							break;
						case "rail84.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail84;
							is_placed = true;
							break;
						case "rail42.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail42;
							is_placed = true;
							break;
						case "rail26.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail26;
							is_placed = true;
							break;
						case "rail86.png":
							terrain[ConvId(ix, iy)] = FieldObject.Rail86;
							is_placed = true;
							break;
						// Marker tiles only OR a bit into notPlace and draw nothing; a cell can
						// collect several bits across layers.
						case "notplace.png":
							is_marker = true;
							notPlace[ConvId(ix, iy)] |= (int)(NotPlaceState.Obj);
							break;
						
						case "notchara.png":
							is_marker = true;
							notPlace[ConvId(ix, iy)] |= (int)(NotPlaceState.Chara);
							break;
						
						case "notenemy.png":
							is_marker = true;
							notPlace[ConvId(ix, iy)] |= (int)(NotPlaceState.Enemy);
							break;
						
						// Bushes go under smokeObjTop at the normal smoke depth and are recorded
						// in smokeObj, so the Set...Up methods can move them later; the cell's
						// terrain stays unchanged.
						case "bush.png":
							is_placed = true;
							UVData uv_data_bush = new UVData(uv_array[uv_id]);
							AtlasLoader atlas_bush = terrainLoader.GetAtlas(uv_data_bush.name);
							GameObject obj_bush = PlaceObject.Create(atlas_bush, uv_data_bush, Character.ConvCenterPosFromId(terrainLoader, ix, iy, true));
							obj_bush.transform.parent = smokeObjTop.transform;
							Vector3 pos = obj_bush.transform.position;
							pos.z = Const.cNORMAL_SMOKE_OFFSET_Z;
							obj_bush.transform.position = pos;
							smokeObj[ConvId(ix, iy)] = obj_bush;
							break;
						// An unknown png name only asserts; the cell keeps its terrain and may
						// still receive a generic sprite below.
						default:
							D.Assert(false, png_name + " is not recognized.");
							break;
						}
						// Ground, rail and bush tiles are marked as placed, so only rock, hole and
						// spike tiles reach this point and get a sprite, under terrainObjTop at
						// local depth 0.
						if(!is_placed && !is_marker)
						{
							if(IsDrawableFieldObject(ix, iy))
							{
								UVData uv_data = new UVData(uv_array[uv_id]);
								AtlasLoader atlas = terrainLoader.GetAtlas(uv_data.name);
								terrainObj[ConvId(ix, iy)] = CreatePlaceObject(terrain[ConvId(ix, iy)], atlas, uv_data, Character.ConvCenterPosFromId(terrainLoader, ix, iy, true));
							
								terrainObj[ConvId(ix, iy)].transform.parent = terrainObjTop.transform;
								Vector3 pos = terrainObj[ConvId(ix, iy)].transform.localPosition;
								pos.z = 0;
								terrainObj[ConvId(ix, iy)].transform.localPosition = pos;
							}
						}
					}
				}
			}
			
			// Closes the ring: every Empty cell in column 0, column width-1, row 0 or row height-1
			// becomes Rock, while other ring terrain such as holes is kept. On a 5-wide board this
			// covers columns 0 and 4.
			for(int i = 0;i < terrain.Length;i ++)
			{
				int ix = ConvX(i);
				int iy = ConvY(i);
				if(ix == 0)
				{
					if(terrain[ConvId(ix, iy)] == FieldObject.Empty)
					{
						terrain[ConvId(ix, iy)] = FieldObject.Rock;
					}
				}
				else if(ix == width - 1)
				{
					if(terrain[ConvId(ix, iy)] == FieldObject.Empty)
					{
						terrain[ConvId(ix, iy)] = FieldObject.Rock;
					}
				}
				else
				if(iy == 0)
				{
					if(terrain[ConvId(ix, iy)] == FieldObject.Empty)
					{
						terrain[ConvId(ix, iy)] = FieldObject.Rock;
					}
				}
				else if(iy == height - 1)
				{
					if(terrain[ConvId(ix, iy)] == FieldObject.Empty)
					{
						terrain[ConvId(ix, iy)] = FieldObject.Rock;
					}
				}
			}
			
			// Fixed objects and fixed characters go first, at their given cells and without an
			// emptiness check, so later random picks avoid them.
			foreach(Params.Stage.FixDat f1 in Params.stage[stage_id].placeObjectFixSet)
			{
				AddPlaceObject(f1.id, f1.x, f1.y, f1.moveDir, f1.turnLeft, f1.waitTurn);
			}
			
			foreach(Params.Stage.FixDat f2 in Params.stage[stage_id].characterFixSet)
			{
				string c_id = f2.id;
				int ix = f2.x;
				int iy = f2.y;
				D.DTLog("c_id:"+c_id);
				Actor act = new Actor(Params.character[c_id], ix, iy);
				
				AddPlayer(act);
			}
			
			// Starting enemies are placed here, before the random objects and characters, so those
			// random picks also avoid enemy cells.
			ResetLeftEnemySet();
			
			// Coordinates -1, -1 ask AddPlaceObject for a random free cell that has no Obj marker.
			foreach(string pc in Params.stage[stage_id].randomPlaceObject)
			{
				AddPlaceObject(pc, -1, -1);
			}
			
			foreach(string cset in Params.stage[stage_id].characterSet)
			{
				AddPlayerRandom(new Actor(Params.character[cset]));
			}

			// The wave timer starts at the stage's enemyPattern; Sync counts it down only while it
			// is positive.
			updateLeftTurn = Params.stage[stageId].enemyPattern;
			
			ResetUp();
		}
		
		/// <summary>
		/// True while any listed actor's view is still playing its entry; every actor must have a
		/// view, so this is only used outside simulation.
		/// </summary>
		bool IsExecComeIn(List<Actor> a_list)
		{
			int count = a_list.Count;
			for(int i = 0;i < count;i ++)
			{
				if(a_list[i].viewObject.IsExecRebirth())
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Moves wave 0 onto the board. AddEnemy may shift each actor to the nearest free cell;
		/// outside simulation each gets a view with its entry at that final cell and is moved far
		/// away, and the coroutine then waits until every entry has finished. With no waves left it
		/// does nothing.
		/// </summary>
		public IEnumerator AddFromLeftEnemySet()
		{
			if(leftEnemySet.Count > 0)
			{
				List<Actor> a_list = leftEnemySet[0];
				int a_count = a_list.Count;
				for(int i = 0;i < a_count;i ++)
				{
					Actor a = a_list[i];
					AddEnemy(a, false);
					if(!isSimulation)
					{
						a.CreateViewObject(enemyTop.transform, terrainLoader);
						a.viewObject.SetEnemyComeIn(a_list[i].posX, a_list[i].posY);
						a.viewObject.transform.position = new Vector3(1000000, 100000, 100000);
					}
				}
				
				// The wave is removed after every actor in it has been placed, so a wave is
				// consumed even when its list is empty.
				leftEnemySet.RemoveAt(0);
				
				if(!isSimulation)
				{
					while(IsExecComeIn(a_list))
					{
						yield return null;
					}
				}
			}
		}
		
		/// <summary>
		/// Row-major index with row 0 at the top: with width 7, (2, 3) gives 23, and ConvX(23) = 2,
		/// ConvY(23) = 3. Nothing checks the range, so callers must keep 0 &lt;= x &lt; width.
		/// </summary>
		public int ConvId(int x, int y)
		{
			return x + y * width;
		}
		
		public int ConvX(int id)
		{
			return id % width;
		}
		
		public int ConvY(int id)
		{
			return id / width;
		}
		
		/// <summary>
		/// Empty or rail cells with no actor. The rail test compares against Rail22 and Rail86, so
		/// all rail kinds have to sit between those two values in FieldObject.
		/// </summary>
		public bool IsCanPlacePlayer(int check_id)
		{
			return (
				terrain[check_id] == FieldObject.Empty ||
				FieldObject.Rail22 <= terrain[check_id] && terrain[check_id] <= FieldObject.Rail86 
				)
					&& player[check_id] == null
						&& enemy[check_id] == null
							;
		}
		
		/// <summary>
		/// Only Empty terrain counts, so rails are never chosen here. A mask other than None also
		/// rejects cells with any of its bits in notPlace.
		/// </summary>
		public bool IsEmptyPlace(int check_id, NotPlaceState not_place_state = NotPlaceState.None)
		{
			if(not_place_state != NotPlaceState.None)
			{
				if((notPlace[check_id] & ((int)not_place_state)) != 0)
				{
					return false;
				}
			}
			return terrain[check_id] == FieldObject.Empty
				&& player[check_id] == null
					&& enemy[check_id] == null
						;
					
		}
		
		/// <summary>
		/// Collects every free cell and picks one at random. Callers need at least one free cell;
		/// with none, indexing the empty list throws.
		/// </summary>
		public int CreateIdEmpty(NotPlaceState not_place_state)
		{
			List<int> can_place_list = new List<int>();
			for(int i = 0;i < player.Length;i ++)
			{
				if(IsEmptyPlace(i, not_place_state))
				{
					can_place_list.Add(i);
				}
			}
			int id = MathUtil.GetRandIRange(0, can_place_list.Count);
			return can_place_list[id];
		}
		
		/// <summary>
		/// A negative coordinate sends the actor to a random free cell. Otherwise it is written
		/// straight into its cell, replacing any player already there, and it receives a new uid
		/// either way.
		/// </summary>
		public void AddPlayer(Actor actor)
		{
			int ix = actor.posX;
			int iy = actor.posY;
			
			if(ix < 0 || iy < 0)
			{
				AddPlayerRandom(actor);
				return;
			}
			else
			{
				actor.uid = CreateUID();
				player[ConvId(ix, iy)] = actor;
				return;
			}
		}
		
		/// <summary>
		/// Avoids cells marked Chara. prevPos is set after pos because the pos setters would
		/// otherwise store the actor's old position as its previous one.
		/// </summary>
		public void AddPlayerRandom(Actor actor)
		{
			int id = CreateIdEmpty(NotPlaceState.Chara);
			actor.posX = ConvX(id);
			actor.posY = ConvY(id);
			actor.prevPosX = ConvX(id);
			actor.prevPosY = ConvY(id);
			actor.uid = CreateUID();
			player[id] = actor;
			return;
		}
		
		/// <summary>
		/// Returns first_id if it is free, else the free cell with the smallest Manhattan distance,
		/// the lowest index winning ties because of the strict comparison. If (3,3) is taken and
		/// both (4,3) and (3,4) are free at distance 1, (4,3) wins since its index is lower. With
		/// no free cell, reading can_place_list[0] throws.
		/// </summary>
		public int ArrangeIdEmpty(int first_id, NotPlaceState not_place_state)
		{
			if(IsEmptyPlace(first_id, not_place_state))
			{
				return first_id;
			}
			List<int> can_place_list = new List<int>();
			for(int i = 0;i < player.Length;i ++)
			{
				if(IsEmptyPlace(i, not_place_state))
				{
					can_place_list.Add(i);
				}
			}
			int mn_id = can_place_list[0];
			int ts_x = ConvX(first_id);
			int ts_y = ConvY(first_id);
			float mn = Mathf.Abs(ConvX(mn_id) - ts_x) + Mathf.Abs(ConvY(mn_id) - ts_y);
			for(int i = 1;i < can_place_list.Count;i ++)
			{
				int id = can_place_list[i];
				float md = Mathf.Abs(ConvX(id) - ts_x) + Mathf.Abs(ConvY(id) - ts_y);
				if(md < mn)
				{
					mn = md;
					mn_id = id;
				}
			}
			return mn_id;
		}
		
		/// <summary>
		/// The uid is assigned before placement. A negative coordinate picks a random cell without
		/// the Enemy marker. Otherwise is_force keeps the exact cell and replaces any enemy there,
		/// and without it the actor moves to the nearest free cell; the actor's position is
		/// rewritten to the cell it ended on.
		/// </summary>
		public void AddEnemy(Actor actor, bool is_force = false)
		{
			int ix = actor.posX;
			int iy = actor.posY;
			
			actor.uid = CreateUID();
			
			if(ix < 0 || iy < 0)
			{
				int id = CreateIdEmpty(NotPlaceState.Enemy);
				actor.posX = ConvX(id);
				actor.posY = ConvY(id);
				
				enemy[id] = actor;

				return;
			}
			else
			{
				int id = ConvId(ix, iy);
				//Idを空いている所に置かせる
				if(!is_force)
				{
					id = ArrangeIdEmpty(id, NotPlaceState.Enemy);
				}
				actor.posX = ConvX(id);
				actor.posY = ConvY(id);
				
				enemy[id] = actor;
				return;
			}
		}
		
		public Vector3 GetScreenPoint(int ix, int iy)
		{
			Vector2 pos = Character.ConvCenterPosFromId(terrainLoader, ix, iy, true);
			return Const.mainCamera.WorldToScreenPoint(pos);
		}
		
		public Vector3 GetScreenPoint(int id)
		{
			return GetScreenPoint(ConvX(id), ConvY(id));
		}
		
		/// <summary>
		/// Unlike AddEnemy, both coordinates must be negative to get a random cell. The terrain
		/// type comes from GameResource by id and replaces whatever the cell held.
		/// </summary>
		public void AddPlaceObject(string id, int ix = -1, int iy = -1, int move_dir = 0, int turn_offset = 0, int wait_turn = 0)
		{
			int table_id = -1;
			if(ix < 0 && iy < 0)
			{
				table_id = CreateIdEmpty(NotPlaceState.Obj);
				ix = ConvX(table_id);
				iy = ConvY(table_id);
			}
			else
			{
				table_id = ConvId(ix, iy);
			}
			
			terrain[table_id] = GameResource.GetFieldObjectId(id);
			
			if(terrain[table_id] == FieldObject.FireMountain)
			{
				// The stage's move_dir is negated to form shotDir, wait_turn becomes the reload
				// length and turn_offset the current countdown; the Laser object is turned the
				// same way and shows that countdown.
				fireMt.Add(new FireMountain(table_id, -move_dir, wait_turn, turn_offset));
				terrainObj[table_id] = Laser.Create(terrainLoader, -move_dir, ix, iy);
				terrainObj[table_id].GetComponent<Laser>().SetAlpha(1);
				terrainObj[table_id].GetComponent<Laser>().SetNum(turn_offset, true);
				terrainObj[table_id].transform.parent = terrainObjTop.transform;
				Vector3 pos = terrainObj[table_id].transform.localPosition;
				pos.z = 0;
				terrainObj[table_id].transform.localPosition = pos;
			}
			else
			{
				// Picks one of the sprite variations for this id at random and always uses the
				// first terrain atlas.
				int map_chip_variation = MathUtil.GetRandIRange(0, GameResource.mapChipUVData[id].Count);
				UVData uv_data = GameResource.mapChipUVData[id][map_chip_variation];
				AtlasLoader atlas = terrainLoader.terrainAtlas[0];
				terrainObj[table_id] = CreatePlaceObject(terrain[table_id], atlas, uv_data, Character.ConvCenterPosFromId(terrainLoader, ix, iy, true));
			
				terrainObj[table_id].transform.parent = terrainObjTop.transform;
			}
		}
		
		public Vector3 GetFieldPos3(int id)
		{
			int ix = ConvX(id);
			int iy = ConvY(id);

			return Character.ConvCenterPosFromId(terrainLoader, ix, iy, true);
		}
		
		/// <summary>
		/// The plane faces Vector3.forward and passes through the minimum corner; GetTouchId casts
		/// touches onto it and maps them through the same box.
		/// </summary>
		public void SetFieldAABB(AABB field_aabb)
		{
			fieldPlane = new Plane(Vector3.forward, field_aabb.min);
			fieldAABB = field_aabb;
		}
		
		/// <summary>
		/// Returns the cell under a screen point, or -1 when the ray misses the plane or lands
		/// outside the board. Row 0 is at the top, so y is flipped: with height 4, a hit a quarter
		/// of the way up the box gives 4 - 1 = 3, row 3. Fractions are cut toward zero, so x 2.5
		/// becomes column 2.
		/// </summary>
		public int GetTouchId(Vector3 mouse_position){
			
			Ray ray = Const.mainCamera.ScreenPointToRay(mouse_position);
			
			float distance;
			if(fieldPlane.Raycast(ray, out distance))
			{
				Vector3 hitPoint = ray.GetPoint(distance);
				
				//始点(0,0)が左上
				float width_w = fieldAABB.size.x;
				float width_h = fieldAABB.size.y;
				
				float ratio_x = (hitPoint.x - fieldAABB.min.x) / width_w;
				float ratio_y = (hitPoint.y - fieldAABB.min.y) / width_h;
				
				float field_pos_x = ratio_x * width;
				float field_pos_y = height - ratio_y * height;
				
				if(field_pos_x < 0 || width <= field_pos_x)
				{
					return -1;
				}
				if(field_pos_y < 0 || height <= field_pos_y)
				{
					return -1;
				}
				
				return ConvId((int)field_pos_x, (int)field_pos_y);
			}
			return -1;
		}
		
		/// <summary>
		/// True for any cell on the outer ring.
		/// </summary>
		public bool IsSideWall(int id)
		{
			int ix = ConvX(id);
			int iy = ConvY(id);
			
			if(ix < 1 || ix >= width - 1)
			{
				return true;
			}
			if(iy < 1 || iy >= height - 1)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Cells on or outside the ring are never passable, whatever the flags. Inside, Rock,
		/// FireMountain and SpikeRock block movement unless the OmnipotentPathFinding bit is set;
		/// holes and rails are passable.
		/// </summary>
		public bool CanTerrainMove(int ix, int iy, int special = 0)
		{
			if(ix < 1 || ix >= width - 1)
			{
				return false;
			}
			if(iy < 1 || iy >= height - 1)
			{
				return false;
			}
			if((special & (int)Params.SpecialEffect.OmnipotentPathFinding) == 0)
			{
				switch(terrain[ConvId(ix, iy)])
				{
				case FieldObject.Rock:
				case FieldObject.FireMountain:
				case FieldObject.SpikeRock:
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Checks, for every cell, the cell shifted by (dx, dy), and returns true as soon as one is
		/// passable and holds no player; whether the source cell holds a player is not checked.
		/// </summary>
		public bool CanMove(int dx, int dy)
		{
			for(int i = 0;i < player.Length;i ++)
			{
				int ix = ConvX(i) + dx;
				int iy = ConvY(i) + dy;
				
				if(CanTerrainMove(ix, iy, 0))
				{
					if(player[ConvId(ix, iy)] == null)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Steps on the grid: Up is -1 in y because row 0 is at the top. Any other value asserts
		/// and returns 0; GetNextMoveDy below follows the same rule.
		/// </summary>
		private static int GetNextMoveDx(int rail_id)
		{
			switch(rail_id)
			{
			case Const.MoveDir_Up:
				return 0;
			case Const.MoveDir_Left:
				return -1;
			case Const.MoveDir_Down:
				return 0;
			case Const.MoveDir_Right:
				return +1;
			default:
				D.Assert(false, "MoveId Is Fail:" + rail_id);
				break;
			}
			return 0;
		}
		
		private static int GetNextMoveDy(int rail_id)
		{
			switch(rail_id)
			{
			case Const.MoveDir_Up:
				return -1;
			case Const.MoveDir_Left:
				return 0;
			case Const.MoveDir_Down:
				return +1;
			case Const.MoveDir_Right:
				return 0;
			default:
				D.Assert(false, "MoveId Is Fail:" + rail_id);
				break;
			}
			return 0;
		}
		
		/// <summary>
		/// Returns the opposite direction; 0 or any unknown value returns 0.
		/// </summary>
		public static int ConvEnemyComeFrom(int enemy_move_dir)
		{
			switch(enemy_move_dir)
			{
			case Const.MoveDir_Up:
				return Const.MoveDir_Down;
			case Const.MoveDir_Left:
				return Const.MoveDir_Right;
			case Const.MoveDir_Down:
				return Const.MoveDir_Up;
			case Const.MoveDir_Right:
				return Const.MoveDir_Left;
			}
			return 0;
		}
		
		/// <summary>
		/// A rail piece joins two ends: an enemy that entered through rail_in leaves by rail_out,
		/// and any other entry leaves by rail_in. When both ends are equal, the exit is always that
		/// end.
		/// </summary>
		private int GetNextRailId(int enemy_come_from, int rail_in, int rail_out)
		{
			if(rail_in == enemy_come_from)
			{
				return rail_out;
			}
			return rail_in;
		}
		
		/// <summary>
		/// The target must be passable, hold no enemy now, and not be claimed yet in nextEnemy
		/// during this pass. The rail there must also accept entry from come_from, the side facing
		/// the mover, so a move Up into Rail82 enters from Down and is allowed. A target that is
		/// not a rail rejects every move, so rail enemies stay on rails.
		/// </summary>
		private bool IsCanRailPathMove(int nx, int ny, int move_dir)
		{
			int come_from = ConvEnemyComeFrom(move_dir);
			// A cell that holds an enemy, or that another rail enemy moves into, is taken.
			if(CanTerrainMove(nx, ny, 0) && enemy[ConvId(nx, ny)] == null && nextEnemy[ConvId(nx, ny)] == null)
			{
				switch(terrain[ConvId(nx, ny)])
				{
				case FieldObject.Rail82:
					if(come_from == Const.MoveDir_Up || come_from == Const.MoveDir_Down)
					{
						return true;
					}
					break;
				case FieldObject.Rail46:
					if(come_from == Const.MoveDir_Left || come_from == Const.MoveDir_Right)
					{
						return true;
					}
					break;
				case FieldObject.Rail84:
					if(come_from == Const.MoveDir_Up || come_from == Const.MoveDir_Left)
					{
						return true;
					}
					break;
				case FieldObject.Rail44:
					if(come_from == Const.MoveDir_Left)
					{
						return true;
					}
					break;
				case FieldObject.Rail66:
					if(come_from == Const.MoveDir_Right)
					{
						return true;
					}
					break;
				case FieldObject.Rail88:
					if(come_from == Const.MoveDir_Up)
					{
						return true;
					}
					break;
				case FieldObject.Rail22:
					if(come_from == Const.MoveDir_Down)
					{
						return true;
					}
					break;
				case FieldObject.Rail42:
					if(come_from == Const.MoveDir_Left || come_from == Const.MoveDir_Down)
					{
						return true;
					}
					break;
				case FieldObject.Rail26:
					if(come_from == Const.MoveDir_Down || come_from == Const.MoveDir_Right)
					{
						return true;
					}
					break;
				case FieldObject.Rail86:
					if(come_from == Const.MoveDir_Up || come_from == Const.MoveDir_Right)
					{
						return true;
					}
					break;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Stages one rail enemy. moveDir 0 picks one end at random and heads for the other end; a
		/// negative value names, by its magnitude, the end to leave through; a positive value is
		/// the current heading. On Rail84 (ends Up and Left), an enemy heading Right entered
		/// through Left, so it leaves Up. If that exit is blocked it tries the other end, and if
		/// both are blocked it stays and turns toward the end it tried last.
		/// </summary>
		private void SetMoveRailEnemy(int enemy_id, int rail_in, int rail_out)
		{
			if(enemy[enemy_id].moveDir == 0)
			{
				if(MathUtil.GetRandF() < 0.5f)
				{
					enemy[enemy_id].moveDir = ConvEnemyComeFrom(rail_in);
				}
				else
				{
					enemy[enemy_id].moveDir = ConvEnemyComeFrom(rail_out);
				}
				enemy[enemy_id].prevMoveDir = enemy[enemy_id].moveDir;
			}
			else if(enemy[enemy_id].moveDir < 0)
			{
				// When the magnitude equals rail_in, the heading becomes the reverse of rail_out,
				// which GetNextRailId turns into an exit through rail_in; any other magnitude
				// leads out through rail_out.
				int come_from = -enemy[enemy_id].moveDir;
				if(come_from == rail_in)
				{
					enemy[enemy_id].moveDir = ConvEnemyComeFrom(rail_out);
				}
				else
				{
					enemy[enemy_id].moveDir = ConvEnemyComeFrom(rail_in);
				}
			}
			
			int rail_enemy_come_from = ConvEnemyComeFrom(enemy[enemy_id].moveDir);
			int next_rail_id = GetNextRailId(rail_enemy_come_from, rail_in, rail_out);
			int nx = ConvX(enemy_id) + GetNextMoveDx(next_rail_id);
			int ny = ConvY(enemy_id) + GetNextMoveDy(next_rail_id);
			
			if(IsCanRailPathMove(nx, ny, next_rail_id))
			{
				// If the player at the target is the one staged to move into this enemy's cell,
				// the two would swap places, so the enemy stays and the player arrives onto it for
				// a battle; the heading is not changed in this case.
				if(player[ConvId(nx, ny)] != null && player[ConvId(nx, ny)] == nextPlayer[enemy_id])
				{
					nextEnemy[enemy_id] = enemy[enemy_id];
					nextEnemy[enemy_id].nextPosX = enemy[enemy_id].posX;
					nextEnemy[enemy_id].nextPosY = enemy[enemy_id].posY;
				}
				else
				{
					int id2 = ConvId(nx, ny);
					nextEnemy[id2] = enemy[enemy_id];
					nextEnemy[id2].nextPosX = nx;
					nextEnemy[id2].nextPosY = ny;
					nextEnemy[id2].moveDir = next_rail_id;
				}
			}
			else
			{
				// The preferred exit is blocked, so the other end of the rail is tried.
				if(next_rail_id == rail_in)
				{
					next_rail_id = rail_out;
				}
				else
				{
					next_rail_id = rail_in;
				}
				nx = ConvX(enemy_id) + GetNextMoveDx(next_rail_id);
				ny = ConvY(enemy_id) + GetNextMoveDy(next_rail_id);
				if(IsCanRailPathMove(nx, ny, next_rail_id))
				{
					if(player[ConvId(nx, ny)] == null || player[ConvId(nx, ny)] != nextPlayer[enemy_id])
					{
						int id2 = ConvId(nx, ny);
						nextEnemy[id2] = enemy[enemy_id];
						nextEnemy[id2].nextPosX = nx;
						nextEnemy[id2].nextPosY = ny;
						nextEnemy[id2].moveDir = next_rail_id;
					}
					else
					{
						nextEnemy[enemy_id] = enemy[enemy_id];
						nextEnemy[enemy_id].nextPosX = enemy[enemy_id].posX;
						nextEnemy[enemy_id].nextPosY = enemy[enemy_id].posY;
						nextEnemy[enemy_id].moveDir = next_rail_id;
					}
				}
				else
				{
					// Both exits are blocked: the enemy stays in its cell but takes the last tried
					// exit as its heading, so the next turn starts from that direction.
					nextEnemy[enemy_id] = enemy[enemy_id];
					nextEnemy[enemy_id].nextPosX = enemy[enemy_id].posX;
					nextEnemy[enemy_id].nextPosY = enemy[enemy_id].posY;
					nextEnemy[enemy_id].moveDir = next_rail_id;
				}
			}
		}
		
		/// <summary>
		/// Restages every enemy into a fresh nextEnemy. Enemies are handled in index order, and a
		/// cell claimed by an earlier enemy blocks later ones. Every rail kind is mapped to its two
		/// ends here; pieces with one direction pass the same end twice.
		/// </summary>
		private void OnRailsMoveEnemy()
		{
			nextEnemy = new Actor[enemy.Length];
			for(int i = 0;i < enemy.Length;i ++)
			{
				if(enemy[i] != null)
				{
					switch(terrain[i])
					{
					case FieldObject.Rail82:
						SetMoveRailEnemy(i, Const.MoveDir_Up, Const.MoveDir_Down);
						break;
						
					case FieldObject.Rail46:
						SetMoveRailEnemy(i, Const.MoveDir_Left, Const.MoveDir_Right);
						break;
						
					case FieldObject.Rail84:
						SetMoveRailEnemy(i, Const.MoveDir_Up, Const.MoveDir_Left);
						break;
						
					case FieldObject.Rail88:
						SetMoveRailEnemy(i, Const.MoveDir_Up, Const.MoveDir_Up);
						break;
						
					case FieldObject.Rail22:
						SetMoveRailEnemy(i, Const.MoveDir_Down, Const.MoveDir_Down);
						break;
						
					case FieldObject.Rail44:
						SetMoveRailEnemy(i, Const.MoveDir_Left, Const.MoveDir_Left);
						break;
						
					case FieldObject.Rail66:
						SetMoveRailEnemy(i, Const.MoveDir_Right, Const.MoveDir_Right);
						break;
						
					case FieldObject.Rail42:
						SetMoveRailEnemy(i, Const.MoveDir_Left, Const.MoveDir_Down);
						break;
						
					case FieldObject.Rail26:
						SetMoveRailEnemy(i, Const.MoveDir_Down, Const.MoveDir_Right);
						break;
						
					case FieldObject.Rail86:
						SetMoveRailEnemy(i, Const.MoveDir_Up, Const.MoveDir_Right);
						break;
						
					// Enemies that are not on a rail stay where they are.
					default:
						nextEnemy[i] = enemy[i];
						nextEnemy[i].nextPosX = enemy[i].posX;
						nextEnemy[i].nextPosY = enemy[i].posY;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Stages a move of every player by (dx, dy), one cell at most. Cells are scanned starting
		/// from the side the move heads toward, so a blocked front player claims its own cell
		/// before anyone behind it picks a target. Moving right, a player at x=3 blocked by a rock
		/// keeps cell 3, and the player at x=2 then finds 3 taken and stays; scanned the other way,
		/// the second player would claim 3 first and the blocked one would overwrite it.
		/// </summary>
		public void MovePlayer(int dx, int dy)
		{
			nextPlayer = new Actor[player.Length];
			
			int sx = 0;//初期位置
			int ex = width - 1;//初期位置
			int sex_dx = 0;
			int dex_dx = width - 1;
			int sey = 0;//初期位置
			int ey = height - 1;//初期位置
			int sey_dy = 0;
			int dey_dy = height - 1;
			
			//反転
			if(dx > 0)
			{
				// For a positive step the scan starts at the far edge (x = width-1 or y =
				// height-1) and walks back toward 0.
				ex = 0;
				sx = width - 1;
			}
			if(dy > 0)
			{
				ey = 0;
				sey = height - 1;
			}
			
			int dx_temp = dx;
			int dy_temp = dy;
			
			// A zero step is turned into -1 only for the loop stride, so that axis is scanned
			// upward; the move itself keeps the stored dx_temp and dy_temp.
			if(dx == 0)
			{
				dx = -1;
			}
			if(dy == 0)
			{
				dy = -1;
			}

			//ベクトルからの描画順
			for(int y = sey;y >= sey_dy && y <= dey_dy;y -= dy)
			{
				// The stride is -dx, which counts down for dx = 1 and up for dx = -1; the bounds
				// keep x inside 0..width-1.
				for(int x = sx;x >= sex_dx && x <= dex_dx;x -= dx)
				{
					int now_pos_id = ConvId(x, y);
					
					if(enemy[now_pos_id] != null)
					{
						// Enemies get their own cell as their attempted target, since players do
						// not push them.
						enemy[now_pos_id].playerMoveX = enemy[now_pos_id].posX;
						enemy[now_pos_id].playerMoveY = enemy[now_pos_id].posY;
					}
					
					if(player[now_pos_id] != null)
					{
						int ix = x + dx_temp;
						int iy = y + dy_temp;
						int id = ConvId(ix, iy);
						
						// The attempted cell is stored even when the move fails; the view and
						// SetSpikeRockDead use it to show a bump in that direction.
						player[now_pos_id].playerMoveX = ix;
						player[now_pos_id].playerMoveY = iy;
						
						if(CanTerrainMove(ix, iy, player[now_pos_id].special))
						{
							// A target that is already claimed in nextPlayer means another player
							// got there first in scan order, so this player stays put.
							if(nextPlayer[id] == null)
							{
								nextPlayer[id] = player[now_pos_id];
								nextPlayer[id].nextPosX = ix;
								nextPlayer[id].nextPosY = iy;
								// Moving onto a hole only sets the Lose pose here; Sync decides
								// whether the player falls.
								if(terrain[id] == FieldObject.Hole)
								{
									nextPlayer[id].SetAnim(Character.Anim.Lose);
								}
							}
							else
							{
								nextPlayer[now_pos_id] = player[now_pos_id];
								nextPlayer[now_pos_id].nextPosX = player[now_pos_id].posX;
								nextPlayer[now_pos_id].nextPosY = player[now_pos_id].posY;
							}
						}
						else
						{
							nextPlayer[now_pos_id] = player[now_pos_id];
							nextPlayer[now_pos_id].nextPosX = player[now_pos_id].posX;
							nextPlayer[now_pos_id].nextPosY = player[now_pos_id].posY;
							switch(terrain[id])
							{
							default:
								D.Assert("Terrain[" + id + "]=" + terrain[id]);
								break;
							case FieldObject.Rock:
							case FieldObject.FireMountain:
								//nothing
								break;
							// Bumping a spike rock costs 1 HP unless the ResistSpikeRockDamage bit
							// is set, and it marks the player as acting, which Sync uses to show
							// the hit and which blocks regeneration that turn; ResetMovePlayer
							// undoes the HP loss from prevHp.
							case FieldObject.SpikeRock:
								if((nextPlayer[now_pos_id].special & (int)Params.SpecialEffect.ResistSpikeRockDamage) == 0)
								{
									nextPlayer[now_pos_id].SetAnim(Character.Anim.Lose);
									
									//ダメージ表示の為
									nextPlayer[now_pos_id].hp --;
									nextPlayer[now_pos_id].isAction = true;
								}
								break;
							}
						}
					}
				}
			}
			
			// Enemies are staged after all players because the rail swap check reads nextPlayer;
			// any cell that ends with both a player and an enemy shows the battle pose on both.
			OnRailsMoveEnemy();
			for(int k = 0;k < nextPlayer.Length;k ++)
			{
				if(nextPlayer[k] != null && nextEnemy[k] != null)
				{
					nextPlayer[k].SetAnim(Character.Anim.Battle);
					nextEnemy[k].SetAnim(Character.Anim.Battle);
				}
			}
		}
		
		const int cSpikeDamage = 1;
		
		/// <summary>
		/// Plays the fall, hands the scene object over to it, and waits until Unity reports that
		/// object destroyed. isExecRolling stays true the whole time so Update does not create a
		/// dead-player view during the fall.
		/// </summary>
		IEnumerator ExecHoleIn(Actor actor)
		{
			if(actor.viewObject != null)
			{
				SoundMan.Play(SndId.SE_ana);

				actor.isExecRolling = true;
				actor.viewObject.SetHoleIn();
				GameObject view_object = actor.viewObject.gameObject;
				actor.viewObject = null;
				while(view_object != null)
				{
					yield return null;
				}
				actor.isExecRolling = false;
			}
		}
		
		/// <summary>
		/// Runs the fall as a sequence on Main, so Sync does not wait for it.
		/// </summary>
		void SetHoleIn(Actor actor)
		{
			Main.Instance.AddSequence(ExecHoleIn(actor));
		}
		
		/// <summary>
		/// Sends the player flying away from the spike rock. Grid y points down and world y up, so
		/// the vector is the reverse of the bump: a bump right (+1, 0) gives (-1, 0), and a bump
		/// down gives (0, +1), upward on screen.
		/// </summary>
		void SetSpikeRockDead(Actor actor)
		{
			UIEffAttack.Create(actor.viewObject.transform.position);
			
			Vector3 move_dir = new Vector3(-(actor.playerMoveX - actor.posX),
			                               (actor.playerMoveY - actor.posY),
			                               0);
			D.DTLog(System.String.Concat("MoveDir:(",move_dir.x,",",move_dir.y,")"));
			
			SoundMan.Play(SndId.SE_lose);
			Main.Instance.AddSequence(ExecRollingOut(actor, move_dir));
		}
		
		/// <summary>
		/// World to screen through the main camera, then to the GUI camera.
		/// </summary>
		Vector3 GetGUIPos(Vector3 world_pos)
		{
			Vector3 screen_pos = Const.mainCamera.WorldToScreenPoint(world_pos);
			Vector3 pos = UIUtil.GetGuiCameraPos(screen_pos);
			return pos;
		}
		
		/// <summary>
		/// True while the point, seen through the GUI camera, is within w by h pixels of the screen
		/// rectangle, so an object is treated as visible until it is fully past the edge.
		/// </summary>
		public static bool IsEnabled(Vector3 pos, float w = 100, float h = 100)
		{
			Vector3 ss_pos = Const.guiCamera.WorldToScreenPoint(pos);
			float ww = w;
			float hh = h;
			if(ss_pos.x + ww < 0)
			{
				return false;
			}
			if(ss_pos.x - ww > Screen.width)
			{
				return false;
			}
			if(ss_pos.y + hh < 0)
			{
				return false;
			}
			if(ss_pos.y - hh > Screen.height)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Plays the hit effect, detaches the view, waits 0.1 seconds of game time, then destroys
		/// it; isExecRolling is true for that interval.
		/// </summary>
		public static IEnumerator ExecEnemyDamage(Actor actor)
		{
			ModelEffect.CreateEffect("effect/eff02", actor.viewObject.transform.position);
			GameObject view_object = actor.viewObject.gameObject;
			actor.viewObject = null;
			actor.isExecRolling = true;
			IEnumerator wait = TimeMan.Wait(0.1f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext()){ yield return null; }
			if(view_object != null)
			{
				GameObject.Destroy(view_object);
			}
			actor.isExecRolling = false;
			yield return null;
		}
		
		/// <summary>
		/// Throws a unit's view off the screen: the direction varies randomly around move_dir using
		/// angle_range, the view moves to the GUI top layer, and it travels over a screen diagonal
		/// while spinning at 720 degrees per second. The loop stops when the rate runs out or the
		/// object leaves the screen, or ends early if the object is destroyed elsewhere; the object
		/// is then destroyed and isExecRolling cleared.
		/// </summary>
		IEnumerator ExecRollingOut(Actor actor, Vector3 move_dir, float angle_range = 60)
		{
			if(actor.viewObject != null)
			{
				actor.isExecRolling = true;
				Vector3 dir = MathUtil.GetRandomVectorXY(move_dir, angle_range * -0.5f, angle_range);
				dir = dir.normalized;
				actor.SetAnim(Character.Anim.Dead);
				
				Vector3 left_top = Const.anchorLeftTopMainCamera;
				Vector3 right_down = Const.anchorRightDownMainCamera;
				
				Vector3 screen_dist = right_down - left_top;
				float screen_length = screen_dist.magnitude * 1;
				
				Vector3 start = GetGUIPos(actor.viewObject.transform.position);
				Vector3 target = GetGUIPos(actor.viewObject.transform.position + dir * screen_length);
				
				MathUtil.RateChanger rate = new MathUtil.RateChanger(0, 1, 2);
				
				// After the layer switch the object is positioned in GUI coordinates, so start and
				// target are converted through GetGUIPos.
				Const.SetObjectLayer(actor.viewObject.gameObject, Const.cGUITopLayer);
				GameObject view_object = actor.viewObject.gameObject;
				view_object.transform.position = start;
				actor.viewObject = null;
				
				Vector3 euler_angle = view_object.transform.rotation.eulerAngles;
				float rotate_speed = 720;
				
				while(rate.Execute(TimeMan.deltaGameTime) && Field.IsEnabled(view_object.transform.position, 100, 100))
				{
					if(view_object == null)
					{
						//消されたら終了
						yield break;
					}
					
					view_object.transform.position = Vector3.Lerp(start, target, MathUtil.Get1IsHighSlow(rate.Get()));
					
					// Keeps the z angle within 0..360 while adding rotation each frame.
					euler_angle.z += rotate_speed * TimeMan.deltaGameTime;
					if(euler_angle.z > 360)
					{
						euler_angle.z -= 360;
					}
					else if(euler_angle.z < 0)
					{
						euler_angle.z += 360;
					}
					view_object.transform.rotation = Quaternion.Euler(euler_angle);
					
					yield return null;
				}
				
				//上に再利用されて、消されている可能性も無きにしもあらず
				if(view_object != null)
				{
					GameObject.Destroy(view_object);
				}
				actor.isExecRolling = false;
				yield return null;
			}
		}
		
		/// <summary>
		/// Resolves one player against one enemy on the same cell and yields a bool last: true
		/// means the player won. Callers read it from Current, so is_tie_battle must be true
		/// exactly when the two HP values are equal; otherwise no branch matches and no bool is
		/// yielded. isSimulation is read once so all branches in this run agree.
		/// </summary>
		IEnumerator OnBattlePlayer(bool is_tie_battle, Actor p, Actor e)
		{
			//For Simulate
			bool is_simulation = isSimulation;
			
			if(!is_simulation)
			{
				UIEffAttack.Create(p.viewObject.transform.position);
			}
			
			// The weaker side loses all its HP and the stronger side loses the weaker side's HP:
			// player 3 against enemy 5 leaves the enemy with 2, and player 5 against enemy 3
			// leaves the player with 2.
			int battle_end_hp = p.hp - e.hp;
			if(battle_end_hp < 0)
			{
				if(!is_tie_battle)
				{
					e.hp -= p.hp;
					p.hp = 0;
					
					if(!is_simulation)
					{
						e.SyncHP();
						
						Vector3 move_dir = new Vector3(p.nextPosX-p.posX, -(p.nextPosY - p.posY), 0);
						move_dir = -move_dir;
						if(move_dir.sqrMagnitude < 0.1f)
						{
							move_dir = new Vector3(e.nextPosX-e.posX, -(e.nextPosY - e.posY), 0);
						}
						SoundMan.Play(SndId.SE_lose);
						
						e.SetAnim(Character.Anim.Idol);
						
						Main.Instance.AddSequence(ExecRollingOut(p, move_dir));
					}
					
					yield return false;
				}
			}
			else if(battle_end_hp == 0)
			{
				if(is_tie_battle)
				{
					if(!is_simulation)
					{
						SoundMan.Play(SndId.SE_even);
						
						UIMain1.SetVisibleRetire(false);
	
						// tieWinRate is a percentage, so 40 becomes 0.4 for the tie game; the
						// outcome is read back from the player's HP once that game finishes.
						TieBattle.Create(p, e, tieWinRate/100.0f);
						
						while(TieBattle.IsExec())
						{
							yield return null;
						}
						
						UIMain1.SetVisibleRetire(true);
						TieBattleSlot.UpdateTieWinRate();
						
						// The winner of a tie is left with 1 HP and the loser with 0.
						if(p.hp > 0)
						{
							//P Win
							p.hp = 1;
							e.hp = 0;
							p.SyncHP();
							yield return true;
						}
						else
						{
							//E Win
							p.hp = 0;
							e.hp = 1;
							e.SyncHP();
							yield return false;
						}
					}
					else
					{
						// Simulation cannot play the tie game, so a tie always counts as a loss
						// there, which makes the search avoid ties.
						SoundMan.Play(SndId.SE_lose);
						
						p.hp = 0;
						e.hp = 1;
						e.SyncHP();
						
						yield return false;
					}
				}
			}
			else
			{
				if(!is_tie_battle)
				{
					p.hp -= e.hp;
					e.hp = 0;
					
					if(!is_simulation)
					{
						p.SyncHP();
						SoundMan.Play(SndId.SE_win);
						Vector3 move_dir = new Vector3(p.nextPosX-p.posX, -(p.nextPosY - p.posY), 0);
						if(move_dir.sqrMagnitude < 0.1f)
						{
							move_dir = new Vector3(e.nextPosX-e.posX, -(e.nextPosY - e.posY), 0);
							move_dir = -move_dir;
						}
						
						p.SetAnim(Character.Anim.Idol);
						Main.Instance.AddSequence(ExecEnemyDamage(e));
					}
					yield return true;
				}
			}
		}
		
		/// <summary>
		/// Forwards the rate to every staged actor; MovePlayer must have run first, since a null
		/// staged array makes the foreach throw.
		/// </summary>
		public void SyncAnimationRate(float rate)
		{
			foreach(Actor act in nextPlayer)
			{
				if(act != null)
				{
					act.SyncAnimationRate(rate);
				}
			}
			
			foreach(Actor act in nextEnemy)
			{
				if(act != null)
				{
					act.SyncAnimationRate(rate);
				}
			}
		}
		
		/// <summary>
		/// Undoes the staged move on every staged actor; nextPlayer and nextEnemy stay in place, so
		/// Sync can still commit them.
		/// </summary>
		public void ResetMovePlayer()
		{
			foreach(Actor act in nextPlayer)
			{
				if(act != null)
				{
					act.ResetMovePlayer();
				}
			}
			
			foreach(Actor act in nextEnemy)
			{
				if(act != null)
				{
					act.ResetMovePlayer();
				}
			}
		}
		
		/// <summary>
		/// Dead players are included unless their view is still playing its dead-in animation.
		/// </summary>
		public void SetAnimAll(Character.Anim anim)
		{
			for(int i = 0;i < player.Length;i ++)
			{
				if(player[i] != null)
				{
					player[i].SetAnim(anim);
				}
			}
			
			int d_count = deadPlayer.Count;
			for(int i = 0;i < d_count;i ++)
			{
				if(deadPlayer[i].viewObject != null && !deadPlayer[i].viewObject.IsExecDeadIn())
				{
					deadPlayer[i].SetAnim(anim);
				}
			}
		}
		
		public void SetAnimLose()
		{
			SetAnimAll(Character.Anim.Lose);
		}
		public void SetAnimWin()
		{
			SetAnimAll(Character.Anim.Win);
		}
		
		public void SetAnimIdol()
		{
			SetAnimAll(Character.Anim.Idol);
		}
		
		/// <summary>
		/// Same contiguous rail range test as IsCanPlacePlayer.
		/// </summary>
		bool IsRail(int terrain_id)
		{
			return FieldObject.Rail22 <= terrain[terrain_id]
				&& terrain[terrain_id] <= FieldObject.Rail86;
		}
		
		/// <summary>
		/// Looks at staged enemies by the cell they are staged into and reports whether any of
		/// those cells is a rail.
		/// </summary>
		public bool IsSoundOnRailEnemy()
		{
			for(int i = 0;i < nextEnemy.Length;i ++)
			{
				if(nextEnemy[i] != null)
				{
					if(IsRail(i))
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Ends a turn for one enemy without regeneration and clears its cell on death; the index
		/// is taken from the position before Sync runs. SyncOnePlayer does the same for players.
		/// </summary>
		public void SyncOneEnemy(Actor e)
		{
			int id = ConvId(e.posX, e.posY);
			
			if(!e.Sync(false))
			{
				//viewObject破棄は見てくれる、見えなくされる
				enemy[id] = null;
			}
		}
		
		public void SyncOnePlayer(Actor e)
		{
			int id = ConvId(e.posX, e.posY);
			
			if(!e.Sync(false))
			{
				//viewObject破棄は見てくれる、見えなくされる
				player[id] = null;
			}
		}
		
		/// <summary>
		/// Rolls a drop only while the stage's item limit is not reached; the drop is chosen from
		/// the current combo, recorded in prefs at once, and queued with its cell.
		/// </summary>
		void OnItemDropCheck(List<ItemObj> obj_list, int id)
		{
			if(item.Count < Params.stage[stageId].itemNumMax)
			{
				Item obtain = Params.stage[stageId].GetDropItem(combo);
				
				if(obtain != Item.None)
				{
					PrefsMan.AddStageGetItemData(obtain);
					
					obj_list.Add(new ItemObj(obtain, id));
				}
			}
		}
		
		/// <summary>
		/// Fires one beam from a mountain cell in one direction. Every player on the line gets 0
		/// HP; rocks, enemies and terrain do not stop it. Dead players stay on the board here and
		/// the last loop of Sync moves them to deadPlayer. Outside simulation it plays a
		/// direction-specific effect and ends with a one-second game-time wait.
		/// </summary>
		IEnumerator ExecFireOne(int start_pos_id, int dx, int dy)
		{
			bool is_simulation = isSimulation;
			int ix = ConvX(start_pos_id);
			int iy = ConvY(start_pos_id);
			
			// World y is the negative of grid y, so (dx, -dy) points the fly-out along the beam.
			Vector3 move_dir = new Vector3(dx, -dy);
			
			if(!is_simulation)
			{
				Vector3 pos = terrainObj[start_pos_id].transform.position;
				if(dy == -1)//2
				{
					GameObject obj = ModelEffect.CreateEffect("effect/eff05_1", pos);
					obj.transform.parent = terrainObjTop.transform;
				}
				else if(dy == 1)//8
				{
					GameObject obj = ModelEffect.CreateEffect("effect/eff05_2", pos);
					obj.transform.parent = terrainObjTop.transform;
				}
				else if(dx == 1)//6
				{
					GameObject obj = ModelEffect.CreateEffect("effect/eff05_3", pos);
					obj.transform.parent = terrainObjTop.transform;
				}
				else if(dx == -1)//4
				{
					GameObject obj = ModelEffect.CreateEffect("effect/eff05_4", pos);
					obj.transform.parent = terrainObjTop.transform;
				}
			}
			
			while(true)
			{
				ix += dx;
				iy += dy;
				if(0 <= ix && ix < width
					&& 0 <= iy && iy < height)
					{
					int now_pos_id = ConvId(ix, iy);
					if(player[now_pos_id] != null)
					{
						// Setting exactly 0 matters because the last loop in Sync checks for hp ==
						// 0.
						player[now_pos_id].hp = 0;
						if(player[now_pos_id].viewObject != null && !is_simulation)
						{
							Main.Instance.AddSequence(ExecRollingOut(player[now_pos_id], move_dir));
						}
					}
				}
				else
				{
					break;
				}
			}
			
			if(!is_simulation)
			{
				IEnumerator wait = TimeMan.Wait(1, TimeMan.ELevel.GameTime);
				while(wait.MoveNext()){ yield return null; }
			}
		}
		
		/// <summary>
		/// True while any mountain that fired is still animating its counter; indices in shot_fire
		/// point into fireMt.
		/// </summary>
		bool IsExecCountAnim(List<int> shot_fire)
		{
			int count = shot_fire.Count;
			for(int i = 0;i < count;i ++)
			{
				if(terrainObj[fireMt[shot_fire[i]].terrainId].GetComponent<Laser>().IsExecCountAnim())
				{
					return true;
				}
			}
			return false;
		}
		
		
		/// <summary>
		/// Advances all fire mountains by one turn. Mountains whose cell is no longer FireMountain
		/// (for example after RemoveTerrain) are dropped, every counter is ticked, and the ones
		/// that reach zero fire. Outside simulation the shots run as parallel sequences that this
		/// coroutine waits for; in simulation each shot runs to its end at once.
		/// </summary>
		IEnumerator SyncFire()
		{
			bool is_simulation = isSimulation;
			
			//FireMountain無くなった時に消す
			fireMt.RemoveAll(x =>
			{
				// Keep only entries whose cell still holds a fire mountain.
				return !(terrain[x.terrainId] == FieldObject.FireMountain);
			});

			List<int> shot_fire = new List<int>();
			
			int fire_mt_count = fireMt.Count;
			for(int i = 0;i < fire_mt_count;i ++)
			{
				// A firing mountain first shows 0, and its reloaded counter is shown after the
				// beams finish.
				if(fireMt[i].Sync())
				{
					if(!is_simulation)
					{
						terrainObj[fireMt[i].terrainId].GetComponent<Laser>().SetNum(0, false);
					}
					shot_fire.Add(i);
				}
				else
				{
					if(!is_simulation)
					{
						terrainObj[fireMt[i].terrainId].GetComponent<Laser>().SetNum(fireMt[i].turnLeft, false);
					}
				}
			}
			
			int count = shot_fire.Count;
			
			//Test用に 数値がぱっとなるのではなくて、下がってからレーザー撃たないと
			if(!is_simulation)
			{
				while(IsExecCountAnim(shot_fire))
				{
					yield return null;
				}
			}
			
			//撃てる順
			for(int shot_id = 0;shot_id < count;shot_id ++)
			{
				int i = shot_fire[shot_id];
				// shotDir 0 fires in all four directions; any other value fires only toward that
				// direction constant.
				if(fireMt[i].shotDir == 0)
				{
					if(!is_simulation)
					{
						Main.Instance.AddSequence(cExecFireOne, ExecFireOne(fireMt[i].terrainId, 1, 0));
						Main.Instance.AddSequence(cExecFireOne, ExecFireOne(fireMt[i].terrainId, -1, 0));
						Main.Instance.AddSequence(cExecFireOne, ExecFireOne(fireMt[i].terrainId, 0, 1));
						Main.Instance.AddSequence(cExecFireOne, ExecFireOne(fireMt[i].terrainId, 0, -1));
					}
					else
					{
						// In simulation ExecFireOne never yields, so each MoveNext loop finishes
						// the shot in one pass.
						IEnumerator exec;
						exec = ExecFireOne(fireMt[i].terrainId, 1, 0);
						while(exec.MoveNext()){}
						
						exec = ExecFireOne(fireMt[i].terrainId, -1, 0);
						while(exec.MoveNext()){}
						
						exec = ExecFireOne(fireMt[i].terrainId, 0, 1);
						while(exec.MoveNext()){}
						
						exec = ExecFireOne(fireMt[i].terrainId, 0, -1);
						while(exec.MoveNext()){}
					}
				}
				else if(!is_simulation)
				{
					switch(fireMt[i].shotDir)
					{
					case Const.MoveDir_Up:
						Main.Instance.AddSequence(cExecFireOne, ExecFireOne(fireMt[i].terrainId, 0, -1));
						break;
					case Const.MoveDir_Left:
						Main.Instance.AddSequence(cExecFireOne, ExecFireOne(fireMt[i].terrainId, -1, 0));
						break;
					case Const.MoveDir_Right:
						Main.Instance.AddSequence(cExecFireOne, ExecFireOne(fireMt[i].terrainId, 1, 0));
						break;
					case Const.MoveDir_Down:
						Main.Instance.AddSequence(cExecFireOne, ExecFireOne(fireMt[i].terrainId, 0, 1));
						break;
					default:
						D.Assert(false, "ShorDirFail:" + fireMt[i].shotDir);
						break;
					}
				}
				else
				{
					IEnumerator exec;
					switch(fireMt[i].shotDir)
					{
					case Const.MoveDir_Up:
						exec = ExecFireOne(fireMt[i].terrainId, 0, -1);
						while(exec.MoveNext()){}
						break;
					case Const.MoveDir_Left:
						exec = ExecFireOne(fireMt[i].terrainId, -1, 0);
						while(exec.MoveNext()){}
						break;
					case Const.MoveDir_Right:
						exec = ExecFireOne(fireMt[i].terrainId, 1, 0);
						while(exec.MoveNext()){}
						break;
					case Const.MoveDir_Down:
						exec = ExecFireOne(fireMt[i].terrainId, 0, 1);
						while(exec.MoveNext()){}
						break;
					default:
						D.Assert(false, "ShorDirFail:" + fireMt[i].shotDir);
						break;
					}
				}
			}
			
			// Beams queued under the shared key are waited for together, and the sound plays once
			// however many mountains fired.
			if(!is_simulation && Main.Instance.IsExecSequence(cExecFireOne))
			{
				SoundMan.Play(SndId.SE_beam);
				
				while(Main.Instance.IsExecSequence(cExecFireOne))
				{
					yield return null;
				}
				
				for(int shot_id = 0;shot_id < count;shot_id ++)
				{
					int i = shot_fire[shot_id];
					// turnLeft was already reset to turnMax by FireMountain.Sync, so this shows
					// the new countdown.
					terrainObj[fireMt[i].terrainId].GetComponent<Laser>().SetNum(fireMt[i].turnLeft, false);
				}
					
				while(IsExecCountAnim(shot_fire))
				{
					yield return null;
				}
			}
			
			yield return null;
		}
		
		/// <summary>
		/// enemyPattern -1 brings in the next wave only when the board has no enemies; 0 keeps
		/// adding waves until the board holds startEnemyNum enemies or no waves are left. With
		/// startEnemyNum 3, one enemy left and waves of one, two waves are added. Positive patterns
		/// are handled by the timer in Sync.
		/// </summary>
		public IEnumerator ExecAddEnemy()
		{
			//Add enemy
			if(enemyPattern == -1)
			{
				if(GetEnemyCount() <= 0
					&&
					leftEnemySet.Count > 0)
				{
					IEnumerator exec_add = AddFromLeftEnemySet();
					while(exec_add.MoveNext()){ yield return null; }
				}
			}
			else if(enemyPattern == 0)
			{
				while(GetEnemyCount() < startEnemyNum
					&&
					leftEnemySet.Count > 0)
				{
					IEnumerator exec_add = AddFromLeftEnemySet();
					while(exec_add.MoveNext()){ yield return null; }
				}
			}
		}
		
		/// <summary>
		/// Commits the staged turn and runs its results in a fixed order: battles with unequal HP,
		/// ties, holes and spikes, item drops and combo, end-of-turn for every actor with
		/// regeneration, new waves, the wave timer, fire mountains, clearing players killed by
		/// beams, and finally the snapshot. Every stamina point pays for one call.
		/// </summary>
		public IEnumerator Sync()
		{
			// Without a staged move there is nothing to commit, and stamina is not spent.
			if(nextPlayer == null) yield break;
			
			if(nextEnemy != null)
			{
				// Enemies are swapped first so the battle checks below compare each staged player
				// with the enemy staged into the same cell.
				enemy = nextEnemy;
				nextEnemy = null;
			}

			int item_box_top = item.Count;
			List<ItemObj> item_obj_list = new List<ItemObj>();
			
			stamina --;
			int now_combo = 0;
			
			//Update Player
			player = nextPlayer;
			nextPlayer = null;

			// Views are told their movement has ended before any battle effect plays.
			if(!isSimulation)
			{				
				for(int id = 0;id < player.Length;id ++)
				{
					if(player[id] != null && player[id].viewObject != null)
					{
						player[id].viewObject.SetLerpEnd();
					}
					if(enemy[id] != null && enemy[id].viewObject != null)
					{
						enemy[id].viewObject.SetLerpEnd();
					}
				}
			}
			
			// First pass: only cells with unequal HP battle, so every clear win or loss is settled
			// before any tie game starts.
			for(int i = 0;i < player.Length;i ++)
			{
				if(player[i] != null)
				{
					if(enemy[i] != null)
					{
						//この時にはNext力がはいってる
						if(player[i].hp != enemy[i].hp)
						{
							// Both sides are marked as acting, so neither regenerates this turn.
							player[i].isAction = true;
							enemy[i].isAction = true;
							
							IEnumerator exec_battle = OnBattlePlayer(false, player[i], enemy[i]);
							while(exec_battle.MoveNext()){ yield return null; }
							bool is_win = (bool)exec_battle.Current;
							if((!isSimulation) && is_win)
							{
								OnItemDropCheck(item_obj_list, i);
							}
							now_combo ++;
						}
					}
					else
					{
						// A player alone on a hole falls and dies unless the FloatOverHole bit is
						// set. A player alone whose isAction flag was set by a spike hit in
						// MovePlayer shows the hit or the spike death.
						if(terrain[i] == FieldObject.Hole)
						{
							if((player[i].special & (int)Params.SpecialEffect.FloatOverHole) == 0)
							{
								player[i].isAction = true;
								player[i].hp = 0;
								if(!isSimulation)
								{
									SetHoleIn(player[i]);
								}
							}
						}
						else if(player[i].isAction)
						{
							if(!isSimulation)
							{
								if(player[i].hp <= 0)
								{
									SetSpikeRockDead(player[i]);
								}
								else
								{
									SoundMan.Play(SndId.SE_juu);
									UIEffDamage.Create(player[i].viewObject.transform.position);
								}
							}
						}
					}
				}
			}
			
			// Second pass: tied cells. A cell settled in the first pass now holds an enemy at 0 HP
			// and a player above 0, so it cannot tie again.
			for(int i = 0;i < player.Length;i ++)
			{
				if(player[i] != null && enemy[i] != null)
				{
					if(player[i].hp == enemy[i].hp)
					{
						//この時にはNext力がはいってる
						player[i].isAction = true;
						enemy[i].isAction = true;
						
						IEnumerator exec_battle = OnBattlePlayer(true, player[i], enemy[i]);
						while(exec_battle.MoveNext()){ yield return null; }
						bool is_win = (bool)exec_battle.Current;
						
						if((!isSimulation) && is_win)
						{
							OnItemDropCheck(item_obj_list, i);
						}
						now_combo ++;
					}
				}
			}
			
			if(!isSimulation)
			{
				if(item_obj_list.Count > 0)
				{
					// Drops are ordered by column from right to left, and the stack is capped at
					// 10 icons whatever the stage limit; slot numbers continue from the item count
					// at the start of this turn.
					item_obj_list.Sort(
						(a, b) =>
						{
							return ConvX(b.posId) - ConvX(a.posId);
						}
					);
					
					for(int i = 0;i < item_obj_list.Count;i ++)
					{
						if(item.Count < 10)
						{
							int count_id = item_box_top + i;
							item.Add(item_obj_list[i].itemId);
							int ix = ConvX(item_obj_list[i].posId);
							int iy = ConvY(item_obj_list[i].posId);
							GameObject item_obj = item_obj_list[i].CreateDropItem(terrainLoader, playerTop, ix, iy, count_id);
							itemObj.Add(item_obj);
						}
					}
				}
				
				// Any battle this turn adds to the combo; a turn without one resets it to 0. Drops
				// and combo change only outside simulation.
				if(now_combo > 0)
				{
					combo += now_combo;
				} 
				else 
				{
					combo = 0;
				}
				
				yield return null;
			}
			
			//Enemy リセットされたのでもう一度位置セット
			for(int i = 0;i < player.Length;i ++)
			{
				if(player[i] != null)
				{
					// Positions are rebuilt from the array index because staging only wrote
					// nextPos; the setters also move the old values into prevPos.
					player[i].posX = ConvX(i);
					player[i].posY = ConvY(i);
					if(!player[i].Sync(true))
					{
						// Players that died in battle or in a hole go to deadPlayer here; dead
						// enemies are only removed from the board.
						deadPlayer.Add(player[i]);
						player[i] = null;
					}
				}
				
				if(enemy[i] != null)
				{
					enemy[i].posX = ConvX(i);
					enemy[i].posY = ConvY(i);
					if(!enemy[i].Sync(true))
					{
						enemy[i] = null;
					}
				}
			}
			
			//Add enemy
			IEnumerator exec_add_enemy = ExecAddEnemy();
			while(exec_add_enemy.MoveNext()){ yield return null; }
			
			// A positive timer counts down each turn; when it reaches 0 the next wave arrives and
			// the timer reloads to enemyPattern. With enemyPattern 3, a wave arrives every third
			// turn while waves remain.
			if(updateLeftTurn > 0)
			{
				updateLeftTurn --;
				if(updateLeftTurn <= 0)
				{
					if(leftEnemySet.Count > 0)
					{
						IEnumerator exec_add = AddFromLeftEnemySet();
						while(exec_add.MoveNext()){ yield return null; }
					}
					
					updateLeftTurn = enemyPattern;
				}
			}
			
			//FireMountain の更新
			IEnumerator exec = SyncFire();
			while(exec.MoveNext()){ yield return null; }
			
			//Deadの管理
			for(int i = 0;i < player.Length;i ++)
			{
				// Beams from this turn's fire left players at exactly 0 HP, and they are moved to
				// deadPlayer here.
				if(player[i] != null)
				{
					if(player[i].hp == 0)
					{
						deadPlayer.Add(player[i]);
						player[i] = null;

					}
				}
			}
			
			// Outside simulation this records the snapshot after every turn, so RecoverData can
			// return to any recorded turn.
			SyncAllDeckRefPlayer();
		}
		
		int GetEnemyCount()
		{
			int ret = 0;
			for(int i = 0;i < enemy.Length;i ++)
			{
				if(enemy[i] != null)
				{
					ret ++;
				}
			}
			return ret;
		}

		/// <summary>
		/// Creates views for every actor on the board, skipped in simulation; enemies still waiting
		/// in waves get theirs in AddFromLeftEnemySet.
		/// </summary>
		public void CreateImmidiate()
		{
			if(!isSimulation)
			{
				foreach(Actor act in player)
				{
					if(act != null)
					{
						act.CreateViewObject(playerTop.transform, terrainLoader);
					}
				}
				
				foreach(Actor act in enemy)
				{
					if(act != null)
					{
						act.CreateViewObject(enemyTop.transform, terrainLoader);
					}
				}
			}
		}
		
		/// <summary>
		/// Enemies count as alive while any stand on the board or any wave is left, even an empty
		/// one.
		/// </summary>
		public bool IsLiveEnemy()
		{
			foreach(Actor act in enemy)
			{
				if(act != null)
				{
					return true;
				}	
			}
			if(leftEnemySet.Count > 0)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Lost when stamina is used up while enemies remain, or when no player is on the board.
		/// Running out of stamina with no enemies left is not a loss.
		/// </summary>
		public bool IsLose()
		{
			if(IsLiveEnemy())
			{
				if(stamina <= 0)
				{
					return true;
				}
			}
			foreach(Actor act in player)
			{
				if(act != null)
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Won only when not lost and no enemy stands on the board or waits in a wave, so a board
		/// with no players at all counts as a loss.
		/// </summary>
		public bool IsWin()
		{
			if(!IsLose())
			{
				foreach(Actor act in enemy)
				{
					if(act != null)
					{
						return false;
					}
				}
				if(leftEnemySet.Count > 0)
				{
					return false;
				}
				return true;
			}
			return false;
		}
		
		public bool IsEnd()
		{
			return IsWin() || IsLose();
		}
		
		/// <summary>
		/// These properties read the stage table on every call, so changing stageId changes all of
		/// them at once.
		/// </summary>
		public Params.Stage stage{ get{ return Params.stage[stageId]; } }
		
		public int enemyPattern{ get{ return Params.stage[stageId].enemyPattern; } }
		public float itemProb{ get{ return Params.stage[stageId].itemProb; } }
		public float attack1DropProb{ get{ return Params.stage[stageId].attack1DropProb; } }
		public float addStaminaDropProb{ get{ return Params.stage[stageId].addStaminaDropProb; } }
		public float heal1DropProb{ get{ return Params.stage[stageId].heal1DropProb; } }
		public float removeTerrain1DropProb{ get{ return Params.stage[stageId].removeTerrain1DropProb; } }
		public float coinDropProb{ get{ return Params.stage[stageId].coinDropProb; } }
		
		public int maxStamina{ get{ return Params.stage[stageId].stamina; } }
		public int liveExp{ get{ return Params.stage[stageId].liveExp; } }
		public int staminaExp{ get{ return Params.stage[stageId].staminaExp; } }
		
		/// <summary>
		/// Score is live players times liveExp plus remaining stamina times staminaExp: 3 players,
		/// liveExp 100, stamina 5 and staminaExp 20 give 400, which is converted to stars. Items
		/// and stage data are saved before the result screen waits for a button, and the chosen
		/// button is yielded last.
		/// </summary>
		public IEnumerator ExecApplyWinData(bool is_set_star)
		{
			int live_num = 0;
			foreach(Actor act in player)
			{
				if(act != null)
				{
					live_num ++;
				}
			}
			int now_exp = live_num * liveExp + stamina * staminaExp;
			int now_star = Params.stage[stageId].GetStarNum(now_exp);
			
			UIPartsGold.SetVisible(true, false, Const.cGUIUpperLayer);
			UIPartsGold.SetForceGoldNum(PrefsMan.gold);
			UIMain2.SetIsAutoNum(false);
			UIResult.Create(now_star, itemObj);
			
			SyncItem();
			PrefsMan.SyncStageData();
			Params.stage[stageId].SetWinStar(now_exp, stamina);
			
			while(UIResult.sButtonGoto == UIResult.ButtonGoto.None)
			{
				yield return null;
			}
			
			UIResult.Close();
			UIPartsGold.SetVisible(false, false, Const.cGUIUpperLayer);
			
			while(UIResult.IsExec())
			{
				yield return null;
			}
			
			UIMain2.SetIsAutoNum(true);
			UIPartsGold.SetAutoGoldSet(true);
			yield return UIResult.sButtonGoto;
		}
		
		/// <summary>
		/// Rebuilds livePlayer from the board in index order and records the snapshot; in
		/// simulation neither happens.
		/// </summary>
		public void SyncAllDeckRefPlayer()
		{
			if(!isSimulation)
			{
				livePlayer = new List<Actor>();
				for(int i = 0;i < player.Length;i ++)
				{
					if(player[i] != null)
					{
						livePlayer.Add(player[i]);
					}
				}
				RecordNowData();
			}
		}
		
		/// <summary>
		/// Stamina, the wave timer and the combo live in the Field's own memory store, so the copy
		/// constructor copies them through these properties.
		/// </summary>
		public int stamina{
			get{ return GetI((int)EMem.Stamina); }
			set{ SetI((int)EMem.Stamina, value); }
		}
		public int updateLeftTurn{
			get{ return GetI((int)EMem.UpdateLeftTurn); }
			set{ SetI((int)EMem.UpdateLeftTurn, value); }
		}
		public int combo{
			get{ return GetI((int)EMem.Combo); }
			set{ SetI((int)EMem.Combo, value); }
		}
		
		/// <summary>
		/// Percentage from the parameter table; OnBattlePlayer divides it by 100.
		/// </summary>
		public int tieWinRate{ get{ return Params.GetTieWinRate(); } }
		
		/// <summary>
		/// Places the starting enemies and builds the wave queue. Fixed start enemies keep their
		/// exact cell and their stage moveDir, which may be negative for rail logic; each
		/// enemyStartSet entry is placed on a random free cell. startEnemyNum counts both kinds and
		/// is the target that pattern 0 refills to.
		/// </summary>
		void ResetLeftEnemySet()
		{
			List<Actor> fix_list = new List<Actor>();
			List<Actor> all_list = new List<Actor>();
			foreach(Params.Stage.FixDat f in Params.stage[stageId].enemyStartFixSet)
			{
				string e_id = f.id;
				int ix = f.x;
				int iy = f.y;
				int move_dir = f.moveDir;
				Actor new_actor = new Actor(Params.enemy[e_id], ix, iy);
				new_actor.moveDir = move_dir;
				new_actor.prevMoveDir = move_dir;
				fix_list.Add(new_actor);
				all_list.Add(new_actor);
				AddEnemy(new_actor, true);
			}
			
			int[] id_array = MathUtil.CreateShuffleIdArray(Params.stage[stageId].enemyStartSet.Count);
			
			// One enemy per enemyStartSet entry, read in list order; -1, -1 sends each to a random
			// cell without the Enemy marker.
			for(int i = 0;i < id_array.Length;i ++)
			{
				string new_id = Params.stage[stageId].enemyStartSet[i].id;
				
				Actor new_actor = new Actor(Params.enemy[new_id], -1, -1);
				fix_list.Add(new_actor);
				all_list.Add(new_actor);
				AddEnemy(new_actor);
			}
			
			leftEnemySet = new List<List<Actor>>();
			// Wave actors are created now with their stage coordinates but are not placed until
			// AddFromLeftEnemySet.
			foreach(List<Params.Stage.FixDat> l in Params.stage[stageId].enemyAddSet)
			{
				List<Actor> tmp_left_enemy_set = new List<Actor>();
				int[] l_id_array = MathUtil.CreateShuffleIdArray(l.Count);
				for(int i = 0;i < l_id_array.Length;i ++)
				{
					string left_id = l[i].id;
					
					int ix = l[i].x;
					int iy = l[i].y;
					
					Actor new_actor = new Actor(Params.enemy[left_id], ix, iy);
					all_list.Add(new_actor);
					tmp_left_enemy_set.Add(new_actor);
				}
				leftEnemySet.Add(tmp_left_enemy_set);
			}
			startEnemyNum = fix_list.Count;
		}
		
		/// <summary>
		/// Counts waves, not enemies.
		/// </summary>
		public int leftEnemyNum{ get{ return leftEnemySet.Count; } }
		
		public string hint{
			get{
				return stage.hint;
			}
		}
		
		/// <summary>
		/// Stamina spent so far: stage stamina 20 with 13 left gives 7.
		/// </summary>
		public int hintStartIndex{
			get{
				return stage.stamina - stamina;
			}
		}
		
		/// <summary>
		/// The gold price grows by the multiplier once per full step of spent stamina: with a step
		/// of 3 and 7 spent, step is 2 and the price is start * multiplier * multiplier. The step
		/// size has to be positive, since integer division by 0 throws.
		/// </summary>
		public int showHintGold{
			get{
				
				int step = hintStartIndex / DataMan.GetI(EId.HintStepNum);
				float ret = DataMan.GetF(EId.HintStartGold);
				
				for(int i = 0;i < step;i ++)
				{
					ret *= DataMan.GetF(EId.HintMultiGold);
				}
				return (int)ret;
			}
		}

		/// <summary>
		/// Hints stay hidden while a player move is in progress.
		/// </summary>
		public bool isShowHint
		{
			get{
				if(isMovePlayer)
				{
					return false;
				}
				return stage.isShowHint;
			}
		}
		
		/// <summary>
		/// Holes, spike rocks and fire mountains count anywhere, including the ring; rocks count
		/// only inside, since ring rocks are the wall.
		/// </summary>
		public bool HasRemovableTerrain()
		{
			for(int i = 0;i < terrain.Length;i ++)
			{
				if(terrain[i] == FieldObject.Hole
					|| terrain[i] == FieldObject.SpikeRock
					|| terrain[i] == FieldObject.FireMountain)
					{
					return true;
				}
				if(IsSideWall(i))
				{
					//外周
				}
				else
				{
					if(terrain[i] == FieldObject.Rock)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// A ring cell goes back to Rock so the wall stays closed; interior cells become Empty. The
		/// scene object is kept with its renderers hidden, and the change is recorded and written
		/// to prefs at once.
		/// </summary>
		public void RemoveTerrain(int id)
		{
			if(IsSideWall(id))
			{
				terrain[id] = FieldObject.Rock;
			}
			else
			{
				terrain[id] = FieldObject.Empty;
			}
			if(terrainObj[id] != null)
			{
				// A spike rock's model holds its renderers below its root.
				foreach(Renderer r in terrainObj[id].GetComponentsInChildren<Renderer>())
				{
					r.enabled = false;
				}
			}
			
			// RecordNowData runs before Save because Save reads recordData, which is created on
			// the first recording.
			RecordNowData();
			Save();
		}
		
		/// <summary>
		/// Joins the item enum names with a comma after each one, including the last.
		/// </summary>
		public string GetItemString()
		{
			string ret = string.Empty;
			foreach(Item item_value in item)
			{
				ret = ret + System.Enum.GetName(typeof(Item), item_value) + ",";
			}
			return ret;
		}
		
		public void SyncItem()
		{
			PrefsMan.itemStack = item;
		}
		
		/// <summary>
		/// maxHp is raised first so the hp increase is not cut off by the old cap; prevHp is
		/// updated so a later ResetMovePlayer keeps the new HP.
		/// </summary>
		public void AddPlayerHp()
		{
			foreach(Actor act in player)
			{
				if(act != null)
				{
					act.maxHp = act.maxHp + Params.GetAddHp();
					act.hp = act.hp + Params.GetAddHp();
					act.prevHp = act.hp;
					act.SyncHP();
				}
			}
		}
		
		/// <summary>
		/// Compares the two lists pair by pair, so item must have at least as many entries as
		/// itemObj; RecoverData trims itemObj before calling it.
		/// </summary>
		bool IsMisMatchItemObj()
		{
			for(int i = 0;i < itemObj.Count;i ++)
			{
				if(item[i] != itemObj[i].GetComponent<ItemIcon>().itemId)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Writes the whole snapshot history, not only the latest turn.
		/// </summary>
		public void Save()
		{
			PrefsMan.nowFieldData = recordData.ToString();
		}
		
		/// <summary>
		/// Rolls the board back to snapshot id: later snapshots are dropped, counters restored, all
		/// current views sent to their death, and actors, waves, terrain, fire mountains and items
		/// rebuilt from the JSON. Restored actors have no views yet. Combo is not part of a
		/// snapshot.
		/// </summary>
		public void RecoverData(int id)
		{
			JSONNode node = recordData[id];
			//接続切断
			while(recordData.Count > (id + 1))
			{
				recordData.Remove(recordData.Count-1);
			}
			
			stamina = node["stamina"].AsInt;
			updateLeftTurn = node["updateLeftTurn"].AsInt;
			
			// Old dead-player views are cleared before the list is replaced, so no view is left
			// without an owner.
			foreach(Actor act in deadPlayer)
			{
				if(act.viewObject != null)
				{
					act.viewObject.CallDead();
				}
			}
			deadPlayer = new List<Actor>();
			if(node.ContainsKey("deadPlayer"))
			{
				foreach(JSONNode actor_n in node["deadPlayer"].AsArray)
				{
					deadPlayer.Add(new Actor(actor_n.ToString()));
				}
			}
			
			foreach(Actor act in player)
			{
				if(act != null)
				{
					act.viewObject.CallDead();
				}
			}
			foreach(Actor act in enemy)
			{
				if(act != null)
				{
					act.viewObject.CallDead();
				}
			}
			
			// Actors are put back at the cell given by their own saved position, since snapshots
			// store them as lists without their index.
			player = new Actor[width*height];
			if(node.ContainsKey("player"))
			{
				foreach(JSONNode actor_n in node["player"].AsArray)
				{
					Actor act = new Actor(actor_n.ToString());
					player[ConvId(act.posX, act.posY)] = act;
				}
			}
			
			enemy = new Actor[width*height];
			if(node.ContainsKey("enemy"))
			{
				foreach(JSONNode actor_n in node["enemy"].AsArray)
				{
					Actor act = new Actor(actor_n.ToString());
					enemy[ConvId(act.posX, act.posY)] = act;
				}
			}
			
			leftEnemySet = new List<List<Actor>>();
			if(node.ContainsKey("leftEnemySet"))
			{
				foreach(JSONNode actor_list_n in node["leftEnemySet"].AsArray)
				{
					List<Actor> left_enemy = new List<Actor>();
					foreach(JSONNode actor_n in actor_list_n.AsArray)
					{
						Actor act = new Actor(actor_n.ToString());
						left_enemy.Add(act);
					}
					leftEnemySet.Add(left_enemy);
				}
			}
			
			if(node.ContainsKey("terrain"))
			{
				int terrain_id = 0;
				foreach(JSONNode n in node["terrain"].AsArray)
				{
					string str = (string)n;
					// Terrain is stored by enum name, so renaming a FieldObject member makes
					// Enum.Parse fail on older snapshots.
					FieldObject fo = (FieldObject)System.Enum.Parse(typeof(FieldObject), str);
					terrain[terrain_id] = fo;
					if(terrainObj[terrain_id] != null)
					{
						if(terrain[terrain_id] == FieldObject.Empty)
						{
							terrainObj[terrain_id].renderer.enabled = false;
						}
						else
						{
							terrainObj[terrain_id].renderer.enabled = true;
						}
					}
					terrain_id ++;
				}
			}
			
			// Fire mountains are replaced only when the key exists; otherwise the current list is
			// kept.
			if(node.ContainsKey("fireMt"))
			{
				fireMt = new List<FireMountain>();
				foreach(JSONNode fmn in node["fireMt"].AsArray)
				{
					string str = fmn.ToString();
					FireMountain new_mt = new FireMountain(str);
					fireMt.Add(new_mt);
				}
			}
			
			item = new List<Item>();
			if(node.ContainsKey("item"))
			{
				foreach(JSONNode itn in node["item"].AsArray)
				{
					string str = (string)itn;
					Item item_value = (Item)System.Enum.Parse(typeof(Item), str);
					item.Add(item_value);
				}
				
				// Keeps the first item.Count icons and destroys the rest; if any kept icon shows a
				// different item, all of them are rebuilt, and missing ones are created in order.
				List<GameObject> tmp_item_obj = new List<GameObject>();
				
				for(int i = 0;i < item.Count;i ++)
				{
					if(itemObj.Count > i)
					{
						tmp_item_obj.Add(itemObj[i]);
					}
				}
				for(int i = item.Count;i < itemObj.Count;i ++)
				{
					GameObject.Destroy(itemObj[i]);
				}
				itemObj = tmp_item_obj;
				
				if(IsMisMatchItemObj())
				{
					for(int i = 0;i < itemObj.Count;i ++)
					{
						GameObject.Destroy(itemObj[i]);
					}
					itemObj = new List<GameObject>();
				}
				
				for(int i = itemObj.Count;i < item.Count;i ++)
				{
					GameObject obj = ItemObj.CreateDropItemImmidiate(terrainLoader, playerTop, item[i], i);
					itemObj.Add(obj);
				}
			}
		}
		
		/// <summary>
		/// Builds one snapshot: counters, terrain by enum name in index order, fire mountains,
		/// dead, live and enemy actors, waves as nested arrays, and item names; each part is joined
		/// as text and parsed back into a node.
		/// </summary>
		public JSONNode CreateNowData()
		{
			JSONNode ret = JSON.Parse("{stamina:" + stamina + ",updateLeftTurn:" + updateLeftTurn + "}");
			
			string node_str = string.Empty;
			foreach(FieldObject fo in terrain)
			{
				if(!string.IsNullOrEmpty(node_str)){ node_str += ","; }
				node_str += System.Enum.GetName(typeof(FieldObject), fo);
			}
			ret.Add("terrain", JSON.Parse("[" + node_str + "]"));
			
			string fire_node_str = string.Empty;
			foreach(FireMountain mt in fireMt)
			{
				if(!string.IsNullOrEmpty(fire_node_str)){ fire_node_str += ","; }
				fire_node_str += mt.Serialize();
			}
			ret.Add("fireMt", JSON.Parse("[" + fire_node_str + "]"));
			
			string dead_actor_node_str = string.Empty;
			foreach(Actor act in deadPlayer)
			{
				if(act != null)
				{
					if(!string.IsNullOrEmpty(dead_actor_node_str))
					{
						dead_actor_node_str += ","; 
					}
					dead_actor_node_str += act.Serialize();
				}
			}
			ret.Add("deadPlayer", JSON.Parse("[" + dead_actor_node_str + "]"));
			
			string actor_node_str = string.Empty;
			foreach(Actor act in player)
			{
				if(act != null)
				{
					if(!string.IsNullOrEmpty(actor_node_str))
					{
						actor_node_str += ","; 
					}
					actor_node_str += act.Serialize();
				}
			}
			ret.Add("player", JSON.Parse("[" + actor_node_str + "]"));
			
			string enemy_node_str = string.Empty;
			foreach(Actor act in enemy)
			{
				if(act != null)
				{
					if(!string.IsNullOrEmpty(enemy_node_str))
					{
						enemy_node_str += ","; 
					}
					enemy_node_str += act.Serialize();
				}
			}
			ret.Add("enemy", JSON.Parse("[" + enemy_node_str + "]"));
			
			string left_enemy_node_str = string.Empty;
			// Each wave becomes its own inner array, so an empty wave is saved as [] and keeps its
			// place in the queue.
			foreach(List<Actor> left_enemy_set in leftEnemySet)
			{
				string left_enemy_list_node_str = string.Empty;
				foreach(Actor le in left_enemy_set)
				{
					if(le != null)
					{
						if(!string.IsNullOrEmpty(left_enemy_list_node_str))
						{
							left_enemy_list_node_str += ","; 
						}
						left_enemy_list_node_str += le.Serialize();
					}
				}
				if(!string.IsNullOrEmpty(left_enemy_node_str))
				{
					left_enemy_node_str += ","; 
				}
				left_enemy_node_str += "[" + left_enemy_list_node_str + "]";
			}
			ret.Add("leftEnemySet", JSON.Parse("[" + left_enemy_node_str + "]"));
			
			string item_node_str = string.Empty;
			foreach(Item i in item)
			{
				if(!string.IsNullOrEmpty(item_node_str))
				{
					item_node_str += ","; 
				}
				item_node_str += System.Enum.GetName(typeof(Item), i);
			}
			ret.Add("item", JSON.Parse("[" + item_node_str + "]"));
			
			return ret;
		}
		
		/// <summary>
		/// Text grid for logs: each cell shows a player or enemy as hp/maxHp, otherwise its
		/// terrain, with fire mountains showing their countdown.
		/// </summary>
		public string DebugLog(bool only_map = true)
		{
			string ret = "\n";
			if(!only_map)
			{
				ret = "St(" + stamina + ")\n";
			}
			for(int iy = 0;iy < height;iy ++)
			{
				ret += "    ";
				for(int ix = 0;ix < width;ix ++)
				{
					int id = ConvId(ix, iy);
					if(player[id] != null)
					{
						ret += "P" + (player[id].hp) + "/" + (player[id].maxHp) + ",";
					}
					else if(enemy[id] != null)
					{
						ret += "E" + enemy[id].hp + "/" + enemy[id].maxHp + ",";
					}
					else
					{
						switch(terrain[id])
						{
						case FieldObject.Hole:
							ret += "Hole,";
							break;
						
						case FieldObject.Rock:
							ret += "Rock,";
							break;
						
						case FieldObject.FireMountain:
							// Looks up the mountain by cell; a cell with FireMountain terrain but
							// no matching entry returns null here.
							FireMountain fm = fireMt.Find( x => x.terrainId == id );
							ret += "F[" + fm.turnLeft + "],";
							break;
						
						case FieldObject.SpikeRock:
							ret += "Spke,";
							break;
						
						default:
							ret += "....,";
							break;
						}
					}
				}
				ret += "\n";
			}
			ret += "\n";
			return ret;
		}
		
		/// <summary>
		/// The first call creates the array with one snapshot and later calls append, so index n is
		/// the n-th recorded turn since the history last began.
		/// </summary>
		public void RecordNowData()
		{
			if(recordData == null)
			{
				recordData = JSON.Parse("[" + CreateNowData().ToString() + "]").AsArray;
			}
			else
			{
				recordData.Add("Last", CreateNowData());
			}
		}
		
		/// <summary>
		/// Returns the dead player with the highest maxHp, the earliest in the list on ties, or
		/// null when nobody has died.
		/// </summary>
		public Actor GetMaxHpDeadPlayer()
		{
			if(deadPlayer.Count > 0)
			{
				Actor ret = deadPlayer[0];
				
				for(int i = 1;i < deadPlayer.Count;i ++)
				{
					if(ret.maxHp < deadPlayer[i].maxHp)
					{
						ret = deadPlayer[i];
					}
				}
				return ret;
			}
			return null;
		}
		
		/// <summary>
		/// Renumbers the dead-player views after a removal so their slots stay contiguous.
		/// </summary>
		void ResetDeadPos()
		{
			int count = deadPlayer.Count;
			for(int i = 0;i < count;i ++)
			{
				if(deadPlayer[i].viewObject != null)
				{
					deadPlayer[i].viewObject.SetDeadPos(i);
				}
			}
		}

		/// <summary>
		/// Brings a dead player back at cell id with full HP. The history is cleared so snapshots
		/// restart from this board. AddPlayer writes directly to the cell because the position is
		/// not negative, so id has to be a free cell; the actor also gets a new uid.
		/// </summary>
		public void RebirthPlayer(int id, Actor act)
		{
			deadPlayer.Remove(act);
			ResetDeadPos();
			
			act.hp = act.maxHp;
			act.prevHp = act.hp;
			act.isAction = false;
			act.posX = ConvX(id);
			act.posY = ConvY(id);
			// A unit still rolling out after its loss has no view yet; it gets one on its cell.
			act.CreateViewObject(playerTop.transform, terrainLoader);
			act.viewObject.Rebirth(act.posX, act.posY, act.maxHp);
			recordData = null;
			AddPlayer(act);
			SyncAllDeckRefPlayer();
		}
		
		/// <summary>
		/// Takes the item list from prefs and creates icons only for entries beyond the icons that
		/// already exist.
		/// </summary>
		public void ExpandInstantItemStack()
		{
			item = PrefsMan.itemStack;
			for(int i = itemObj.Count;i < item.Count;i ++)
			{
				GameObject obj = ItemObj.CreateDropItemImmidiate(terrainLoader, playerTop, item[i], i);
				itemObj.Add(obj);
			}
		}
		
		/// <summary>
		/// Matches by charaId, so any dead copy of the same character counts.
		/// </summary>
		public bool IsDead(Actor act)
		{
			foreach(Actor act2 in deadPlayer)
			{
				if(act2.charaId == act.charaId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each frame outside simulation, gives every dead player that is not still in a death
		/// animation its dead view, using its list index as the slot; CreateViewObjectDead does
		/// nothing once a view exists.
		/// </summary>
		public void Update()
		{
			if(!isSimulation)
			{
				int count = deadPlayer.Count;
				if(playerTop != null)
				{
					for(int i = 0;i < count;i ++)
					{
						if(!deadPlayer[i].isExecRolling)
						{
							deadPlayer[i].CreateViewObjectDead(i, playerTop.transform, terrainLoader);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// A search node: one board state plus the move that led to it, with a cached score. Child
	/// nodes come from copying the board, applying one move and running Sync to completion, which
	/// needs isSimulation set so no step waits on a view.
	/// </summary>
	public class FieldTurn : TurnSolver.TurnBase
	{
		/// <summary>
		/// Weight of remaining stamina in the score.
		/// </summary>
		public static float staminaEval = 0.1f;
		
		/// <summary>
		/// When 0 or more, nodes with less stamina than this are pruned; -1 turns the check off.
		/// </summary>
		public static int limitStamina = -1;

		public int movX;
		public int movY;
		
		float rate;
		
		public GameEngine.Field field;
		
		public static void ResetFieldTurnSerialId()
		{
			sFieldTurnSerialId = 0;
		}
		
		/// <summary>
		/// Each node takes the next serial number; the score subtracts 0.01 per serial, so among
		/// equal boards the node created earlier scores slightly higher.
		/// </summary>
		private int mHashCode;
		private static int sFieldTurnSerialId = 0;
		private int mFieldTurnSerialId;
		
		public override void OnRecalcRate ()
		{
			rate = CalcRate();
		}
		
		/// <summary>
		/// Negative Manhattan distance to the nearest enemy on the board, or -float.MaxValue when
		/// there is none.
		/// </summary>
		float GetNearEnemyRate(int id)
		{
			int ix = field.ConvX(id);
			int iy = field.ConvY(id);
			
			float distance = float.MaxValue;
			for(int i = 0;i < field.enemy.Length;i ++)
			{
				if(field.enemy[i] != null)
				{
					int ix2 = field.ConvX(i);
					int iy2 = field.ConvY(i);
					float dis2 = Mathf.Abs(ix2-ix) + Mathf.Abs(iy2-iy);
					if(distance > dis2)
					{
						distance = dis2;
					}
				}
			}
			return -distance;
		}
		
		/// <summary>
		/// Negative sum of Manhattan distances to every enemy on the board, plus a tenth of the
		/// distance to every enemy waiting in a wave, measured from its stored coordinates. One
		/// enemy 3 cells away and one waiting 10 away give -(3 + 1) = -4.
		/// </summary>
		float GetDistanceEnemyRate(int id)
		{
			int ix = field.ConvX(id);
			int iy = field.ConvY(id);
			
			float distance = 0;
			for(int i = 0;i < field.enemy.Length;i ++)
			{
				if(field.enemy[i] != null)
				{
					int ix2 = field.ConvX(i);
					int iy2 = field.ConvY(i);
					float dis2 = Mathf.Abs(ix2-ix) + Mathf.Abs(iy2-iy);
					distance += dis2;
				}
			}
			float left_rate = 0.1f;
			for(int i = 0;i < field.leftEnemySet.Count;i ++)
			{
				for(int j = 0;j < field.leftEnemySet[i].Count;j ++)
				{
					Actor act = field.leftEnemySet[i][j];
					
					int ix2 = act.posX;
					int iy2 = act.posY;
					float dis2 = Mathf.Abs(ix2-ix) + Mathf.Abs(iy2-iy);
					distance += dis2 * left_rate;
				}
			}
			return -distance;
		}
		
		/// <summary>
		/// Scores a board. float.MinValue prunes it, float.MaxValue marks a board with no enemies
		/// left, and otherwise a weighted sum is scaled by 1,000,000. Pruned boards are those below
		/// the stamina limit, with no players, with an enemy whose hp reaches the sum of all
		/// players' maxHp, or where enemies at least as strong as the strongest player's maxHp are
		/// as many as the players.
		/// </summary>
		float CalcRate()
		{
			if(limitStamina >= 0)
			{
				if(field.stamina < limitStamina)
				{
					return float.MinValue;
				}
			}
			
			Actor enemy_max_hp = null;
			int sum_hp = 0;
			
			// The strongest enemy is chosen by current hp, while the player totals use maxHp.
			int max_hp = -1;
			
			int live_enemy = 0;
			int live_chara = 0;
			
			int sum_enemy_hp = 0;
			float distance_rate = 0;
			for(int i = 0;i < field.player.Length;i ++)
			{
				if(field.player[i] != null)
				{
					live_chara ++;
					distance_rate += GetDistanceEnemyRate(i);
					sum_hp += field.player[i].maxHp;
					if(max_hp < field.player[i].maxHp)
					{
						max_hp = field.player[i].maxHp;
					}
				}
				
				if(field.enemy[i] != null)
				{
					live_enemy ++;
					sum_enemy_hp += field.enemy[i].maxHp;
					if(enemy_max_hp == null)
					{
						enemy_max_hp = field.enemy[i];
					}
					else if(enemy_max_hp.hp < field.enemy[i].hp)
					{
						enemy_max_hp = field.enemy[i];
					}
				}
			}
			for(int i = 0;i < field.leftEnemySet.Count;i ++)
			{
				for(int j = 0;j < field.leftEnemySet[i].Count;j ++)
				{
					Actor act = field.leftEnemySet[i][j];
					live_enemy ++;
					sum_enemy_hp += act.maxHp;
					
					if(enemy_max_hp == null)
					{
						enemy_max_hp = act;
					}
					else if(enemy_max_hp.hp < act.hp)
					{
						enemy_max_hp = act;
					}
				}
			}
			
			if(live_chara == 0)
			{
				return float.MinValue;
			}
			if(live_enemy == 0)
			{
				return float.MaxValue;
			}
			
			//HPが足りなければ落選(先に小さい方から負けるのは落ちる)
			if(enemy_max_hp.hp >= sum_hp)
			{
				// Player 4 and player 3 (sum 7) against an enemy with 7 HP is pruned.
				return float.MinValue;
			}
			
			// Board enemies are counted first; waves are then added one at a time and the check
			// repeats after each wave.
			int enemy_dif_count = 0;
			for(int i = 0;i < field.enemy.Length;i ++)
			{
				if(field.enemy[i] != null)
				{
					if(field.enemy[i].hp >= max_hp)
					{
						enemy_dif_count ++;
					}
				}
			}
			
			if(live_chara <= enemy_dif_count)
			{
				//パニック状態は否定
				return float.MinValue;
			}
			
			for(int i = 0;i < field.leftEnemySet.Count;i ++)
			{
				foreach(Actor ac in field.leftEnemySet[i])
				{
					if(ac.hp >= max_hp)
					{
						enemy_dif_count ++;
					}
				}
				if(live_chara <= enemy_dif_count)
				{
					//パニック状態は否定
					return float.MinValue;
				}
			}
			
			// Stamina 10 at weight 0.1 gives 1, distances -8, no strong enemies 0, two enemies
			// -0.2 and three players 0.15, so the sum is -7.05 before scaling and the serial
			// tiebreak.
			return (field.stamina * staminaEval + distance_rate + enemy_dif_count * -1 + live_enemy * -0.1f + live_chara * 0.05f) * 1000000 + mFieldTurnSerialId * -0.01f;
		}
		
		
		public override float GetRate ()
		{
			return rate;
		}
		
		/// <summary>
		/// Two actors match when both are null or both have the same hp and maxHp; identity and ids
		/// are ignored.
		/// </summary>
		static bool IsEqActor(GameEngine.Actor p1, GameEngine.Actor p2)
		{
			if(p1 == null &&  p2 == null)
			{
				return true;
			}
			if(p1 == null && p2 != null)
			{
				return false;
			}
			if(p1 != null && p2 == null)
			{
				return false;
			}
			
			if(p1.hp == p2.hp && p1.maxHp == p2.maxHp)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Compares cell by cell with IsEqActor; both fields must have the same size.
		/// </summary>
		static bool IsEqualField(GameEngine.Field f1, GameEngine.Field f2)
		{
			for(int i = 0;i < f1.player.Length;i ++)
			{
				if(!IsEqActor(f1.player[i], f2.player[i]))
				{
					return false;
				}
				
				if(!IsEqActor(f1.enemy[i], f2.enemy[i]))
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Signature string of players, enemies and fire countdowns; stamina is left out, so boards
		/// that differ only in stamina produce the same string and hash.
		/// </summary>
		static string CreateString(GameEngine.Field f)
		{
			string ret = string.Empty;
			for(int i = 0;i < f.player.Length;i ++)
			{
				if(f.player[i] != null)
				{
					ret += "P[" + i + "]" + f.player[i].hp + "/" + f.player[i].maxHp + ",";
				}
			}
			
			for(int i = 0;i < f.enemy.Length;i ++)
			{
				if(f.enemy[i] != null)
				{
					ret += "E[" + i + "]" + f.enemy[i].hp + "/" + f.enemy[i].maxHp + ",";
				}
			}
			
			foreach(GameEngine.Field.FireMountain mt in f.fireMt)
			{
				ret += "F[" + mt.turnLeft + "],";
			}
			
			return ret;
		}
		
		public string FieldToString()
		{
			return CreateString(field);
		}
		
		static int CreateHashCode(GameEngine.Field f)
		{
			return Animator.StringToHash(CreateString(f));
		}
		
		public override int GetTurnHashCode ()
		{
			return mHashCode;
		}
		
		/// <summary>
		/// Root node: uses the given field itself, with no copy and no move.
		/// </summary>
		public FieldTurn(GameEngine.Field field_start)
		{
			mFieldTurnSerialId = sFieldTurnSerialId ++;
			field = field_start;
			movX = 0;
			movY = 0;
			
			rate = CalcRate();
			
			mHashCode = CreateHashCode(field);
		}
		
		/// <summary>
		/// Copies the parent's board before moving, so the parent node stays unchanged.
		/// </summary>
		public FieldTurn(GameEngine.Field prev_field, int mov_x, int mov_y)
		{
			mFieldTurnSerialId = sFieldTurnSerialId ++;
			movX = mov_x;
			movY = mov_y;
			
			field = new GameEngine.Field(prev_field);
			
			field.MovePlayer(mov_x, mov_y);
			// Runs Sync to its end in one call; Sync returns at once only if nothing was staged,
			// which MovePlayer rules out here.
			IEnumerator exec = field.Sync();
			while(exec.MoveNext()){}
			
			mHashCode = CreateHashCode(field);
			
			rate = CalcRate();
		}

		/// <summary>
		/// Pruned and finished nodes have no children. For each of the four moves a child is built.
		/// When an equal board already exists, the one with more stamina is kept: a better new
		/// child ends the old one and asks the solver to rebuild its lists, while a worse or equal
		/// one is dropped.
		/// </summary>
		protected override System.Collections.Generic.List<TurnSolver.TurnBase> ExpandNextTurnCore()
		{
			if(rate <= float.MinValue) return new List<TurnSolver.TurnBase>();
			
			if(rate >= float.MaxValue) return new List<TurnSolver.TurnBase>();
			
			List<TurnSolver.TurnBase> ret = new List<TurnSolver.TurnBase>();
			
			// Pairs of (dx, dy): down, up, right and left in grid terms.
			int[] dirs = { 0, 1, 0,-1,
						   1, 0,-1, 0 };
			for(int i = 0;i < dirs.Length;i += 2)
			{
				int dx = dirs[i+0];
				int dy = dirs[i+1];
				
				GameEngine.FieldTurn ft = new GameEngine.FieldTurn(field, dx, dy);
				if(ft.GetRate() > float.MinValue)
				{
					GameEngine.FieldTurn eq_ft = solver.GetEqualTurn(ft) as GameEngine.FieldTurn;
					if(eq_ft != null)
					{
						//同じ固体がある場合、―結果は同じので― スタミナが多い方を残す
						if(eq_ft.field.stamina < ft.field.stamina)
						{
							solver.isReCreateAllList = true;
							eq_ft.SetTerminate();
							ret.Add(ft);
						}
					}
					else
					{
						ret.Add(ft);
					}
				}
			}
			return ret;
		}
	}
	
	
	/// <summary>
	/// Bit flags combined in notPlace: Obj blocks random objects, Enemy blocks random and
	/// nearest-cell enemy placement, and Chara blocks random player placement; None skips the
	/// marker check.
	/// </summary>
	public enum NotPlaceState
	{
		None = 0,
		Obj = 1,
		Enemy = 2,
		Chara = 4
	}
}
