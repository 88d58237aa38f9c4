// Stands in for Silverlight 5's System.Windows.Input Key, ModifierKeys, Keyboard, Cursor, Cursors and FocusManager (no registry serves Silverlight).
namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1 = 21, D2 = 22, D3 = 23, D4 = 24, D5 = 25, D6 = 26, D7 = 27, D8 = 28, D9 = 29,
        A = 30, B = 31, C = 32, D = 33, E = 34, F = 35, G = 36, H = 37, I = 38, J = 39, K = 40, L = 41, M = 42,
        N = 43, O = 44, P = 45, Q = 46, R = 47, S = 48, T = 49, U = 50, V = 51, W = 52, X = 53, Y = 54, Z = 55,
        F1 = 56, F2 = 57, F3 = 58, F4 = 59, F5 = 60, F6 = 61, F7 = 62, F8 = 63, F9 = 64, F10 = 65, F11 = 66, F12 = 67,
        NumPad0 = 68, NumPad1 = 69, NumPad2 = 70, NumPad3 = 71, NumPad4 = 72, NumPad5 = 73, NumPad6 = 74, NumPad7 = 75, NumPad8 = 76, NumPad9 = 77,
        Multiply = 78, Add = 79, Subtract = 80, Decimal = 81, Divide = 82, Unknown = 255
    }

    [Flags]
    public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8, Apple = 8 }

    /// <summary>
    /// Modifiers has a public setter here and only holds the last value set; Silverlight's
    /// Keyboard.Modifiers is read-only and follows the real keyboard.
    /// </summary>
    public static class Keyboard
    {
        /// <summary>The modifier keys held down; the host and tests set it with the key events they raise.</summary>
        public static ModifierKeys Modifiers { get; set; }
    }

    public sealed class Cursor
    {
        internal Cursor(string name) { Name = name; }
        internal string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public static class Cursors
    {
        static readonly Cursor arrow = new Cursor("Arrow"), hand = new Cursor("Hand"), wait = new Cursor("Wait"), ibeam = new Cursor("IBeam"),
            sizeNS = new Cursor("SizeNS"), sizeWE = new Cursor("SizeWE"), none = new Cursor("None"), stylus = new Cursor("Stylus"),
            eraser = new Cursor("Eraser"), sizeNESW = new Cursor("SizeNESW"), sizeNWSE = new Cursor("SizeNWSE");
        public static Cursor Arrow { get { return arrow; } }
        public static Cursor Hand { get { return hand; } }
        public static Cursor Wait { get { return wait; } }
        public static Cursor IBeam { get { return ibeam; } }
        public static Cursor SizeNS { get { return sizeNS; } }
        public static Cursor SizeWE { get { return sizeWE; } }
        public static Cursor None { get { return none; } }
        public static Cursor Stylus { get { return stylus; } }
        public static Cursor Eraser { get { return eraser; } }
        public static Cursor SizeNESW { get { return sizeNESW; } }
        public static Cursor SizeNWSE { get { return sizeNWSE; } }
    }

    public static class FocusManager
    {
        internal static object Focused { get; set; }
        public static object GetFocusedElement() { return Focused; }
    }
}
