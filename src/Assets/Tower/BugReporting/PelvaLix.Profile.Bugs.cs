namespace PelvaLix.Profile.Bugs
{
}
