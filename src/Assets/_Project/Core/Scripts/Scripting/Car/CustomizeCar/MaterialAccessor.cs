/*
 * Gives index and loop access to the materials of the Renderer on the same object. They are read
 * on first use and cached, and with no Renderer the list is empty.
 */
using System;
using UnityEngine;

public class MaterialAccessor : MonoBehaviour
{
    private Material[] m_materials;

    public int Count
    {
        get { return Materials.Length; }
    }

    private Material[] Materials
    {
        get
        {
            if (m_materials == null)
            {
                var rend = GetComponent<Renderer>();
                // Renderer.materials returns per-renderer instances, so edits made through this
                // accessor affect only this renderer.
                m_materials = rend != null ? rend.materials : new Material[0];
            }
            return m_materials;
        }
    }

    public Material Get(int index)
    {
        // An index outside 0 to Count - 1 throws.
        return Materials[index];
    }

    public void ForEach(Action<Material> action)
    {
        var materials = Materials;
        for (int i = 0; i < materials.Length; i++)
        {
            // Null material slots are skipped, so the action never receives null.
            if (materials[i] != null)
            {
                action(materials[i]);
            }
        }
    }
}
