/*
 * Shows a MeshCollider's shared mesh through a MeshRenderer for debug viewing. On enable it
 * registers a linked-list node with DebugRender and on disable it removes it; the renderer is
 * created when SetVisible(true) is called and destroyed on false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CollisionMeshRenderer : MonoBehaviour
{
	private MeshRenderer m_renderer;

	[SerializeField]
	private DebugRender.ColViewLayer m_layer = DebugRender.ColViewLayer.Default;

	private LinkedListNode<CollisionMeshRenderer> m_node;

	public DebugRender.ColViewLayer viewLayer
	{
		get
		{
			return m_layer;
		}
		set
		{
			m_layer = value;
			// DebugRender is asked to recheck visibility only after the node exists, that is after
			// OnEnable has run.
			if (m_node != null)
			{
				DebugRender.Instance.CheckVisible(this);
			}
		}
	}

	private void Awake()
	{
		MeshFilter meshFilter = this.GetOrAddComponent<MeshFilter>();
		MeshCollider meshCollider = UnityExtensions.GetExistingComponent<MeshCollider>(base.gameObject);
		// A MeshCollider must already exist, and its shared mesh is the one displayed.
		meshFilter.mesh = meshCollider.sharedMesh;
		// Awake runs before OnEnable, so m_node is still null here and only the layer is set.
		viewLayer = DebugRender.ColViewLayer.Default;
	}

	protected virtual void OnEnable()
	{
		if (m_node == null)
		{
			// The node is created once and reused across enable cycles.
			m_node = new LinkedListNode<CollisionMeshRenderer>(this);
		}
		DebugRender.Instance.Register(m_node, this);
	}

	protected virtual void OnDisable()
	{
		if (DebugRender.Instance != null)
		{
			DebugRender.Instance.UnRegister(m_node);
		}
		SetVisible(false);
	}

	public void SetVisible(bool v)
	{
		if (v)
		{
			// Calling with true while already visible does nothing.
			if (m_renderer == null)
			{
				m_renderer = this.GetOrAddComponent<MeshRenderer>();
				m_renderer.material = DebugRender.Instance.colViewMaterial;
				// DontSave keeps the added renderer out of saved scenes.
				m_renderer.hideFlags = HideFlags.DontSave;
				m_renderer.enabled = true;
			}
		}
		else if (m_renderer != null)
		{
			UnityEngine.Object.Destroy(m_renderer);
			m_renderer = null;
		}
	}
}
