/*
 * Manages a per-car projected dynamic shadow driven by quality settings. Each quality change picks
 * settings and either creates the projector once and sets its shadow texture size, or destroys it.
 * The projector is detached from the car and given the car as its target, with bounds taken from
 * the car's shadow-casting renderers. Those bounds are recomputed whenever the car switches camera
 * view.
 */
using Assets.Scripts.UI.Garage;
using PelvaLix;
using Rendering;
using Rendering.Shadowmapper;
using UnityEngine;
using DynamicShadowProjector;
using GarageItem;

public class CarDynamicShadow : MonoBehaviour
{
	[System.Serializable] public class Settings
	{
		public bool enabled = true;
		public int textureSize = 256;
	}

	private Settings m_currentSettings = null;
	bool m_isInited = false;
	private Projector m_projector = null;

	#region Base Methods
	private void Awake()
	{
		QualityManager.Subscribe( ChangeQuality, true );

		var csh = GetComponent<CarCameraSwitchHandler>();
		if ( csh ) {
			csh.OnChangeCameraViewEvent += OnChangeCameraViewHandler;
		}
	}

	void OnDestroy()
	{
		var csh = GetComponent<CarCameraSwitchHandler>();
		if ( csh ) {
			csh.OnChangeCameraViewEvent -= OnChangeCameraViewHandler;
		}

		QualityManager.Unsubscribe( ChangeQuality );
		Release();
	}
	#endregion

	#region Members
	void ChangeQuality( Rendering.QualitySettings qualitySettings )
	{
		// Null settings fall back to the defaults: enabled, with texture size 256.
		m_currentSettings = qualitySettings.carDynamicShadow ?? new Settings();
		Reset();
	}

	void OnChangeCameraViewHandler( bool value )
	{
		if ( m_projector ) {
			// The camera switch handler toggles its objects before raising this event, and
			// inactive renderers are not gathered, so the recomputed bounds match the newly
			// visible set.
			SetupProjector( m_projector );
		}
	}


	private void Reset()
	{
		if ( m_currentSettings.enabled )
		{
			Setup();
			m_projector.GetComponent<ShadowTextureRenderer>().textureSize = m_currentSettings.textureSize;
		}
		else
		{
			Release();
		}
	}

	private void Setup()
	{
		if ( m_isInited )
		{
			return;
		}

		this.m_projector = GetProjector();
		SetupProjector( this.m_projector );

		m_isInited = true;
	}

	private void Release()
	{
		if ( !m_isInited )
		{
			return;
		}

		if ( this.m_projector != null )
		{
			// m_projector is left referring to the destroyed object, which Unity's null comparison
			// then treats as null.
			Object.DestroyImmediate( this.m_projector.gameObject );
		}

		m_isInited = false;
	}

	private void SetupProjector( UnityEngine.Projector proj )
	{
		if ( proj == null )
			return;

		var projectorBounds = GetShadowCastersBounds();

		// Zero-size bounds mean no renderer on layer 9 was found, so the car's own bounds are used
		// instead.
		if ( Mathf.Approximately( projectorBounds.size.magnitude, 0f ) )
		{
			projectorBounds = GetCarBounds();
		}

		{
			var min = projectorBounds.min;
			// Lowers the bottom by 0.2, then enlarges every side by 10% about the centre.
			min.y -= 0.2f;
			projectorBounds.min = min;
			projectorBounds.size *= 1.1f; // expand, it sticks out from corners a bit
		}

		// Detaching stops the projector inheriting the car's transform; DrawTargetObject is handed
		// the car transform as its target instead.
		proj.transform.SetParent( null );

		var drawTargetObject = proj.GetComponent<DrawTargetObject>();
		if ( drawTargetObject != null )
		{
			drawTargetObject.target = transform;
			drawTargetObject.bounds = projectorBounds;
			drawTargetObject.lookDirection = GetSunDirection();
		}

		var projectorReciever = proj.GetComponent<ShadowmapProjectorReciever>();
		if ( projectorReciever != null )
		{
			projectorReciever.SetTargetObject( transform );
		}

		proj.SendMessage( "UpdateCameraProperties", SendMessageOptions.DontRequireReceiver );
	}

	private UnityEngine.Projector GetProjector()
	{
		CarResourceProvider crp = CarResourceProvider.instance;
		if ( crp != null )
		{
			var prefab = crp.dynamicShadowProjector;
			if ( prefab != null )
			{
				UnityEngine.Projector proj = Object.Instantiate( prefab );
				return proj;
			}
		}

		return null;
	}

	private Bounds GetShadowCastersBounds()
	{
		Bounds bounds = new Bounds();
		bool first = true;

		// Hide from the action
		var _parent = transform.parent;
		var _position = transform.position;
		var _rotation = transform.rotation;
		var _scale = transform.localScale;

		// Placing the car at the origin with no rotation or scale makes renderer world bounds
		// equal to bounds in the car's own frame. Everything is restored afterwards.
		transform.parent = null;
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.one;

		var renderers = GetComponentsInChildren<MeshRenderer>();
		for ( int i = 0, n = renderers.Length; i < n; i++ )
		{
			var r = renderers[ i ];
			if ( r.gameObject.layer == 9 )
			{
				// The first match seeds the bounds, so the default empty box at the origin is
				// never encapsulated.
				if ( first )
				{
					bounds = r.bounds;
					first = false;
				}
				else
				{
					bounds.Encapsulate( r.bounds );
				}
			}
		}

		// Return to spot
		transform.parent = _parent;
		transform.position = _position;
		transform.rotation = _rotation;
		transform.localScale = _scale;

		return bounds;
	}

	private Bounds GetCarBounds()
	{
		var bounds = GetComponent<BaseCar>().bounds;
		return bounds;
	}

	Vector3 GetSunDirection()
	{
		// Falls back to straight down when no Environment exists.
		return Environment.instance != null ? Environment.instance.LimitedSunDirection : Vector3.down;
	}
	#endregion
}
