namespace SharedLogic
{
}
