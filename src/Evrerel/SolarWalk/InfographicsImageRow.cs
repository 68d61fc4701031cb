/*
 * Shows two images side by side in one infographics row, with key and value text, an image sprite,
 * a wait wheel, a content container and an error text for each half. The list fills the texts
 * first. Once image loading ends, it calls the content-visible or error-visible method for each
 * half, which switches that half away from its wait wheel. SetSpriteImage fits a loaded texture
 * into a sprite, and UnloadAssets destroys the textures the two sprites currently show.
 */
using Evrerel.Interface;
using UnityEngine;
using Sprite = Evrerel.Interface.Sprite;

namespace Evrerel.SolarWalk
{
    public class InfographicsImageRow : InfographicsRow
    {
        [SerializeField]
        private SpriteText _leftKey;
        [SerializeField]
        private SpriteText _leftValue;
        [SerializeField]
        private Sprite _leftImage;
        [SerializeField]
        private SimpleWaitWheel _leftWheel;
        [SerializeField]
        private Control _leftContentContainer;
        [SerializeField]
        private SpriteText _leftError;
        [SerializeField]
        private SpriteText _rightKey;
        [SerializeField]
        private SpriteText _rightValue;
        [SerializeField]
        private Sprite _rightImage;
        [SerializeField]
        private SimpleWaitWheel _rightWheel;
        [SerializeField]
        private Control _rightContentContainer;
        [SerializeField]
        private SpriteText _rightError;

        public SpriteText LeftKey { get { return _leftKey; } }
        public SpriteText LeftValue { get { return _leftValue; } }
        public Sprite LeftImage { get { return _leftImage; } }

        public SpriteText RightKey { get { return _rightKey; } }
        public SpriteText RightValue { get { return _rightValue; } }
        public Sprite RightImage { get { return _rightImage; } }

        /// <summary>
        /// Returns false and changes nothing when either argument is null. The drawn width is the
        /// smaller of the sprite width and the sprite height times the texture aspect. The full
        /// texture height is sampled, and a horizontally centred span of columns is cut out.
        /// Example: a 400x200 texture on a 100x100 sprite gives width 100 and a 200-pixel span from
        /// uv_left 100, cropping both sides. On a 300x100 sprite it gives width 200, the full 400
        /// pixels from 0, and DesignSize 200x100.
        /// </summary>
        public static bool SetSpriteImage(Sprite sprite, Texture2D texture)
        {
            if (sprite == null || texture == null)
            {
                return false;
            }

            sprite.SetTexture(texture);
            var texWidth = (float)texture.width;
            var texHeight = (float)texture.height;
            var spriteSize = sprite.size;
            var spriteHeight = spriteSize.y;
            var spriteWidth = spriteSize.x;
            var spriteRatio = texWidth / texHeight;
            var width = Mathf.Min(spriteWidth, spriteHeight * spriteRatio);
            // This value is the number of texture columns sampled: the drawn width scaled from
            // sprite height to texture height.
            var height = width / spriteHeight * texHeight;
            var uvHeight = texHeight;
            sprite.uv_top = (int)((texHeight - uvHeight) / 2.0f);
            sprite.uv_height = (int)uvHeight;
            sprite.uv_left = (int)((texWidth - height) / 2.0f);
            sprite.uv_width = (int)height;
            sprite.DesignSize = new Vector2((int)width, (int)spriteHeight);
            return true;
        }

        /// <summary>
        /// Hides the wait wheel and the error and shows the loaded content; nothing happens when no
        /// content container is assigned. The three methods below follow the same pattern for the
        /// error state and the right half.
        /// </summary>
        public void SetLeftContentVisible()
        {
            if (_leftContentContainer != null)
            {
                _leftWheel.gameObject.SetActive(false);
                _leftError.gameObject.SetActive(false);
                _leftContentContainer.gameObject.SetActive(true);
            }
        }

        public void SetLeftErrorVisible()
        {
            if (_leftContentContainer != null)
            {
                _leftWheel.gameObject.SetActive(false);
                _leftContentContainer.gameObject.SetActive(false);
                _leftError.gameObject.SetActive(true);
            }
        }

        public void SetRightContentVisible()
        {
            if (_rightContentContainer != null)
            {
                _rightWheel.gameObject.SetActive(false);
                _rightError.gameObject.SetActive(false);
                _rightContentContainer.gameObject.SetActive(true);
            }
        }

        public void SetRightErrorVisible()
        {
            if (_rightContentContainer != null)
            {
                _rightWheel.gameObject.SetActive(false);
                _rightContentContainer.gameObject.SetActive(false);
                _rightError.gameObject.SetActive(true);
            }
        }

        public override void UnloadAssets()
        {
            base.UnloadAssets();

            UnloadTexture(_leftImage);
            UnloadTexture(_rightImage);
        }

        /// <summary>
        /// Detaches the texture from the shared material before destroying it, so the sprite no
        /// longer points at a destroyed object. Because the material is shared, any other renderer
        /// using it also loses the texture. Returns quietly at the first missing sprite, renderer
        /// or material.
        /// </summary>
        private void UnloadTexture(Sprite sprite)
        {
            if (sprite == null)
            {
                return;
            }

            var meshRenderer = sprite.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                return;
            }

            var mat = meshRenderer.sharedMaterial;
            if (mat == null)
            {
                return;
            }

            var tex = mat.mainTexture as Texture2D;
            mat.mainTexture = null;
            Destroy(tex);
        }
    }
}
