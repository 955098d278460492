namespace DevelopmentSpace.Debugger
{
}
