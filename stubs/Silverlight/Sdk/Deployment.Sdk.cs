// Stands in for Silverlight 5's Deployment.GetAppIdForUri: the id under which the out-of-browser application installed from a
// site is kept ("<number>.<host>", the number fixed for the site's origin).
namespace System.Windows
{
    public sealed partial class Deployment
    {
        public static string GetAppIdForUri(Uri uri, out string fullAppId)
        {
            string origin = uri.GetLeftPart(UriPartial.Authority).ToLowerInvariant();
            uint hash = 2166136261;
            foreach (char c in origin) hash = (hash ^ c) * 16777619;
            fullAppId = hash + "." + uri.Host;
            return fullAppId;
        }
    }
}
