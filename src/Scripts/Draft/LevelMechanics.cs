namespace LevelMechanics
{
}
