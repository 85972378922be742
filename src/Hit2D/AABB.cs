/*
 * Axis-aligned 2D box stored as min and max corners, used both as a collision shape and as a
 * bounds accumulator. A new or Reset box starts inverted (min at float.MaxValue, max at
 * float.MinValue), so the first Add collapses it onto that point and later Adds only grow it.
 * IsHit(Base) and CheckHit(Base) switch on the other shape's type and route to Hit2D.Intersect or
 * to the tile grid, with this box as the first, moving side. The center setter, Move and AddExtend
 * change the corners in place, and the mesh helpers draw the box at its current corners.
 */
namespace Hit2D
{
    /// <summary>
    /// 2D-AABB.
    /// </summary>
    public class AABB : Hit2D.Base
    {
        /// <summary>
        /// Starting inverted means any point lies below min and above max on the first Add; e.g.
        /// after Add((1,2)) both corners equal (1,2).
        /// </summary>
        public UnityEngine.Vector2 min = new UnityEngine.Vector2(float.MaxValue, float.MaxValue);
        public UnityEngine.Vector2 max = new UnityEngine.Vector2(float.MinValue, float.MinValue);


        public AABB(UnityEngine.GameObject game_object = null)
        {
            SetOwner(game_object);
            SetType(EType.AABB);
        }

        /// <summary>
        /// コピーコンストラクタ.
        /// </summary>
        public AABB(AABB aabb)
        {
            // The copy shares the owner and copies the corners; Vector2 is a struct, so later
            // changes to either box do not reach the other.
            SetOwner(aabb.owner);
            SetType(EType.AABB);

            min = aabb.min;
            max = aabb.max;
        }

        /// <summary>
        /// AABBのリセット.
        /// </summary>
        public void Reset()
        {
            min = new UnityEngine.Vector2(float.MaxValue, float.MaxValue);
            max = new UnityEngine.Vector2(float.MinValue, float.MinValue);
        }

        /// <summary>
        /// ボックスを伸ばす.
        /// </summary>
        public void Add(UnityEngine.Vector2 pos)
        {
            if (min.x > pos.x)
            {
                min.x = pos.x;
            }
            if (min.y > pos.y)
            {
                min.y = pos.y;
            }
            if (max.x < pos.x)
            {
                max.x = pos.x;
            }
            if (max.y < pos.y)
            {
                max.y = pos.y;
            }
        }

        /// <summary>
        /// 円の広がりを加味しながらボックスを伸ばす.
        /// </summary>
        public void Add(UnityEngine.Vector2 pos, float radius)
        {
            // Grows by the circle's bounding square, pos ± radius per axis; e.g. pos (2,3) with
            // radius 1 widens the box to cover (1,2)-(3,4).
            if (min.x > pos.x - radius)
            {
                min.x = pos.x - radius;
            }
            if (min.y > pos.y - radius)
            {
                min.y = pos.y - radius;
            }
            if (max.x < pos.x + radius)
            {
                max.x = pos.x + radius;
            }
            if (max.y < pos.y + radius)
            {
                max.y = pos.y + radius;
            }
        }

        /// <summary>
        /// 円の広がりのみでセットする.
        /// </summary>
        public void Set(UnityEngine.Vector2 pos, float radius)
        {
            // Unlike Add, this discards the previous corners; Circle uses it to keep its cached
            // bounds at exactly center ± radius.
            min.x = pos.x - radius;
            min.y = pos.y - radius;
            max.x = pos.x + radius;
            max.y = pos.y + radius;
        }

        /// <summary>
        /// 四角形の座標をIDで指定して取得.
        /// </summary>
        public UnityEngine.Vector2 GetRectangleVector(int id)
        {
            // Corner order: 0 is min (bottom-left when y grows upward), 1 is top-left, 2 is
            // bottom-right, 3 is max; any other id reaches the D.Assert call and returns
            // Vector2.zero.
            switch (id)
            {
                case 0:
                    return min;
                case 1:
                    return new UnityEngine.Vector2(min.x, max.y);
                case 2:
                    return new UnityEngine.Vector2(max.x, min.y);
                case 3:
                    return max;
                default:
                    D.Assert(false, "Id:" + id + " is not expected.");
                    return UnityEngine.Vector2.zero;
            }
        }

        /// <summary>
        /// もう一個のAABBを放り込む.
        /// </summary>
        public void Add(AABB aabb)
        {
            // Per-axis union with another box; adding an inverted (Reset) box leaves this box
            // unchanged, since no comparison passes.
            if (min.x > aabb.min.x)
            {
                min.x = aabb.min.x;
            }
            if (min.y > aabb.min.y)
            {
                min.y = aabb.min.y;
            }
            if (max.x < aabb.max.x)
            {
                max.x = aabb.max.x;
            }
            if (max.y < aabb.max.y)
            {
                max.y = aabb.max.y;
            }
        }

        public void AddExtend(float extendx, float extendy)
        {
            // Pads both sides, so the width grows by 2 * extendx; negative values shrink the box
            // and can invert it.
            min.x -= extendx;
            min.y -= extendy;
            max.x += extendx;
            max.y += extendy;
        }


        /// <summary>
        /// 当たっているかどうかを判定する.
        /// </summary>
        public bool IsHit(AABB aabb)
        {
            // Separating-axis test with strict comparisons, so boxes that only touch count as a
            // hit: x ranges [0,1] and [1,2] pass every check and return true.
            if (min.x > aabb.max.x)
            {
                return false;
            }
            if (min.y > aabb.max.y)
            {
                return false;
            }
            if (max.x < aabb.min.x)
            {
                return false;
            }
            if (max.y < aabb.min.y)
            {
                return false;
            }
            return true;
        }
        public bool IsHit(UnityEngine.Vector2 pos)
        {
            // Inclusive on every edge, so a point exactly on the border is inside.
            if (min.x > pos.x)
            {
                return false;
            }
            if (min.y > pos.y)
            {
                return false;
            }
            if (max.x < pos.x)
            {
                return false;
            }
            if (max.y < pos.y)
            {
                return false;
            }
            return true;
        }

        public override bool IsHit(Base static_obj)
        {
            // Circle pairs pass the circle first to match CheckHitCirclevsAABB; a RayCast or any
            // unlisted type reaches default and, after the D.Assert call, returns false.
            switch (static_obj.type)
            {
                default:
                    D.Assert(false, "InvalidType:" + static_obj.type);
                    break;
                case EType.AABB:
                    return Hit2D.Intersect.CheckHitAABBvsAABB(this, (AABB)static_obj);
                case EType.Circle:
                    return Hit2D.Intersect.CheckHitCirclevsAABB((Circle)static_obj, this);
                case EType.StaticTileGrid:
                    return ((StaticTileGrid)static_obj).IsHit(this);
            }
            return false;
        }

        public override void CheckHit(ref SResult result, Base static_obj)
        {
            // This box is always the first (moving) argument; result is passed by ref so the sweep
            // can write fraction, normal and hit data into the caller's struct. Unhandled types
            // leave result untouched.
            switch (static_obj.type)
            {
                default:
                    D.Assert(false, "InvalidType:" + static_obj.type);
                    break;
                case EType.AABB:
                    Intersect.SweepHitAABBvsAABB(ref result, this, (AABB)static_obj);
                    break;
                case EType.Circle:
                    Intersect.SweepHitAABBvsCircle(ref result, this, (Circle)static_obj);
                    break;
                case EType.StaticTileGrid:
                    CheckHitStaticTileField(ref result, (StaticTileGrid)static_obj);
                    break;
            }
        }

        public void CheckHitStaticTileField(ref SResult result, StaticTileGrid static_obj)
        {
            static_obj.CheckHitDynamicAABB(ref result, this);
        }

        /// <summary>
        /// 座標を平行移動させます.
        /// </summary>
        public void Move(float x, float y)
        {
            min.x += x;
            min.y += y;
            max.x += x;
            max.y += y;
        }
        public void Move(UnityEngine.Vector2 diff)
        {
            min.x += diff.x;
            min.y += diff.y;
            max.x += diff.x;
            max.y += diff.y;
        }

        /// <summary>
        /// デバッグの表示をこのAABBに合わせる.
        /// </summary>
        public void ResetMesh(UnityEngine.GameObject obj)
        {
            // obj must already carry a MeshFilter. Vertices come from min in the mesh's local
            // space, so the rectangle matches the box only while obj sits at the origin unrotated
            // and unscaled.
            UnityEngine.MeshFilter meshfilter = obj.GetComponent<UnityEngine.MeshFilter>();

            MeshCreator mc = new MeshCreator();
            mc.AddRectangleXY((UnityEngine.Vector3)this.min, this.size.x, this.size.y);

            meshfilter.mesh.Clear();
            meshfilter.mesh.vertices = mc.CreateVectorArray();
            meshfilter.mesh.triangles = mc.CreateIndexArray();
            meshfilter.mesh.RecalculateNormals();
            meshfilter.mesh.RecalculateBounds();
        }

        /// <summary>
        /// メッシュエディタ確認用オブジェクトの生成.
        /// </summary>
        public UnityEngine.GameObject CreateHitObj()
        {
            UnityEngine.Shader shader = UnityEngine.Shader.Find("Transparent/Diffuse");
            UnityEngine.Material material = new UnityEngine.Material(shader);

            UnityEngine.GameObject obj = new UnityEngine.GameObject("Hit2D.AABB");
            UnityEngine.MeshFilter meshfilter = obj.AddComponent<UnityEngine.MeshFilter>();
            UnityEngine.MeshRenderer meshrender = obj.AddComponent<UnityEngine.MeshRenderer>();
            meshrender.material = material;
            meshrender.castShadows = false;
            meshrender.receiveShadows = false;
            meshfilter.mesh.name = "Hit2D.AABB";

            MeshCreator mc = new MeshCreator();
            mc.AddRectangleXY((UnityEngine.Vector3)this.min, this.size.x, this.size.y);

            meshfilter.mesh.Clear();
            meshfilter.mesh.vertices = mc.CreateVectorArray();
            meshfilter.mesh.triangles = mc.CreateIndexArray();
            meshfilter.mesh.RecalculateNormals();
            meshfilter.mesh.RecalculateBounds();

            obj.AddComponent<MeshDeleter>();

            // 自分自身を消してほしいので、ここで破棄してはいけない.

            return obj;
        }

        public UnityEngine.Vector2 center
        {
            // Midpoint of the corners; e.g. (0,0)-(2,2) gives (1,1).
            get { return (min + max) * 0.5f; }
            set
            {
                // Shifts the whole box so its midpoint lands on value: (0,0)-(2,2) set to (5,1)
                // moves by (4,0) to (4,0)-(6,2).
                var diff = value - (min + max) * 0.5f;
                Move(diff.x, diff.y);
            }
        }

        public UnityEngine.Vector2 size
        {
            // Negative on any axis where the box is inverted, such as right after Reset.
            get { return max - min; }
        }

        public override UnityEngine.Vector2 GetCenterPos()
        {
            return center;
        }
    } // class AABB
} // namespace Hit2D
