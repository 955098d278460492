namespace Racers
{
}
