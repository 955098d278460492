/*
 * Turns an object into a particle obstacle in Awake. It uses or adds a SphereCollider three times
 * the radius, moves the object to layer 13 (the layer WheelsParticles collides with), then removes
 * itself. The gizmo draws the unscaled radius.
 */
using UnityEngine;

public class WheelsParticlesObstacle : MonoBehaviour
{
    public float radius;

    private void Awake()
    {
        var collider = gameObject.GetOrAddComponent<SphereCollider>();
        collider.center = Vector3.zero;
        collider.radius = radius * 3f;
        gameObject.layer = 13;
        Destroy(this);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(this.transform.position, radius);
    }
}
