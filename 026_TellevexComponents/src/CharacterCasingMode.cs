/*
 * Defines three casing modes, Lower, Normal and Upper, valued 0 to 2.
 */
namespace Tellevex.Components
{
    public enum CharacterCasingMode
    {
        Lower = 0,
        Normal = 1,
        Upper = 2,
    }
}
