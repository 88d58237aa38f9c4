/*
 * Plain data holder pairing a drive letter with its volume name.
 */
namespace ValriLia
{
   public class Drive
    {
       public string DriveLetter { get; set; }
       public string VolumeName { get; set; }
    }
}
