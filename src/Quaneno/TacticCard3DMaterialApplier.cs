/*
 * Points a card material at one sprite's region of its atlas texture, and finds the renderer
 * material that uses the TacticCard3D shader.
 */
using UnityEngine;
using Pellabex.Extensions;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    public static class TacticCard3DMaterialApplier
    {
        public static void ApplyCardSprite(Sprite sprite, Material material)
        {
            Texture2D spriteSheet = sprite.texture;

            // Pixel rects become UV fractions: x 256 and width 128 on a 1024-wide sheet give
            // offset 0.25 and scale 0.125.
            Vector2 spriteTexOffset = new Vector2(sprite.textureRect.x / spriteSheet.width, sprite.textureRect.y / spriteSheet.height);
            Vector2 spriteTexScale = new Vector2(sprite.textureRect.width / spriteSheet.width, sprite.textureRect.height / spriteSheet.height);

            material.SetTexture(ShaderPropertyIDs._CardTex, spriteSheet);
            material.SetTextureOffset(ShaderPropertyNames._CardTex, spriteTexOffset);
            material.SetTextureScale(ShaderPropertyNames._CardTex, spriteTexScale);
        }

        public static Material GetCardMaterial(MeshRenderer renderer)
        {
            // Reading renderer.materials gives this renderer its own material instances, so later
            // edits affect only this renderer.
            Material[] materials = renderer.materials;

            foreach(Material material in materials)
            {
                if (material.shader.name == ShaderNames.TacticCard3D)
                {
                    return material;
                }
            }

            return null;
        }
    }
}
