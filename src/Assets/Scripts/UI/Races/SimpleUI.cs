namespace SimpleUI
{
}
