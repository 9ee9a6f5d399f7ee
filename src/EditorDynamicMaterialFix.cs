/*
 * Re-resolves each shared material's shader by its name through Shader.Find and reapplies the
 * keyword list captured before the swap; the component removes itself in Awake, so only the static
 * ApplyFix does any work.
 */
using UnityEngine;

public class EditorDynamicMaterialFix : MonoBehaviour
{
    private void Awake()
    {
        // Destroying only this component, not its GameObject, leaves the object itself in place.
        Destroy(this);
    }

    private void Start()
    {
    }

    public static void ApplyFix(Renderer[] renderers)
    {
        foreach (Renderer r in renderers)
        {
            if (r == null)
            {
                continue;
            }

            // Edits go to the shared materials, so every renderer using them sees the change.
            Material[] materialRefs = r.sharedMaterials;

            string[] shaderNames = new string[materialRefs.Length];
            string[][] shaderKeywords = new string[materialRefs.Length][];

            if (materialRefs != null)
            {
                for (int i = 0; i < materialRefs.Length; i++)
                {
                    if (materialRefs[i] != null && materialRefs[i].shader != null)
                    {
                        shaderNames[i] = materialRefs[i].shader.name;
                        shaderKeywords[i] = materialRefs[i].shaderKeywords;
                    }
                }

                for (int i = 0; i < materialRefs.Length; i++)
                {
                    if (shaderNames[i] != null)
                    {
                        materialRefs[i].shader = Shader.Find(shaderNames[i]);
                        materialRefs[i].shaderKeywords = shaderKeywords[i];
                    }
                }
            }
        }
    }
}
