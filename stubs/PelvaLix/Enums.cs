// Stand-in for the PelvaLix vehicle physics SDK: its enums.
namespace PelvaLix
{
    public enum WheelIndex
    {
        FrontLeft = 0,
        FrontRight = 1,
        RearLeft = 2,
        RearRight = 3
    }

    public enum GearShiftType
    {
        Manual = 0,
        Auto = 1,
        Automatic = 2
    }

    public enum SurfaceType
    {
        Road = 0,
        Solid = 1,
        Grass = 2,
        Sand = 3,
        Offroad = 4,
        Asphalt = Road
    }
}
