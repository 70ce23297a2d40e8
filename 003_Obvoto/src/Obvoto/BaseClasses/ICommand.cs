/*
 * Single-method contract: an implementer performs its action in a parameterless Execute.
 */
namespace Obvoto.BaseClasses
{
    public interface ICommand
    {
        void Execute();
    }
}
