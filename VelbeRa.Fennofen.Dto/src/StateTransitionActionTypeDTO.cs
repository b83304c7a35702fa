/*
 * Transition action kinds numbered 1 to 4; 0 has no name.
 */
namespace VelbeRa.Fennofen.Dto
{
    public enum StateTransitionActionTypeDTO
    {
        Hidden = 1,
        Primary = 2,
        Secondary = 3,
        Dismissive = 4
    }
}
