namespace Analytics
{
}
