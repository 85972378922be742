/*
 * Line-segment shape stored as start, end, unit direction and length; each Set overload derives
 * whichever of these the caller did not give. IsHit and CheckHit handle only boxes and the tile
 * grid, and GetPos maps a distance along the ray to a point.
 */
namespace Hit2D
{

    /// <summary>
    /// 2D-RayCast.
    /// </summary>
    public class RayCast : Hit2D.Base
    {
        // rayの距離.
        private float mLength = 0.0f;
        // 開始地点.
        private UnityEngine.Vector2 mStart = UnityEngine.Vector2.zero;
        // 終了地点.
        private UnityEngine.Vector2 mEnd = UnityEngine.Vector2.zero;
        // 方向ベクトル.
        private UnityEngine.Vector2 mDir = new UnityEngine.Vector2(1.0f, 0.0f);


        /// <summary>
        /// コンストラクター
        /// </summary>
        public RayCast(UnityEngine.GameObject game_object = null)
        {
            SetOwner(game_object);
            SetType(EType.RayCast);
        }

        public override bool IsHit(Base static_obj)
        {
            // A Circle, another RayCast or any unlisted type reaches default and returns false
            // after the D.Assert call.
            switch (static_obj.type)
            {
                default:
                    D.Assert(false, "InvalidType:" + static_obj.type);
                    break;
                case EType.AABB:
                    return Hit2D.Intersect.CheckHitRayCastvsAABB(this, (AABB)static_obj);
                case EType.StaticTileGrid:
                    return ((StaticTileGrid)static_obj).IsHit(this);
            }
            return false;
        }

        public override void CheckHit(ref SResult result, Base static_obj)
        {
            switch (static_obj.type)
            {
                default:
                    D.Assert(false, "InvalidType:" + static_obj.type);
                    break;
                case EType.AABB:
                    Intersect.SweepHitRayCastvsAABB(ref result, this, (AABB)static_obj);
                    break;
                case EType.StaticTileGrid:
                    ((StaticTileGrid)static_obj).CheckHitDynamicRayCast(ref result, this);
                    break;
            }
        }

        /// <summary>
        /// Rayから任意の座標を返します.
        /// </summary>
        public UnityEngine.Vector2 GetPos(float t)
        {
            // t is a distance, since mDir is unit length: start (1,1) and end (4,5) give dir
            // (0.6,0.8), and GetPos(5) returns (4,5).
            return mStart + mDir * t;
        }

        /// <summary>
        /// Rayの開始地点と終了地点を設定.
        /// </summary>
        public void Set(UnityEngine.Vector2 start, UnityEngine.Vector2 end)
        {
            mStart = start;
            mEnd = end;
            mDir = mEnd - mStart;
            // Length is read before normalizing; normalizing first would leave it at 1. When start
            // equals end the length is 0 and Unity's normalized yields the zero vector, so every
            // GetPos returns start.
            mLength = mDir.magnitude;
            mDir = mDir.normalized;
        }

        /// <summary>
        /// 方向ベクトルと長さからRayを設定.
        /// </summary>
        public void Set(UnityEngine.Vector2 start, UnityEngine.Vector2 dir, float length)
        {
            // The given dir only supplies a direction; its magnitude is dropped and length sets
            // the reach: start (0,0), dir (0,2) and length 3 give end (0,3).
            mDir = dir;
            mDir = mDir.normalized;
            mStart = start;
            mLength = length;
            mEnd = mStart + this.mDir * this.mLength;
        }

        /// <summary>
        /// 開始地点.
        /// </summary>
        public UnityEngine.Vector2 start
        {
            get { return mStart; }
        }

        /// <summary>
        /// 終了地点.
        /// </summary>
        public UnityEngine.Vector2 end
        {
            get { return mEnd; }
        }

        /// <summary>
        /// 方向ベクトル.
        /// </summary>
        public UnityEngine.Vector2 dir
        {
            get { return mDir; }
        }

        /// <summary>
        /// 針の長さ.
        /// </summary>
        public float length
        {
            get { return mLength; }
        }
    } // class RayCast
} // namespace Hit2D
