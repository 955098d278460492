namespace ItemAction
{
}
