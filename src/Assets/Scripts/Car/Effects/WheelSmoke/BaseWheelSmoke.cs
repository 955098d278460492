/*
 * Holds a serialized smoke tint for wheel particle effects and gives subclasses two helpers. One
 * spawns a particle system prefab as a child sitting exactly on this object; the other destroys
 * that system and clears the caller's field. WheelBurnout multiplies this tint into each
 * particle's color.
 */
using UnityEngine;

public class BaseWheelSmoke : PELVALIXBaseScript
{
    [SerializeField]
    private Color m_smokeColor = Color.white;

    public Color smokeColor
    {
        get { return m_smokeColor; }
    }

    public void SetSmokeColor(Color color, System.Action<BaseWheelSmoke> callForPS = null)
    {
        m_smokeColor = color;
        callForPS.Call(this);
    }

    protected ParticleSystem InstantiateParticleSystem(ParticleSystem prefab)
    {
        var ps = Object.Instantiate<ParticleSystem>(prefab);
        ps.transform.parent = transform;
        ps.transform.localPosition = Vector3.zero;
        ps.transform.localRotation = Quaternion.identity;
        ps.transform.localScale = Vector3.one;

        return ps;
    }

    /// <summary>
    /// The field is passed by ref so the subclass's reference is set to null along with the
    /// destroyed GameObject. An unset or already destroyed system fails the Unity bool check and is
    /// left alone.
    /// </summary>
    protected void DestroyParticleSystem(ref ParticleSystem particleSystem)
    {
        if (particleSystem)
        {
            Object.Destroy(particleSystem.gameObject);
            particleSystem = null;
        }
    }
}
