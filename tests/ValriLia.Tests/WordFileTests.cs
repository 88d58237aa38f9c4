using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// Word documents added through 添加 → 本地文件: w2p (run through the shell) draws their pages as pictures, which
    /// become the design's pages.
    /// </summary>
    public class WordFileTests : IClassFixture<RunningProgram>
    {
        [Fact]
        public void WordDocumentOfTwoPagesBecomesTwoPagesAndAFileThatIsNoDocumentEndsInTheImportFailing()
        {
            TestProgram.Ready();
            var model = MainPage.viewModel;
            var add = TestProgram.Find<Button>(MainPage.Current, b => "本地文件".Equals(b.Content));
            string folder = Path.Combine(Path.GetTempPath(), "ValriLia.Tests.Word." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Two paragraphs on A4, a page break between.
                string doc = Path.Combine(folder, "两页.docx");
                using (var zip = new ZipOutputStream(File.Create(doc)) { UseZip64 = UseZip64.Off })    // as Word writes them
                    foreach (var part in new[]
                    {
                        new[] { "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>" },
                        new[] { "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"r1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>" },
                        new[] { "word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>第一页</w:t></w:r></w:p><w:p><w:r><w:br w:type=\"page\"/><w:t>第二页</w:t></w:r></w:p><w:sectPr><w:pgSz w:w=\"11906\" w:h=\"16838\"/></w:sectPr></w:body></w:document>" },
                    })
                    {
                        zip.PutNextEntry(new ZipEntry(part[0]));
                        byte[] bytes = Encoding.UTF8.GetBytes(part[1]);
                        zip.Write(bytes, 0, bytes.Length);
                    }
                int pages = model.Papers.Count;
                OpenFileDialog.NextFiles.Enqueue(new[] { doc });
                MessageBox.NextResult = MessageBoxResult.Cancel;          // no white margins: each page trimmed to its line (no waiting, had w2p failed)
                TestProgram.Click(add);

                Assert.Equal(pages + 2, model.Papers.Count);
                foreach (var page in model.Papers.Skip(pages))
                {
                    var picture = Assert.IsType<ImageContainer>(Assert.Single(page.Containers));
                    Assert.Equal(new[] { page.Width, page.Height }, new[] { picture.Width, picture.Height });
                    Assert.InRange(page.Height, 10, page.Width);
                }

                // A file that is no Word document: w2p fails, so its folder never comes; the wait is not prolonged.
                string text = Path.Combine(folder, "说明.docx");
                File.WriteAllText(text, "不是文档");
                OpenFileDialog.NextFiles.Enqueue(new[] { text });
                MessageBox.NextResult = MessageBoxResult.Cancel;
                var errors = Console.Error;
                var shown = new StringWriter();
                Console.SetError(shown);
                try { TestProgram.Click(add); }
                finally { Console.SetError(errors); }
                Assert.Contains("生成图片比较慢，是否继续等待？", shown.ToString());
                // As after every failed import: a new design of one 1080 x 1920 page.
                ViewTests.RunUntilIdle(5);
                var blank = Assert.Single(model.Papers);
                Assert.Equal(new[] { 1080.0, 1920.0 }, new[] { blank.Width, blank.Height });
            }
            finally { Directory.Delete(folder, true); }
        }
    }
}
