using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// A textured quad. The uv rectangle (uv_left, uv_top, uv_width, uv_height, top-down) is given in
    /// the units of uv_size, or in texture pixels when uv_size is zero.
    /// </summary>
    public class Sprite : SpriteBase
    {
        public float uv_left;
        public float uv_top;
        public float uv_width;
        public float uv_height;
        public Vector2 uv_size;

        [SerializeField]
        Material _material;
        Texture _texture;

        public Material material
        {
            get { return _material; }
        }

        public void SetMaterial(Material material)
        {
            _material = material;
            _texture = material != null ? material.mainTexture : null;
        }

        /// <summary>
        /// Shows texture (null hides it), drawn with material when one is given.
        /// </summary>
        public void SetTexture(Texture texture, Material material = null)
        {
            if (material != null)
            {
                _material = material;
            }
            _texture = texture;
            if (_material != null)
            {
                _material.mainTexture = texture;
            }
        }

        Vector2 TextureSize
        {
            get { return _texture == null ? Vector2.zero : new Vector2(_texture.width, _texture.height); }
        }

        /// <summary>
        /// The uv rectangle's size in texture pixels.
        /// </summary>
        public Vector2 ScaledUVSize()
        {
            Vector2 texSize = TextureSize;
            if (uv_size.x == 0 || uv_size.y == 0 || texSize == Vector2.zero)
            {
                return new Vector2(uv_width, uv_height);
            }
            return new Vector2(uv_width * texSize.x / uv_size.x, uv_height * texSize.y / uv_size.y);
        }

        /// <summary>
        /// The uv rectangle in texture coordinates (0..1, bottom-up); the whole texture when none is set.
        /// </summary>
        Rect UVRect
        {
            get
            {
                Vector2 units = uv_size.x != 0 && uv_size.y != 0 ? uv_size : TextureSize;
                if (units.x == 0 || units.y == 0 || uv_width == 0 || uv_height == 0)
                {
                    return new Rect(0, 0, 1, 1);
                }
                return new Rect(uv_left / units.x, 1 - (uv_top + uv_height) / units.y, uv_width / units.x, uv_height / units.y);
            }
        }

        /// <summary>
        /// Rebuilds the quad of the mesh filter, if any, for the laid out size and the uv rectangle.
        /// </summary>
        public void UpdateMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
            {
                return;
            }
            Vector2 half = size * PixelScale / 2;
            Rect uv = UVRect;
            Mesh mesh = filter.mesh;
            mesh.vertices = new Vector3[] { new Vector3(-half.x, -half.y, 0), new Vector3(-half.x, half.y, 0), new Vector3(half.x, half.y, 0), new Vector3(half.x, -half.y, 0) };
            mesh.uv = new Vector2[] { new Vector2(uv.x, uv.y), new Vector2(uv.x, uv.y + uv.height), new Vector2(uv.x + uv.width, uv.y + uv.height), new Vector2(uv.x + uv.width, uv.y) };
            mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        }

        public override void OnLayout()
        {
            UpdateMesh();
        }
    }
}
