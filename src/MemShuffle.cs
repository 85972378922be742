/*
 * Stores int slots, and floats as their bit patterns. Each value is XOR-masked with its own random
 * mask and placed through a shuffled index table, and a masked checksum covers the logical values.
 * Every Set recomputes the checksum, so IsValid fails if mData changes by any other route.
 * Serialize writes the logical values in order; Deserialize rebuilds them with new masks and a new
 * order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

// メモリ改ざん対策の値置き場.
// int, float(, bool)の値を、並びをシャッフルしてマスクをかけた状態で持つ.
// no_shuffle の時はそのままの並びで持つ(シミュレーション用).
public class MemShuffle
{
	int[] mData;		// マスクをかけた値. 論理番号iの値はmData[mOrder[i]]にある.
	int[] mOrder;		// 論理番号 -> 格納位置
	int[] mMask;		// 論理番号ごとのマスク
	int mCheck;			// 全値のチェックサム(マスク付き)
	int mCheckMask;
	bool mIsNoShuffle;

	public MemShuffle()
	{
	}

	// 全スロットは0から始まる.
	public void Init(int num, bool no_shuffle = false)
	{
		mIsNoShuffle = no_shuffle;
		mData = new int[num];
		mMask = new int[num];
		// In no-shuffle mode the masks stay 0 and the order is the identity, so mData holds the
		// plain values.
		mOrder = no_shuffle ? new int[num] : MathUtil.CreateShuffleIdArray(num);
		for (int i = 0; i < num; i++)
		{
			if (no_shuffle)
			{
				mOrder[i] = i;
			}
			else
			{
				mMask[i] = (int)(UnityEngine.Random.value * int.MaxValue);
			}
			// The stored value is the mask itself, and x ^ x = 0, so every logical value starts at
			// 0.
			mData[mOrder[i]] = mMask[i];
		}
		mCheckMask = no_shuffle ? 0 : (int)(UnityEngine.Random.value * int.MaxValue);
		mCheck = CalcCheck() ^ mCheckMask;
	}

	int Get(int id)
	{
		return mData[mOrder[id]] ^ mMask[id];
	}

	void Set(int id, int v)
	{
		mData[mOrder[id]] = v ^ mMask[id];
		mCheck = CalcCheck() ^ mCheckMask;
	}

	int CalcCheck()
	{
		// The hash is seeded with the slot count and runs over the logical values: two slots
		// holding 1 and 2 give (2*31+1)*31+2 = 1955. Overflow wraps, and the result still compares
		// the same way each time.
		int check = mData.Length;
		for (int i = 0; i < mData.Length; i++)
		{
			check = check * 31 + Get(i);
		}
		return check;
	}

	public int GetValueI(int id) { return Get(id); }
	public void SetValueI(int id, int v) { Set(id, v); }
	public float GetValueF(int id) { return BitConverter.Int32BitsToSingle(Get(id)); }
	public void SetValueF(int id, float v) { Set(id, BitConverter.SingleToInt32Bits(v)); }

	// スロット数が合っていて、値が外から書き換えられていないか.
	public bool IsValid(int num)
	{
		return mData != null && mData.Length == num && (CalcCheck() ^ mCheckMask) == mCheck;
	}

	// 論理値をdstにコピーする.
	public void CopyTo(MemShuffle dst, bool no_shuffle)
	{
		// dst is reinitialised with new masks and a new order, so only the logical values carry
		// over.
		dst.Init(mData.Length, no_shuffle);
		for (int i = 0; i < mData.Length; i++)
		{
			dst.Set(i, Get(i));
		}
	}

	// {"noShuffle":"0","value":["1","0",...]} floatはビット列のintで入る.
	public string Serialize()
	{
		string[] values = new string[mData.Length];
		for (int i = 0; i < values.Length; i++)
		{
			values[i] = "\"" + Get(i) + "\"";
		}
		return "{\"noShuffle\":\"" + (mIsNoShuffle ? 1 : 0) + "\",\"value\":[" + string.Join(",", values) + "]}";
	}

	public static MemShuffle Deserialize(string s)
	{
		JSONNode node = JSON.Parse(s);
		JSONArray values = node["value"].AsArray;
		MemShuffle ret = new MemShuffle();
		// The slot count comes from the array length, so the loaded object has one slot per value
		// written.
		ret.Init(values.Count, node["noShuffle"].AsInt != 0);
		for (int i = 0; i < values.Count; i++)
		{
			ret.Set(i, values[i].AsInt);
		}
		return ret;
	}

	// 起動時の自己テスト. ログだけ出す.
	public static void Test()
	{
		MemShuffle mem = new MemShuffle();
		mem.Init(4);
		mem.SetValueI(0, 123);
		mem.SetValueF(1, 0.5f);
		mem.SetValueI(3, -7);
		MemShuffle copy = Deserialize(mem.Serialize());
		// Slot 2 is never set, so this checks that the start-at-zero rule survives a round trip.
		bool ok = copy.GetValueI(0) == 123 && copy.GetValueF(1) == 0.5f && copy.GetValueI(2) == 0 && copy.GetValueI(3) == -7
			&& mem.IsValid(4) && copy.IsValid(4);
		D.Log("MemShuffle.Test:" + (ok ? "OK" : "NG"));
	}
}
