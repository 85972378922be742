/*
 * Exercises the Hit2D shapes in three ways. First, overlap tests between boxes, circles and rays.
 * Second, sweeps, which give the vector that pushes a shape out of another, or a ray's first
 * contact. Third, a tile grid whose tiles hit only when their data matches the shape's attribute.
 * Boxes are grown from two corner points and circles are built from a centre and radius, so each
 * case states its geometry in plain numbers.
 */
using Hit2D;
using UnityEngine;
using Xunit;

public class Hit2DTests
{
	/// <summary>
	/// Two Add calls grow the box until it spans both points, from (x0, y0) to (x1, y1).
	/// </summary>
	static Hit2D.AABB Box(float x0, float y0, float x1, float y1)
	{
		Hit2D.AABB box = new Hit2D.AABB();
		box.Add(new Vector2(x0, y0));
		box.Add(new Vector2(x1, y1));
		return box;
	}

	static Circle Disc(float x, float y, float r)
	{
		Circle c = new Circle();
		c.radius = r;
		c.center = new Vector2(x, y);
		return c;
	}

	[Fact]
	public void ShapesHitWhenTheyOverlapOrTouch()
	{
		Hit2D.AABB a = Box(0f, 0f, 2f, 2f);
		// Edges touching at x = 2 count as a hit, but a 0.1 gap does not.
		Assert.True(a.IsHit((Base)Box(2f, 0f, 3f, 1f)));
		Assert.False(a.IsHit((Base)Box(2.1f, 0f, 3f, 1f)));
		// The disc at (3, 1) with radius 1 reaches x = 2, the box's right edge. At (3, 3) the
		// nearest box corner (2, 2) is about 1.41 away.
		Assert.True(Disc(3f, 1f, 1f).IsHit(a));
		Assert.False(Disc(3f, 3f, 1f).IsHit(a));
		Assert.True(a.IsHit(Disc(3f, 1f, 1f)));
		Assert.True(Disc(0f, 0f, 1f).IsHit(Disc(2f, 0f, 1f)));

		RayCast ray = new RayCast();
		// The two-point form runs the ray between the points. The three-argument form takes a
		// start, a direction and a length.
		ray.Set(new Vector2(-1f, 1f), new Vector2(5f, 1f));
		Assert.True(ray.IsHit(a));
		ray.Set(new Vector2(-1f, 3f), new Vector2(1f, 0f), 10f);
		Assert.False(ray.IsHit(a));
		// Too short to reach the box.
		ray.Set(new Vector2(-1f, 1f), new Vector2(1f, 0f), 0.5f);
		Assert.False(ray.IsHit(a));
	}

	[Fact]
	public void SweepsPushTheMovingShapeOutAlongTheShallowAxis()
	{
		Hit2D.AABB a = Box(0f, 0f, 2f, 2f);
		SResult result = new SResult(a);
		// The overlap is 0.5 on x and 1 on y, so the shallow x axis gives the sweep (-0.5, 0).
		a.CheckHit(ref result, Box(1.5f, 0.5f, 3f, 1.5f));
		Assert.True(result.IsHit());
		Assert.Equal(new Vector2(-0.5f, 0f), result.GetSweepVector());

		// The deeper of two hits stays.
		a.CheckHit(ref result, Box(-1f, 1f, 3f, 3f));
		// This overlap is 2 on x and 1 on y, so the sweep is 1 deep on y. That is deeper than 0.5,
		// so it replaces the first.
		Assert.Equal(new Vector2(0f, -1f), result.GetSweepVector());

		SResult circle = new SResult(null);
		// The disc at x = 2.5 with radius 1 reaches 0.5 past the box edge at x = 2.
		Disc(2.5f, 1f, 1f).CheckHit(ref circle, a);
		Assert.Equal(new Vector2(0.5f, 0f), circle.GetSweepVector());

		SResult miss = new SResult(null);
		a.CheckHit(ref miss, Box(5f, 5f, 6f, 6f));
		Assert.False(miss.IsHit());

		RayCast ray = new RayCast();
		ray.Set(new Vector2(-1f, 1f), new Vector2(3f, 1f));
		SResult hit = new SResult(ray);
		// The ray runs 4 units from x = -1 and meets the box face at x = 0 after 1 unit, giving
		// fraction 0.25. The normal faces back along -x.
		ray.CheckHit(ref hit, a);
		Assert.Equal(0.25f, hit.fraction, 4);
		Assert.Equal(new Vector2(-1f, 0f), hit.normal);
		Assert.Equal(new Vector2(0f, 1f), hit.hitPos);
	}

	[Fact]
	public void TileGridHitsOnlyTilesWhoseDataMatchesTheAttribute()
	{
		StaticTileGrid grid = new StaticTileGrid(null);
		// Four by three tiles of size one from the origin, so tile (1, 1) covers 1 to 2 on both
		// axes.
		grid.Init(Vector2.zero, Vector2.one, 4, 3);
		grid.SetTileData(1, 1, 0x80);

		Assert.True(grid.IsHit(Box(1.2f, 1.2f, 1.5f, 1.5f)));
		Assert.False(grid.IsHit(Box(2.2f, 1.2f, 2.5f, 1.5f)));
		Hit2D.AABB masked = Box(1.2f, 1.2f, 1.5f, 1.5f);
		// Attribute 0x01 shares no bit with the tile's 0x80, so the same box no longer hits.
		masked.SetHitAttribute(0x01);
		Assert.False(grid.IsHit(masked));
		// A box wholly outside the grid hits none of the edge tiles it clamps to.
		Assert.True(grid.IsHitAABB(Box(1.2f, 1.2f, 1.5f, 1.5f)));
		grid.SetTileData(3, 1, 0x80);
		Assert.False(grid.IsHitAABB(Box(5f, 1.2f, 6f, 1.5f)));
		grid.SetTileData(3, 1, 0x00);

		RayCast ray = new RayCast();
		ray.Set(new Vector2(0.1f, 1.5f), new Vector2(3.9f, 1.5f));
		// Along y = 1.5, the ray enters tile (1, 1) at its left edge x = 1.
		Assert.True(grid.IsHit(ray));
		SResult hit = new SResult(ray);
		grid.CheckHitDynamicRayCast(ref hit, ray);
		Assert.Equal(new Vector2(1f, 1.5f), hit.hitPos);

		// The counter in the low bits keeps the flag bit.
		grid.IncrementHitTileData(Box(0.5f, 0.5f, 1.5f, 1.5f));
		Assert.Equal(0x81, grid.GetTileData(1, 1));
		Assert.Equal(0x01, grid.GetTileData(0, 0));
		grid.IncrementHitTileData(Box(0.5f, 0.5f, 0.6f, 0.6f), -1);
		Assert.Equal(0x00, grid.GetTileData(0, 0));

		// Outside points snap to the edge tiles.
		SIndexVector2 index = grid.GetIndexXY(new Vector2(-5f, 10f));
		Assert.Equal(0, index.x);
		Assert.Equal(2, index.y);
		// Id 11 on a four-column grid maps back to column 3, row 2, the last tile.
		Assert.Equal(grid.GetID(3, 2), grid.GetID(grid.GetSIndexVector(11)));
	}
}
