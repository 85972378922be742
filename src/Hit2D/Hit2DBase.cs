/*
 * Shared pieces of the hit system: SResult carries one query's outcome, and Base is the abstract
 * shape that each concrete shape fills in with a type tag, an owner, a hit-attribute byte and its
 * IsHit/CheckHit dispatch. Base can also keep itself in one LinkedList at a time through AddToList
 * and RemoveFromList.
 */
namespace Hit2D
{
    /// <summary>
    /// ヒット計算結果格納用構造体.
    /// </summary>
    public struct SResult
    {
        public float fraction;
        public UnityEngine.Vector2 normal;
        public UnityEngine.Vector2 hitPos;
        public Base hitObj;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public SResult(Base o)
        {
            // A negative fraction marks no hit; IsHit tests fraction >= 0, so a hit at fraction 0
            // still counts.
            fraction = -1.0f;
            normal = UnityEngine.Vector2.zero;
            hitPos = UnityEngine.Vector2.zero;
            hitObj = o;
        }

        /// <summary>
        /// ヒットしたかどうか.
        /// </summary>
        public bool IsHit()
        {
            return fraction >= 0.0f;
        }

        /// <summary>
        /// 反射後のベクトル計算用.
        /// </summary>
        public UnityEngine.Vector2 GetSweepVector()
        {
            // Normal scaled by fraction: fraction 0.5 with normal (0,1) gives (0,0.5).
            return fraction * normal;
        }
    }

    /// <summary>
    /// ヒット基底クラス.
    /// </summary>
    public abstract class Base
    {
        private UnityEngine.GameObject mOwner; // 持ち主.
        private EType mType;

        private System.Collections.Generic.LinkedListNode<Base> mNode;
        private System.Collections.Generic.LinkedList<Base> mConnectList;

        abstract public bool IsHit(Base static_obj);
        abstract public void CheckHit(ref SResult result, Base static_obj);
        /// <summary>
        /// The default 0xff shares a bit with every nonzero tile byte, so the tile grid treats a
        /// shape left at this value as colliding with any set tile.
        /// </summary>
        private byte mHitAttribute = 0xff;

        protected Base()
        {
        }

        public byte GetHitAttribute()
        {
            return mHitAttribute;
        }

        public void SetHitAttribute(byte attribute)
        {
            mHitAttribute = attribute;
        }

        public void CheckHitDynamic(ref SResult result, Base dynamic_obj)
        {
            // Swaps roles: this object becomes the static side of dynamic_obj's own CheckHit.
            dynamic_obj.CheckHit(ref result, this);
        }

        /// <summary>
        /// 種類を設定します.
        /// </summary>
        protected void SetType(Hit2D.EType hit_type)
        {
            mType = hit_type;
        }

        /// <summary>
        /// 持ち主を設定します.
        /// </summary>
        protected void SetOwner(UnityEngine.GameObject owner)
        {
            mOwner = owner;
        }

        public void AddToList(System.Collections.Generic.LinkedList<Base> list)
        {
            // 削除対象を削除.
            if (mConnectList != null)
            {
                // Leaving the old list first keeps the object in one list at a time; adding again
                // to the same list moves it to the end.
                RemoveFromList();
            }

            mConnectList = list;
            // The node is kept so RemoveFromList can unlink in constant time without searching the
            // list.
            mNode = mConnectList.AddLast(this);
        }

        public void RemoveFromList()
        {
            // すでに追加されていた場合は、そのリストから削除される.
            if (mConnectList != null)
            {
                mConnectList.Remove(mNode);
                mNode = null;
                mConnectList = null;
            }
        }

        public UnityEngine.GameObject owner
        {
            get { return mOwner; }
        }

        public Hit2D.EType type
        {
            get { return mType; }
        }

        public System.Collections.Generic.LinkedListNode<Base> node
        {
            get { return mNode; }
        }

        public virtual UnityEngine.Vector2 GetCenterPos()
        {
            return UnityEngine.Vector2.zero;
        }
    }
}
