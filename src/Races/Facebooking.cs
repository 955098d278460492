namespace Facebooking
{
}
