/*
 * Writes shader float and vector values onto one game object's renderers, or those of it and its
 * children, through a shared MaterialPropertyBlock rather than the materials: the constructor
 * turns the names into shader ids once, and each setter stores a value in the block and pushes the
 * whole block to every renderer.
 */
using UnityEngine;

public class MaterialSetter
{
    private readonly Renderer[] m_renderers;
    private readonly int[] m_propertyIds;
    private readonly MaterialPropertyBlock m_block = new MaterialPropertyBlock();

    public MaterialSetter(GameObject gameObject, string[] propertyNames, bool includeChildren)
    {
        if (includeChildren)
        {
            // Passing true also collects renderers on inactive children.
            m_renderers = gameObject.GetComponentsInChildren<Renderer>(true);
        }
        else
        {
            var rend = gameObject.GetComponent<Renderer>();
            // With no renderer the array is empty, and the setters then change nothing.
            m_renderers = rend != null ? new Renderer[] { rend } : new Renderer[0];
        }

        m_propertyIds = new int[propertyNames.Length];
        for (int i = 0; i < propertyNames.Length; i++)
        {
            m_propertyIds[i] = Shader.PropertyToID(propertyNames[i]);
        }
    }

    /// <summary>
    /// The index is a position in the propertyNames array given to the constructor; an index
    /// outside it throws.
    /// </summary>
    public void SetFloat(int index, float value)
    {
        m_block.SetFloat(m_propertyIds[index], value);
        Apply();
    }

    public void SetVector(int index, Vector4 value)
    {
        m_block.SetVector(m_propertyIds[index], value);
        Apply();
    }

    /// <summary>
    /// Values set earlier stay in the block, so each call reapplies all of them; renderers
    /// destroyed since construction are skipped.
    /// </summary>
    private void Apply()
    {
        for (int i = 0; i < m_renderers.Length; i++)
        {
            if (m_renderers[i] != null)
            {
                m_renderers[i].SetPropertyBlock(m_block);
            }
        }
    }
}
