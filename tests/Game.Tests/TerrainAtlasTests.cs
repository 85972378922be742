/*
 * Loads a stage map and several texture atlases the way the game does. It checks the tile counts,
 * world bounds, layer objects and UVs they produce, that destroying the terrain leaves shared
 * textures loaded, and how a counter lays out its digit glyphs.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class TerrainAtlasTests : EngineTest
{
	[Fact]
	public void AStageMapBuildsItsLayersAndBounds()
	{
		// Both static flags are set before loading. With isCenter false the map is not centred:
		// seven 64-pixel rows give a size of 448 and min y −384, so the top edge sits at y 64.
		TerrainLayer.isDepthZ = true;
		TerrainLoader.isCenter = false;
		TerrainLoader terrain = new TerrainLoader();
		Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;
		terrain.LoadFromResource("map/stage001.json", shader, shader);
		Assert.Equal(7, terrain.GetWidth());
		Assert.Equal(7, terrain.GetHeight());
		AABB bounds = terrain.GetTerrainAABB();
		Assert.Equal(new Vector3(7 * 64, 7 * 64, 0), bounds.size);
		Assert.Equal(new Vector3(0, -6 * 64, 0), bounds.min);
		GameObject top = terrain.GetTerrainLayer().GetTop();
		Assert.Equal("Ground", top.transform.GetChild(0).name);
		MeshFilter mesh = top.GetComponentsInChildren<MeshFilter>()[0];
		// 7 × 7 = 49 tiles at four vertices each gives 196 vertices in the top layer's first mesh.
		Assert.Equal(49 * 4, mesh.mesh.vertices.Length);
		Assert.Equal(0, terrain.GetContainsId("rock"));
		Assert.True(terrain.ContainsAtlas("field"));

		// The chips' texture is an asset that others share: it is unloaded, not destroyed.
		Texture2D chips = (Texture2D)Resources.Load("map/map_chip");
		// After DestroyTerrain and one frame, the layer object compares equal to null, while the
		// chip texture loaded beforehand is still there.
		terrain.DestroyTerrain();
		EngineRunner.Frame();
		Assert.True(top == null);
		Assert.True(chips != null);
	}

	[Fact]
	public void AtlasUVsComeFromTheJsonAndTheTextureSize()
	{
		AtlasLoader atlas = new AtlasLoader();
		atlas.LoadFromResource("laser/laser.json");
		Assert.Equal(512, atlas.texture.width);
		UVData frame = atlas.GetUV("laser_frame");
		// 64 / 512 = 0.125, so a u of 5 × 0.125 is the sixth 64-pixel cell along the texture.
		Assert.Equal(new Vector2(5 * 0.125f, 0f), frame.uv);
		Assert.Equal(new Vector2(64f, 64f), frame.pixel);
		Assert.Null(atlas.GetUV("no_such"));
		AtlasLoader web = new AtlasLoader();
		// LoadFromWWW is stepped by hand until it ends, reading the same JSON through a file URI,
		// and is expected to give the same UV.
		IEnumerator download = web.LoadFromWWW(new System.Uri(System.IO.Path.Combine(Resources.rootPath, "laser/laser.json")).AbsoluteUri);
		while (download.MoveNext())
		{
		}
		Assert.Equal(frame.uv, web.GetUV("laser_frame").uv);
		// Clipping to half from the top keeps 32 of the 64 pixels; 32 / 512 gives the 0.0625 v
		// offset.
		UVData top = UVData.CreateClipAnchorTop(frame, 0.5f);
		Assert.Equal(0.0625f, top.uv.y, 5);
		Assert.Equal(32f, top.pixel.y);

		// A single texture as an atlas: the pixel size is the texture's.
		ResourceManager.CreateInstance();
		AtlasLoader one = new AtlasLoader();
		IEnumerator load = one.LoadFromResourceOneTexAsync("UI/no_icon");
		while (load.MoveNext())
		{
		}
		Assert.Equal(new Vector2(100f, 100f), one.uvdata[0].pixel);
		Assert.Equal("UI/no_icon", one.uvdata[0].name);
	}

	[Fact]
	public void ANumberReadsFromItsHighestDigit()
	{
		AtlasLoader atlas = new AtlasLoader();
		atlas.LoadFromResource("icon2d/icon2d.json");
		UVData[] font = new UVData[10];
		for (int i = 0; i < 10; i++)
		{
			font[i] = atlas.GetUV("num_hp_2_" + i);
		}
		MeshCreator mesh = new MeshCreator();
		// Each glyph takes four vertices, so vertices[4] starts the second digit. With 12 centred
		// in 64-pixel glyphs, the two halves are −64..0 and 0..64.
		InGameCounter.ApplyToCountAlignCenter(mesh, 12, font);
		// The 2 comes first and stands on the right half, the 1 on the left.
		Assert.Equal(0f, mesh.vertices[0].x);
		Assert.Equal(-64f, mesh.vertices[4].x);
	}
}
