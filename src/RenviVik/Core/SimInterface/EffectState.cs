/*
 * Two-state flag: an effect is either active or cooling down.
 */
namespace RenviVik.Core.SimInterface
{
    enum EffectState { Active, Cooldown };
}
