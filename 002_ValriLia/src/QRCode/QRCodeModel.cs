/*
 * Declares QRCodeModel as a public class with no members.
 */
using ZXing.Common;
using System.Windows;

namespace ValriLia.QRCode
{
    public class QRCodeModel
    {

    }
}
