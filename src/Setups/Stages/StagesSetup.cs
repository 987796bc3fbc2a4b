/*
 * Declares StagesSetup, a class with no members.
 */
namespace Setups.Stages
{
    public class StagesSetup
    {
    }
}
