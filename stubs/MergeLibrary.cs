// Stands in for the merge library that src/Program.cs imports: a small replacement that hands the PDF work to PDFsharp.
using System;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace ExpertPdf.MergePdf
{
    // Each name has the number of its ISO A size, so that a number given in its place sizes the page as well.
    public enum PdfPageSize { A0 = 0, A1 = 1, A2 = 2, A3 = 3, A4 = 4 }

    public enum PDFCompressionLevel { NoCompression, Normal, Best }

    public enum PDFPageOrientation { Portrait, Landscape }

    public class PdfDocumentOptions
    {
        public PDFCompressionLevel PdfCompressionLevel { get; set; }
        public PdfPageSize PdfPageSize { get; set; }
        public PDFPageOrientation PdfPageOrientation { get; set; }
    }

    public class PDFMerge
    {
        private readonly PdfDocumentOptions options;
        private readonly PdfDocument document = new PdfDocument();

        public PDFMerge(PdfDocumentOptions options)
        {
            this.options = options;
            // Set before any page is made, since PDFsharp compresses an image's stream as it is drawn.
            document.Options.NoCompression = options.PdfCompressionLevel == PDFCompressionLevel.NoCompression;
            document.Options.CompressContentStreams = !document.Options.NoCompression;
            if (options.PdfCompressionLevel == PDFCompressionLevel.Best)
            {
                document.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
            }
        }

        public void AppendPDFFile(string pdfFile)
        {
            using (PdfDocument source = PdfReader.Open(pdfFile, PdfDocumentOpenMode.Import))
            {
                foreach (PdfPage page in source.Pages)
                {
                    document.AddPage(page);
                }
            }
        }

        public void AppendEmptyPage()
        {
            AddPage();
        }

        // The image is drawn at its own size from the top left corner, scaled down to fit a smaller page.
        public void AppendImageFile(string imageFile)
        {
            using (XImage image = XImage.FromFile(imageFile))
            {
                PdfPage page = AddPage();
                double scale = Math.Min(1, Math.Min(page.Width.Point / image.PointWidth, page.Height.Point / image.PointHeight));
                using (XGraphics graphics = XGraphics.FromPdfPage(page))
                {
                    graphics.DrawImage(image, 0, 0, image.PointWidth * scale, image.PointHeight * scale);
                }
            }
        }

        public void SaveMergedPDFToFile(string outFile)
        {
            if (document.Options.NoCompression)
            {
                // PDFsharp compresses bitmaps whatever the options say, and imported pages keep their filters.
                foreach (PdfObject pdfObject in document.Internals.GetAllObjects())
                {
                    (pdfObject as PdfDictionary)?.Stream?.TryUncompress();
                }
            }
            document.Save(outFile);
        }

        // A0 is 841 x 1189 mm; each next A size halves its longer side, rounded down.
        private PdfPage AddPage()
        {
            int width = 841, height = 1189;
            for (int i = 0; i < (int)options.PdfPageSize; i++)
            {
                int halved = height / 2;
                height = width;
                width = halved;
            }
            bool landscape = options.PdfPageOrientation == PDFPageOrientation.Landscape;
            PdfPage page = document.AddPage();
            page.Width = XUnit.FromMillimeter(landscape ? height : width);
            page.Height = XUnit.FromMillimeter(landscape ? width : height);
            return page;
        }
    }
}
