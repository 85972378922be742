/*
 * Checks MathUtil's numeric helpers against hand-worked values. These are a rate changer that
 * moves a value to a target over time, Catmull-Rom and Hermite curves, easing curves, parabolas,
 * angle wrap, digit counts, quadratic roots, plane projection, homing rotation and shuffled id
 * arrays.
 */
using UnityEngine;
using Xunit;

public class MathUtilTests
{
	[Fact]
	public void RateChangerMovesOverItsTimeAndStopsAtTheEnd()
	{
		// From 0 to 10 over 2 seconds, half a second in is a quarter of the way: 2.5. Execute
		// returns true while still moving.
		MathUtil.RateChanger rate = new MathUtil.RateChanger(0f, 10f, 2f);
		Assert.True(rate.Execute(0.5f));
		Assert.Equal(2.5f, rate.Get(), 4);
		// A new target starts from where the value is now.
		rate.Set(20f, 1f);
		Assert.Equal(2.5f, rate.GetStart(), 4);
		// Five seconds exceed the one second set, so the value ends at 20 and further Execute
		// calls return false.
		rate.Execute(5f);
		Assert.True(rate.IsEnd());
		Assert.Equal(20f, rate.Get(), 4);
		Assert.False(rate.Execute(0.1f));

		// From 20 to 30 at speed 5 takes 2 seconds. ExecuteLoop with 5 wraps to 5 mod 2 = 1.
		rate.SetAndMoveSpeed(30f, 5f);
		Assert.Equal(2f, rate.GetMaxTime(), 4);
		rate.ExecuteLoop(5f);
		Assert.Equal(1f, rate.GetTime(), 4);
	}

	[Fact]
	public void CurvesPassThroughTheirKeysAndClampOutside()
	{
		MathUtil.FunctionCurveHasParam curve = new MathUtil.FunctionCurveHasParam();
		// The keys lie on y = x squared. The curve passes through them and holds the end values
		// outside 0 to 3.
		curve.SetupCatmulRom(new float[] { 0f, 1f, 2f, 3f }, new float[] { 0f, 1f, 4f, 9f });
		Assert.Equal(1f, curve.Get(1f), 4);
		Assert.Equal(4f, curve.Get(2f), 4);
		Assert.Equal(0f, curve.Get(-1f), 4);
		Assert.Equal(9f, curve.Get(5f), 4);

		MathUtil.FunctionCurveHasParam hermite = new MathUtil.FunctionCurveHasParam();
		// From 0 to 1 with flat ends, the midpoint is halfway.
		hermite.AddHermite(0f, 1f, 0f, 0f, 1f, 0f);
		Assert.Equal(0.5f, hermite.Get(0.5f), 4);
		// A segment from 0 to 1 that starts upwards heads right by its middle.
		MathUtil.FunctionCurveVector3 path = new MathUtil.FunctionCurveVector3();
		path.AddHermite(0f, 1f, Vector3.zero, Vector3.up, Vector3.right, Vector3.zero);
		Assert.True(path.GetDir(0.5f).x > 0.9f);

		// Slow-slow easing is symmetric about the middle: 0.25 maps to 0.125 and 0.75 to 0.875.
		Assert.Equal(0.125f, MathUtil.Get1IsSlowSlow(0.25f), 4);
		Assert.Equal(0.875f, MathUtil.Get1IsSlowSlow(0.75f), 4);
		Assert.Equal(1f, MathUtil.Get1IsSlowHigh(1f, 0.5f), 4);
		Assert.Equal(0f, MathUtil.Get1IsSlowHigh(0f, 0.5f), 4);

		MathUtil.ParabolaFunc jump = new MathUtil.ParabolaFunc();
		// The peak of 2 is at the midpoint, back to 0 at 1.
		jump.SetupMaxHeight(0f, 0f, 2f);
		Assert.Equal(2f, jump.Get(0.5f), 4);
		Assert.Equal(0f, jump.Get(1f), 4);
		jump.SetupFixGravity(0f, 0f, 1f, -5f);
		Assert.Equal(1.25f, jump.Get(0.5f), 4);
	}

	[Fact]
	public void SmallHelpers()
	{
		// -30 degrees wraps to 330, and 0 counts as one digit.
		Assert.Equal(330f, MathUtil.GetRound(-30f), 4);
		Assert.Equal(1, MathUtil.GetRankNum(0));
		Assert.Equal(4, MathUtil.GetRankNum(1234));
		// x squared - 4 has roots -2 and 2. x squared + 4 has none, giving null.
		Assert.Equal(new[] { -2f, 2f }, MathUtil.SolveParaBola(1f, 0f, -4f));
		Assert.Null(MathUtil.SolveParaBola(1f, 0f, 4f));
		// Along +z onto the plane z = 0, (1, 2, -5) lands at (1, 2, 0).
		Assert.Equal(new Vector3(1f, 2f, 0f), MathUtil.GetPlanePosition(Vector3.forward, new Vector3(1f, 2f, -5f), Vector3.forward, 0f));
		// With no up vector the turn keeps the current up.
		Assert.Equal(Vector3.up, MathUtil.GetHomingRotation(Vector3.forward, Quaternion.identity, 360f) * Vector3.up);
		// After sorting, the shuffle is a permutation of 0 to 5.
		int[] ids = MathUtil.CreateShuffleIdArray(6);
		System.Array.Sort(ids);
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, ids);
	}
}
