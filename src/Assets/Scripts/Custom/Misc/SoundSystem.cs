namespace SoundSystem
{
}
