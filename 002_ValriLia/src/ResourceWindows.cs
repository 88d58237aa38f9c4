using ValriLia.Web.Models;

namespace ValriLia
{
    /// <summary>
    /// The resource dialogs are large (they load categories, lists and thumbnails), so each one is
    /// built on first use and kept for the next. SetToNull lets the closed ones go when memory is
    /// cleared; Reset drops them all when the user changes, since their lists are the user's.
    /// </summary>
    public static class ResourceWindows
    {
        private static ProductDialog moldWindow;
        private static ResourceDialog gradWindow;
        private static ResourceDialog mediaResourceWindow;
        private static ResourceDialog allResourceWindow;
        private static ResourceDialog imageandVectorWindow;
        private static ResourceDialog pathWindow;

        /// <summary>
        /// The template and works store (designs, my works, mini-program files).
        /// </summary>
        public static ProductDialog MoldWindow
        {
            get
            {
                if (moldWindow == null)
                    moldWindow = new ProductDialog();
                return moldWindow;
            }
        }

        public static ResourceDialog GradWindow
        {
            get
            {
                if (gradWindow == null)
                    gradWindow = new ResourceDialog(ResourceTypeEnum.Grad);
                return gradWindow;
            }
        }

        public static ResourceDialog MediaResourceWindow
        {
            get
            {
                if (mediaResourceWindow == null)
                    mediaResourceWindow = new ResourceDialog(ResourceTypeEnum.MediaResource);
                return mediaResourceWindow;
            }
        }

        public static ResourceDialog AllResourceWindow
        {
            get
            {
                if (allResourceWindow == null)
                    allResourceWindow = new ResourceDialog(ResourceTypeEnum.AllResource);
                return allResourceWindow;
            }
        }

        public static ResourceDialog ImageandVectorWindow
        {
            get
            {
                if (imageandVectorWindow == null)
                    imageandVectorWindow = new ResourceDialog(ResourceTypeEnum.ImageandVector);
                return imageandVectorWindow;
            }
        }

        public static ResourceDialog PathWindow
        {
            get
            {
                if (pathWindow == null)
                    pathWindow = new ResourceDialog(ResourceTypeEnum.Path);
                return pathWindow;
            }
        }

        /// <summary>
        /// True while one of the cached dialogs is shown; the colour and brush pop-ups stay open
        /// then, because the dialog took their focus.
        /// </summary>
        public static bool IsWindowOpen()
        {
            return (moldWindow != null && moldWindow.IsOpen)
                || (gradWindow != null && gradWindow.IsOpen)
                || (mediaResourceWindow != null && mediaResourceWindow.IsOpen)
                || (allResourceWindow != null && allResourceWindow.IsOpen)
                || (imageandVectorWindow != null && imageandVectorWindow.IsOpen)
                || (pathWindow != null && pathWindow.IsOpen);
        }

        /// <summary>
        /// Lets go of every dialog that is not shown, so its lists and thumbnails can be collected.
        /// </summary>
        public static void SetToNull()
        {
            if (moldWindow != null && !moldWindow.IsOpen) moldWindow = null;
            if (gradWindow != null && !gradWindow.IsOpen) gradWindow = null;
            if (mediaResourceWindow != null && !mediaResourceWindow.IsOpen) mediaResourceWindow = null;
            if (allResourceWindow != null && !allResourceWindow.IsOpen) allResourceWindow = null;
            if (imageandVectorWindow != null && !imageandVectorWindow.IsOpen) imageandVectorWindow = null;
            if (pathWindow != null && !pathWindow.IsOpen) pathWindow = null;
        }

        /// <summary>
        /// Drops every dialog: after a sign-in or sign-out the next use builds them for the new user.
        /// </summary>
        public static void Reset()
        {
            moldWindow = null;
            gradWindow = null;
            mediaResourceWindow = null;
            allResourceWindow = null;
            imageandVectorWindow = null;
            pathWindow = null;
        }
    }
}
