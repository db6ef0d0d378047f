/*
 * Runs the program's entry point on argument arrays inside a fresh temporary folder, made the
 * current directory, and checks the console text and the PDFs written there. Each test gets its
 * own instance, so its constructor and Dispose wrap one test with a new folder. Run catches the
 * output, Sizes reads the page sizes back, and WriteBitmap makes image inputs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EPMergePDFDemo;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace MergePdf.Tests
{
    // Runs the program's own entry point in a folder of its own, with the console's output caught.
    public class ProgramTests : IDisposable
    {
        private readonly string previousDirectory = Environment.CurrentDirectory;
        private readonly string folder = Directory.CreateTempSubdirectory("mergepdf").FullName;

        public ProgramTests()
        {
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            // Recursive, so files the program wrote go with the folder.
            Directory.Delete(folder, true);
        }

        private static string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main takes its string array as a single parameter, so the array is wrapped in an
                // object array. Exceptions arrive wrapped by reflection.
                typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restored in finally, so a throwing run doesn't leave later tests writing into
                // this writer.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        // Page sizes in points, rounded: "595x842" is an A4 portrait page.
        private static string Sizes(string pdfFile)
        {
            using (PdfDocument document = PdfReader.Open(pdfFile, PdfDocumentOpenMode.Import))
            {
                return string.Join(" ", document.Pages.Cast<PdfPage>().Select(page => $"{Math.Round(page.Width.Point)}x{Math.Round(page.Height.Point)}"));
            }
        }

        // A black 24-bit BMP at 72 dpi, so that one pixel is one point.
        private static void WriteBitmap(string file, int width, int height)
        {
            // Each BMP row is padded to a multiple of four bytes: width 5 gives 15 bytes, rounded
            // up to 16.
            int row = (width * 3 + 3) / 4 * 4;
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                writer.Write(Encoding.ASCII.GetBytes("BM"));
                // Each int is written as four little-endian bytes: file size, reserved, pixel
                // offset (14-byte file header plus 40-byte info header), header size, width,
                // height, 1 plane and 24 bits packed into one int, no compression, pixel data
                // size, and resolution in pixels per metre on each axis.
                foreach (int value in new[] { 54 + row * height, 0, 54, 40, width, height, 1 | 24 << 16, 0, row * height, 2835, 2835, 0, 0 })
                {
                    writer.Write(value);
                }
                // All-zero pixel bytes make every pixel black.
                writer.Write(new byte[row * height]);
            }
        }

        [Fact]
        public void PdfFilesAreMergedInArgumentOrderIntoTheDefaultFile()
        {
            Run("/emptypage", "/out:a4.pdf");
            Run("/orientation:Landscape", "/pagesize:A3", "/emptypage", "/emptypage", "/out:a3.pdf");

            Run("/pdf:a3.pdf", "/pdf:\"a4.pdf\"");

            // a3.pdf's two landscape A3 pages come first because its /pdf argument comes first.
            Assert.Equal("1191x842 1191x842 595x842", Sizes("MergedDocument.pdf"));
        }

        [Fact]
        public void EmptyPageAddsOneBlankA4Page()
        {
            Run("/emptypage", "/out:blank.pdf");

            Assert.Equal("595x842", Sizes("blank.pdf"));
            using (PdfDocument document = PdfReader.Open("blank.pdf", PdfDocumentOpenMode.Import))
            {
                // No content stream means nothing was drawn.
                Assert.Empty(document.Pages[0].Contents.Elements);
            }
        }

        [Fact]
        public void ImageIsDrawnFromTheTopLeftAndScaledDownToFitThePage()
        {
            WriteBitmap("wide.bmp", 1000, 10);

            Run("/image:\"wide.bmp\"", "/out:image.pdf");

            using (PdfDocument document = PdfReader.Open("image.pdf", PdfDocumentOpenMode.Import))
            {
                PdfDictionary content = document.Pages[0].Contents.CreateSingleContent();
                // The A4 page is 595.2756 wide and the image 1000 wide, so scale is 0.5952756 and
                // the height is 10 × 0.5952756 = 5.9528. PDF's origin is at the bottom left, so
                // the top-left corner sits at 841.89 - 5.9528 = 835.937.
                Assert.Contains("595.2756 0 0 5.9528 0 835.937 cm /I0 Do", Encoding.ASCII.GetString(content.Stream.UnfilteredValue));
            }
        }

        [Fact]
        public void OptionsSetTheMadePagesAndTheOutputWhereverTheyStand()
        {
            WriteBitmap("small.bmp", 20, 10);

            // Options after the page arguments still shape those pages, and their values are
            // matched without regard to case.
            Run("/emptypage", "/image:small.bmp", "/out:plain.pdf", "/compression:NoCompression", "/orientation:landscape", "/pagesize:a3");
            Run("/image:small.bmp", "/out:best.pdf", "/compression:Best");

            Assert.Equal("1191x842 1191x842", Sizes("plain.pdf"));
            string plain = File.ReadAllText("plain.pdf", Encoding.Latin1);
            // With NoCompression, saving uncompresses every stream, the image included.
            Assert.DoesNotContain("/FlateDecode", plain);
            Assert.Contains("/I0 Do", plain);
            Assert.Contains("/FlateDecode", File.ReadAllText("best.pdf", Encoding.Latin1));
        }

        [Theory]
        [InlineData("", "Usage:")]
        [InlineData("/emptypage /pagesize:B5", "Invalid page size.")]
        [InlineData("/emptypage /pdf:\"\"", "Invalid pdf file name.")]
        public void InvalidArgumentsPrintTheMessageAndUsageAndWriteNoFile(string line, string message)
        {
            // RemoveEmptyEntries turns the empty line into no arguments at all.
            string output = Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));

            Assert.Contains(message, output);
            Assert.Contains("Usage: mergepdf.exe", output);
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Theory]
        [InlineData("\"a b\"", "a b")]
        [InlineData("\"a", "a")]
        [InlineData("a\"", "a")]
        [InlineData("\"", "")]
        [InlineData("a", "a")]
        public void RemoveQuotesDropsOneLeadingAndOneTrailingQuote(string quoted, string expected)
        {
            Assert.Equal(expected, Program.RemoveQuotes(quoted));
        }

        [Fact]
        public void LastOptionAndLastNonEmptyOutWin()
        {
            // "/pagesize:5" is taken as A5 (148 × 210 mm, or 420 × 595 points), and the blank
            // "/out" doesn't replace last.pdf.
            Run("/pagesize:A0", "/out:first.pdf", "/emptypage", "/out:last.pdf", "/out:\" \"", "/pagesize:5");

            Assert.False(File.Exists("first.pdf"));
            Assert.Equal("420x595", Sizes("last.pdf"));
        }
    }
}
