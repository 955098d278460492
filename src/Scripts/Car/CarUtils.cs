/*
 * Static helpers, most of them BaseCar extensions, for car motion and control. They cover
 * short-term motion prediction, reading a car descriptor from XML, automatic switching into and
 * out of reverse, and speed-map lookups. They also convert speed units and create or destroy child
 * audio, particle and animator objects. Each physics-mode setter writes both simulation flags and
 * then recomputes integration steps from the mode. Each control-mode setter configures autoPilot
 * and aiAgent together, and SetControlType maps the RaceCarControlType enum onto them.
 */
using System;
using UnityEngine;
using PelvaLix;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DB.Globals;

using Random = UnityEngine.Random;

/// <summary>
/// Утилиты классов.
/// </summary>
public static class CarUtils
{
    public const string CarPositionMarkerName = "CarPositionMarker";
    public const string CarHealthBarName = "CarHealthBar";

    /// <summary>预测给到的时间之后, 有多少速度能向前移动. 足够好的近似值。备用, 可以替代更复杂的它</summary>
    public static float CalcPrediction(this BaseCar car, float time, out Vector3 delta)
    {
        var carTransform = car.cachedTransform;
        var pelvaLix = car.pelvaLix;

        var carRot = carTransform.rotation;
        var carFwd = carRot * Vector3.forward;
        var carRight = carRot * Vector3.right;

        var startVelocity = pelvaLix.velocity;
        // Velocity is extrapolated assuming longAccel and sideAccel stay constant along the car's
        // current forward and right axes for the whole interval.
        var endVelocity = startVelocity + carFwd * (pelvaLix.longAccel * time) + carRight * (pelvaLix.sideAccel * time);
        // Trapezoidal displacement from the mean of start and end velocity. Example: 10 m/s
        // forward, longAccel 2, sideAccel 0 and time 1 give an end velocity of 12 m/s and delta 11
        // m, so the forward projection 11 is returned.
        delta = (startVelocity * time + endVelocity * time) * 0.5f;
        return Vector3.Dot(delta, carFwd);
    }

    /// <summary>
    /// Returns null for null or empty data. The data is first read as a BaseDesc; if XmlSerializer
    /// throws InvalidOperationException, for example on a root element that does not match, it is
    /// read again as a CarDesc and converted with GetBaseDesc. An exception from the second read is
    /// not caught here.
    /// </summary>
    public static BaseCar.BaseDesc ParseCarBaseDesc(this BaseCar car, string data)
    {
        BaseCar.BaseDesc baseDesc = null;
        if (!string.IsNullOrEmpty(data))
        {
            try
            {
                var serializer = new XmlSerializer(typeof(BaseCar.BaseDesc));
                baseDesc = (BaseCar.BaseDesc) serializer.Deserialize(CreateSafeXmlReader(data));
            }
            catch (InvalidOperationException)
            {
                var serializer = new XmlSerializer(typeof(CarDesc));
                var carDesc = (CarDesc) serializer.Deserialize(CreateSafeXmlReader(data));
                baseDesc = car.GetBaseDesc(carDesc);
            }
        }

        return baseDesc;
    }

    private static XmlReader CreateSafeXmlReader(string data)
    {
        // DTD content is ignored and no XmlResolver is set, so the reader does not fetch external
        // resources while parsing.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        return XmlReader.Create(new StringReader(data), settings);
    }

    /// <summary>
    /// The gear is changed only when the car is nearly stopped. In reverse the accel and brake
    /// inputs are swapped, so pressing brake drives the car backwards.
    /// </summary>
    public static void AutoReverse(this BaseCar car, ref float accel, ref float brake)
    {
        var pelvaLix = car.pelvaLix;
        var currentGear = pelvaLix.gear;

        // Under 0.1 m/s along the car's facing counts as standing still.
        if (Mathf.Abs(Vector3.Dot(pelvaLix.velocity, pelvaLix.getTransform.forward)) < 0.1f)
        {
            int wheelsCounter = 0;
            float avgWheelAngularSpeed = 0;
            for (int i = 0, iCount = Car.maxNumberOfWheels; i < iCount; i++)
            {
                var wheel = pelvaLix.GetWheel((WheelIndex) i);
                if (!wheel.enabled)
                {
                    continue;
                }

                ++wheelsCounter;
                avgWheelAngularSpeed += wheel.w;
            }
            // Mean angular speed of the enabled wheels, in rad/s.
            avgWheelAngularSpeed /= wheelsCounter; // rad/sec

            // The wheels must also be nearly still (under 5 rad/s). Accel over 0.5 is checked
            // after brake, so with both pressed the gear becomes 1.
            if (Mathf.Abs(avgWheelAngularSpeed) < 5f)
            {
                if (brake > 0.5f)
                {
                    currentGear = -1;
                }

                if (accel > 0.5f)
                {
                    currentGear = 1;
                }
            }
        }

        // In reverse the inputs trade places; for example accel 0 and brake 1 become accel 1 and
        // brake 0.
        if (currentGear == -1)
        {
            var accelDev = accel;
            accel = brake;
            brake = accelDev;
        }

        // Always written back; when no switch happened this stores the gear that was read.
        pelvaLix.gear = currentGear;
    }

    /// <summary> 获取当前位置上的最大速度(米/秒). BaseCar暂时不用. 如果你没有 prediction, 最好使用skill.
    /// </summary>
    public static float GetMaxSpeedAtCurrentPosition(this BaseCar car, float skill = 1.0f)
    {
        var maxSpeed = float.MaxValue;
        if (car.speedMap != null)
        {
            // Looks 0.6 s of travel ahead: at 30 m/s the speed map is read 18 m past the car's
            // track position.
            var dist = car.positionOnTrack.distanceFromStart + car.state.speedMPS*0.6f;// 0.6f секунды предсказания скорости машины
            maxSpeed = car.speedMap.GetMaxSpeedAt(dist);
            // The multiplier is 1 - 0.1 * (1 - skill), so skill 1 gives 1.0, skill 0.5 gives 0.95
            // and skill 0 gives 0.9. Without a speed map, float.MaxValue is returned.
            var energyMult = 1f + (-0.1f*(1f - skill) + 0f *skill);
            maxSpeed *= energyMult;
        }

        return maxSpeed;
    }

    public static float MPS2KPH(float val)
    {
        // 1 m/s equals 3.6 km/h, so 25 m/s becomes 90 km/h; KPH2MPS is the inverse.
        return val * 3.6f;
    }

    public static float KPH2MPS(float val)
    {
        return val * (1.0f / 3.6f);
    }

    /// <summary> Устанавливаем цвет кузова машины. Работает если у кузова машины материал передачи цвета (BodyPlus)
    /// и машина поддерживает покраску (по идее раскраска есть есть у всех машин - теперь убрал) 
    /// </summary>
    public static void SetBodyColor(BaseCar car, Color color)
    {
        var meshes = car.GetComponentsInChildren<MeshRenderer>();
        foreach (var mesh in meshes)
        {
            var name = mesh.name.ToLower();
            // Only renderers whose name starts with "body", in any letter case, are tinted; every
            // item that MaterialAccessor.ForEach yields gets the colour.
            if (name.StartsWith("body"))
            {
                mesh.GetOrAddComponent<MaterialAccessor>().ForEach(x =>
                {
                    x.color = color;
                });
            }
        }
    }

    public static AudioSource AddAudioSource(string namePrefix, Transform parent, AudioSource prefab, AudioClip clip, bool loop = false, bool playOnAwake = true)
    {
        // A prefab is instantiated when one is given; otherwise a new GameObject with an
        // AudioSource is created. In both cases the name, loop, clip and playOnAwake are
        // overwritten before the source is attached under parent with AddChildResetPRS.
        var audioSource = prefab ? UnityEngine.Object.Instantiate(prefab) : new GameObject().AddComponent<AudioSource>();
        audioSource.name = namePrefix + "AudioSource";

        audioSource.loop = loop;
        audioSource.clip = clip;
        audioSource.playOnAwake = playOnAwake;
        parent.AddChildResetPRS(audioSource);

        return audioSource;
    }

    /// <summary>
    /// Destroys the whole GameObject rather than only the component and nulls the caller's
    /// reference, so a second call does nothing. The particle and animator variants below follow
    /// the same rule.
    /// </summary>
    public static void DestroyAudioSource(ref AudioSource instance)
    {
        if (instance)
        {
            GameObject.Destroy(instance.gameObject);
            instance = null;
        }
    }

    /// <summary>
    /// Unlike AddAudioSource, a prefab is required here and no fallback object is built;
    /// AddAnimator works the same way.
    /// </summary>
    public static ParticleSystem AddParticleSystem(ParticleSystem prefab, Transform parent)
    {
        var partSys = UnityEngine.Object.Instantiate(prefab);
        parent.AddChildResetPRS(partSys);

        return partSys;
    }

    public static void DestroyParticleSystem(ref ParticleSystem instance)
    {
        if (instance)
        {
            GameObject.Destroy(instance.gameObject);
            instance = null;
        }
    }

    public static Animator AddAnimator(Animator prefab, Transform parent)
    {
        var anim = UnityEngine.Object.Instantiate(prefab);
        parent.AddChildResetPRS(anim);
        return anim;
    }

    public static void DestroyAnimator(ref Animator instance)
    {
        if (instance)
        {
            GameObject.Destroy(instance.gameObject);
            instance = null;
        }
    }

    public static void AddWheelForces(this BaseCar car)
    {
        // Only wheel indices 0 to 3 are visited. A PELVALIXWheelAccessor is added only to existing
        // wheel transforms that lack one, so repeated calls add no duplicates.
        for (int idx = 0; idx < 4; idx++)
        {
            var trans = car.pelvaLix.GetWheelTransform((WheelIndex) idx);
            if (trans && !trans.GetComponent<PELVALIXWheelAccessor>())
            {
                trans.gameObject.AddComponent<PELVALIXWheelAccessor>().Init(car.pelvaLix, (WheelIndex) idx);
            }
        }
    }


    public static void SetTrafficPhysicsMode(this BaseCar car)
    {
        var pelvaLix = car.pelvaLix;
        pelvaLix.trafficSimulationMode = true;
        pelvaLix.simpleSimulationMode = false;
        // The step count depends on the mode flags just written, so it must be recomputed after
        // them; the two setters below do the same.
        car.SetStableIntegrationSteps();
    }

    public static void SetSimplePhysicsMode(this BaseCar car)
    {
        var pelvaLix = car.pelvaLix;
        pelvaLix.trafficSimulationMode = false;
        pelvaLix.simpleSimulationMode = true;
        car.SetStableIntegrationSteps();
    }

    public static void SetAdvancedPhysicsMode(this BaseCar car)
    {
        var pelvaLix = car.pelvaLix;
        pelvaLix.trafficSimulationMode = false;
        pelvaLix.simpleSimulationMode = false;
        car.SetStableIntegrationSteps();
    }

    /// <summary>
    /// Turns off both autoPilot and aiAgent and holds full brake with zero throttle.
    /// </summary>
    public static void BrakeAndTurnOffControl(this BaseCar car)
    {
        car.autoPilot.enabled = false;
        car.aiAgent.enabled = false;
        car.pelvaLix.accelerate = 0;
        car.pelvaLix.brake = 1;
    }

    /// <summary> Управление машиной через AutoPilot: она едет по треку в направлении forward </summary>
    public static void SetControlAsTraffic(this BaseCar car)
    {
        // Traffic is driven by autoPilot; the agent's type is set to Traffic, but the agent itself
        // stays disabled.
        car.autoPilot.enabled = true;
        car.aiAgent.SetAIType(CarXAIApi.CarType.Traffic);
        car.aiAgent.enabled = false;
        car.aiAgent.lockToForward = false;
        car.aiAgent.extSpeedLimitMPS = 0f;
    }

    /// <summary> Управление машиной через AI Fabric с соответствующими настройками, машина пытается ехать по текущей траектории к забегу </summary>
    public static void SetControlAsRival(this BaseCar car)
    {
        car.autoPilot.enabled = false;
        car.aiAgent.SetAIType(CarXAIApi.CarType.Rival);
        car.aiAgent.enabled = true;

        car.aiAgent.lockToForward = false;
        car.aiAgent.extSpeedLimitMPS = 0f;
    }
    /// <summary> Управление машиной через AI Fabric с соответствующими настройками, машина пытается ехать по текущей траектории к забегу </summary>
    public static void SetControlAsRival(this BaseCar car, float delay)
    {
        // A positive delay defers the switch to a coroutine run by TimeController; zero or a
        // negative delay switches immediately.
        if (delay > 0f)
        {
            TimeController.RunCoroutine(Utils.Timers.CoroutineUtilities.CallAfterSeconds(delay, () =>
            {
                car.SetControlAsRival();
            }));
        }
        else
        {
            car.SetControlAsRival();
        }
    }
    /// <summary> Игрок тоже не управляет машиной, AI тоже недоступен. Она задает свою скорость и едет в направлении forward </summary>
    public static void SetControlAsPlayer(this BaseCar car)
    {
        // Both autoPilot and aiAgent end disabled, so IsControlledByAI returns false after this.
        car.autoPilot.enabled = false;
        car.aiAgent.SetAIType(CarXAIApi.CarType.Player);
        car.aiAgent.enabled = false;
        car.aiAgent.lockToForward = false;
        car.aiAgent.extSpeedLimitMPS = 0f;
    }

    /// <summary> Управление машиной через AI Fabric в режиме полицейской машины </summary>
    public static void SetControlAsCop(this BaseCar car)
    {
        car.autoPilot.enabled = false;
        car.aiAgent.SetAIType(CarXAIApi.CarType.Cop);
        car.aiAgent.enabled = true;
        car.aiAgent.lockToForward = false;
        car.aiAgent.extSpeedLimitMPS = 0f;
    }

    public static void SetControlForCutScene(this BaseCar car)
    {
        car.autoPilot.enabled = false;
        car.aiAgent.SetAIType(CarXAIApi.CarType.Rival);
        car.aiAgent.enabled = true;
        // Uses the Rival agent but locked to forward and capped at 100 km/h, which is 100 *
        // 0.2777778 ≈ 27.8 m/s.
        car.aiAgent.lockToForward = true;
        car.aiAgent.extSpeedLimitMPS = 100f *0.2777778f;// = 100км/ч
    }

    public static bool IsControlledByAI(this BaseCar car)
    {
		// True after the Traffic, Rival, Cop and cut-scene setters; false after
		// BrakeAndTurnOffControl and SetControlAsPlayer.
		return car.autoPilot.enabled || car.aiAgent.enabled;
    }

    public static bool HasAdvancedPhysicsMode(this BaseCar car)
    {
        // Advanced mode means that neither the simple flag nor the traffic flag is set.
        return !car.pelvaLix.simpleSimulationMode && !car.pelvaLix.trafficSimulationMode;
    }

    /// <summary>
    /// Регулируем интегрирование шага в зависимости от deltatime симуляцию всего мира. 
    /// Сложную модель нужно интегрировать чаще чем упрощенную.
    /// </summary>
    public static void SetStableIntegrationSteps(this BaseCar car)
    {
        bool isReal = car.HasAdvancedPhysicsMode();
        var carfromTimestep = 0.02f;
        // The substep is 0.02/6 s in advanced mode and 0.02/3 s otherwise. With a fixedDeltaTime
        // of 0.02 that gives 6 or 3 steps per physics tick, and with 0.04 it gives 12 or 6.
        int integrationSteps = isReal
            ? Mathf.RoundToInt(Time.fixedDeltaTime / (carfromTimestep / 6f))
            : Mathf.RoundToInt(Time.fixedDeltaTime / (carfromTimestep / 3f));
        car.pelvaLix.integrationSteps = integrationSteps;
    }

    public static bool IsPlayerCar(this RacerCar car)
    {
        return RaceGameCtx.IsPlayerCar(car);
    }

    /// <summary> Common car control </summary>
    public static void SetControlType(this BaseCar car, RaceCarControlType controlType)
    {
        switch (controlType)
        {
            case RaceCarControlType.BrakeAndTurnOffControl:
                car.BrakeAndTurnOffControl();
                break;
            case RaceCarControlType.AsPlayer:
                car.SetControlAsPlayer();
                break;
            case RaceCarControlType.AsRival:
                car.SetControlAsRival();
                break;
            case RaceCarControlType.AsTraffic:
                car.SetControlAsTraffic();
                break;
            case RaceCarControlType.AsCop:
                car.SetControlAsCop();
                break;
            case RaceCarControlType.ForCutScene:
                car.SetControlForCutScene();
                break;
            default:
                // Any value not listed above throws.
                throw new ArgumentOutOfRangeException("controlType", controlType, null);
        }
    }
}
