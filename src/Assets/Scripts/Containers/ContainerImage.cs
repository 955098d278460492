/*
 * Shows a container sprite; container type N uses sprite index N-1.
 */
using UI.SmallComponents;
using DB.Enums;

public class ContainerImage : SpriteArrayComponent
{
    public ContainerImage() : base() { }

    public void Set(ContainerType type)
    {
        SetImageByIndex((int)type - 1);
    }
}
