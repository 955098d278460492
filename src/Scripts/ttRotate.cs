/*
 * Spins its transform about one local axis, relative to the rotation captured in Start, either
 * endlessly from a random starting angle or through a fixed totalAngle; after the fixed angle it
 * snaps to the end rotation, stops and raises OnEnd. play starts motion only when the rotation is
 * stopped, and stop zeroes the working speed.
 */
using UnityEngine;

class ttRotate : MonoBehaviour
{
    public enum Axis
    {
        axisX,
        axisY,
        axisZ,
    }
	
	public Axis axis = Axis.axisZ;
	public float speed = 1f;
	public bool autostart = true;
    public bool updateWhilePaused;
    public float totalAngle = 0;
    public System.Action<ttRotate> OnEnd;
    private float _speed = 0;
    private float _angle = 0;
    private Vector3 _axis = Vector3.forward;
    private Quaternion _startRotation;

    void Start()
	{
		switch (axis)
		{
			case Axis.axisX:
				// X uses Vector3.left, so positive angles turn opposite to a right-hand turn about
				// +X.
				_axis = Vector3.left;
				break;
			case Axis.axisY:
				_axis = Vector3.up;
				break;
			case Axis.axisZ:
				_axis = Vector3.forward;
				break;
		}

		_startRotation = transform.localRotation ;
		if (autostart) 
		{
			play ();
		}
	}

    public void play()
    {
        if (_speed == 0)
        {
            _speed = speed;
            // Endless spins start at a random angle; fixed-angle runs start from 0, so replaying
            // one repeats it from the start rotation.
            _angle = totalAngle == 0 ? Random.Range(0f, 360f) : 0.0f;
        }
    }

    public void stop()
    {
        _speed = 0.0f;
    }

    private void Update()
    {
        if (_speed == 0)
        {
            return;
        }
        float deltaTime = updateWhilePaused ? Time.unscaledDeltaTime : Time.deltaTime;
        // AngleAxis reads degrees, so speed 1 at 60 fps adds 2π/60 ≈ 0.105 degrees per frame.
        _angle += _speed * 2 * Mathf.PI * deltaTime;

        if (totalAngle != 0)
        {
            if (_speed > 0.0f)
            {
                if (_angle >= totalAngle)
                {
                    _speed = 0.0f;
					transform.localRotation = _startRotation * Quaternion.AngleAxis(totalAngle, _axis);
                    OnEnd?.Invoke(this);
                    return;
                }
            }
            else
            {
                // A negative speed counts the angle down, so the end is reached when it falls to
                // totalAngle.
                if (_angle <= totalAngle)
                {
                    _speed = 0.0f;
                    transform.localRotation = _startRotation * Quaternion.AngleAxis(totalAngle, _axis);
                    OnEnd?.Invoke(this);
                    return;
                }
            }
        }

        transform.localRotation = _startRotation * Quaternion.AngleAxis(_angle, _axis);
    }
}
