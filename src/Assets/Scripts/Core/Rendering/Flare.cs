/*
 * Displays a flare asset by feeding its mesh and material to a MeshFilter and MeshRenderer on the
 * same object, created lazily and marked not editable. The components are created only once a
 * flare asset is present, and enabling or disabling this component switches the renderer on or
 * off.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class Flare : MonoBehaviour
{
	#region SERIALIZE_FIELDS
	[SerializeField]
	private		FlareData	m_flareData			 = null;
	#endregion // SERIALIZE_FIELDS

	#region FIELDS
	private MeshFilter		m_meshFilter		 = null;
	private MeshRenderer	m_meshRenderer		 = null;
	#endregion // FIELDS

	#region PROPERTIES
	public	FlareData		FlareData
	{
		get => m_flareData;
		set
		{
			m_flareData			 = value;

			// Assigning data before Start has run creates the components here; if this component
			// is disabled, the new renderer is turned off to match.
			if(m_meshFilter == null)
			{
				Start();
				if(!enabled)
				{
					OnDisable();
				}
			}

			if(m_meshFilter != null)
			{
				if(m_flareData != null)
				{
					m_meshFilter.sharedMesh				 = m_flareData.Mesh;
					m_meshRenderer.sharedMaterial		 = m_flareData.Material;
				}
				else
				{
					m_meshFilter.sharedMesh				 = null;
					m_meshRenderer.sharedMaterial		 = null;
				}
			}
		}
	}
	#endregion // PROPERTIES

	#region METHODS
	private void Start()
	{
		if(m_meshFilter == null && m_flareData != null)
		{
			m_meshFilter						 = this.GetOrAddComponent<MeshFilter>();
			m_meshFilter.hideFlags				 = HideFlags.NotEditable;
			m_meshFilter.sharedMesh				 = m_flareData.Mesh;

			m_meshRenderer						 = this.GetOrAddComponent<MeshRenderer>();
			m_meshRenderer.hideFlags			 = HideFlags.NotEditable;
			m_meshRenderer.sharedMaterial		 = m_flareData.Material;
		}
	}

	private void OnEnable()
	{
		if(m_meshRenderer != null)
		{
			m_meshRenderer.enabled				 = true;
		}
	}

	private void OnDisable()
	{
		if(m_meshRenderer != null)
		{
			m_meshRenderer.enabled				 = false;
		}
	}

	private void OnDestroy()
	{
		if(m_meshFilter != null)
		{
			// Removes the filter and renderer that Start obtained.
			Destroy(m_meshRenderer);
			Destroy(m_meshFilter);
		}
	}
	#endregion // METHODS
}
