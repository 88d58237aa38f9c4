/*
 * Plain data holder pairing a folder's display name with its path.
 */
namespace ValriLia
{
    public class Folder
    {
        public string FolderName { get; set; }
        public string FolderPath { get; set; }
    }
}
