namespace Gameplay.GameModes
{
}
