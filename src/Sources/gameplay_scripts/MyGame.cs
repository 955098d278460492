namespace MyGame
{
}
