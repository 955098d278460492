namespace Gameplay.Common
{
}
