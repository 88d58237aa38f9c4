/*
 * Packs application resources into password-protected zip archives and unpacks them again. For a
 * Paper, createresource walks the containers recursively, including nested folders, and gathers
 * media, images, paths, vectors and fonts into one MoldResources. The archive then holds the
 * MoldResources JSON (0.txt), nested zips of media files (3.zip) and image files (1.zip), and the
 * Paper JSON (2.txt). UnZip reads 0.txt first: it registers what is already available with the
 * view models and keeps only what the nested zips must still supply, then fills those from 3.zip
 * and 1.zip and queues downloads for missing fonts. Other resource kinds travel as a single entry,
 * and every method builds the same password from key and keysault.
 */
using GeneralInterFace;
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Resources;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Ink;
using System.IO.IsolatedStorage;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Browser;
using ValriLia.Web;
using ValriLia.Web.Models;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using ValriLia;

using ICSharpCode.SharpZipLib.Zip;
namespace ValriLia
{
    /// <summary>
    /// Stateless static helpers; the only shared state is the two password fields below, read by
    /// every pack and unpack method.
    /// </summary>
    public class ZipOp
    {
        /// <summary>
        /// Read once, when the type is first used, from the application resource dictionary;
        /// concatenating with "" turns the resource object into a string without calling ToString
        /// on it.
        /// </summary>
        static string key = Application.Current.Resources["ShortKey"] + "";
        /// <summary>
        /// Appended to key to form the archive password in all four methods, so
        /// SaveResourceToLocal, ObjectToBytes and both UnZip overloads must keep using the same
        /// combination or saved archives stop opening.
        /// </summary>
        static string keysault = "ZIP_PASSWORD_SALT_PLACEHOLDER";
        /// <summary>
        /// 保存到本地
        /// </summary>
        public static bool SaveResourceToLocal(Stream stream, IResource resource)
        {
            // Becomes true only when at least one image could be read neither from storage nor
            // from its in-memory bitmap, so callers receive true as an "errors happened" flag and
            // false on a clean save.
            bool returnvalue = false;
            // Counts those failed images so one message box can report them all after the archive
            // is closed.
            int errorcount = 0;
            // The caller's stream becomes the archive target; IsStreamOwner below makes disposing
            // this ZipOutputStream close the caller's stream as well, so the caller must not write
            // to it after the call.
            using (ZipOutputStream s = new ZipOutputStream(stream))
            {
                // The password must be set before the first PutNextEntry so that every outer entry
                // is encrypted; the nested zips built below get no password of their own.
                s.Password = key + keysault;
                // Level 9 is the highest deflate compression and is used for the outer and both
                // nested archives.
                s.SetLevel(9);
                s.IsStreamOwner = true;
                // Only a Paper can be saved here; any other resource reaches the throw in the else
                // branch, inside the using, so the caller's stream is still closed.
                if (resource is Paper)
                {
                    Paper paper = resource as Paper;
                    // ClearData runs before the resources are gathered and before the paper is
                    // serialized into 2.txt, so both entries reflect the paper after this call.
                    paper.ClearData();
                    MoldResources mold = new MoldResources();

                    // Fills mold in place with the de-duplicated media, images, paths, vectors and
                    // fonts of this paper and all of its nested folders.
                    createresource(paper, mold);
                    // Using a memory stream, write the paper and the images into the zipped file.
                    using (MemoryStream moldStream = new MemoryStream())
                    {
                        // MoldResources is written as JSON and stored as 0.txt, the first entry;
                        // UnZip depends on reading it before 1.zip and 3.zip, because it decides
                        // which nested files are still needed.
                        DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(MoldResources));
                        jsonSerializer.WriteObject(moldStream, mold);
                        byte[] moldbuffer = moldStream.ToArray();
                        if (moldbuffer != null)
                        {
                            ZipEntry moldEntry = new ZipEntry("0.txt");
                            moldEntry.DateTime = DateTime.Now;
                            // Size is known in advance from the buffer length, so it is set in the
                            // local header.
                            moldEntry.Size = moldbuffer.Length;
                            s.PutNextEntry(moldEntry);
                            s.Write(moldbuffer, 0, moldbuffer.Length);
                        }


                        // Media files go into a separate in-memory zip that is stored whole as the
                        // outer entry 3.zip once it is finished.
                        using (MemoryStream MemoryStreamforImages = new MemoryStream())
                        {
                            using (ZipOutputStream images = new ZipOutputStream(MemoryStreamforImages))
                            {
                                images.SetLevel(9);
                                images.IsStreamOwner = true;

                                // Sorting by Width only changes the order of entries inside 3.zip;
                                // UnZip handles media entries by name, in any order.
                                var mlist = from pp in mold.MediaFileList
                                            orderby pp.Width
                                            select pp;
                                foreach (MediaResource m in mlist)
                                {
                                    // These three IDs mark placeholder media, which have no file
                                    // of their own; createresource already leaves them out, so
                                    // this check only repeats that rule.
                                    if (m.ID == "samplemedia" || m.ID == "unfoundmedia" || m.ID == "nullmedia")
                                    { continue; }
                                    try
                                    {

                                        string fn = m.MediaFileName;
                                        // Reads the stored media file, and the out parameter
                                        // replaces fn with the name under which the entry is
                                        // stored, so the entry name comes from storage and not
                                        // directly from MediaFileName.
                                        byte[] mediabytes = LoadUtils.GetBytesFromStorage("MediaResource", fn, out fn);
                                        if (mediabytes != null)
                                        {
                                            ZipEntry filenameZipEntry = new ZipEntry(fn);
                                            filenameZipEntry.DateTime = DateTime.Now;
                                            filenameZipEntry.Size = mediabytes.Length;
                                            images.PutNextEntry(filenameZipEntry);
                                            images.Write(mediabytes, 0, mediabytes.Length);
                                        }
                                        else
                                        {
                                            // A missing file throws into the empty catch below, so
                                            // such media are simply left out of 3.zip without
                                            // counting as errors.
                                            throw new Exception();
                                        }
                                    }
                                    catch (Exception ex) { }
                                    // A second, independent lookup stores the file kept under the
                                    // media's ID, so one media resource can contribute two
                                    // entries, one named by its file and one by its ID.
                                    try
                                    {

                                        string fn = m.ID;
                                        byte[] tndbytes = LoadUtils.GetBytesFromStorage("MediaResource", fn, out fn);
                                        if (tndbytes != null)
                                        {
                                            ZipEntry filenameZipEntry = new ZipEntry(fn);
                                            filenameZipEntry.DateTime = DateTime.Now;
                                            filenameZipEntry.Size = tndbytes.Length;
                                            images.PutNextEntry(filenameZipEntry);
                                            images.Write(tndbytes, 0, tndbytes.Length);
                                        }
                                        else
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    catch (Exception) { }
                                }
                                // Finish completes the nested archive, including its central
                                // directory, so the bytes copied from MemoryStreamforImages form a
                                // readable zip.
                                images.Finish();
                                ZipEntry imageszipentry = new ZipEntry("3.zip");
                                imageszipentry.DateTime = DateTime.Now;
                                // Read after Finish, so the size covers the whole nested archive
                                // that is written into the outer entry next.
                                imageszipentry.Size = images.Length;
                                s.PutNextEntry(imageszipentry);

                                byte[] imagebyte = MemoryStreamforImages.ToArray();
                                s.Write(imagebyte, 0, imagebyte.Length);


                            }
                        }
                        // Images go into the nested zip 1.zip; each image is taken first from the
                        // stored file and, failing that, re-encoded from its in-memory bitmap.
                        using (MemoryStream childMemoryStream = new MemoryStream())
                        {
                            using (ZipOutputStream children = new ZipOutputStream(childMemoryStream))
                            {
                                children.SetLevel(9);
                                children.IsStreamOwner = true;

                                foreach (BaseImage baseimage in mold.ImageFileList)
                                {
                                    try
                                    {

                                        string fn = baseimage.ID;
                                        // fn starts as the ID but is overwritten by the out
                                        // parameter, which supplies the entry name for the stored
                                        // bytes.
                                        byte[] tndbytes = LoadUtils.GetBytesFromStorage("image", baseimage.ID, out fn);
                                        if (tndbytes != null)
                                        {
                                            ZipEntry filenameZipEntry = new ZipEntry(fn);
                                            filenameZipEntry.DateTime = DateTime.Now;
                                            filenameZipEntry.Size = tndbytes.Length;
                                            children.PutNextEntry(filenameZipEntry);
                                            children.Write(tndbytes, 0, tndbytes.Length);
                                        }
                                        else
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    catch (Exception) {
                                        try
                                        {

                                            if (baseimage.Image != null)
                                            {
                                                // No Size is set here because the length of the
                                                // encoded bitmap is known only after
                                                // WriteBitmapSourceToStream has run.
                                                ZipEntry filenameZipEntryForImage = new ZipEntry(baseimage.ID);
                                                filenameZipEntryForImage.DateTime = DateTime.Now;
                                                children.PutNextEntry(filenameZipEntryForImage);
                                                LoadUtils.WriteBitmapSourceToStream(baseimage.Image, baseimage.ID, "image", children);
                                            }
                                            else
                                            {
                                                throw new Exception();
                                            }
                                        }
                                        catch (Exception) {
                                            // An image that has neither stored bytes nor a bitmap,
                                            // or whose encoding throws, is counted; it switches
                                            // the return value to true and is listed in the final
                                            // message.
                                            errorcount++;
                                            returnvalue = true;
                                        }
                                    }
                                }
                                // Finishing before ToArray makes the copied bytes a complete
                                // nested archive, even when no image was added and the archive is
                                // empty.
                                children.Finish();
                                ZipEntry childrenzipentry = new ZipEntry("1.zip");
                                childrenzipentry.DateTime = DateTime.Now;
                                childrenzipentry.Size = children.Length;
                                s.PutNextEntry(childrenzipentry);

                                byte[] childrenbyte = childMemoryStream.ToArray();
                                s.Write(childrenbyte, 0, childrenbyte.Length);

                            }
                        }




                        // The Paper JSON is written last as 2.txt, so the entry order of a saved
                        // file is 0.txt, 3.zip, 1.zip, 2.txt.
                        using (MemoryStream stream1 = new MemoryStream())
                        {
                            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Paper));
                            serializer.WriteObject(stream1, paper);
                            byte[] buffer = stream1.ToArray();
                            if (buffer != null)
                            {
                                {

                                    ZipEntry zipEntry = new ZipEntry("2.txt");
                                    zipEntry.DateTime = DateTime.Now;
                                    zipEntry.Size = buffer.Length;
                                    s.PutNextEntry(zipEntry);
                                    s.Write(buffer, 0, buffer.Length);
                                }
                            }
                        }
                    }
                }
                else
                    throw new Exception("无法保存资源!");
                // Finish writes the outer central directory; the using block then closes the
                // caller's stream because the archive owns it.
                s.Finish();
            }
            // The message box appears only after the archive is complete, and only when at least
            // one image failed.
            if (errorcount != 0)
            {
                System.Windows.MessageBox.Show(string.Format("有{0}张图片压缩错误,请创建【快照】后退出软件，再试看看!", errorcount));
            }
            return returnvalue;
        }


        /// <summary>
        /// Builds the same kind of encrypted archive as SaveResourceToLocal, but in memory, and
        /// returns its bytes; with withimage false, a Paper is packed without image or media bytes
        /// and a BaseImage or MediaResource gives an archive with no entries.
        /// </summary>
        public static byte[] ObjectToBytes(IResource resource, bool withimage = true)
        {
            // Fonts are returned as their raw bytes, without a zip or a password; this branch ends
            // before any archive is created.
            if (resource is FontClass)
            {
                return (resource as FontClass).bytes;
                
            }
            // The outer archive writes into this memory stream, and ToArray is called after Finish
            // but before the using blocks dispose it.
            using (MemoryStream moldStream = new MemoryStream())
            {
                using (ZipOutputStream s = new ZipOutputStream(moldStream))
                {
                    s.Password = key + keysault;
                    s.SetLevel(9);
                    s.IsStreamOwner = true;
                    // Same four entries as SaveResourceToLocal, but 1.zip is written before 3.zip,
                    // and both nested archives are always written, empty when withimage is false.
                    if (resource is Paper)
                    {
                        Paper p1 = resource as Paper;
                        p1.ClearData();
                        MoldResources mold = new MoldResources();

                        // Collects the paper's resources recursively into mold; ClearData above
                        // has already run, as in SaveResourceToLocal.
                        createresource(p1, mold);
                        // Using a memory stream, write the paper and the images into the zipped file.
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MoldResources));
                            serializer.WriteObject(memoryStream, mold);
                            byte[] buff = memoryStream.ToArray();
                            if (buff != null)
                            {
                                ZipEntry moldEntry = new ZipEntry("0.txt");
                                moldEntry.DateTime = DateTime.Now;
                                moldEntry.Size = buff.Length;
                                s.PutNextEntry(moldEntry);
                                s.Write(buff, 0, buff.Length);
                            }
                            using (MemoryStream childMemoryStream = new MemoryStream())
                            {
                                using (ZipOutputStream children = new ZipOutputStream(childMemoryStream))
                                {
                                    children.SetLevel(9);
                                    children.IsStreamOwner = true;
                                    // Unlike SaveResourceToLocal, images come only from their
                                    // in-memory bitmaps and never from storage; images whose
                                    // bitmap is null are skipped silently and are not counted as
                                    // errors.
                                    if (withimage)
                                    {
                                        foreach (BaseImage baseimage in mold.ImageFileList)
                                        {
                                            if (baseimage.Image != null)
                                            {
                                                ZipEntry filenameZipEntryForImage = new ZipEntry(baseimage.ID);
                                                filenameZipEntryForImage.DateTime = DateTime.Now;
                                                children.PutNextEntry(filenameZipEntryForImage);
                                                LoadUtils.WriteBitmapSourceToStream(baseimage.Image, baseimage.ID, "image", children);

                                            }
                                        }
                                    }
                                    // The nested archive is finished and stored even when it holds
                                    // no entries, so the outer archive always contains 1.zip.
                                    children.Finish();
                                    
                                    ZipEntry childrenzipentry = new ZipEntry("1.zip");
                                    childrenzipentry.DateTime = DateTime.Now;
                                    childrenzipentry.Size = children.Length;
                                    s.PutNextEntry(childrenzipentry);
                                    byte[] bytes = childMemoryStream.ToArray();
                                    s.Write(bytes, 0, bytes.Length);
                                }
                            }

                            using (MemoryStream MemoryStreamforImages = new MemoryStream())
                            {
                                using (ZipOutputStream images = new ZipOutputStream(MemoryStreamforImages))
                                {
                                    images.SetLevel(9);
                                    images.IsStreamOwner = true;

                                    // Sorting by Width only affects the order of entries inside
                                    // 3.zip.
                                    var mlist = from pp in mold.MediaFileList
                                                orderby pp.Width
                                                select pp;
                                    // With withimage false the media loop is skipped and 3.zip is
                                    // stored as an empty archive.
                                    if (withimage)
                                    {
                                        foreach (MediaResource m in mlist)
                                        {
                                            // Placeholder media IDs have no file to pack.
                                            if (m.ID == "samplemedia" || m.ID == "unfoundmedia" || m.ID == "nullmedia")
                                            { continue; }
                                            try
                                            {

                                                string fn = m.MediaFileName;
                                                // The out parameter supplies the entry name taken
                                                // from storage, as in SaveResourceToLocal.
                                                byte[] mediabytes = LoadUtils.GetBytesFromStorage("MediaResource", fn, out fn);
                                                if (mediabytes != null)
                                                {
                                                    ZipEntry filenameZipEntry = new ZipEntry(fn);
                                                    filenameZipEntry.DateTime = DateTime.Now;
                                                    filenameZipEntry.Size = mediabytes.Length;
                                                    images.PutNextEntry(filenameZipEntry);
                                                    images.Write(mediabytes, 0, mediabytes.Length);
                                                }
                                                else
                                                {
                                                    // A missing media file falls into the empty catch,
                                                    // so the media is omitted without any report.
                                                    throw new Exception();
                                                }
                                            }
                                            catch (Exception ex) { }
                                            // A second, independent lookup by the media ID can add
                                            // another entry for the same media resource.
                                            try
                                            {

                                                string fn = m.ID;
                                                byte[] tndbytes = LoadUtils.GetBytesFromStorage("MediaResource", fn, out fn);
                                                if (tndbytes != null)
                                                {
                                                    ZipEntry filenameZipEntry = new ZipEntry(fn);
                                                    filenameZipEntry.DateTime = DateTime.Now;
                                                    filenameZipEntry.Size = tndbytes.Length;
                                                    images.PutNextEntry(filenameZipEntry);
                                                    images.Write(tndbytes, 0, tndbytes.Length);
                                                }
                                                else
                                                {
                                                    throw new Exception();
                                                }
                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                    // Completes the nested media archive so that its bytes form a
                                    // readable zip before they are copied into 3.zip.
                                    images.Finish();
                                    ZipEntry imageszipentry = new ZipEntry("3.zip");
                                    imageszipentry.DateTime = DateTime.Now;
                                    imageszipentry.Size = images.Length;
                                    s.PutNextEntry(imageszipentry);
                                    byte[] imagebyte = MemoryStreamforImages.ToArray();
                                    s.Write(imagebyte, 0, imagebyte.Length);

                                }
                            }

                            // The Paper JSON again goes last, as 2.txt.
                            using (MemoryStream stream1 = new MemoryStream())
                            {
                                DataContractJsonSerializer serializer2 = new DataContractJsonSerializer(typeof(Paper));
                                serializer2.WriteObject(stream1, p1);
                                byte[] buffer2 = stream1.ToArray();
                                if (buffer2 != null)
                                {
                                    ZipEntry zipEntry = new ZipEntry("2.txt");
                                    zipEntry.DateTime = DateTime.Now;
                                    zipEntry.Size = buffer2.Length;
                                    s.PutNextEntry(zipEntry);
                                    s.Write(buffer2, 0, buffer2.Length);
                                }
                            }
                        }
                    }
                    else if (resource is BaseImage && withimage != false)
                    {
                        BaseImage bi = resource as BaseImage;
                        if (bi.Image != null)
                        {
                            ZipEntry filenameZipEntryForImage = new ZipEntry(bi.ID);
                            filenameZipEntryForImage.DateTime = DateTime.Now;
                            s.PutNextEntry(filenameZipEntryForImage);
                            LoadUtils.WriteBitmapSourceToStream(bi.Image, bi.ID, "image", s);

                        }
                    }
                    else if (resource is MediaResource && withimage != false)
                    {
                        MediaResource m = resource as MediaResource;
                        if(!(m.ID == "samplemedia" || m.ID == "unfoundmedia" || m.ID == "nullmedia"))
                        {
                            try
                            {

                                string fn = m.MediaFileName;
                                // The entry name comes from the out parameter filled by the
                                // storage lookup.
                                byte[] mediabytes = LoadUtils.GetBytesFromStorage("MediaResource", fn, out fn);
                                if (mediabytes != null)
                                {
                                    ZipEntry filenameZipEntry = new ZipEntry(fn);
                                    filenameZipEntry.DateTime = DateTime.Now;
                                    filenameZipEntry.Size = mediabytes.Length;
                                    s.PutNextEntry(filenameZipEntry);
                                    s.Write(mediabytes, 0, mediabytes.Length);
                                }
                                else
                                {
                                    throw new Exception();
                                }
                            }
                            catch (Exception ex) { }
                        }
                    }
                    else if (resource is VectorResource || resource is PathResource)
                    {
                        using (MemoryStream stream1 = new MemoryStream())
                        {
                            // The serializer type must match the runtime type, because UnZip
                            // deserializes with exactly the type selected by the same test.
                            DataContractJsonSerializer serializer2 =
                            resource is VectorResource ? new DataContractJsonSerializer(typeof(VectorResource)) : new DataContractJsonSerializer(typeof(PathResource));
                            if (resource is VectorResource)
                            {
                                serializer2.WriteObject(stream1, resource as VectorResource);
                            }
                            else
                            {
                                serializer2.WriteObject(stream1, resource as PathResource);
                            }
                            byte[] buffer2 = stream1.ToArray();
                            if (buffer2 != null)
                            {

                                {

                                    ZipEntry zipEntry = new ZipEntry("0.txt");
                                    zipEntry.DateTime = DateTime.Now;
                                    zipEntry.Size = buffer2.Length;
                                    s.PutNextEntry(zipEntry);
                                    s.Write(buffer2, 0, buffer2.Length);
                                }
                            }
                        }
                    }
                    else if (resource is GradientResource)
                    {
                        using (MemoryStream stream1 = new MemoryStream())
                        {
                            DataContractJsonSerializer serializer2 = new DataContractJsonSerializer(typeof(GradientResource));

                            serializer2.WriteObject(stream1, resource as GradientResource);
                            byte[] buffer2 = stream1.ToArray();
                            if (buffer2 != null)
                            {

                                {

                                    ZipEntry zipEntry = new ZipEntry("0.txt");
                                    zipEntry.DateTime = DateTime.Now;
                                    zipEntry.Size = buffer2.Length;
                                    s.PutNextEntry(zipEntry);
                                    s.Write(buffer2, 0, buffer2.Length);
                                }
                            }
                        }
                    }
                    else
                        throw new Exception("无法上传!");
                    // Finish must run before ToArray, or the returned bytes would lack the central
                    // directory and would not open as a zip.
                    s.Finish();
                    return moldStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Recursively fills resources from p and every nested folder, keeping each list free of
        /// repeats. Media skip the three placeholder IDs. Images are taken only when their ID
        /// contains a dot, so "a.jpg" is kept and "a" is not. Fonts are compared by ID, and fonts
        /// whose family is in GlobalConfig.defaultfonts are never added.
        /// </summary>
        private static void createresource(Paper p, MoldResources resources)
        {

            List<MediaResource> medias = p.GetMedias();
            foreach (var item in medias)
            {
                // Placeholder media are excluded here, so the writers never try to pack them even
                // though they check again.
                if (!(item.ID == "samplemedia" || item.ID == "unfoundmedia" || item.ID == "nullmedia"))
                {
                    // Contains uses whatever equality MediaResource defines, so the same media
                    // used by several containers or folders is listed once.
                    if (!resources.MediaFileList.Contains(item))
                    {
                        resources.MediaFileList.Add(item);
                    }
                }
            }
            List<BaseImage> images = p.GetImages();
            foreach (var item in images)
            {
                // Only images whose ID contains a dot are listed, so images without an extension
                // in their ID are packed neither into 1.zip nor into the mold list.
                if (item.ID.Contains("."))
                {
                    if (!resources.ImageFileList.Contains(item))
                    {
                        resources.ImageFileList.Add(item);
                    }
                }
            }
            // Each container contributes according to its type; the checks run in this order and
            // only the first matching branch applies.
            foreach (ContainerBase item in p.Containers)
            {
                if (item is FolderContainer)
                {
                    FolderContainer f = item as FolderContainer;

                    // A folder's child paper is walked with the same resources object, so its
                    // media, images and fonts merge into the parent's lists and its repeats are
                    // filtered too.
                    createresource(f.Child, resources);

                }
                else if (item is PathContainer)
                {
                    // The path data of a path container is listed once, whatever the number of
                    // containers that share it.
                    if (!resources.PathList.Contains((item as PathContainer).Data))
                    {
                        resources.PathList.Add((item as PathContainer).Data);

                    }
                    PathContainer pc = item as PathContainer;
                    // Hollow text needs its font packed as well; it is looked up by the family
                    // string through GetFontByID.
                    if (pc.IsHollowText && !string.IsNullOrEmpty(pc.TextInfo.FontFamily))
                    {
                     
                        FontClass hfc = MoldViewModel.GetFontByID(pc.TextInfo.FontFamily);
                        if (hfc != null && !resources.FontsList.Any(q=>q.ID==hfc.ID) && !GlobalConfig.defaultfonts.Contains(hfc.FontFamily))
                        {
                            // Server fonts that are not customer fonts are stored as the entry
                            // returned by CreateSaveEntry; customer fonts and non-server fonts are
                            // stored as the font object itself.
                            resources.FontsList.Add(hfc.IsServerFont && !hfc.IsCustomerFont ? hfc.CreateSaveEntry() : hfc);
                        }
                    }
                }
                else if (item is PathTextContainer)
                {
                    // Path-text containers contribute only their path data, never a font.
                    if (!resources.PathList.Contains((item as PathTextContainer).Data))
                    {
                        resources.PathList.Add((item as PathTextContainer).Data);
                    }
                }
                else if (item is VectorContainer)
                {

                    if (!resources.VectorList.Contains((item as VectorContainer).Data))
                    {
                        resources.VectorList.Add((item as VectorContainer).Data);
                    }
                }
                else if (item is TextContainer)
                {
                    FontClass fc = (item as TextContainer).FontClass;
                    // Fonts are de-duplicated by ID rather than by reference, so two font objects
                    // with the same ID add a single entry.
                    if (fc != null && !resources.FontsList.Any(q=>q.ID==fc.ID) && !GlobalConfig.defaultfonts.Contains((item as TextContainer).FontFamily))
                    {
                        resources.FontsList.Add(fc.IsServerFont && !fc.IsCustomerFont ? fc.CreateSaveEntry() : fc);
                    }
                }
                else if (item is ImageContainer)
                {

                    // An image container counts only through its attached text, whose font follows
                    // the same ID and default-font rules as a text container.
                    TextContainer tc = (item as ImageContainer).AttachedText;
                    if (tc != null && tc.FontClass != null && !resources.FontsList.Any(q => q.ID == tc.FontClass.ID) && !GlobalConfig.defaultfonts.Contains(tc.FontFamily))
                    {
                        resources.FontsList.Add(tc.FontClass.IsServerFont && !tc.FontClass.IsCustomerFont ? tc.FontClass.CreateSaveEntry() : tc.FontClass);
                    }
                }
            }
        }
 
        /// <summary>
        /// Restores a resource from an archive made by SaveResourceToLocal or ObjectToBytes; the
        /// resource argument only picks the format (and, for BaseImage, can supply the ID), and the
        /// returned object is usually a new instance. The caller's stream is disposed in every case
        /// except a null stream.
        /// </summary>
        public static object UnZip(Stream stream, IResource resource)

        {
            // A null stream returns at once, before IsIniting is set, so the finally block never
            // has to undo it.
            if (stream == null)
                return null;
            // Set before the try, and the finally block always clears it again, also when an
            // exception escapes or one of the branches returns.
            UndoManager.IsIniting = true;



            try
            {
            MemoryStream moldStream = null;
            MoldResources mold = null;
            // Images and media found to be already available are gathered here and removed from
            // the mold afterwards, because removing them inside the foreach over the same list
            // would throw InvalidOperationException.
            List<BaseImage> activeimages = new List<BaseImage>();
            List<MediaResource> activemedias = new List<MediaResource>();



            // Disposing both the caller's stream and the zip reader on every path, including the
            // early returns below.
            using (stream)
            using (ZipInputStream s = new ZipInputStream(stream))
            {
                // Must equal the password used by the writers, built from the same two static
                // fields.
                s.Password = key + keysault;
                if (resource is Paper)
                {
                    // Stays an empty Paper if the archive has no 2.txt entry.
                    Paper paper = new Paper();

                    ZipEntry theEntry = null;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        // 1.zip is skipped when 0.txt left no images needing data; for example,
                        // with 5 listed images of which all 5 are already available, the list is
                        // empty and nothing is extracted, while 3 of 5 available leaves 2 to fill.
                        // This depends on 0.txt coming first, as both writers put it.
                        if (theEntry.Name == "1.zip" && mold.ImageFileList != null && mold.ImageFileList.Count == 0)
                        {
                            theEntry = null;
                            continue;
                        }
                        #region 信息
                        if (theEntry.Name == "0.txt")
                        {

                            // The entry size from the header sizes the buffer, and the whole entry
                            // is read into it in one call.
                            byte[] moldbytes = new byte[theEntry.Size];
                            s.Read(moldbytes, 0, moldbytes.Length);
                            moldStream = new MemoryStream(moldbytes);
                            DataContractJsonSerializer moldjsonSerializer = new DataContractJsonSerializer(typeof(MoldResources));
                            mold = moldjsonSerializer.ReadObject(moldStream) as MoldResources;
                            foreach (PathResource pr in mold.PathList)
                            {
                                // Paths already known to the view model by ID are not added again,
                                // so reloading a paper does not duplicate them.
                                if (pr != null && MainPage.viewModel.GetPath(pr.ID,true) == null)
                                {
                                    MainPage.viewModel.PathResources.Add(pr);
                                }
                            }
                           
                            foreach (VectorResource vr in mold.VectorList)
                            {
                                // Vectors follow the same rule: only IDs the view model does not
                                // yet know are added.
                                if (MainPage.viewModel.GetVector(vr.ID,true) == null)
                                {
                                    MainPage.viewModel.VectorResources.Add(vr);
                                }
                            }

                            // Archives can carry a null media list; an empty list keeps the media
                            // loop below from failing.
                            if (mold.MediaFileList == null) { mold.MediaFileList = new List<MediaResource>(); };
                            foreach (BaseImage bi in mold.ImageFileList)
                            {
                               // An image already held by the view model needs nothing from 1.zip
                               // and is marked as active.
                               var baseimage = MoldViewModel.GetImage(bi.ID, true);
                                if (baseimage != null)
                                {
                                    
                                    activeimages.Add(bi);
                                }
                                else
                                {
                                    // Otherwise the stored image file is tried; on success the
                                    // mold entry gets the bitmap, is registered with the layouter
                                    // and is marked as active.
                                    var image = LoadUtils.GetStorageImage(bi.ID, ResourceTypeEnum.Image);
                                    if (image != null)
                                    {
                                        bi.Image = image;
                                        MoldViewModel.AddToLayouterImages(bi);

                                        activeimages.Add(bi);
                                    }
                                    else 
                                {
                                    // Next a stored BaseImage is tried; it is registered under the
                                    // mold's ID, while bi itself is marked as active so that it is
                                    // dropped from the list.
                                    baseimage = LoadUtils.GetStorageBaseImage(bi.ID, ResourceTypeEnum.Image);
                                    if (baseimage != null)
                                    {
                                        baseimage.ID = bi.ID;
                                        MoldViewModel.AddToLayouterImages(baseimage);
                                           
                                        activeimages.Add(bi);
                                    }
                                    else
                                        {
                                          
                                            baseimage = LoadUtils.GetStorageBaseImage(bi.ID, ResourceTypeEnum.Image);
                                            if (baseimage != null)
                                            {
                                                baseimage.ID = bi.ID;
                                                MoldViewModel.AddToLayouterImages(baseimage);
                                                activeimages.Add(bi);
                                            }
                                            else
                                            {

                                                // When every lookup fails, bi is registered without
                                                // a bitmap and stays in ImageFileList, so its bytes
                                                // from 1.zip can later be attached through
                                                // SetImageSource.
                                                MoldViewModel.AddToLayouterImages(bi);
                                            }
                                        }
                                    }
                                }
                            }

                            // After this loop ImageFileList holds only images that still need
                            // data, and the 1.zip check above reads exactly this count.
                            foreach(BaseImage ai in activeimages)
                            {
                                mold.ImageFileList.Remove(ai);
                            }
                            if (mold.MediaFileList == null) { mold.MediaFileList = new List<MediaResource>(); };
                            foreach (MediaResource mr in mold.MediaFileList)
                            {
                               // Media already known to the view model by ID need nothing from
                               // 3.zip.
                               var mediarec = MainPage.viewModel.GetMedia(mr.ID);
                                if (mediarec != null)
                                {

                                    activemedias.Add(mr);
                                }
                               else
                                {
                                    // Otherwise the stored media image is tried with the media's
                                    // extension and HasV flag; either way the media is added to
                                    // LayouterMedias, even when no image was found.
                                    var image = LoadUtils.GetStorageMediaImage(mr.ID, mr.Ext, mr.HasV, true);
                                    if (image != null)
                                    {
                                        mr.Image = image;

                                        activemedias.Add(mr);
                                        
                                    }
                                    MoldViewModel.LayouterMedias.Add(mr); ;

                                }

                            }
                            // Only media that are still missing stay in the list, and
                            // SetMediaSource later fills them from 3.zip.
                            foreach (MediaResource activemedia in activemedias)
                            {
                                mold.MediaFileList.Remove(activemedia);
                            }

                            continue;
                        }
                        #endregion
                        #region 数据与行为

                        else if (theEntry.Name == "2.txt")
                        {
                            // 2.txt holds the Paper JSON; the result replaces the empty paper
                            // created above.
                            byte[] buffer = new byte[theEntry.Size];
                            s.Read(buffer, 0, buffer.Length);
                            moldStream = new MemoryStream(buffer);
                            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Paper));
                            // The current scale is saved and written back after ReadObject, so it
                            // stays at its value from before the load whatever deserialization
                            // does to it.
                            double orginalscale = GlobalConfig.CurScaleValue;
                            paper = jsonSerializer.ReadObject(moldStream) as Paper;
                            GlobalConfig.CurScaleValue = orginalscale;
                            continue;
                        }
                        #endregion
                        #region 填充用的图片 byte_media
                        else if (theEntry.Name == "3.zip")
                        {
                            try
                            {
                                // The buffer is wrapped in a MemoryStream and handed to the nested
                                // reader before it is filled; the stream shares the array, so
                                // after the Read below the nested reader sees the archive bytes.
                                byte[] baseimagebuffer = new byte[theEntry.Size];
                                MemoryStream baseimageMemoryStream = new MemoryStream(baseimagebuffer);
                                using (ZipInputStream children1 = new ZipInputStream(baseimageMemoryStream))
                                {
                                    s.Read(baseimagebuffer, 0, baseimagebuffer.Length);

                                    ZipEntry baseimagetheEntry = null;
                                    while ((baseimagetheEntry = children1.GetNextEntry()) != null)
                                    {
                                        try
                                        {
                                            // Names with a directory part, or "." and "..", are
                                            // skipped, so entries are written to storage only
                                            // under a plain file name.
                                            if (!IsPlainEntryName(baseimagetheEntry.Name))
                                            {
                                                continue;
                                            }
                                            byte[] bytes = new byte[baseimagetheEntry.Size];
                                            children1.Read(bytes, 0, bytes.Length);
                                            MemoryStream basemediaImageStream = new MemoryStream(bytes);


                                            // Every plain media entry is saved to storage; only
                                            // .png and .jpg entries are also decoded and attached
                                            // to the mold through SetMediaSource, and other files
                                            // are only stored.
                                            LoadUtils.SaveFileToStore(baseimagetheEntry.Name, "MediaResource", bytes, false);

                                            if(baseimagetheEntry.Name.EndsWith(".png")|| baseimagetheEntry.Name.EndsWith(".jpg")){
                                            BitmapImage bitmapImage = new BitmapImage();
                                            bitmapImage.SetSource(basemediaImageStream);


                                            mold.SetMediaSource(baseimagetheEntry.Name, bitmapImage);
                                            }
                                            else
                                            {
                                                bytes = null;
                                                basemediaImageStream.Flush();
                                                basemediaImageStream.Close();
                                                basemediaImageStream = null;
                                            }
                                        }
                                        catch { continue;  }
                                    }
                                    
                                }
                                continue;
                            }
                            catch { continue; }
                        }
                        #endregion
                        #region 数据与行为二
                        // Any other entry name reaches here and is read as the nested image zip,
                        // which in the archives written above is 1.zip.
                        byte[] buffer1 = new byte[theEntry.Size];
                        s.Read(buffer1, 0, buffer1.Length);

                        MemoryStream children = new MemoryStream(buffer1);
                        using (ZipInputStream children1 = new ZipInputStream(children))
                        {
                            ZipEntry theChildEntry = null;
                            while ((theChildEntry = children1.GetNextEntry()) != null)
                            {
                                if (!IsPlainEntryName(theChildEntry.Name))
                                {
                                    continue;
                                }
                                {

                                    // Images the view model already holds with a loaded bitmap are
                                    // not stored or decoded again.
                                    BaseImage curbaseimage = MoldViewModel.GetImage(theChildEntry.Name, true);
                                    if (curbaseimage == null || curbaseimage.Image == null)
                                    {
                                        byte[] bytes = new byte[theChildEntry.Size];
                                        children1.Read(bytes, 0, bytes.Length);
                                        // The image file is saved to storage under the entry name,
                                        // then decoded and attached to the mold through
                                        // SetImageSource.
                                        LoadUtils.SaveFileToStore(theChildEntry.Name, "image", bytes, false);
                                        MemoryStream memoryStream = new MemoryStream(bytes, 0, bytes.Length);
                                        {

                                            BitmapImage bitmapImage = new BitmapImage();
                                            bitmapImage.SetSource(memoryStream);


                                            mold.SetImageSource(theChildEntry.Name, bitmapImage);

                                        }
                                        bytes = null;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                        #region 缓存的字体文件加载
                        // Fonts are handled only for a Paper whose mold lists at least one font;
                        // this runs after every entry has been read.
                        if ((mold != null) && (mold.FontsList != null) && (mold.FontsList.Count > 0)&&(resource is Paper))
                    {


                        // Counted up by the shared completion handler; when it reaches the number
                        // of downloaders, the loading indicator is removed.
                        int finishloadercount = 0;

                        List<ResourceDownloader> downloaders = new List<ResourceDownloader>();
                        List<FontClass> downloadingfonts = new List<FontClass>();
                        foreach (FontClass fc in mold.FontsList)
                        {
                            // Looks for a font already installed or known locally with the same
                            // ID.
                            FontClass fc1 = MoldViewModel.GetFontByID(fc.ID);///取出"本地""已安装"字体
                            if (fc1 == null)
                            {
                                // An unknown non-customer font only produces a message; the paper
                                // keeps whatever family it names.
                                if (fc.IsCustomerFont == false)
                                {
                                    
                                          MessageBox.Show( fc.FontName+"不正常或已被系统移除!");
                                }
                                else
                                {
                                        ///取出客户字体--.Ttf文件
                                    string filename = fc.ID.Replace(".jpg", ".ttf").Replace(".png", ".ttf");

                                    Stream ffs = LoadUtils.GetFileFromStoree(filename,"fonts");

                                    if (ffs != null)
                                    {

                                        // Found locally: the font gets its source at once, and
                                        // each OrderID assignment takes the current lastorder and
                                        // then decrements it, so fonts handled later receive lower
                                        // numbers.
                                        fc.FontSource = new FontSource(ffs);
                                        fc.IsLocal = true;
                                        fc.OrderID = MoldViewModel.lastorder;
                                        MoldViewModel.lastorder--;
                                    }
                                    else
                                    {
                                        // Not found locally: a download by family is queued, and
                                        // the font is kept in downloadingfonts so that the
                                        // completion handler can match the result to it.
                                        downloaders.Add(new ResourceDownloader(fc.FontFamily, "CustomerFont", fc.FontName, fc.Postscript, fc.FontFamily));

                                        downloadingfonts.Add(fc);
                                    }

                                    if (fc.FontFamily == null || fc.FontFamily == "")
                                    {
                                        // An empty family falls back to the ID, so later lookups
                                        // by family still find this font.
                                        fc.FontFamily = fc.ID;////这个ID由于叠图，相应的FontFamily属性...
                                    }
                                    fc.IsInMold = true;


                                    fc.OrderID = MoldViewModel.lastorder;
                                    MoldViewModel.lastorder--;
                                    // A customer font is added to the global font list whether it
                                    // was loaded locally or is still downloading.
                                    MoldViewModel.Fonts.Add(fc);

                                }
                            }
                            else
                            {
                                // A known local font only needs to be marked as used by the mold
                                // and given the next order number.
                                if (fc1.IsLocal)///本地中有,设置顺序
                                {
                                    fc1.IsInMold = true;
                                    fc1.OrderID = MoldViewModel.lastorder;
                                    MoldViewModel.lastorder--;
                                }
                                else
                                {
                                    fc1.IsInMold = true;
                                    // A known but non-local font is queued once: server fonts
                                    // download by family as customer fonts, others by ID as font
                                    // resources.
                                    if (!downloadingfonts.Contains(fc1))///"本地"中有,但属性为不是"已安装"的..
                                    {
                                        downloaders.Add(
                                            fc1.IsServerFont ? new ResourceDownloader(fc1.FontFamily, "CustomerFont", fc1.FontName, fc1.Postscript, fc1.FontFamily) :
                                            new ResourceDownloader(fc1.ID, ResourceTypeEnum.Font.ToString(), fc1.FontName, true)
                                            );
                                        downloadingfonts.Add(fc1);
                                    }
                                }

                            }
                        }

                        if (downloaders.Count > 0)
                        {
                            // One handler instance is created on the first pass and attached to
                            // every downloader, and it shares the counters, the error text and the
                            // flag through the closure.
                            DonloadCompletedEventHandler handlerforfont = null;
                            {
                            // A single loading indicator tracks all font downloads; every
                            // downloader is added to it.
                            MultiLoading ml = new MultiLoading();
                        Loader.ShowLoading(ml);
                            string errstring="以下字体加载失败,：\n\r ";
                            bool haserr=false;
                                foreach (var item in downloaders)
                                {
                                    ResourceDownloader localdownloader = item;
                                    if (handlerforfont == null)
                                    {
                                        handlerforfont = new DonloadCompletedEventHandler((ss, ee) =>
                                            {
                                                ResourceDownloader downloader = ss as ResourceDownloader;
                                                if (ee != null && ee.Result != null)
                                                {
                                                    // The completed download is matched to a queued font
                                                    // by file name, family or PostScript name, and the
                                                    // first match gets the source.
                                                    FontClass c = downloadingfonts.First(g => g.ID == downloader.filename || g.FontFamily == downloader.FontFamily || g.Postscript == downloader.FontPostScript);
                                                    if (c != null)
                                                    {
                                                        c.FontSource = new FontSource(ee.Result);
                                                        c.IsLocal = true;
                                                        // The font is applied to the paper returned by this
                                                        // method, so text shows the right font once its
                                                        // download completes.
                                                        paper.SetFontFamily(c);
                                                        if (c.IsCustomerFont)
                                                            Helps.saveToLocalFontConfig(c);
                                                    }
                                                }
                                                else
                                                {
                                                    // Failed downloads are collected into one text,
                                                    // shown together when the last download has reported
                                                    // back.
                                                    haserr = true;
                                                    errstring+= ( downloader.LoadTitle + "\n\r");
                                                }
                                                finishloadercount++;
                                                // The indicator is disposed and hidden only after
                                                // every downloader has reported back, whether it
                                                // succeeded or failed.
                                                if (finishloadercount == downloaders.Count)
                                                { ml.Dispose(); ml = null; Loader.HideLoading();
                                                    if(haserr)
                                                    {
                                                        MessageBox.Show( errstring+"部分文字显示异常，您可以在本机上安装这些字体或重新加载");

                                                    }
                                                }
                                            });
                                    }
                                    localdownloader.downloadCompleted += handlerforfont;
                              ml.AddLoader(                            
                                localdownloader);
                                }
                            }
                            // Starting only after every downloader has its handler attached and is
                            // registered with the indicator, so no completion can arrive before it
                            // can be counted.
                            foreach (var item in downloaders)
                            {
                                item.Start(true);
                            }
                        }
                    }
                        #endregion
                    // The loading state is hidden here as well; fonts that arrive later are
                    // applied through the handler to the paper returned below.
                    Loader.HideLoading();
                        theEntry = null;
                        return paper;
                }
                else if (resource is BaseImage)
                {
                    // An image archive is expected to hold its image as the first entry; only that
                    // entry is read.
                    ZipEntry theEntry = s.GetNextEntry();
                    if (resource.ID == null || resource.ID == "")
                    {
                        // The ID is taken from the entry name only when the caller gives none, and
                        // then only if the name is a plain file name.
                        if (!IsPlainEntryName(theEntry.Name))
                        {
                            throw new Exception("加载错误!");
                        }
                        resource.ID = theEntry.Name;
                    }
                    // The image is written to storage only when no file with that ID exists yet;
                    // an existing file is kept and its bytes are not read from the archive.
                    if (!File.Exists(LoadUtils.MakeFilePath("image", resource.ID)))
                    {

                        byte[] buff = new byte[theEntry.Size];
                        s.Read(buff, 0, buff.Length);

                        LoadUtils.SaveFileToStore(resource.ID, "image", buff, false);
                        // Files of 16000000 bytes or more go through CutImageInCALTEVOFolder with
                        // 3000, both when newly written and when already present.
                        if (buff.Length >= 16000000)
                        {
                            ValriLia.Helps.CutImageInCALTEVOFolder(resource.ID, resource.ID, 3000);
                        }
                    }
                    else
                    {
                        FileInfo fi = new FileInfo(LoadUtils.MakeFilePath("image", resource.ID));
                        if (fi.Length >= 16000000)
                        {
                            ValriLia.Helps.CutImageInCALTEVOFolder(resource.ID, resource.ID, 3000);
                        }
                    }

                    // A new BaseImage built from the ID is returned, not the instance that was
                    // passed in.
                    resource = new BaseImage(resource.ID, ResourceTypeEnum.Image);
                    theEntry = null;
                    return resource;
                }
                else if (resource is MediaResource)
                {
                    ZipEntry theEntry = s.GetNextEntry();
                    // The media file name comes from the entry, so a name with a directory part
                    // aborts the load before anything is written.
                    if (!IsPlainEntryName(theEntry.Name))
                    {
                        throw new Exception("加载错误!");
                    }
                    byte[] buff = new byte[theEntry.Size];
                    s.Read(buff, 0, buff.Length);

                    LoadUtils.SaveFileToStore(theEntry.Name, "MediaResource", buff, false);

                
                    // The media resource is rebuilt from the stored file through Helps.initMedia,
                    // so the returned object comes from the file just saved.
                    resource = Helps.initMedia(LoadUtils.MakeFileInfo("MediaResource", theEntry.Name));
                    theEntry = null;
                    return resource;
                }
                else if (resource is VectorResource || resource is PathResource)
                {
                    // The single entry is JSON of the type chosen by the same test ObjectToBytes
                    // used; the as cast gives null if the content is of another type.
                    ZipEntry theEntry = s.GetNextEntry();
                    byte[] buff = new byte[theEntry.Size];
                    s.Read(buff, 0, buff.Length);
                    moldStream = new MemoryStream(buff);
                    DataContractJsonSerializer serializer1 = resource is VectorResource ? new DataContractJsonSerializer(typeof(VectorResource)) : new DataContractJsonSerializer(typeof(PathResource));
                    if (resource is VectorResource)
                    {
                        var obj = serializer1.ReadObject(moldStream) as VectorResource;
                        theEntry = null;
                        return obj;
                    }
                    else
                    {

                        var obj = serializer1.ReadObject(moldStream) as PathResource;
                        theEntry = null;
                        return obj;
                    }
                }
                else if (resource is GradientResource)
                {
                    // A gradient archive is read the same way, as a single JSON entry.
                    ZipEntry theEntry = s.GetNextEntry();
                    byte[] buff = new byte[theEntry.Size];
                    s.Read(buff, 0, buff.Length);
                    moldStream = new MemoryStream(buff);
                    DataContractJsonSerializer serializer1 = new DataContractJsonSerializer(typeof(GradientResource)); ;


                    theEntry = null;
                    return serializer1.ReadObject(moldStream) as GradientResource;

                }
                else
                    throw new Exception("加载错误!");
            }
            
            }
            finally
            {
                // Clearing the flag here covers every return in the try and every exception thrown
                // from it.
                UndoManager.IsIniting = false;
            }
        }

        /// <summary>
        /// True only for a non-empty name equal to its own file-name part: "a.png" passes,
        /// "sub/a.png" fails because GetFileName gives "a.png", and "." and ".." are rejected
        /// explicitly because GetFileName returns them unchanged.
        /// </summary>
        private static bool IsPlainEntryName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name == Path.GetFileName(name)
                && name != "."
                && name != "..";
        }

        /// <summary>
        /// Reads only the first entry of an encrypted archive, saves its bytes to the "image" store
        /// under the given filename whatever the entry's own name, and returns them as a new
        /// MemoryStream.
        /// </summary>
        public static Stream UnZip(Stream stream, string filename)
        {
            using (ZipInputStream s = new ZipInputStream(stream))

            {
                s.Password = key + keysault;
                ZipEntry theEntry = s.GetNextEntry();

                // The entry size from the header sizes the buffer, and the whole entry is read in
                // one call.
                byte[] baseimagebuffer = new byte[theEntry.Size];
                s.Read(baseimagebuffer, 0, baseimagebuffer.Length);
                // The returned stream wraps its own buffer and starts at position 0, so it stays
                // readable after the using block disposes the zip reader.
                MemoryStream memoryStream = new MemoryStream(baseimagebuffer, 0, baseimagebuffer.Length);
                LoadUtils.SaveFileToStore(filename, "image", baseimagebuffer, false);

                return memoryStream;
            }
        }
    }
}
