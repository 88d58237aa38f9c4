/*
 * Contract to reset an object to its defaults and to report whether it is at them.
 */
namespace Quarafen.ImageEditor
{
    public interface ICustomEffect
    {
        void SetToDefault();
        bool isdefault();
    }
}
