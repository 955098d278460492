namespace TrailDI
{
}
