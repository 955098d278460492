/*
 * Singleton component that toggles debug display of collision meshes. Each CollisionMeshRenderer
 * registers its own list node. Choosing a layer shows only the renderers on that layer, and None
 * hides them all. Renderers that register later pick up the current setting.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugRender : MonoBehaviour
{
	public enum ColViewLayer
	{
		None,
		Default,
		Road
	}

	private static DebugRender s_instance;

	public Material colViewMaterial;

	private readonly LinkedList<CollisionMeshRenderer> m_renderers = new LinkedList<CollisionMeshRenderer>();
	private ColViewLayer m_visibleLayer = ColViewLayer.None;

	public static DebugRender Instance
	{
		get
		{
			// Reuses an existing instance in the scene or creates one on a GameObject that
			// survives scene loads.
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<DebugRender>();
				if (s_instance == null)
				{
					var go = new GameObject("DebugRender");
					DontDestroyOnLoad(go);
					s_instance = go.AddComponent<DebugRender>();
				}
			}
			return s_instance;
		}
	}

	private void OnDestroy()
	{
		if (s_instance == this)
		{
			// Clears the static only when this is the current instance, so destroying a stray
			// duplicate leaves it intact.
			s_instance = null;
		}
	}

	public void Register(LinkedListNode<CollisionMeshRenderer> node, CollisionMeshRenderer r)
	{
		// A node already in a list is not added again, but its visibility is still refreshed.
		if (node.List == null)
		{
			m_renderers.AddLast(node);
		}
		CheckVisible(r);
	}

	public void UnRegister(LinkedListNode<CollisionMeshRenderer> node)
	{
		// Only removes nodes that belong to this list, so nodes that are null or were never
		// registered are ignored.
		if (node != null && node.List == m_renderers)
		{
			m_renderers.Remove(node);
		}
	}

	public void CheckVisible(CollisionMeshRenderer r)
	{
		r.SetVisible(m_visibleLayer != ColViewLayer.None && r.viewLayer == m_visibleLayer);
	}

	public void SetVisibleColliders(ColViewLayer layer)
	{
		m_visibleLayer = layer;
		foreach (CollisionMeshRenderer r in m_renderers)
		{
			CheckVisible(r);
		}
	}
}
