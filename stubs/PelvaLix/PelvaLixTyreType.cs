// Stand-in for the PelvaLix tuning tables: the kinds of tyre.
namespace PelvaLixTuning
{
    public enum PelvaLixTyreType
    {
        Street = 0,
        Sport = 1,
        SemiSlick = 2,
        Slick = 3
    }
}
