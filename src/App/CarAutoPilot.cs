/*
 * Steers, accelerates and brakes a car along its track lanes. Update must be called each tick by
 * the owner; it aims at a point half a second of travel ahead and steers toward it. It applies
 * full throttle unless one of three brake sources (speed limit, vehicle ahead or speed map) asks
 * for braking. When no target point can be found it raises NoPathEvent instead of driving.
 */
using UnityEngine;

public sealed class CarAutoPilot
{
	private BaseCar                     m_car;
	/// <summary>
	/// Speed cap in metres per second; zero or below disables the speed-limit brake.
	/// </summary>
	public  float                       targetSpeedMPS = -1.0f;
	private TrackSpline.SampleCache     m_updateTargetSampleCache;
	private float                       m_targetSpeedMPS;
	/// <summary>
	/// Extra safety gap in metres, fixed per instance at a random value between 2.5 and 4.
	/// </summary>
	private float                       m_additionalDistanceToBarrier;
	private TrackLane                   m_targetLane;
	private float                       m_targetDist;
	private bool                        m_enabled;
	public event System.Action<BaseCar> NoPathEvent;

	public bool enabled
	{
		get { return m_enabled; }
		set
		{
			if (m_enabled != value)
			{
				m_enabled = value;
				// Toggling clears the spline sample cache and target lane, so a re-enabled pilot
				// does not reuse old sampling state.
				Reset();
			}
		}
	}

	public CarAutoPilot(BaseCar car, bool enabled)
	{
		m_car = car;
		m_enabled = enabled;
		m_updateTargetSampleCache = new TrackSpline.SampleCache();
		m_additionalDistanceToBarrier = Random.Range(2.5f, 4.0f);
	}

	public void Reset()
	{
		m_updateTargetSampleCache.Reset();
		m_targetLane = null;
	}

	public void Update()
	{
		if ( ! m_enabled )
		{
			return;
		}

		var state = m_car.state;
		var targetDist = state.speedMPS * 0.5f; // At least half a second in advance.

		Vector3 targetPos;

		if ( GetTargetPosition( targetDist, out targetPos ) )
		{
			var dir = targetPos - state.position;
			Optimizations.FastNormalizeSafe( ref dir );

			// A target to the right of the car gives a negative value. The dot of two unit vectors
			// is then clamped to the steering range -1..1.
			var steerAngle = -Vector3.Dot( dir, state.right );
			steerAngle = steerAngle > 1.0f ? 1.0f : steerAngle < -1.0f ? -1.0f : steerAngle;
			m_car.pelvaLix.SetSteer( steerAngle, false );

			var brake = GetBrake();
			// Throttle is all or nothing: any brake above 0.001 cuts it completely.
			var accel = brake > 0.001f ? 0.0f : 1.0f;
			m_car.pelvaLix.brake = brake;
			m_car.pelvaLix.accelerate = accel;
		}
		else
		{
			NoPathEvent.Call( m_car );
		}
	}

	bool GetTargetPosition( float targetDistance, out Vector3 targetPosition )
	{
		targetPosition = new Vector3();

		var posOnTrack = m_car.positionOnTrack;

		if ( !posOnTrack.valid )
		{
			return false;
		}

		m_targetLane = posOnTrack.laneEntry.lane;
		m_targetDist = posOnTrack.laneEntry.alongLane + targetDistance;

		// Carries the leftover distance across the following lanes. At the end of the lane chain
		// it clamps to the last lane's length and reports failure.
		while ( m_targetDist > m_targetLane.spline.length )
		{
			var nextLane = m_targetLane.next;

			if ( nextLane == null )
			{
				m_targetDist = m_targetLane.spline.length;
				return false;
			}

			m_targetDist -= m_targetLane.spline.length;
			m_targetLane = nextLane;
		}

		m_targetLane.spline.SamplePoint( m_targetDist, ref m_updateTargetSampleCache, out targetPosition );
		return true;
	}

	bool GetBarrier( out LaneEntry barrierEntry, out float barrierDistance )
	{
		barrierEntry = null;
		barrierDistance = 0.0f;

		// Relies on positionOnTrack being valid, which holds because Update only calls GetBrake
		// after GetTargetPosition has succeeded.
		var lane = m_car.positionOnTrack.laneEntry;
		var nextEntryInLane = lane.next;
		if ( nextEntryInLane != null )
		{
			barrierEntry = nextEntryInLane;
			barrierDistance = barrierEntry.alongLane - lane.alongLane;
			return true;
		}

		// Only the next lane is checked, and only the first vehicle in it.
		var nextLane = lane.lane.next;
		if ( nextLane != null && nextLane.vehiclesCount > 0 )
		{
			barrierEntry = nextLane.firstEntry;
			barrierDistance = lane.lane.spline.length - lane.alongLane + barrierEntry.alongLane;
			return true;
		}

		return false;
	}

	float GetBrake()
	{
		var maxBrake = 0.0f;

		maxBrake = Mathf.Max( maxBrake, GetSpeedLimitBrake() );
		if ( maxBrake >= 1.0f ) { return 1.0f; }

		maxBrake = Mathf.Max( maxBrake, GetBarrierBrake() );
		if ( maxBrake >= 1.0f ) { return 1.0f; }

		maxBrake = Mathf.Max( maxBrake, GetPathBrake() );
		if ( maxBrake >= 1.0f ) { return 1.0f; }

		return maxBrake;
	}

	float GetSpeedLimitBrake()
	{
		return ( targetSpeedMPS > 0.0f ? ( m_car.state.speedMPS - targetSpeedMPS ) * 0.1f : 0.0f );
	}

	float GetBarrierBrake()
	{
		LaneEntry barrierEntry;
		float barrierDistance;
		if ( !GetBarrier( out barrierEntry, out barrierDistance ) ) { return 0.0f; }

		var barrierState = barrierEntry.owner.state;
		var carState = m_car.state;

		var a = m_car.lengthFront;
		var b = barrierEntry.owner.lengthRear;

		var carSpeed = Vector3.Dot( carState.velocity, carState.front );
		var barrierSpeed = Vector3.Dot( barrierState.velocity, carState.front );

		// After this, only the other car's forward motion along this car's heading can reduce the
		// closing speed.
		if ( barrierSpeed < 0.0f ) { barrierSpeed = 0.0f; } // Ignore moving towards the car.

		carSpeed += carState.longAccel * 0.5f; // Half a tick in future.
		var delta = carSpeed - barrierSpeed;

		var r = barrierDistance - delta * 0.5f; // Half a second in advance.

		var rb = r - a - b;

		var accelError = Mathf.Max( Mathf.Abs( carSpeed ) - 1.0f, 0.0f ); // 1m/s^2 acceleration error

		rb -= accelError;

		if ( delta < 0.0f ) { delta = 0.0f; }
		// The distance needed to stop at 1 m/s² deceleration, plus the per-car margin.
		var ra = ( delta * delta ) * 0.5f;
		ra += m_additionalDistanceToBarrier;

		// Example with zero acceleration: a 20 m gap, own speed 10, speed ahead 8, both lengths 2
		// and margin 3. This gives r = 19, then rb = 15 - 9 = 6, and ra = 2 + 3 = 5. The brake is
		// -0.1, which GetBrake raises to 0.
		var brake = ( ra - rb ) * 0.1f; // full power brake when distances dif > 10 m
		return brake;
	}

	float GetPathBrake()
	{
		var currentSpeed = m_car.state.speedMPS;
		var targetSpeed = currentSpeed;

		if (m_car.speedMap != null)
		{
			// Without a speed map, targetSpeed equals currentSpeed and this brake is zero. For
			// example, at 30 m/s with a 20 m/s limit 18 m ahead, the brake is 1.
			targetSpeed = m_car.speedMap.GetMaxSpeedAt(m_car.positionOnTrack.distanceFromStart + currentSpeed * 0.6f ); // 0.6 seconds in future.
		}

		var brake = ( currentSpeed - targetSpeed ) * 0.1f; // full power brake when speed dif > 10 m/s
		return brake;
	}
}
