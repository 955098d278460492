/*
 * Two acceptance modes; Any is zero, so it is the default.
 */
namespace DB.Enums
{
    public enum CarClassAcceptance
    {
        Any,
        HardcodedCar
    }
}
