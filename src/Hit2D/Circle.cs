/*
 * Circle collision shape that keeps a cached bounding box in step with its center and radius: the
 * constructor and both setters rewrite mAABB through AABB.Set, and the tile grid reads it through
 * GetAABB to pick candidate tiles. IsHit and CheckHit dispatch on the other shape's type, passing
 * this circle first where the Intersect call takes a circle. CreateHitObj builds a triangle-fan
 * mesh for viewing the shape.
 */
namespace Hit2D
{
    /// <summary>
    /// 2D-円.
    /// </summary>
    public class Circle : Hit2D.Base
    {
        /// <summary>
        /// Kept at center ± radius; with the defaults it spans (-1,-1) to (1,1).
        /// </summary>
        private Hit2D.AABB mAABB = new AABB();

        private UnityEngine.Vector2 mCenter = UnityEngine.Vector2.zero;	// 中心点.
        private float mRadius = 1.0f;										// 半径.

        /// <summary>
        /// 中心点を取得または設定.
        /// </summary>
        public UnityEngine.Vector2 center
        {
            get
            {
                return mCenter;
            }
            set
            {
                mCenter = value;
                // Updating the box here is what lets tile queries use GetAABB without recomputing
                // the bounds.
                mAABB.Set(mCenter, mRadius);
            }
        }
        public override UnityEngine.Vector2 GetCenterPos()
        {
            return center;
        }

        /// <summary>
        /// 半径.
        /// </summary>
        public float radius
        {
            get
            {
                return mRadius;
            }
            set
            {
                mRadius = value;
                mAABB.Set(mCenter, mRadius);
            }
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public Circle(UnityEngine.GameObject game_object = null)
        {
            SetOwner(game_object);
            SetType(EType.Circle);
            // Needed because the field initializer created mAABB inverted; without this the cached
            // box would not match the default circle.
            mAABB.Set(mCenter, mRadius);
        }

        public AABB GetAABB()
        {
            // Returns the cached instance itself, not a copy, so changing it bypasses the setters
            // and puts it out of step with center and radius.
            return mAABB;
        }

        public override bool IsHit(Base static_obj)
        {
            // RayCast and any unlisted type reach default and return false after the D.Assert
            // call.
            switch (static_obj.type)
            {
                default:
                    D.Assert(false, "InvalidType:" + static_obj.type);
                    break;
                case EType.AABB:
                    return Hit2D.Intersect.CheckHitCirclevsAABB(this, (AABB)static_obj);
                case EType.Circle:
                    return Hit2D.Intersect.CheckHitCirclevsCircle(this, (Circle)static_obj);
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
                    Intersect.SweepHitCirclevsAABB(ref result, this, (AABB)static_obj);
                    break;
                case EType.Circle:
                    Intersect.SweepHitCirclevsCircle(ref result, this, (Circle)static_obj);
                    break;
                case EType.StaticTileGrid:
                    ((StaticTileGrid)static_obj).CheckHitDynamicCircle(ref result, this);
                    break;
            }
        }

        /// <summary>
        /// メッシュエディタ確認用オブジェクトの生成.
        /// </summary>
        public UnityEngine.GameObject CreateHitObj(int split_num = 8)
        {
            UnityEngine.Shader shader = UnityEngine.Shader.Find("Transparent/Diffuse");
            UnityEngine.Material material = new UnityEngine.Material(shader);

            UnityEngine.GameObject obj = new UnityEngine.GameObject("Hit2D.Circle");
            UnityEngine.MeshFilter meshfilter = obj.AddComponent<UnityEngine.MeshFilter>();
            UnityEngine.MeshRenderer meshrender = obj.AddComponent<UnityEngine.MeshRenderer>();
            meshrender.material = material;
            meshrender.castShadows = false;
            meshrender.receiveShadows = false;
            meshfilter.mesh.name = "Hit2D.Circle";

            MeshCreator mc = new MeshCreator();

            // One slice angle in radians: 8 slices give 45 degrees, about 0.785.
            float split_size = 1.0f / split_num * 360.0f * UnityEngine.Mathf.Deg2Rad;
            UnityEngine.Vector3 center_vec = new UnityEngine.Vector3(this.center.x, this.center.y, 0.0f);

            for (int i = 0; i < split_num; i++)
            {
                // Each fan triangle runs from the local origin to rim points at t + split_size and
                // t; listing the later angle first fixes the winding. Vertices stay relative to
                // the origin because the GameObject itself is moved to center below. With
                // split_num 0 the loop never runs and the mesh is empty.
                float t = (((float)i) / ((float)split_num)) * 360.0f * UnityEngine.Mathf.Deg2Rad;

                mc.AddTriangle(
                    UnityEngine.Vector3.zero,
                    new UnityEngine.Vector3(UnityEngine.Mathf.Cos(t + split_size) * this.radius, UnityEngine.Mathf.Sin(t + split_size) * this.radius, 0.0f),
                    new UnityEngine.Vector3(UnityEngine.Mathf.Cos(t) * this.radius, UnityEngine.Mathf.Sin(t) * this.radius, 0.0f));
            }

            // Positioning the object, not the vertices, is what puts the fan on the circle's
            // center.
            obj.transform.position = center_vec;
            meshfilter.mesh.Clear();
            meshfilter.mesh.vertices = mc.CreateVectorArray();
            meshfilter.mesh.triangles = mc.CreateIndexArray();
            meshfilter.mesh.RecalculateNormals();
            meshfilter.mesh.RecalculateBounds();

            // 破棄用スクリプト.
            obj.AddComponent<MeshDeleter>();

            return obj;
        }
    } // class Circle
} // namespace Hit2D
