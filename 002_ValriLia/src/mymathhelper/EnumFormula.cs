/*
 * Formula operations; None is 10, so default(EnumFormula) is Add, not None.
 */
namespace mymathhelper
{
    public enum EnumFormula
    {
        Add,
        Dec,
        Mul,
        Div,
        Sin,
        Cos,
        Tan,
        ATan,
        Sqrt,
        Pow,
        None,
        Mod,
        Max,
        Min
    }
}
