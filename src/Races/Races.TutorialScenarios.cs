namespace Races.TutorialScenarios
{
}
