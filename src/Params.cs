/*
 * Loads game data from JSON resources into static tables and offers lookups over them.
 * LoadResource runs as a coroutine, one file per frame, and clears each table first so that a
 * rerun replaces the data. Stages are linked to their next stage after all of them are read.
 * PrefsMan.ApplyStageData runs last, so saved progress lands on the new objects. Stage turns
 * experience into stars, records wins in PrefsMan and picks item drops. The level table gives the
 * HP bonus and tie win rate for the saved experience.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

// ゲームデータ(Params/*.json)
//  character.json, enemy.json : キャラクター・敵の配列 (idで引く)
//  level.json : プレイヤー経験値ごとのレベル {exp, addHp, tieWinRate}
//  stage.json : ステージの配列. 並び順がstageListId. areaListIdでエリアにまとめる.
//  barrier.json : バリアの配列 (nameで引く). isEndBarrierがエンディングのバリア.
public class Params
{
	[Flags]
	public enum SpecialEffect
	{
		/// <summary>
		/// These are bit values, so one Character.special can hold several effects; 5 means both
		/// passing anywhere and floating over holes.
		/// </summary>
		OmnipotentPathFinding = 1 << 0,	// どこでも通れる
		ResistSpikeRockDamage = 1 << 1,	// トゲ岩のダメージを受けない
		FloatOverHole = 1 << 2,			// 穴に落ちない
	}

	public class Character
	{
		public string id;
		public string name;
		public string explanation;
		public string modelName;
		public string iconName;
		public int hp;
		public int special;	// SpecialEffectのビット
	}

	public class Enemy
	{
		public string id;
		public string name;
		public string modelName;
		public int hp;
		public int recoverHp;
	}

	public class Barrier
	{
		public int starNum;			// 開けるのに必要な星の数
		public int areaListId;		// このバリアの先のエリア
		public bool isEndBarrier;
		/// <summary>
		/// LoadResource never sets barrierOpen or isFirstStarFill, so both start false.
		/// </summary>
		public bool barrierOpen;
		public bool isFirstStarFill;
	}

	class Level
	{
		public int exp;
		public int addHp;
		public int tieWinRate;
	}

	public class Stage
	{
		// 配置データ
		public class FixDat
		{
			public string id;
			public int x;
			public int y;
			public int moveDir;
			public int turnLeft;
			public int waitTurn;
		}

		public int stageListId;
		public int areaListId;
		public int roundId;
		public string map;
		public string pictureURL;
		public Stage nextStage;
		public int stamina;
		public int enemyPattern;
		public int itemNumMax;
		public float itemProb;
		public float attack1DropProb;
		public float heal1DropProb;
		public float addStaminaDropProb;
		public float removeTerrain1DropProb;
		public float coinDropProb;
		public int liveExp;
		public int staminaExp;
		public int[] starExp;		// 星2つ、3つになる経験値
		public string hint;
		public List<FixDat> placeObjectFixSet;
		public List<FixDat> characterFixSet;
		public List<FixDat> enemyStartFixSet;
		public List<FixDat> enemyStartSet;
		public List<List<FixDat>> enemyAddSet;
		public List<string> randomPlaceObject;
		public List<string> characterSet;

		public int stageStar = 0;	// 0:未クリア 1-3:クリアした時の最高の星
		public int stagePlayNum = 0;

		// ヒントは ShowHintPlayNum 回以上遊んだステージで出る.
		public bool isShowHint
		{
			// The threshold comes from DataMan, so param.csv must be parsed before this is read.
			// Otherwise the threshold is 0 and every stage with a hint shows it.
			get { return !string.IsNullOrEmpty(hint) && stagePlayNum >= DataMan.GetI(EId.ShowHintPlayNum); }
		}

		// クリアした時の星の数(1-3).
		public int GetStarNum(int exp)
		{
			// The count starts at 1 and adds one for each threshold reached: with starExp [100,
			// 200], exp 150 gives 2 and exp 250 gives 3. The cap keeps longer arrays at 3.
			int star = 1;
			foreach (int e in starExp)
			{
				if (exp >= e)
				{
					star++;
				}
			}
			return Math.Min(star, 3);
		}

		// 一番いい結果を残す. この勝ちの星はサーバーへのクリアログ(GamesClear)に、経験値はマップに戻った時の加算(addExp)に渡す.
		public void SetWinStar(int exp, int stamina_left)
		{
			// PrefsMan.stageStar holds this win's stars even when they are fewer than the best so
			// far, while stageStar keeps the best.
			PrefsMan.stageStar = GetStarNum(exp);
			PrefsMan.addExp += exp;
			stageStar = Math.Max(stageStar, PrefsMan.stageStar);
		}

		// 敵を倒した時のドロップ. itemProb×コンボの確率で、種類は *DropProb の重みで選ぶ.
		public Item GetDropItem(int combo)
		{
			// The drop chance scales with combo: itemProb 0.1 and combo 3 give 0.3.
			if (MathUtil.GetRandF() >= itemProb * combo)
			{
				return Item.None;
			}
			Item[] items = { Item.Attack1, Item.Heal1, Item.AddStamina, Item.RemoveTerrain1, Item.Coin };
			float[] probs = { attack1DropProb, heal1DropProb, addStaminaDropProb, removeTerrain1DropProb, coinDropProb };
			float sum = 0.0f;
			foreach (float p in probs)
			{
				sum += p;
			}
			// This is a weighted pick. Weights 1, 1, 0, 0, 2 sum to 4. r = 2.5 passes Attack1
			// (leaving 1.5) and Heal1 (leaving 0.5), skips the zero weights, and lands on Coin.
			float r = MathUtil.GetRandF() * sum;
			for (int i = 0; i < items.Length; i++)
			{
				if (r < probs[i])
				{
					return items[i];
				}
				r -= probs[i];
			}
			// This is reached when r is never below a weight, for example when every weight is 0.
			return Item.None;
		}
	}

	public static Dictionary<string, Character> character = new Dictionary<string, Character>();
	public static Dictionary<string, Enemy> enemy = new Dictionary<string, Enemy>();
	public static List<Stage> stage = new List<Stage>();
	public static List<List<Stage>> areaList = new List<List<Stage>>();
	public static Dictionary<string, Barrier> barrier = new Dictionary<string, Barrier>();
	public static Barrier endingBarrier;
	static List<Level> sLevel = new List<Level>();

	static JSONNode LoadJson(string path)
	{
		// path is a Resources path. A missing or non-text asset makes text null, and the next line
		// then throws.
		TextAsset text = Resources.Load(path) as TextAsset;
		return JSON.Parse(text.text);
	}

	static List<Stage.FixDat> CreateFixList(JSONNode node)
	{
		List<Stage.FixDat> list = new List<Stage.FixDat>();
		foreach (JSONNode n in node)
		{
			Stage.FixDat f = new Stage.FixDat();
			f.id = n["id"];
			f.x = n["x"].AsInt;
			f.y = n["y"].AsInt;
			f.moveDir = n["moveDir"].AsInt;
			f.turnLeft = n["turnLeft"].AsInt;
			f.waitTurn = n["waitTurn"].AsInt;
			list.Add(f);
		}
		return list;
	}

	static List<string> CreateStringList(JSONNode node)
	{
		List<string> list = new List<string>();
		foreach (JSONNode n in node)
		{
			list.Add(n.Value);
		}
		return list;
	}

	// 1ファイルずつ読み込む.
	public static IEnumerator LoadResource()
	{
		character.Clear();
		foreach (JSONNode n in LoadJson(Const.cCHARACTER_JSON))
		{
			Character c = new Character();
			c.id = n["id"];
			c.name = n["name"];
			c.explanation = n["explanation"];
			c.modelName = n["modelName"];
			c.iconName = n["iconName"];
			c.hp = n["hp"].AsInt;
			c.special = n["special"].AsInt;
			// A later entry with the same id replaces an earlier one.
			character[c.id] = c;
		}
		yield return null;

		enemy.Clear();
		foreach (JSONNode n in LoadJson(Const.cENEMY_JSON))
		{
			Enemy e = new Enemy();
			e.id = n["id"];
			e.name = n["name"];
			e.modelName = n["modelName"];
			e.hp = n["hp"].AsInt;
			e.recoverHp = n["recoverHp"].AsInt;
			enemy[e.id] = e;
		}
		yield return null;

		sLevel.Clear();
		foreach (JSONNode n in LoadJson(Const.cLEVEL_JSON))
		{
			Level l = new Level();
			l.exp = n["exp"].AsInt;
			l.addHp = n["addHp"].AsInt;
			l.tieWinRate = n["tieWinRate"].AsInt;
			sLevel.Add(l);
		}
		yield return null;

		stage.Clear();
		areaList.Clear();
		JSONArray stage_array = LoadJson(Const.cSTAGE_JSON).AsArray;
		foreach (JSONNode n in stage_array)
		{
			Stage s = new Stage();
			// stageListId is the position in stage.json, so it equals the index into stage.
			s.stageListId = stage.Count;
			s.areaListId = n["areaListId"].AsInt;
			s.roundId = n["roundId"].AsInt;
			s.map = n["map"];
			s.pictureURL = n["pictureURL"].Value;
			s.stamina = n["stamina"].AsInt;
			s.enemyPattern = n["enemyPattern"].AsInt;
			s.itemNumMax = n["itemNumMax"].AsInt;
			s.itemProb = n["itemProb"].AsFloat;
			s.attack1DropProb = n["attack1DropProb"].AsFloat;
			s.heal1DropProb = n["heal1DropProb"].AsFloat;
			s.addStaminaDropProb = n["addStaminaDropProb"].AsFloat;
			s.removeTerrain1DropProb = n["removeTerrain1DropProb"].AsFloat;
			s.coinDropProb = n["coinDropProb"].AsFloat;
			s.liveExp = n["liveExp"].AsInt;
			s.staminaExp = n["staminaExp"].AsInt;
			s.starExp = new int[n["starExp"].Count];
			for (int i = 0; i < s.starExp.Length; i++)
			{
				s.starExp[i] = n["starExp"][i].AsInt;
			}
			s.hint = n["hint"].Value;
			s.placeObjectFixSet = CreateFixList(n["placeObjectFixSet"]);
			s.characterFixSet = CreateFixList(n["characterFixSet"]);
			s.enemyStartFixSet = CreateFixList(n["enemyStartFixSet"]);
			s.enemyStartSet = CreateFixList(n["enemyStartSet"]);
			s.enemyAddSet = new List<List<Stage.FixDat>>();
			foreach (JSONNode wave in n["enemyAddSet"])
			{
				s.enemyAddSet.Add(CreateFixList(wave));
			}
			s.randomPlaceObject = CreateStringList(n["randomPlaceObject"]);
			s.characterSet = CreateStringList(n["characterSet"]);
			stage.Add(s);
			// areaList grows to cover the highest areaListId, so an id that is skipped leaves an
			// empty area list.
			while (areaList.Count <= s.areaListId)
			{
				areaList.Add(new List<Stage>());
			}
			areaList[s.areaListId].Add(s);
		}
		// 続きのステージ(nextStageIdがあるもの)
		for (int i = 0; i < stage.Count; i++)
		{
			JSONNode next = stage_array[i]["nextStageId"];
			// Next ids index into stage. They are resolved only after every stage exists, so a
			// link can point forward.
			stage[i].nextStage = next == null ? null : stage[next.AsInt];
		}
		yield return null;

		barrier.Clear();
		endingBarrier = null;
		foreach (JSONNode n in LoadJson(Const.cBARRIER_JSON))
		{
			Barrier b = new Barrier();
			b.starNum = n["starNum"].AsInt;
			b.areaListId = n["areaListId"].AsInt;
			b.isEndBarrier = n["isEndBarrier"].AsBool;
			// Barriers are keyed by name. If several set isEndBarrier, the last one read becomes
			// endingBarrier.
			barrier[n["name"]] = b;
			if (b.isEndBarrier)
			{
				endingBarrier = b;
			}
		}
		// 保存してある星とバリアの状態を反映
		PrefsMan.ApplyStageData();
		yield return null;
	}

	// 全ステージの星の合計.
	public static int GetAllStarNum()
	{
		int num = 0;
		foreach (Stage s in stage)
		{
			// Stages with 3, 0 and 2 stars sum to 5.
			if (s.stageStar > 0)
			{
				num += s.stageStar;
			}
		}
		return num;
	}

	// 最後のステージをクリアして、まだエンディングを見ていない.
	public static bool IsNowClear()
	{
		return PrefsMan.isClearEndStage && !PrefsMan.isClear;
	}

	// 今の経験値のレベル.
	static Level GetLevel()
	{
		// Keeps the last entry whose exp is at most PrefsMan.exp, and falls back to the first
		// entry. When the rows rise in exp, this is the highest level reached: with rows at 0, 100
		// and 300 and exp 150, the row at 100 is chosen.
		Level now = null;
		foreach (Level l in sLevel)
		{
			if (now == null || l.exp <= PrefsMan.exp)
			{
				now = l;
			}
		}
		return now;
	}

	// 引き分けバトルの勝率(%).
	public static int GetTieWinRate()
	{
		// An empty level table makes GetLevel return null, and this line then throws.
		return GetLevel().tieWinRate;
	}

	// ステージ開始時に増えるHP.
	public static int GetAddHp()
	{
		return GetLevel().addHp;
	}
}
