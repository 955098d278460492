namespace Tutorial
{
}
