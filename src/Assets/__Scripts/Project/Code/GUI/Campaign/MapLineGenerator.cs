/*
 * Builds a wavy horizontal polyline for a UI line renderer. A seeded random set of vertical
 * offsets serves as control points, and evenly spaced points from left to right are eased between
 * them. The same seed always yields the same offsets. GenerateLine returns the points and also
 * assigns them to the renderer when one is found, and GetRect supplies the area the line spans.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class MapLineGenerator : MonoBehaviour
{
	public UILineRenderer line;

	[Header("Shape")]
	public int pointsCount = 32;
	public int controlPointsCount = 5;
	[Range(0f, 0.5f)]
	public float horizontalPadding = 0.1f;
	[Range(0f, 0.5f)]
	public float verticalAmplitude = 0.3f;

	public Vector2[] GenerateLine( int seed )
	{
		var target = line != null ? line : GetComponent<UILineRenderer>( );

		// System.Random is seeded here rather than UnityEngine.Random, so the offsets are
		// reproducible per seed and the global Unity random state is left untouched.
		var random = new System.Random( seed );
		int controlCount = Mathf.Max( 2 , controlPointsCount );
		var controls = new float[ controlCount ];
		for ( int i = 0 ; i < controlCount ; i++ )
		{
			// Each control offset lies in [-verticalAmplitude, verticalAmplitude] and is later
			// multiplied by the rect height, so an amplitude of 0.3 allows up to 30% of the height
			// above or below the center.
			controls[ i ] = ( float )( random.NextDouble( ) * 2.0 - 1.0 ) * verticalAmplitude;
		}

		Rect rect = GetRect( target );
		float left = rect.xMin + rect.width * horizontalPadding;
		float right = rect.xMax - rect.width * horizontalPadding;

		int count = Mathf.Max( 2 , pointsCount );
		var points = new Vector2[ count ];
		for ( int i = 0 ; i < count ; i++ )
		{
			float t = i / ( float )( count - 1 );

			// сглаженная интерполяция между контрольными точками
			float segment = t * ( controlCount - 1 );
			// The clamp keeps the last point (t = 1) on the final segment: with 5 controls,
			// segment = 4 gives index 3 and local 1, so the point lands on controls[4] and never
			// reads past the array.
			int index = Mathf.Min( ( int )segment , controlCount - 2 );
			float local = Mathf.SmoothStep( 0f , 1f , segment - index );
			float offset = Mathf.Lerp( controls[ index ] , controls[ index + 1 ] , local );

			points[ i ] = new Vector2( Mathf.Lerp( left , right , t ) , rect.center.y + offset * rect.height );
		}

		if ( target != null )
		{
			target.Points = points;
		}

		return points;
	}

	private Rect GetRect( UILineRenderer target )
	{
		var rectTransform = ( target != null ? target.transform : transform ) as RectTransform;
		if ( rectTransform != null && rectTransform.rect.width > 0f && rectTransform.rect.height > 0f )
		{
			return rectTransform.rect;
		}

		// This fixed area is used when there is no RectTransform or its size is still zero.
		return new Rect( -500f , -300f , 1000f , 600f );
	}
}
