/*
 * Serialized settings for one flare: brightness and size at near and far, a distance, sprite,
 * pixel offset, angle, directional, anamorphic and symmetry switches, plus the mesh and material
 * returned through the base class. Every value is exposed through a read-only getter, so nothing
 * in code here changes them.
 */
using UnityEngine;

public class SingleFlareData : FlareData
{
	#region SERIALIZE_FIELDS
	[SerializeField]
	private				bool				m_isHqFlare			 = false;

	[SerializeField]
	private				float				m_boundsSize		 = 3.0f;

	[SerializeField]
	private				float				m_zOffset			 = -0.1f;

	[SerializeField]
	private				float				m_distance			 = 200.0f;

	/// <summary>
	/// Defaults run from brightness 1 near to 0 far and size 0.1 near to 5 far; nothing in this
	/// class combines them with Distance.
	/// </summary>
	[SerializeField]
	private				float				m_nearBrightness	 = 1.0f;

	[SerializeField]
	private				float				m_farBrightness		 = 0.0f;

	[SerializeField]
	private				Sprite				m_sprite			 = null;

	[SerializeField]
	private				float				m_nearSize			 = 0.1f;

	[SerializeField]
	private				float				m_farSize			 = 5.0f;

	[SerializeField]
	private				Vector2				m_offset			 = Vector2.zero;								// screen offset in pixels

	[SerializeField]
	private				float				m_angle				 = 0;

	[SerializeField]
	private				bool				m_directional		 = false;
	[SerializeField]
	private				float				m_directionalFadeOffset	 = 0.0f;

	[SerializeField]
	private				bool				m_anamorphic		 = false;

	[SerializeField]
	private				bool				m_xAxisSymmetry		 = false;

	[SerializeField]
	private				Material			m_material			 = null;
	[SerializeField]
	private				Mesh				m_mesh				 = null;
	#endregion

	public	bool			isHqFlare				 => m_isHqFlare;
	public	float			BoundsSize				 => m_boundsSize;
	public	float			ZOffset					 => m_zOffset;
	public	float			Distance				 => m_distance;
	public	float			NearBrightness			 => m_nearBrightness;
	public	float			FarBrightness			 => m_farBrightness;
	public	Sprite			Sprite					 => m_sprite;
	public	float			NearSize				 => m_nearSize;
	public	float			FarSize					 => m_farSize;
	public	Vector2			Offset					 => m_offset;
	public	float			Angle					 => m_angle;
	public	bool			Directional				 => m_directional;
	public	float			DirectionalFadeOffset	 => m_directionalFadeOffset;
	public	bool			Anamorphic				 => m_anamorphic;
	public	bool			XAxisSymmetry			 => m_xAxisSymmetry;
	public override 
			Material		Material				 => m_material;
	public override 
			Mesh			Mesh					 => m_mesh;
}
