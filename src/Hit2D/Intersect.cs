/*
 * Hit tests between AABB, Circle and RayCast shapes. Check* calls only answer yes or no. Sweep*
 * calls merge one contact into a shared SResult: box and circle overlaps go through SetDeeper and
 * keep the deepest push, while ray hits keep the nearest entry. RayEnter is the slab test shared
 * by the ray Check and Sweep calls.
 */
namespace Hit2D
{
    /// <summary>
    /// 交差判定.
    /// Check* は当たっているかどうか、境界で接していても当たり.
    /// Sweep* は動的オブジェクト(第1引数)を静的オブジェクト(第2引数)から押し出す量を result に書く:
    /// normal は押し出す向き、fraction はめり込みの深さ、hitPos は接触点、hitObj は静的オブジェクト.
    /// 複数の静的オブジェクトに対して呼ぶと一番深いものが残る.
    /// レイの場合は fraction がレイの長さに対する割合(0-1)で、一番手前のものが残る.
    /// </summary>
    public static class Intersect
    {
        private static UnityEngine.Vector2 ClosestPoint(AABB b, UnityEngine.Vector2 p)
        {
            // Clamping each axis gives the point of the box nearest to p; a point already inside
            // the box returns itself.
            return new UnityEngine.Vector2(UnityEngine.Mathf.Clamp(p.x, b.min.x, b.max.x), UnityEngine.Mathf.Clamp(p.y, b.min.y, b.max.y));
        }

        public static bool CheckHitAABBvsAABB(AABB a, AABB b)
        {
            return a.IsHit(b);
        }

        public static bool CheckHitCirclevsAABB(Circle a, AABB b)
        {
            // Squared lengths are compared, so no square root is needed.
            return (ClosestPoint(b, a.center) - a.center).sqrMagnitude <= a.radius * a.radius;
        }

        public static bool CheckHitCirclevsCircle(Circle a, Circle b)
        {
            float r = a.radius + b.radius;
            return (a.center - b.center).sqrMagnitude <= r * r;
        }

        public static bool CheckHitRayCastvsAABB(RayCast a, AABB b)
        {
            float t;
            UnityEngine.Vector2 normal;
            return RayEnter(a, b, out t, out normal);
        }

        /// <summary>
        /// 深い方を残す.
        /// </summary>
        private static void SetDeeper(ref SResult result, float depth, UnityEngine.Vector2 normal, UnityEngine.Vector2 pos, Base hit)
        {
            // A negative depth means the shapes do not overlap and is ignored. An equal depth
            // keeps the earlier hit.
            if (depth < 0.0f || (result.IsHit() && result.fraction >= depth))
            {
                return;
            }
            result.fraction = depth;
            result.normal = normal;
            result.hitPos = pos;
            result.hitObj = hit;
        }

        public static void SweepHitAABBvsAABB(ref SResult result, AABB a, AABB b)
        {
            // This is the overlap width on each axis: boxes spanning x 0..4 and 3..6 give ox = 4 -
            // 3 = 1. A negative value means there is a gap.
            float ox = UnityEngine.Mathf.Min(a.max.x, b.max.x) - UnityEngine.Mathf.Max(a.min.x, b.min.x);
            float oy = UnityEngine.Mathf.Min(a.max.y, b.max.y) - UnityEngine.Mathf.Max(a.min.y, b.min.y);
            if (ox < 0.0f || oy < 0.0f)
            {
                return;
            }
            UnityEngine.Vector2 pos = new UnityEngine.Vector2(
                (UnityEngine.Mathf.Max(a.min.x, b.min.x) + UnityEngine.Mathf.Min(a.max.x, b.max.x)) * 0.5f,
                (UnityEngine.Mathf.Max(a.min.y, b.min.y) + UnityEngine.Mathf.Min(a.max.y, b.max.y)) * 0.5f);
            // 浅い軸の方向に押し出す.
            if (ox < oy)
            {
                // With ox = 1 and oy = 3 the push is 1 along x, away from b's centre. Equal
                // overlaps push along y.
                SetDeeper(ref result, ox, new UnityEngine.Vector2(a.center.x < b.center.x ? -1.0f : 1.0f, 0.0f), pos, b);
            }
            else
            {
                SetDeeper(ref result, oy, new UnityEngine.Vector2(0.0f, a.center.y < b.center.y ? -1.0f : 1.0f), pos, b);
            }
        }

        /// <summary>
        /// 円をボックスから押し出す向き(normal)と深さ.
        /// </summary>
        private static bool CirclePush(Circle c, AABB b, out float depth, out UnityEngine.Vector2 normal, out UnityEngine.Vector2 pos)
        {
            pos = ClosestPoint(b, c.center);
            UnityEngine.Vector2 d = c.center - pos;
            float dist = d.magnitude;
            if (dist > 0.0f)
            {
                // When the centre is outside the box, depth is the radius minus the distance:
                // radius 2 at distance 1.5 gives 0.5, along the unit direction from the box point
                // to the centre.
                depth = c.radius - dist;
                normal = d / dist;
                return depth >= 0.0f;
            }
            // 中心がボックスの中: 一番近い辺から出す.
            float left = c.center.x - b.min.x, right = b.max.x - c.center.x;
            float down = c.center.y - b.min.y, up = b.max.y - c.center.y;
            float near = UnityEngine.Mathf.Min(UnityEngine.Mathf.Min(left, right), UnityEngine.Mathf.Min(down, up));
            // Ties are settled in the order left, right, down, up. Depth adds the distance to that
            // edge to the radius: radius 1 with the centre 0.3 from the left edge gives depth 1.3
            // and normal (-1,0).
            normal = near == left ? new UnityEngine.Vector2(-1.0f, 0.0f)
                : near == right ? new UnityEngine.Vector2(1.0f, 0.0f)
                : near == down ? new UnityEngine.Vector2(0.0f, -1.0f)
                : new UnityEngine.Vector2(0.0f, 1.0f);
            depth = c.radius + near;
            return true;
        }

        public static void SweepHitCirclevsAABB(ref SResult result, Circle a, AABB b)
        {
            float depth;
            UnityEngine.Vector2 normal, pos;
            if (CirclePush(a, b, out depth, out normal, out pos))
            {
                SetDeeper(ref result, depth, normal, pos, b);
            }
        }

        public static void SweepHitAABBvsCircle(ref SResult result, AABB a, Circle b)
        {
            float depth;
            UnityEngine.Vector2 normal, pos;
            if (CirclePush(b, a, out depth, out normal, out pos))
            {
                // Here the circle is the static object, so the normal is reversed to push the box
                // away, and hitObj is the circle.
                SetDeeper(ref result, depth, -normal, pos, b);
            }
        }

        public static void SweepHitCirclevsCircle(ref SResult result, Circle a, Circle b)
        {
            UnityEngine.Vector2 d = a.center - b.center;
            float dist = d.magnitude;
            // Coincident centres have no direction, so +x is used instead. The contact point lies
            // on b's rim, facing a.
            UnityEngine.Vector2 normal = dist > 0.0f ? d / dist : new UnityEngine.Vector2(1.0f, 0.0f);
            // Depth is the sum of the radii minus the distance: radii 1 and 2 at distance 2.5 give
            // 0.5. A negative value is dropped by SetDeeper.
            SetDeeper(ref result, a.radius + b.radius - dist, normal, b.center + normal * b.radius, b);
        }

        /// <summary>
        /// レイがボックスに入る距離と、入った面の法線. 始点が中なら距離0.
        /// </summary>
        private static bool RayEnter(RayCast a, AABB b, out float t_enter, out UnityEngine.Vector2 normal)
        {
            // This is a slab test clipped to 0..length. The normal starts as the reverse of the
            // direction, which covers a start inside the box, where no axis raises t_min.
            float t_min = 0.0f, t_max = a.length;
            normal = -a.dir;
            float[] s = { a.start.x, a.start.y }, d = { a.dir.x, a.dir.y };
            float[] lo = { b.min.x, b.min.y }, hi = { b.max.x, b.max.y };
            t_enter = 0.0f;
            for (int i = 0; i < 2; i++)
            {
                // A direction component near zero never crosses that axis's planes, so the ray
                // misses unless its start already lies between them.
                if (UnityEngine.Mathf.Abs(d[i]) < MathUtil.cEPS)
                {
                    if (s[i] < lo[i] || s[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                // These are the entry and exit times for this axis's two planes. Sign -1 means
                // entry through the min plane, facing negative: start x 0, direction x 1 and box
                // 2..5 give entry 2 with normal (-1,0).
                float t1 = (lo[i] - s[i]) / d[i], t2 = (hi[i] - s[i]) / d[i];
                float sign = -1.0f;
                if (t1 > t2)
                {
                    float w = t1; t1 = t2; t2 = w;
                    sign = 1.0f;
                }
                // Only a later entry replaces the normal, so the face reported is the last one
                // crossed, which is where the ray really enters.
                if (t1 > t_min)
                {
                    t_min = t1;
                    normal = i == 0 ? new UnityEngine.Vector2(sign, 0.0f) : new UnityEngine.Vector2(0.0f, sign);
                }
                t_max = UnityEngine.Mathf.Min(t_max, t2);
                // If entry comes after exit on the combined range, the slabs do not overlap along
                // the ray, or the box lies beyond length.
                if (t_min > t_max)
                {
                    return false;
                }
            }
            t_enter = t_min;
            return true;
        }

        public static void SweepHitRayCastvsAABB(ref SResult result, RayCast a, AABB b)
        {
            float t;
            UnityEngine.Vector2 normal;
            if (!RayEnter(a, b, out t, out normal))
            {
                return;
            }
            // With length 10 and entry at 4 the fraction is 0.4; a ray of zero length reports 0.
            float fraction = a.length > 0.0f ? t / a.length : 0.0f;
            // 手前の方を残す.
            if (result.IsHit() && result.fraction <= fraction)
            {
                return;
            }
            // Equal fractions keep the earlier hit. hitPos comes from a.GetPos at the entry value
            // t.
            result.fraction = fraction;
            result.normal = normal;
            result.hitPos = a.GetPos(t);
            result.hitObj = b;
        }
    }
}
