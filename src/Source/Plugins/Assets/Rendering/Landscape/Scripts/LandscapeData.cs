/*
 * Asset that holds the mesh and material Landscape draws through its command buffer.
 */
using UnityEngine;

[System.Serializable]
public class LandscapeData : ScriptableObject
{
	[SerializeField] private Mesh     m_mesh;
	[SerializeField] private Material m_material;

	public Mesh Mesh => m_mesh;
	public Material Material => m_material;
}
