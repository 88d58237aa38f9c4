/*
 * Contract with a single parameterless Catch method that returns nothing.
 */
namespace Quarafen.ImageEditor
{
    public interface ICatchUserControl
    {
        void Catch();
    }
}
