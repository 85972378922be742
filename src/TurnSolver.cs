/*
 * Each TurnBase links to its parent, and the solver keeps every registered turn, the open turns
 * not yet expanded, and a map from position hash to turn. Update takes the open turn with the
 * highest rate, expands it and registers each child. Terminating a turn only marks it; setting
 * isReCreateAllList makes the next Update drop it and its descendants and recompute maxLeafTurn.
 */
using System.Collections.Generic;

/// <summary>
/// 手順の探索: 評価値(GetRate)の一番高い未展開の手から次の手を広げていく最良優先探索.
/// 同じ局面(GetTurnHashCode)は一つだけ残し、終了させた手(SetTerminate)とその先は二度と選ばない.
/// maxLeafTurnはこれまでで一番評価の高い手、CreateTurnListは最初の手からそこまでの手順.
/// </summary>
public class TurnSolver
{
	public abstract class TurnBase
	{
		public TurnSolver solver;
		public TurnBase parent;
		bool mIsTerminate = false;

		public abstract float GetRate();
		public abstract int GetTurnHashCode();
		public abstract void OnRecalcRate();
		protected abstract List<TurnBase> ExpandNextTurnCore();

		public List<TurnBase> ExpandNextTurn()
		{
			return ExpandNextTurnCore();
		}

		public void SetTerminate()
		{
			mIsTerminate = true;
		}

		// 自分か親のどれかが終了していれば終了扱い.
		public bool IsTerminate()
		{
			for(TurnBase t = this; t != null; t = t.parent)
			{
				// Walks up through the parents, so marking one turn terminates its whole subtree.
				if(t.mIsTerminate) return true;
			}
			return false;
		}
	}

	// 手を終了させたら立てる。次のUpdateで一覧を作り直す.
	public bool isReCreateAllList = false;
	public TurnBase maxLeafTurn = null;

	List<TurnBase> mAllTurn = new List<TurnBase>();
	List<TurnBase> mOpenTurn = new List<TurnBase>();
	Dictionary<int, TurnBase> mTurnHash = new Dictionary<int, TurnBase>();

	public TurnSolver(TurnBase root)
	{
		Regist(root, null);
	}

	void Regist(TurnBase turn, TurnBase parent)
	{
		turn.parent = parent;
		turn.solver = this;
		// A later turn with the same hash replaces the map entry; both stay in the lists.
		mTurnHash[turn.GetTurnHashCode()] = turn;
		mAllTurn.Add(turn);
		mOpenTurn.Add(turn);
		// The strict comparison keeps the earlier turn when rates are equal.
		if(maxLeafTurn == null || maxLeafTurn.GetRate() < turn.GetRate())
		{
			maxLeafTurn = turn;
		}
	}

	void ReCreateAllList()
	{
		isReCreateAllList = false;
		mAllTurn.RemoveAll(t => t.IsTerminate());
		mOpenTurn.RemoveAll(t => t.IsTerminate());
		SyncMaxLeafTurn();
	}

	void SyncMaxLeafTurn()
	{
		maxLeafTurn = null;
		foreach(TurnBase t in mAllTurn)
		{
			if(maxLeafTurn == null || maxLeafTurn.GetRate() < t.GetRate())
			{
				maxLeafTurn = t;
			}
		}
	}

	/// <summary>
	/// 一番評価の高い未展開の手を一つ展開する。展開する手が残っていなければfalse.
	/// </summary>
	public bool Update()
	{
		if(isReCreateAllList)
		{
			ReCreateAllList();
		}
		if(mOpenTurn.Count == 0)
		{
			return false;
		}
		int best = 0;
		// Linear scan; ties go to the lowest index.
		for(int i = 1; i < mOpenTurn.Count; i++)
		{
			if(mOpenTurn[best].GetRate() < mOpenTurn[i].GetRate())
			{
				best = i;
			}
		}
		TurnBase turn = mOpenTurn[best];
		// Removed before expanding, so a turn is expanded at most once.
		mOpenTurn.RemoveAt(best);
		foreach(TurnBase next in turn.ExpandNextTurn())
		{
			Regist(next, turn);
		}
		return true;
	}

	/// <summary>
	/// 評価の基準を変えた後に全部の手の評価値を計算し直す.
	/// </summary>
	public void RecalcTurnRate()
	{
		foreach(TurnBase t in mAllTurn)
		{
			t.OnRecalcRate();
		}
		SyncMaxLeafTurn();
	}

	/// <summary>
	/// 同じ局面の生きている手。なければnull.
	/// </summary>
	public TurnBase GetEqualTurn(TurnBase turn)
	{
		TurnBase eq;
		if(mTurnHash.TryGetValue(turn.GetTurnHashCode(), out eq) && !eq.IsTerminate())
		{
			return eq;
		}
		return null;
	}

	/// <summary>
	/// 最初の手からmaxLeafTurnまでの手順.
	/// </summary>
	public List<TurnBase> CreateTurnList()
	{
		List<TurnBase> ret = new List<TurnBase>();
		for(TurnBase t = maxLeafTurn; t != null; t = t.parent)
		{
			// Inserting at the front puts the root first and maxLeafTurn last.
			ret.Insert(0, t);
		}
		return ret;
	}
}
