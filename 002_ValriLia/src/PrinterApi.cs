using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ValriLia
{
    /// <summary>
    /// Sets the paper and orientation of the user's default printer (its per-user DEVMODE,
    /// through the Windows spooler), so that the print dialog starts with what the page set-up
    /// chose. It runs with elevated trust only; where there is no Windows spooler, or the
    /// spooler refuses, the printer keeps its settings.
    /// </summary>
    public class PrinterApi
    {
        const int DM_ORIENTATION = 0x1;
        const int DM_PAPERSIZE = 0x2;
        const int DM_OUT_BUFFER = 2;
        const int DM_IN_BUFFER = 8;
        const int PRINTER_ACCESS_USE = 0x8;
        // Offsets in DEVMODEW: dmDeviceName (32 chars), four 16-bit fields, then dmFields, then
        // dmOrientation and dmPaperSize at the start of the union.
        const int OffsetFields = 72;
        const int OffsetOrientation = 76;
        const int OffsetPaperSize = 78;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool GetDefaultPrinter(StringBuilder pszBuffer, ref int pcchBuffer);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool SetPrinter(IntPtr hPrinter, int Level, ref IntPtr pPrinter, int Command);

        /// <summary>
        /// Writes the settings' paper size and orientation (those that are set) into the
        /// default printer's per-user settings; true when the spooler took them.
        /// </summary>
        public bool SetDefaultPrinterSettings(PrinterSettings settings)
        {
            if (settings == null || settings.IsEmpty || Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }
            IntPtr printer = IntPtr.Zero;
            IntPtr devMode = IntPtr.Zero;
            try
            {
                int length = 256;
                StringBuilder name = new StringBuilder(length);
                if (!GetDefaultPrinter(name, ref length))
                {
                    return false;
                }
                PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS { DesiredAccess = PRINTER_ACCESS_USE };
                if (!OpenPrinter(name.ToString(), out printer, ref defaults))
                {
                    return false;
                }
                int size = DocumentProperties(IntPtr.Zero, printer, name.ToString(), IntPtr.Zero, IntPtr.Zero, 0);
                if (size <= 0)
                {
                    return false;
                }
                devMode = Marshal.AllocHGlobal(size);
                if (DocumentProperties(IntPtr.Zero, printer, name.ToString(), devMode, IntPtr.Zero, DM_OUT_BUFFER) < 0)
                {
                    return false;
                }
                int fields = Marshal.ReadInt32(devMode, OffsetFields);
                if (settings.Orientation != 0)
                {
                    Marshal.WriteInt16(devMode, OffsetOrientation, (short)settings.Orientation);
                    fields |= DM_ORIENTATION;
                }
                if (settings.PaperSize != 0)
                {
                    Marshal.WriteInt16(devMode, OffsetPaperSize, (short)settings.PaperSize);
                    fields |= DM_PAPERSIZE;
                }
                Marshal.WriteInt32(devMode, OffsetFields, fields);
                // The driver checks and completes the changed settings before they are stored.
                if (DocumentProperties(IntPtr.Zero, printer, name.ToString(), devMode, devMode, DM_IN_BUFFER | DM_OUT_BUFFER) < 0)
                {
                    return false;
                }
                // Level 9: PRINTER_INFO_9, the user's own default DEVMODE.
                IntPtr info = devMode;
                return SetPrinter(printer, 9, ref info, 0);
            }
            catch (Exception)
            {
                // No spooler to talk to.
                return false;
            }
            finally
            {
                if (devMode != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(devMode);
                }
                if (printer != IntPtr.Zero)
                {
                    ClosePrinter(printer);
                }
            }
        }
    }
}
