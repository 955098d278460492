namespace Logic
{
}
