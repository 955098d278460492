/*
 * Flare asset that groups several other flare assets and supplies its own mesh and material
 * through the base class's abstract Mesh and Material getters.
 */
using UnityEngine;

public class CompoundFlareData : FlareData
{
	#region SERIALIZE_FIELDS
	[SerializeField]
	private		FlareData[]			m_flareData			 = null;
	[SerializeField]
	private		Mesh				m_mesh				 = null;
	[SerializeField]
	private		Material			m_material			 = null;
	#endregion // SERIALIZE_FIELDS

	#region PROPERTIES
	public			FlareData[]		FlareData			 => m_flareData;

	public override 
					Material		Material			 => m_material;
	public override 
					Mesh			Mesh				 => m_mesh;
	#endregion
}
