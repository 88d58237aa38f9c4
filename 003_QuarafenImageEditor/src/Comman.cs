/*
 * Two enums: CatchMode with three implicit values, and MatMode with explicit values that skip
 * numbers.
 */
namespace Quarafen.ImageEditor
{
    public enum CatchMode
    {
        Auto,
        CustomOnly,
        Dialog
    }

    public enum MatMode
    {
        Auto = 0,
        Goods=1,
        Human=2,
        Logo=6,
        Sky=7

    }
}
