using System.Collections;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno
{
    public static class SkinCompositor
    {
        //This function is a two-stage process. Firstly, it copies over required data from the base material
        //Next it copies over the source file (mainTexture)
        //After the combination mat runs its blit with the passed in data, we copy it back over to a cached texture

        //In order to override the assignment mat, it must be created new, and not edited.

        //This method takes a textured material, combines the textures for its replacements, spits out a new texture and receives back a new material, with that texture set as its maintexture
        public static Material Bake(Material baseMaterial)
        {
            Texture mainTexture = baseMaterial.mainTexture;

            Texture map1 = baseMaterial.GetTexture(ShaderPropertyIDs._ReplaceMap1);
            Color map1AColor = baseMaterial.GetColor(ShaderPropertyIDs._Replace1A);
            Color map1BColor = baseMaterial.GetColor(ShaderPropertyIDs._Replace1B);

            Texture map2 = baseMaterial.GetTexture(ShaderPropertyIDs._ReplaceMap2);
            Color map2AColor = baseMaterial.GetColor(ShaderPropertyIDs._Replace2A);
            Color map2BColor = baseMaterial.GetColor(ShaderPropertyIDs._Replace2B);

            //Now, we create OUR texture combination material, set it up, and prepare it for the blit
            Material combinerMaterial = new Material(Shader.Find(ShaderNames.SkinCompositor));
            combinerMaterial.mainTexture = mainTexture;

            combinerMaterial.SetTexture(ShaderPropertyIDs._ReplaceMap1, map1);
            combinerMaterial.SetColor(ShaderPropertyIDs._Replace1A, map1AColor);
            combinerMaterial.SetColor(ShaderPropertyIDs._Replace1B, map1BColor);

            combinerMaterial.SetTexture(ShaderPropertyIDs._ReplaceMap2, map2);
            combinerMaterial.SetColor(ShaderPropertyIDs._Replace2A, map2AColor);
            combinerMaterial.SetColor(ShaderPropertyIDs._Replace2B, map2BColor);

            // The output is always 1024x1024 with mipmaps, whatever the source size.
            Texture2D newTex = new Texture2D(1024, 1024, TextureFormat.ARGB32, true);
            newTex.anisoLevel = 5;

            Material t = new Material(baseMaterial); //for assignment do not remove
            t.mainTexture = newTex;
            // The keyword is dropped on the copy only. The base material keeps it.
            t.DisableKeyword(ShaderKeywords.COLOURISE_ON);

            // The returned material's texture stays unfilled until the coroutine runs at the end
            // of the frame. CoroutineManager.Instance must exist.
            CoroutineManager.Instance.StartCoroutine(Render(mainTexture, newTex, 1024, 1024, combinerMaterial));

            return t; // new material with new combination
        }

        private static IEnumerator Render(Texture mainTexture, Texture2D newTex, int w, int h, Material combinerMat)
        {
            // Waits until the frame's rendering is done before borrowing the active render target.
            yield return new WaitForEndOfFrame();
            RenderTexture rtTex = RenderTexture.GetTemporary(w, h);
            RenderTexture old = RenderTexture.active;
            // ReadPixels reads from the active render texture, so it is swapped in here and
            // restored afterwards.
            RenderTexture.active = rtTex;
            Graphics.Blit(mainTexture, rtTex, combinerMat);
            newTex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
            // Apply uploads the read pixels and builds the mipmaps before compression.
            newTex.Apply();
            newTex.Compress(highQuality: true);
            RenderTexture.active = old;
            // Temporary textures go back to the shared pool and must not be used after release.
            RenderTexture.ReleaseTemporary(rtTex);
        }
    }
}
