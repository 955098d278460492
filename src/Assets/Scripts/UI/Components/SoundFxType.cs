/// <summary>
/// Kinds of UI sound effects: buttons, back, toggle, slider and race button.
/// </summary>
public enum SoundFxType
{
    Button,
    ButtonBack,
    Toogle,
    Slider,
    RaceButton
}
