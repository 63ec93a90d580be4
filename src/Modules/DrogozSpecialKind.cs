/*
 * Enumerates kinds of special move, with None as the zero default.
 */
namespace DrogozSurvivor.Modules
{
    internal enum DrogozSpecialKind
    {
        None = 0,
        Salvo = 1,
        DragonPunch = 2,
        Other = 3
    }
}
