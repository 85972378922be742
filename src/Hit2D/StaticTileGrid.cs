/*
 * Collision field of equal rectangular tiles laid out row by row in one byte array, anchored at
 * mOffset in world space. Each tile byte acts both as a mask matched against a shape's hit
 * attribute and, through IncrementHitTileData, as a 0x80 flag plus a 7-bit counter. Queries turn a
 * shape's bounds into a tile index range with GetIndexXY, skip tiles whose byte shares no bit with
 * the shape's attribute, build a world AABB per remaining tile and hand it to Hit2D.Intersect.
 * Init must run before any tile access, since mField stays null until then.
 */
namespace Hit2D
{
    /// <summary>
    /// 2D-Static-Grid.
    /// </summary>
    public class StaticTileGrid : Hit2D.Base
    {
        private int mTileNumX = 0;							// タイルの数(横).
        private int mTileNumY = 0;							// タイルの数(縦).
        /// <summary>
        /// Length is mTileNumX * mTileNumY; tile (x, y) sits at x + y * mTileNumX.
        /// </summary>
        private byte[] mField ;								// フィールドになるFlagとかを突っ込んでいくリスト.
        private UnityEngine.Vector2 mOffset = UnityEngine.Vector2.zero;			// 左下のオフセット（世界座標）.
        private UnityEngine.Vector2 mTileSize = UnityEngine.Vector2.zero;			// タイルサイズ（ワールド座標）.


        /// <summary>
        /// コンストラクター
        /// </summary>
        public StaticTileGrid(UnityEngine.GameObject obj)
        {
            SetOwner(obj);
            SetType(EType.StaticTileGrid);
        }

        /// <summary>
        /// A single box shared by every grid instance and reused by SweepRayCastvsOneGrid, so its
        /// corners hold whichever tile was checked last.
        /// </summary>
        static AABB sCheckAABB = new AABB();


        public void Init(	UnityEngine.Vector2 offset, UnityEngine.Vector2 tile_size,
							int tile_num_x, int tile_num_y)
        {
            mOffset = offset;
            mTileSize = tile_size;
            mTileNumX = tile_num_x;
            mTileNumY = tile_num_y;

            // Any previous tile data is dropped; every tile starts at 0, which matches no
            // attribute.
            mField = new byte[mTileNumX * mTileNumY];
        }

        public int GetID(int i_x, int i_y)
        {
            // Row-major index with no range check: with 10 tiles across, (3,2) maps to 23, and an
            // x of 10 or more lands in the next row instead of failing.
            return i_x + i_y * mTileNumX;
        }

        /// <summary>
        /// 	配列変換済みのポジション取得.
        /// 演算の数が少して便利。
        /// </summary>
        public int GetID(SIndexVector2 i_vec)
        {
            return i_vec.x + i_vec.y * mTileNumX;
        }

        public SIndexVector2 GetSIndexVector(int index)
        {
            SIndexVector2 result;

            // Inverse of GetID: index 23 with 10 tiles across gives (3,2). A row past the last is
            // clamped, so with 10 rows index 105 returns (5,9), not (5,10).
            result.x = index % mTileNumX;
            result.y = index / mTileNumX;
            if (result.y >= mTileNumY)
            {
                result.y = mTileNumY - 1;
            }
            return result;
        }








        /// <summary>
        /// タイルのデータを書き込む.
        /// 原則的にこの関数で、
        /// ローカル座標ステージを生成する。
        /// ゲーム実行時は座標置き換えで対応する。
        /// </summary>
        public void SetTileData(int i_x, int i_y, byte data)
        {
            // Values other than 0x80 and 0 are still written; the check only leads to the D.Log
            // call.
            if (data != 0x80 && data != 0x00)
            {
                D.Log("[" + i_x + "," + i_y + "] is not 0x80(but " + data + ").");
            }
            mField[GetID(i_x, i_y)] = data;
        }

        public void SetTileDataRaw(int i_x, int i_y, byte data)
        {
            // Same write as SetTileData without the value check, for counters or other bit
            // patterns.
            mField[GetID(i_x, i_y)] = data;
        }

        /// <summary>
        /// 引数のtile_xyの値を加算する.
        /// </summary>
        public void IncrementHitTileData(Hit2D.AABB aabb2d, int add_num = 1)
        {
            // 影響するタイルのidxをゲット.
            Hit2D.SIndexAABB2 index_box = GetIndexAABB(aabb2d);

            // 影響を受けるイテレート.
            for (int i = index_box.min.x; i <= index_box.max.x; i++)
            {
                if (i < 0 || i >= mTileNumX)
                {
                    continue;
                }
                for (int j = index_box.min.y; j <= index_box.max.y; j++)
                {
                    if (j < 0 || j >= mTileNumY)
                    {
                        continue;
                    }

                    byte src_data = GetTileData(i, j);
                    // Bit 0x80 is kept as is and only the low seven bits are treated as a count:
                    // 0x83 with add_num 1 splits into 0x80 and 3 and is written back as 0x84.
                    byte base_data = (byte)(src_data & 0x80);
                    int tile_data = src_data & 0x7f;

                    // オーバーフロー/アンダーフローチェック.
                    if (add_num > 0 && tile_data + add_num > 0x7f)
                    {
                        D.Log("[" + i + "," + j + "]" + src_data);
                        D.Assert(false, "inc_tile_data is overflow:" + tile_data + "+ " + add_num);
                    }
                    else if (add_num < 0 && tile_data + add_num < 0)
                    {
                        D.Log("[" + i + "," + j + "]" + src_data);
                        D.Assert(false, "inc_tile_data is underflow:" + tile_data + "+ " + add_num);
                    }

                    // A negative add_num lowers the same count, e.g. 0x84 with -1 becomes 0x83;
                    // the flag bit is restored by the OR below.
                    tile_data += add_num;
                    byte dst_tile_data = (byte)tile_data;

                    byte result = (byte)(base_data | dst_tile_data);
                    mField[GetID(i, j)] = result;
                }
            }
        }

        /// <summary>
        /// タイルのデータを返す.
        /// </summary>
        public byte GetTileData(int i_x, int i_y)
        {
            return mField[GetID(i_x, i_y)];
        }

        public byte GetTileData(int index)
        {
            return mField[index];
        }

        public override bool IsHit(Hit2D.Base static_obj)
        {
            switch (static_obj.type)
            {
                default:
                    D.Assert(false, "InvalidType:" + static_obj.type);
                    break;
                case EType.AABB:
                    {
                        // Only tiles under the box's clamped index range are examined; the first
                        // tile that shares a bit with the box's attribute and overlaps it ends the
                        // search.
                        Hit2D.SIndexAABB2 index_box = GetIndexAABB((AABB)static_obj);
                        for (int i = index_box.min.x; i <= index_box.max.x; i++)
                        {
                            if (i < 0 || i >= mTileNumX)
                            {
                                continue;
                            }
                            for (int j = index_box.min.y; j <= index_box.max.y; j++)
                            {
                                if (j < 0 || j >= mTileNumY)
                                {
                                    continue;
                                }

                                byte tile_data = GetTileData(i, j);
                                if ((static_obj.GetHitAttribute() & tile_data) == 0)
                                {
                                    continue;
                                }

                                AABB now_tile = CreateAABB(i, j);
                                // The tile box carries its tile byte as its own attribute before
                                // the test.
                                now_tile.SetHitAttribute(tile_data);
                                if (Hit2D.Intersect.CheckHitAABBvsAABB(now_tile, (AABB)static_obj))
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    }
                case EType.RayCast:
                    {
                        // Rays use their own cell walk in IsHitRayCast rather than a bounding
                        // range.
                        return IsHitRayCast((RayCast)static_obj);
                    }
                case EType.Circle:
                    {
                        // The circle's cached bounding box selects the candidate tiles, which are
                        // then tested one by one with CheckHitCirclevsAABB.
                        Hit2D.SIndexAABB2 index_box = GetIndexAABB(((Circle)static_obj).GetAABB());
                        for (int i = index_box.min.x; i <= index_box.max.x; i++)
                        {
                            if (i < 0 || i >= mTileNumX)
                            {
                                continue;
                            }
                            for (int j = index_box.min.y; j <= index_box.max.y; j++)
                            {
                                if (j < 0 || j >= mTileNumY)
                                {
                                    continue;
                                }

                                byte tile_data = mField[GetID(i, j)];
                                if ((static_obj.GetHitAttribute() & tile_data) == 0)
                                {
                                    continue; // あたり判定関係なし
                                }

                                AABB now_tile = CreateAABB(i, j);
                                now_tile.SetHitAttribute(tile_data);
                                if (Hit2D.Intersect.CheckHitCirclevsAABB((Circle)static_obj, now_tile))
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    }
                case EType.StaticTileGrid:
                    {
                        // Grid against grid: each nonzero tile of the other grid becomes a box
                        // whose attribute is its tile byte, and the recursive IsHit call runs the
                        // AABB branch above, so two tiles collide when they overlap and their
                        // bytes share a bit. The other grid is scanned in full, not just where it
                        // overlaps.
                        for (int i = 0; i < ((StaticTileGrid)static_obj).mTileNumX; i++)
                        {
                            for (int j = 0; j < ((StaticTileGrid)static_obj).mTileNumY; j++)
                            {

                                // 当たるタイル値を取得.
                                byte tile_data = ((StaticTileGrid)static_obj).mField[((StaticTileGrid)static_obj).GetID(i, j)];
                                if (tile_data == 0)
                                {
                                    continue;
                                }

                                AABB other_tile = ((StaticTileGrid)static_obj).CreateAABB(i, j);
                                other_tile.SetHitAttribute(tile_data);
                                if (IsHit(other_tile))
                                {
                                    return true;
                                }

                            }
                        }
                        break;
                    }
            }
            // Reached when no tile hits and when the type is unhandled.
            return false;
        }

        /// <summary>
        /// タイルの一辺のサイズを取得する.
        /// </summary>
        public UnityEngine.Vector2 GetTileSize()
        {
            return mTileSize;
        }

        public override void CheckHit(ref SResult result, Base static_obj)
        {
            // Only AABB and StaticTileGrid are routed here; a Circle or RayCast reaches default
            // and leaves result unchanged. Circles go through CheckHitDynamicCircle or
            // CheckHitCircle instead.
            switch (static_obj.type)
            {
                default:
                    D.Assert(false, "InvalidType:" + static_obj.type);
                    break;
                case EType.AABB:
                    CheckHitAABB(ref result, (AABB)static_obj);
                    break;
                case EType.StaticTileGrid:
                    CheckHitStaticTileGrid(ref result, (StaticTileGrid)static_obj);
                    break;
            }
        }

        /// <summary>
        /// ワールド座標からインデックス座標を取得.
        /// </summary>
        public Hit2D.SIndexVector2 GetIndexXY(UnityEngine.Vector2 pos)
        {
            UnityEngine.Vector2 diff_vec = pos - mOffset;
            Hit2D.SIndexVector2 result;

            // Shifts by the offset and truncates toward zero: offset (0,0), tile size (2,2) and
            // pos (5,3) give (2,1).
            result.x = (int)(diff_vec.x / mTileSize.x);
            result.y = (int)(diff_vec.y / mTileSize.y);

            // Clamping keeps every returned index inside the array, so positions beyond the grid
            // resolve to the nearest edge tile rather than failing.
            if (result.x < 0)
            {
                result.x = 0;
            }
            if (result.x >= mTileNumX)
            {
                result.x = mTileNumX - 1;
            }
            if (result.y < 0)
            {
                result.y = 0;
            }
            if (result.y >= mTileNumY)
            {
                result.y = mTileNumY - 1;
            }
            return result;
        }

        /// <summary>
        /// AABBからインデックスAABBを取得.
        /// </summary>
        private Hit2D.SIndexAABB2 GetIndexAABB(AABB aabb)
        {
            SIndexAABB2 result = new SIndexAABB2();
            // Because of that clamp, a box lying wholly outside the grid still yields an edge
            // column or row, and only the per-tile overlap test rejects it.
            result.min = GetIndexXY(aabb.min);
            result.max = GetIndexXY(aabb.max);
            return result;
        }

        /// <summary>
        /// インデックス座標からワールド座標を取得.
        /// </summary>
        public UnityEngine.Vector2 GetWorldVector2(int i_x, int i_y)
        {
            // Lower-left corner of tile (i_x, i_y): tile size (2,2), offset (1,1) and tile (3,2)
            // give (7,5).
            UnityEngine.Vector2 result = new UnityEngine.Vector2(mTileSize.x * (float)i_x, mTileSize.y * (float)i_y) + mOffset;
            return result;
        }

        /// <summary>
        /// 作業用関数:指定されたタイル座標からAABBを計算し、返す.
        /// </summary>
        private AABB CreateAABB(int i_x, int i_y)
        {
            // The tile box takes the grid's owner; with the example above it spans (7,5) to (9,7).
            AABB result = new AABB(owner);

            result.min = GetWorldVector2(i_x, i_y);
            result.max = result.min + mTileSize;

            return result;
        }

        private void ApplyAABB(ref AABB aabb, int i_x, int i_y)
        {
            // Rewrites an existing box in place instead of allocating a new one.
            aabb.min = GetWorldVector2(i_x, i_y);
            aabb.max = aabb.min + mTileSize;
        }

        /// <summary>
        /// ワールド座標系から
        /// インデックスで参照されるstaticVectechを参照し
        /// 真っすぐ当たるかどうか判定する.
        /// </summary>
        private bool IsCheckRaycastOneGrid(SIndexVector2 i_pos, RayCast dynamic_obj)
        {
            byte tile_data = mField[GetID(i_pos)];
            // Same mask test as the box paths, then a ray-against-tile test on a freshly built
            // box.
            if ((dynamic_obj.GetHitAttribute() & tile_data) != 0)
            {
                AABB static_obj = CreateAABB(i_pos.x, i_pos.y);
                if (Hit2D.Intersect.CheckHitRayCastvsAABB(dynamic_obj, static_obj))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsHitRayCast(RayCast dynamic_obj)
        {
            // Start and end cells come clamped from GetIndexXY, so every walked cell lies inside
            // the grid. Every cell between loop.min and loop.max inclusive is visited, not only
            // the cells the segment crosses, and the first hit returns true.
            Hit2D.SIndexVector2 start = GetIndexXY(dynamic_obj.start);
            Hit2D.SIndexVector2 end = GetIndexXY(dynamic_obj.end);
            Hit2D.SIndexAABB2 loop;
            loop = new SIndexAABB2();
            loop.Add(start);
            loop.Add(end);

            // i_pos is a local copy whose fields the loops overwrite; its y restarts at loop.min.y
            // for each column.
            SIndexVector2 i_pos = loop.min;
            for (i_pos.x = loop.min.x; i_pos.x <= loop.max.x; i_pos.x += 1)
            {
                for (i_pos.y = loop.min.y; i_pos.y <= loop.max.y; i_pos.y += 1)
                {
                    if (IsCheckRaycastOneGrid(i_pos, dynamic_obj))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// ワールド座標系から
        /// インデックスで参照されるstaticVectechを参照し
        /// 真っすぐ当たるかどうか判定する.
        /// </summary>
        private void SweepRayCastvsOneGrid(ref Hit2D.SResult result, SIndexVector2 i_pos, RayCast dynamic_obj)
        {
            byte tile_data = mField[GetID(i_pos)];
            if ((dynamic_obj.GetHitAttribute() & tile_data) != 0)
            {
                // Reuses the shared sCheckAABB instead of allocating, so the sweep must finish
                // with the box before the next cell overwrites it.
                ApplyAABB(ref sCheckAABB, i_pos.x, i_pos.y);
                Hit2D.Intersect.SweepHitRayCastvsAABB(ref result, dynamic_obj, sCheckAABB);
            }
        }

        public void CheckHitDynamicRayCast(ref Hit2D.SResult result, RayCast dynamic_obj)
        {
            Hit2D.SIndexVector2 start = GetIndexXY(dynamic_obj.start);
            Hit2D.SIndexVector2 end = GetIndexXY(dynamic_obj.end);
            Hit2D.SIndexAABB2 loop;
            loop = new SIndexAABB2();
            loop.Add(start);
            loop.Add(end);

            // Same cell walk as IsHitRayCast, but each candidate cell is swept into the same
            // result instead of stopping at the first hit; what result ends with is decided by
            // SweepHitRayCastvsAABB.
            SIndexVector2 i_pos = loop.min;
            for (i_pos.x = loop.min.x; i_pos.x <= loop.max.x; i_pos.x += 1)
            {
                for (i_pos.y = loop.min.y; i_pos.y <= loop.max.y; i_pos.y += 1)
                {
                    SweepRayCastvsOneGrid(ref result, i_pos, dynamic_obj);
                }
            }
        }


        /// <summary>
        ///
        /// ・dynamicvectechと影響を受ける可能性のあるblockVectechを操作し、
        ///   それぞれの数奇差から係数を計算.
        ///
        /// </summary>
        public void CheckHitDynamicAABB(ref Hit2D.SResult result, AABB dynamic_obj)
        {
            // The moving box's index range gives the candidate tiles; each matching tile becomes a
            // static box with its byte as attribute and is swept against the moving box into
            // result.
            Hit2D.SIndexAABB2 index_box = GetIndexAABB(dynamic_obj);

            // 座標を順に計算（外周）.
            for (int i = index_box.min.x; i <= index_box.max.x; i++)
            {
                if (i < 0 || i >= mTileNumX)
                {
                    continue;
                }
                for (int j = index_box.min.y; j <= index_box.max.y; j++)
                {
                    if (j < 0 || j >= mTileNumY)
                    {
                        continue;
                    }

                    byte tile_data = mField[GetID(i, j)];
                    if ((dynamic_obj.GetHitAttribute() & tile_data) != 0)
                    {
                        AABB static_obj = CreateAABB(i, j);
                        static_obj.SetHitAttribute(tile_data);
                        Intersect.SweepHitAABBvsAABB(ref result, dynamic_obj, static_obj);
                    }
                }
            }
        }
        /// <summary>
        /// A tile whose data shares a bit with the box's attribute and that overlaps the box counts
        /// as a hit.
        /// </summary>
        public bool IsHitAABB(AABB static_obj)
        {
            // Unlike the AABB branch of IsHit, the tile box here is not given the tile byte as its
            // attribute.
            Hit2D.SIndexAABB2 index_box = GetIndexAABB(static_obj);

            for (int i = index_box.min.x; i <= index_box.max.x; i++)
            {
                if (i < 0 || i >= mTileNumX)
                {
                    continue;
                }
                for (int j = index_box.min.y; j <= index_box.max.y; j++)
                {
                    if (j < 0 || j >= mTileNumY)
                    {
                        continue;
                    }
                    byte tile_data = mField[GetID(i, j)];
                    if ((static_obj.GetHitAttribute() & tile_data) != 0 && Hit2D.Intersect.CheckHitAABBvsAABB(CreateAABB(i, j), static_obj))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public void CheckHitAABB(ref Hit2D.SResult result, AABB static_obj)
        {
            // Roles are reversed from CheckHitDynamicAABB: each matching tile is passed as the
            // first, moving argument and the given box as the static one.
            Hit2D.SIndexAABB2 index_box = GetIndexAABB(static_obj);

            // 座標を順に計算（外周）.
            for (int i = index_box.min.x; i <= index_box.max.x; i++)
            {
                if (i < 0 || i >= mTileNumX)
                {
                    continue;
                }
                for (int j = index_box.min.y; j <= index_box.max.y; j++)
                {
                    if (j < 0 || j >= mTileNumY)
                    {
                        continue;
                    }

                    byte tile_data = mField[GetID(i, j)];
                    if ((static_obj.GetHitAttribute() & tile_data) != 0)
                    {
                        AABB dynamic_obj = CreateAABB(i, j);
                        dynamic_obj.SetHitAttribute(tile_data);
                        Intersect.SweepHitAABBvsAABB(ref result, dynamic_obj, static_obj);
                    }
                }
            }
        }

        /// <summary>
        /// dynamicが円のとき
        /// </summary>
        public void CheckHitDynamicCircle(ref SResult result, Circle dynamic_obj)
        {
            // Candidate tiles come from the circle's cached bounding box, so the range is right
            // only while center and radius were set through the circle's properties.
            Hit2D.SIndexAABB2 index_box = GetIndexAABB(dynamic_obj.GetAABB());

            // 座標を順に計算（外周）.
            for (int i = index_box.min.x; i <= index_box.max.x; i++)
            {
                if (i < 0 || i >= mTileNumX)
                {
                    continue;
                }
                for (int j = index_box.min.y; j <= index_box.max.y; j++)
                {
                    if (j < 0 || j >= mTileNumY)
                    {
                        continue;
                    }

                    byte tile_data = mField[GetID(i, j)];
                    if ((dynamic_obj.GetHitAttribute() & tile_data) != 0)
                    {
                        AABB static_obj = CreateAABB(i, j);
                        static_obj.SetHitAttribute(tile_data);
                        Intersect.SweepHitCirclevsAABB(ref result, dynamic_obj, static_obj);
                    }
                }
            }
        }

        /// <summary>
        /// staticが円のとき
        /// </summary>
        public void CheckHitCircle(ref SResult result, Circle static_obj)
        {
            // Mirror of CheckHitDynamicCircle: tiles are the moving side and the circle the static
            // side of SweepHitAABBvsCircle.
            Hit2D.SIndexAABB2 index_box = GetIndexAABB(static_obj.GetAABB());

            // 座標を順に計算（外周）.
            for (int i = index_box.min.x; i <= index_box.max.x; i++)
            {
                if (i < 0 || i >= mTileNumX)
                {
                    continue;
                }
                for (int j = index_box.min.y; j <= index_box.max.y; j++)
                {
                    if (j < 0 || j >= mTileNumY)
                    {
                        continue;
                    }

                    byte tile_data = mField[GetID(i, j)];
                    if ((static_obj.GetHitAttribute() & tile_data) != 0)
                    {
                        AABB dynamic_obj = CreateAABB(i, j);
                        dynamic_obj.SetHitAttribute(tile_data);
                        Intersect.SweepHitAABBvsCircle(ref result, dynamic_obj, static_obj);
                    }
                }
            }
        }

        /// <summary>
        /// staticが任意のstatic_tile_gridのとき
        /// </summary>
        public void CheckHitStaticTileGrid(ref SResult result, StaticTileGrid static_obj)
        {
            // Each nonzero tile of the other grid goes through CheckHitAABB as a box carrying its
            // byte, so this grid's matching tiles sweep against it and every pair writes into one
            // result.
            for (int i = 0; i < static_obj.mTileNumX; i++)
            {
                for (int j = 0; j < static_obj.mTileNumY; j++)
                {

                    // 当たるタイル値を取得.
                    byte tile_data = static_obj.mField[static_obj.GetID(i, j)];
                    if (tile_data == 0)
                    {
                        continue;
                    }

                    AABB dynamic_obj = static_obj.CreateAABB(i, j);
                    dynamic_obj.SetHitAttribute(tile_data);
                    CheckHitAABB(ref result, dynamic_obj);
                }
            }
        }

        /// <summary>
        /// メッシュエディタ確認用オブジェクトの生成.
        /// </summary>
        public UnityEngine.GameObject CreateHitObj(float r = 1.0f, float g = 0.1f, float b = 0.1f, float a = 0.25f)
        {
            // Parent of the debug chunks; nonzero tiles become rectangles drawn in one
            // semi-transparent colour from r, g, b and a, shared by every chunk.
            UnityEngine.GameObject parent = new UnityEngine.GameObject("DebugFieldTop");

            MeshCreator field_mesh = new MeshCreator();
            UnityEngine.Material field_mt = new UnityEngine.Material(UnityEngine.Shader.Find("Transparent/Diffuse"));
            field_mt.color = new UnityEngine.Color(r, g, b, a);

            for (int i = 0; i < mTileNumX; i++)
            {
                for (int j = 0; j < mTileNumY; j++)
                {
                    byte tile_data = mField[GetID(i, j)];
                    if (tile_data != 0)
                    {
                        AABB tile_aabb = CreateAABB(i, j);
                        // Rectangles use world corners, so the chunk objects stay at the parent's
                        // position.
                        field_mesh.AddRectangleXY(tile_aabb.min, tile_aabb.size.x, tile_aabb.size.y);

                        // MeshCreatorが一杯になったら一旦Meshを作る.
                        if (field_mesh.IsMeshFull())
                        {
                            UnityEngine.GameObject obj = new UnityEngine.GameObject("DebugField");
                            obj.transform.parent = parent.transform;
                            field_mesh.ApplyMeshToGameObject(obj, field_mt);
                            obj.AddComponent<MeshDeleter>();
                            // Clearing after each flush starts the next chunk empty, so no
                            // rectangle is emitted twice.
                            field_mesh.Clear();
                        }
                    }
                }
            }

            // あと余りを作る.
            UnityEngine.GameObject obj2 = new UnityEngine.GameObject("DebugField");
            obj2.transform.parent = parent.transform;
            // The remainder object is made even when no rectangles are left, so parent always gets
            // at least one child.
            field_mesh.ApplyMeshToGameObject(obj2, field_mt);
            obj2.AddComponent<MeshDeleter>();
            field_mesh.Clear();

            return parent;
        }

        public int GetTileNumX()
        {
            return mTileNumX;
        }
        public int GetTileNumY()
        {
            return mTileNumY;
        }

        public int tileNumX
        {
            get { return mTileNumX; }
        }
        public int tileNumY
        {
            get { return mTileNumY; }
        }
    } // class StaticTileGrid
} // namespace Hit2D
