/*
 * Fits a Projector blob shadow to the BaseCar found above it, in the editor on validation and
 * again at runtime. At runtime it also refits whenever the car raises SetBaseDescEvent, and it
 * registers the shadow with the car's CarCameraSwitchHandler as an outside-view object.
 */
using UnityEngine;

[RequireComponent(typeof(Projector))]
[AddComponentMenu("Scripts/Car/Misc/BlobShadowSetup")]
public class BlobShadowSetup : MonoBehaviour
{
    [SerializeField]
    private float m_aspectRatioScale = 1.0f;
    [SerializeField]
    private float m_orthographicSizeScale = 1.0f;

    /// <summary>
    /// Unity calls this in the editor when the script loads or a value changes in the inspector, so
    /// the shadow refits without play mode. No event is subscribed here.
    /// </summary>
    private void OnValidate()
    {
        BaseCar baseCar = gameObject.FindInParents<BaseCar>();
        if (baseCar)
        {
            DoAdaptation(baseCar);
        }
    }

    private void Start()
    {
        BaseCar baseCar = gameObject.FindInParents<BaseCar>();
        if (baseCar)
        {
            baseCar.SetBaseDescEvent += OnSetCarDescEventHandle;
            DoAdaptation(baseCar);

            CarCameraSwitchHandler handler = baseCar.gameObject.GetExistingComponent<CarCameraSwitchHandler>();
            if (handler)
            {
                handler.AddToOutsideViewObjects(gameObject);
            }
        }
    }

    private void OnSetCarDescEventHandle(BaseCar car)
    {
        DoAdaptation(car);
    }

    private void DoAdaptation(BaseCar car)
    {
        var bounds = car.bounds;
        float frontWheelBaseWidth, frontWheelBaseZ, frontWheelBaseRadius, rearWheelBaseRadius;
        // The two calls differ only in their last output. The rear-left call overwrites the width
        // and third outputs, so the width used below comes from the rear-left wheel.
        car.GetWheelBase(PelvaLix.WheelIndex.FrontLeft, out frontWheelBaseWidth, out frontWheelBaseZ, out frontWheelBaseRadius);
        car.GetWheelBase(PelvaLix.WheelIndex.RearLeft, out frontWheelBaseWidth, out frontWheelBaseZ, out rearWheelBaseRadius);
        // Sits at the bottom of the car bounds, halfway between the two fourth outputs along z.
        // For example, 1.4 and -1.2 give 0.1.
        transform.localPosition = new Vector3(0, bounds.min.y, (frontWheelBaseRadius + rearWheelBaseRadius) * 0.5f);

        Projector projector = GetComponent<Projector>();

        // With those numbers the span is 2.6, so a width of 1.6 gives an aspect of about 0.615
        // before scaling, and the orthographic size is 2.6 times its scale.
        projector.aspectRatio = frontWheelBaseWidth / (frontWheelBaseRadius - rearWheelBaseRadius) * m_aspectRatioScale;

        projector.orthographicSize = (frontWheelBaseRadius - rearWheelBaseRadius) * m_orthographicSizeScale;
    }
}
