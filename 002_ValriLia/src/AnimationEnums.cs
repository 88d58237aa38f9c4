namespace ValriLia
{
    /// <summary>
    /// How a layer fades in or out. MyFade picks its icon by the numeric value
    /// (Images/animation/Fade/{n}.png), so new values go at the end.
    /// </summary>
    public enum FadeEnum
    {
        None,
        Normal,
        NoFade,
        Left,
        Right,
        Top,
        Bottom,
        LeftTop,
        RightTop,
        RightBottom,
        LeftBottom,
        CircleLeftTop,
        CircleCenter,
        RectangleCenterH,
        RectangleCenterV,
        WindowH,
        WindowV,
    }

    /// <summary>
    /// Where a moving layer comes from and goes to. MyDirection picks its icon by the numeric
    /// value (Images/animation/Direction/{n}.png), so new values go at the end.
    /// </summary>
    public enum DirectionEnum
    {
        None,
        Left,
        Right,
        Top,
        Bottom,
        LeftInRightOut,
        RightInLeftOut,
        TopInBottomOut,
        BottomInTopOut,
        LeftHorce,
        RightHorce,
        TopHorce,
        BottomHorce,
        Left20px,
        Right50px,
        Top10px,
        Bottom100px,
        Customer,
    }
}
