namespace GlobalE3DEffect
{
}
