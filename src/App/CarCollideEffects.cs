/*
 * Plays sparks and crash or scraping sounds, and requests camera shake, when the car collides.
 * Enabling builds one child spark particle system and three audio sources from the resource
 * provider. Collision enter and stay both run DoHandleCollision, which scales effects by relative
 * speed, contact angle and a gain looked up by the hit object's component type. Entry impacts
 * drive the crash sounds and shake, ongoing contact drives the friction sound, and collision exit
 * stops sparks and scraping.
 */
using Utils.CustomEvents;
using GlobalEventSystem;
using System;
using System.Collections.Generic;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public sealed class CarCollideEffects : PELVALIXBaseScript
{
	[SerializeField]
	private   SparksParams       m_sparksParams   = default(SparksParams);
	[SerializeField]
	private   SoundsParams       m_soundParams    = default(SoundsParams);
	[SerializeField]
	private   LayerMask          m_exclude        = default(LayerMask);
	[SerializeField]
	private   AudioSource        m_audioPrefab    = null;
	private   ParticleSystem     m_sparksInstance = null;
	private   Transform          m_sparksTransform = null;
	private   AudioSource        m_frictionAudioSource = null;
	private   AudioSource        m_easyCrashAudioSource = null;
	private   AudioSource        m_heavyCrashAudioSource = null;
	
	/// <summary>
	/// Ordered pairs of component type and gain; GetGainFactor returns the first one whose type is
	/// found on the hit object.
	/// </summary>
	private List<GainFactorInfo> m_gainFactors    = new List<GainFactorInfo>();

	protected override bool OnEnableHandler()
	{
		if ( CarResourceProvider.instance == null || CarResourceProvider.instance.collisionSparks == null )
		{
			return false;
		}

		var crp = CarResourceProvider.instance;

		m_sparksInstance = Instantiate( crp.collisionSparks );
		m_sparksTransform = m_sparksInstance.transform;
		m_sparksTransform.parent = transform;
		m_sparksTransform.localPosition = Vector3.zero;
		m_sparksTransform.localRotation = Quaternion.identity;

		m_frictionAudioSource  = CarUtils.AddAudioSource( "Friction", transform, m_audioPrefab, crp.frictionClip,  true );
		m_easyCrashAudioSource = CarUtils.AddAudioSource( "EasyCrash", transform, m_audioPrefab, crp.easyCrashClip, false );
		m_heavyCrashAudioSource = CarUtils.AddAudioSource( "HeavyCrash", transform, m_audioPrefab, crp.heavyCrashClip, false );

		return true;
	}

	protected override void OnDisableHandler()
	{
		if ( m_sparksInstance )
		{
			Destroy( m_sparksInstance.gameObject );
			m_sparksInstance  = null;
			m_sparksTransform = null;
		}

		CarUtils.DestroyAudioSource( ref m_frictionAudioSource );
		CarUtils.DestroyAudioSource( ref m_easyCrashAudioSource );
		CarUtils.DestroyAudioSource( ref m_heavyCrashAudioSource );
	}

	void OnCollisionStay( Collision collInfo )
	{
		DoHandleCollision( collInfo, false );
	}

	void OnCollisionEnter( Collision collInfo )
	{
		DoHandleCollision( collInfo, true );
	}

	void DoHandleCollision( Collision collInfo, bool enter )
	{
		// Null means enabling failed or the component is disabled.
		if ( m_sparksInstance == null )
		{
			return;
		}

		if ( ((1 << collInfo.gameObject.layer) & m_exclude) != 0 )
		{
			return;
		}

		if ( collInfo.contacts.Length == 0 )
		{
			return;
		}

		// Ongoing contact with a light body (mass under 30) is ignored, but the first hit is still
		// handled.
		if ( enter == false && IsTriflingCollision( collInfo.rigidbody ) )
		{
			return;
		}

		float gainFactor = GetGainFactor( collInfo );

		var contact0           = collInfo.contacts[ 0 ];
		var relativeVelocity   = collInfo.relativeVelocity;
		var relativeSpeed      = relativeVelocity.magnitude * gainFactor;
		var directionOfMovement = relativeVelocity * ( 1.0f / relativeSpeed );

		if ( relativeSpeed > m_sparksParams.minRelativeVelocity )
		{
			// With the default limits 8 and 30, a speed of 19 gives 0.5, which is then scaled by
			// the gain.
			var impactForceFactor = Mathf.InverseLerp( m_sparksParams.minRelativeVelocity, m_sparksParams.maxRelativeVelocity, relativeSpeed );
			impactForceFactor *= gainFactor;

			// The one shared particle system is moved to each contact before it emits there.
			for ( int i = 0; i < collInfo.contacts.Length; i++ ) {
				var sphericalDirectionAmount = Vector3.Dot( directionOfMovement, collInfo.contacts[ i ].normal );

				EmitSparkles( collInfo.contacts[ i ].point, directionOfMovement, impactForceFactor, sphericalDirectionAmount );
			}
		}

		if ( enter )
		{
			// With the default factor 0.08, a speed of 2 gives 0.48, and speeds from about 4.2
			// upward reach 1. Head-on hits keep the full value, while glancing ones keep at least
			// 70%.
			var impactFactor = Mathf.Clamp01( relativeSpeed * m_soundParams.crashVelocityFactor * 3.0f );
			impactFactor *= Mathf.Clamp( Mathf.Abs( Vector3.Dot( directionOfMovement, contact0.normal ) ), 0.7f, 1.0f );

			float shakeCameraFactor = 0f;

			if ( impactFactor > 0.01f ) {
				if (m_easyCrashAudioSource == null)
				{
					// Returning here also skips the heavy crash sound and the camera shake.
					return;
				}

				m_easyCrashAudioSource.volume = impactFactor * gainFactor;
				if ( !m_easyCrashAudioSource.isPlaying ) {
					m_easyCrashAudioSource.Play();
				}

				shakeCameraFactor = impactFactor * 0.03f;

				// A heavy crash doubles the shake factor and requires a body that is not trifling.
				if ( impactFactor > m_soundParams.heavyCrashThreshold && !IsTriflingCollision( collInfo.rigidbody ) ) {
					m_heavyCrashAudioSource.volume = impactFactor * gainFactor;
					if ( !m_heavyCrashAudioSource.isPlaying ) {
						m_heavyCrashAudioSource.Play();
					}
				
					shakeCameraFactor = impactFactor * 0.06f;
				}
			}

			if ( shakeCameraFactor > 0.0f ) {
				GlobalEventSystem<CameraShakeCauseHappenedEvent>.Raise( new CameraShakeCauseHappenedEvent() {
					strength = shakeCameraFactor,
				} );
			}
		}
		else
		{
			// Near 1 when sliding along the surface and 0 for a head-on push.
			var frictionFactor = 1.0f - Mathf.Clamp01( Mathf.Abs( Vector3.Dot( directionOfMovement, contact0.normal ) ) );

			// With no sliding, or at a relative speed of 4 or less, the scraping sound stops.
			if ( frictionFactor > 0.0f && relativeSpeed > 4f ) {
				m_frictionAudioSource.volume = frictionFactor * gainFactor;
				if ( !m_frictionAudioSource.isPlaying ) {
					m_frictionAudioSource.Play();
				}
			}
			else if ( m_frictionAudioSource.isPlaying ) {
				m_frictionAudioSource.Stop();
			}
		}
	}

	void OnCollisionExit( Collision collInfo )
	{
		// Stops on any exit, even if contact with other colliders remains.
		if ( m_sparksInstance != null && m_sparksInstance.isPlaying )
		{
			m_sparksInstance.Stop();
		}

		if ( m_frictionAudioSource != null && m_frictionAudioSource.isPlaying )
		{
			m_frictionAudioSource.Stop();
		}
	}

	void EmitSparkles( Vector3 pos, Vector3 dir, float impactForceFactor, float sphericalDirectionAmount )
	{
		m_sparksTransform.rotation = Quaternion.LookRotation( dir );
		m_sparksTransform.position = pos;

		var shape = m_sparksInstance.shape;
		shape.sphericalDirectionAmount = sphericalDirectionAmount;

		// Lerp clamps its parameter, so a negative alignment still gives 5. For example, alignment
		// 1 with force 0.5 gives 25 particles.
		var count = Mathf.RoundToInt( Mathf.Lerp( 5f, 50f, sphericalDirectionAmount ) * impactForceFactor );
		m_sparksInstance.Emit( count );
	}

	bool IsTriflingCollision( Rigidbody hitBody )
	{
		return ( hitBody != null && hitBody.mass < 30f );
	}

	float GetGainFactor( Collision collInfo )
	{
		if ( collInfo == null || collInfo.gameObject == null || m_gainFactors.Count == 0 )
		{
			// A gain of 1 leaves the effects unscaled.
			return 1.0f;
		}

		foreach ( var info in m_gainFactors )
		{
			var comp = collInfo.gameObject.GetComponent( info.type );
			if ( comp != null )
			{
				return info.value;
			}
		}

		return 1.0f;
	}

	/// <summary>
	/// Appends without removing duplicates, so an earlier registration for the same type wins.
	/// </summary>
	public void SetGainFactor<T>( float factor )
	{
		m_gainFactors.Add( new GainFactorInfo()
		{
			type  = typeof(T),
			value = factor
		} );
	}

	[Serializable]
	public class SparksParams {
		public float minRelativeVelocity = 8.0f;
		public float maxRelativeVelocity = 30.0f;
	}

	[Serializable]
	public class SoundsParams
	{
		public float crashVelocityFactor = 0.08f;
		public float heavyCrashThreshold = 0.8f;
	}


	class GainFactorInfo
	{
		public Type  type;
		public float value;
	}
}
