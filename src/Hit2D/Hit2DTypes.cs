/*
 * Shared value types for 2D hit tests: the kind of shape, an integer tile coordinate, and an
 * integer box that grows to cover the coordinates added to it.
 */
namespace Hit2D
{
    /// <summary>
    /// ヒットの種類.
    /// </summary>
    public enum EType
    {
        AABB,
        Circle,
        RayCast,
        StaticTileGrid,
    }

    /// <summary>
    /// タイルのインデックス座標.
    /// </summary>
    public struct SIndexVector2
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// インデックス座標のボックス. 最初のAddで両端が決まる.
    /// </summary>
    public struct SIndexAABB2
    {
        public SIndexVector2 min;
        public SIndexVector2 max;
        /// <summary>
        /// A default struct has mIsSet false, so the first Add sets both corners instead of growing
        /// from (0,0).
        /// </summary>
        private bool mIsSet;

        public void Add(SIndexVector2 p)
        {
            if (!mIsSet)
            {
                min = p;
                max = p;
                mIsSet = true;
                return;
            }
            if (min.x > p.x) { min.x = p.x; }
            if (min.y > p.y) { min.y = p.y; }
            if (max.x < p.x) { max.x = p.x; }
            if (max.y < p.y) { max.y = p.y; }
        }
    }
}
