namespace PhysicsWrapper
{
}
