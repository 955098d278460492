/*
 * Shows one set of car objects for the inside camera view and another for the outside view,
 * starting in the outside view. Objects added later are set straight away to match the last
 * applied view. Listeners are told of each change.
 */
using System;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

[AddComponentMenu("Scripts/Car/CarCameraSwitchHandler")]
public class CarCameraSwitchHandler : MonoBehaviour
{
	public GameObject[]                               insideViewObjects;
	public GameObject[]                               outsideViewObjects;
	public event Action<bool>                         OnChangeCameraViewEvent;
	/// <summary>
	/// This stays false until Start runs, so objects added before then are shown as inside-view
	/// objects.
	/// </summary>
	bool                                              m_lastOutside;

	public void AddToInsideViewObjects( GameObject go ) {
		ArrayAdd( ref insideViewObjects, go );
		go.SetActive( !m_lastOutside );
	}

	public void AddToOutsideViewObjects( GameObject go ) {
		ArrayAdd( ref outsideViewObjects, go );
		go.SetActive( m_lastOutside );
	}
	void ArrayAdd<T>( ref T[] array, T item ) {
		Array.Resize( ref array, array.Length + 1 );
		array[ array.Length - 1 ] = item;
	}

	void OnChangeCameraView( bool outside ) {
		for ( int i = 0, n = insideViewObjects.Length; i < n; i++ ) {
			// Null or destroyed entries are skipped in both loops.
			if ( insideViewObjects[ i ] ) {
				insideViewObjects[ i ].SetActive( !outside );
			}
		}
		for ( int i = 0, n = outsideViewObjects.Length; i < n; i++ ) {
			if ( outsideViewObjects[ i ] ) {
				outsideViewObjects[ i ].SetActive( outside );
			}
		}

		OnChangeCameraViewEvent.SafeCall( outside );

		m_lastOutside = outside;
	}

	void Start() {
		OnChangeCameraView( true );
	}
}
