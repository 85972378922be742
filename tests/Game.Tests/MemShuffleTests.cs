/*
 * Tests MemShuffle, an int store that does not keep values as written. Values read back as set and
 * survive Serialize and a SimpleJSON round trip. A copy can be kept plain, and a raw slot changed
 * behind the store's back fails IsValid. Raw reads the private mData array by reflection to see
 * what is actually stored.
 */
using System;
using System.IO;
using System.Reflection;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class MemShuffleTests : EngineTest
{
	static int[] Raw(MemShuffle mem)
	{
		return (int[])typeof(MemShuffle).GetField("mData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mem);
	}

	[Fact]
	public void ValuesReadBackAndAreNotKeptPlain()
	{
		MemShuffle mem = new MemShuffle();
		mem.Init(6);
		Assert.Equal(0, mem.GetValueI(5));
		for (int i = 0; i < 6; i++)
		{
			mem.SetValueI(i, 1000 + i);
		}
		mem.SetValueF(2, 1.25f);
		Assert.Equal(1005, mem.GetValueI(5));
		Assert.Equal(1.25f, mem.GetValueF(2));
		// 1005 reads back but appears nowhere in the stored array.
		Assert.DoesNotContain(1005, Raw(mem));

		MemShuffle plain = new MemShuffle();
		// With true, Init keeps values as written, so the raw array is exactly 0 and 42.
		plain.Init(2, true);
		plain.SetValueI(1, 42);
		Assert.Equal(new[] { 0, 42 }, Raw(plain));
	}

	[Fact]
	public void SerializeCopyAndValidity()
	{
		MemShuffle mem = new MemShuffle();
		mem.Init(3);
		mem.SetValueI(0, -7);
		mem.SetValueF(1, 0.5f);
		// Written back through SimpleJSON as Actor does, numbers come back quoted.
		string text = JSON.Parse("{\"mem\":" + mem.Serialize() + "}")["mem"].ToString();
		MemShuffle back = MemShuffle.Deserialize(text);
		Assert.Equal(-7, back.GetValueI(0));
		Assert.Equal(0.5f, back.GetValueF(1));
		// The count passed must match the three slots, so 4 fails.
		Assert.True(back.IsValid(3));
		Assert.False(back.IsValid(4));

		MemShuffle copy = new MemShuffle();
		// CopyTo with true leaves the copy's raw array plain, with 0.5 held as its float bit
		// pattern.
		mem.CopyTo(copy, true);
		Assert.Equal(-7, copy.GetValueI(0));
		Assert.Equal(new[] { -7, BitConverter.SingleToInt32Bits(0.5f), 0 }, Raw(copy));

		// A value changed behind the store's back is caught.
		Raw(mem)[1] ^= 0x10;
		Assert.False(mem.IsValid(3));

		StringWriter log = new StringWriter();
		TextWriter stdout = Console.Out;
		// Console output is captured during Test and restored afterwards.
		Console.SetOut(log);
		MemShuffle.Test();
		Console.SetOut(stdout);
		Assert.Contains("MemShuffle.Test:OK", log.ToString());
	}

	[Fact]
	public void ConstKeepsThePurchaseGoldInIt()
	{
		CreateCameras();
		Assert.Equal(new[] { 85, 3300, 6000, 13000, 28000 }, new[] { Const.GetPurchaseGold(0), Const.GetPurchaseGold(1), Const.GetPurchaseGold(2), Const.GetPurchaseGold(3), Const.GetPurchaseGold(4) });
		Assert.Equal("1.0.0", Const.AppVersion);
		Assert.Equal("puzzlerpg", Const.BundleName);
	}
}
