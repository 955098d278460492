namespace PelvaLixInternalAnalytic
{
}
