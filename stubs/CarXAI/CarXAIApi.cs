// Stand-in for the native CarX AI library (CarXAIApi). The project hands it its cars as CarInput records in pinned
// buffers; here each AI car keeps its lane (or moves toward its external target's side), looks ahead along the road,
// brakes for a slower car close ahead in its lane and otherwise drives on; the results come back as CarOutput records.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class CarXAIApi
{
    public enum CarType
    {
        Obstacle = 0,
        Player = 1,
        RealPlayer = 2,
        Rival = 3,
        Traffic = 4,
        Cop = 5,
        FullAI = 6,
        PoliceAI = 7,
        DummyCar = 8
    }

    [Flags]
    public enum CarFlag
    {
        None = 0,
        Ghost = 1,
        IgnoreCollisions = 2
    }

    public enum ParamInt
    {
        CopAngry = 0,
        Predict = 1,
        TesselateRoute = 2,
        PlayerAIOn = 3,
        MaxTracePerAICop = 4,
        MaxTracePerAIRacer = 5,
        MaxTracePerAIUpdate = 6,
        ExternalTarget = 7
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CarInput
    {
        public int uid;
        public int type;
        public int flag;
        public float halfWidth;
        public float halfHeight;
        public float posX;
        public float posZ;
        public float speedX;
        public float speedZ;
        public float accelX;
        public float accelZ;
        public float maxAccelFront;
        public float maxAccelBrake;
        public float maxSideVel;
        public float maxSideAccel;
        public float invRadius;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CarTargetInput
    {
        public int uid;
        public int targetUid;
        public float targetX;
        public float targetT;
        public float targetV;
        public float extraBrake;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CarOutput
    {
        public int uid;
        public float targetPosX;
        public float targetPosZ;
        public float targetSpeedX;
        public float targetSpeedZ;
        public float accelX;
        public float accelZ;
    }

    private static readonly Dictionary<ParamInt, int> s_params = new Dictionary<ParamInt, int>();
    private static readonly List<CarTargetInput> s_targets = new List<CarTargetInput>();
    private static readonly List<CarOutput> s_outputs = new List<CarOutput>();
    private static float s_roadMinX = -5f;
    private static float s_roadMaxX = 5f;
    private static bool s_initialized;

    public static void Init()
    {
        s_params.Clear();
        s_targets.Clear();
        s_outputs.Clear();
        s_initialized = true;
    }

    public static void Shutdown()
    {
        s_targets.Clear();
        s_outputs.Clear();
        s_initialized = false;
    }

    public static void ResetAI()
    {
        s_targets.Clear();
        s_outputs.Clear();
    }

    public static void SetParam(ParamInt param, int value)
    {
        s_params[param] = value;
    }

    public static void GetParam(ParamInt param, out int value)
    {
        if (!s_params.TryGetValue(param, out value))
        {
            value = 0;
        }
    }

    public static void SetRoadInfo(float minX, float maxX)
    {
        s_roadMinX = Math.Min(minX, maxX);
        s_roadMaxX = Math.Max(minX, maxX);
    }

    public static void SetCarsTargets(IntPtr targets, int count)
    {
        s_targets.Clear();
        int size = Marshal.SizeOf(typeof(CarTargetInput));
        for (int i = 0; i < count; i++)
        {
            s_targets.Add(Marshal.PtrToStructure<CarTargetInput>(targets + i * size));
        }
    }

    public static void UpdateCars(IntPtr inputs, int count, float dt, bool debug)
    {
        s_outputs.Clear();
        if (!s_initialized)
        {
            return;
        }

        int size = Marshal.SizeOf(typeof(CarInput));
        var cars = new CarInput[count];
        for (int i = 0; i < count; i++)
        {
            cars[i] = Marshal.PtrToStructure<CarInput>(inputs + i * size);
        }

        for (int i = 0; i < count; i++)
        {
            CarInput car = cars[i];
            var type = (CarType)car.type;
            if (type == CarType.Obstacle || type == CarType.DummyCar)
            {
                continue;
            }
            s_outputs.Add(Drive(car, cars));
        }
    }

    public static int GetCars(IntPtr outputs)
    {
        int size = Marshal.SizeOf(typeof(CarOutput));
        for (int i = 0; i < s_outputs.Count; i++)
        {
            Marshal.StructureToPtr(s_outputs[i], outputs + i * size, false);
        }
        return s_outputs.Count;
    }

    private static CarOutput Drive(CarInput car, CarInput[] all)
    {
        float speed = Math.Max(0f, car.speedZ);
        float lookAhead = Math.Max(8f, speed * 0.8f);
        float desiredX = car.posX;
        float extraBrake = 0f;

        int targetIndex = s_targets.FindIndex(t => t.uid == car.uid);
        bool external = targetIndex >= 0 && Get(ParamInt.ExternalTarget) != 0;
        if (external)
        {
            CarTargetInput target = s_targets[targetIndex];
            desiredX = target.targetX;
            extraBrake = target.extraBrake;
        }

        // a slower car (or an obstacle) ahead in the same lane: go round it on the freer side, or brake
        bool brake = extraBrake > 0.5f;
        float brakeDistance = speed * speed / (2f * Math.Max(1f, car.maxAccelBrake)) + car.halfHeight * 2f + 2f;
        for (int i = 0; i < all.Length; i++)
        {
            CarInput other = all[i];
            if (other.uid == car.uid || ((CarFlag)other.flag & CarFlag.Ghost) != 0)
            {
                continue;
            }
            if (external && s_targets[targetIndex].targetUid == other.uid)
            {
                continue;
            }
            float dz = other.posZ - car.posZ;
            float gap = dz - other.halfHeight - car.halfHeight;
            float dx = Math.Abs(other.posX - desiredX);
            if (dz <= 0f || gap > lookAhead + brakeDistance || dx > other.halfWidth + car.halfWidth + 0.3f)
            {
                continue;
            }
            if (other.speedZ >= speed - 0.5f)
            {
                continue;
            }
            float side = other.posX - car.posX;
            float need = other.halfWidth + car.halfWidth + 0.6f;
            float left = other.posX - need, right = other.posX + need;
            bool canLeft = left >= s_roadMinX + car.halfWidth;
            bool canRight = right <= s_roadMaxX - car.halfWidth;
            if (canLeft && (side >= 0f || !canRight))
            {
                desiredX = left;
            }
            else if (canRight)
            {
                desiredX = right;
            }
            else if (gap < brakeDistance)
            {
                brake = true;
            }
        }

        desiredX = Math.Max(s_roadMinX + car.halfWidth, Math.Min(s_roadMaxX - car.halfWidth, desiredX));
        float dX = desiredX - car.posX;
        float maxSide = Math.Max(0.5f, car.maxSideVel);
        float sideSpeed = Math.Max(-maxSide, Math.Min(maxSide, dX));

        return new CarOutput
        {
            uid = car.uid,
            targetPosX = dX,
            targetPosZ = lookAhead,
            targetSpeedX = sideSpeed,
            targetSpeedZ = brake ? 0f : speed + car.maxAccelFront,
            accelX = sideSpeed,
            accelZ = brake ? -car.maxAccelBrake : car.maxAccelFront
        };
    }

    private static int Get(ParamInt param)
    {
        int value;
        GetParam(param, out value);
        return value;
    }
}
