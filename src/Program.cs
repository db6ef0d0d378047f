/*
 * Builds one PDF from command-line arguments by reading layout settings first, then giving PDF
 * files, blank pages and images to a PDFMerge in the order given, and saving the result. Two
 * passes over the arguments are needed because the document options go into the PDFMerge
 * constructor, so every /pagesize, /compression and /orientation value must be known before any
 * content is appended. Any failed option parse or empty file name prints the usage text and
 * returns before anything is saved. RemoveQuotes cleans path values and InvalidArguments prints
 * help.
 */
using System;
using ExpertPdf.MergePdf;

namespace EPMergePDFDemo
{
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments at all, only the usage text is printed and nothing is merged.
            if (args.Length == 0)
            {
                InvalidArguments();
            }
            else
            {

                // Default output name, kept unless a non-empty /out: value replaces it.
                string outputFile = "MergedDocument.pdf";

                PdfPageSize pdfPageSize = PdfPageSize.A4;
                PDFCompressionLevel pdfCompressionLevel = PDFCompressionLevel.Normal;
                PDFPageOrientation pdfPageOrientation = PDFPageOrientation.Portrait;

                // First pass reads only layout options and leaves content and /out: arguments for
                // the second pass. A repeated option overwrites the earlier one, so the last
                // occurrence wins.
                for (int i = 0; i < args.Length; i++) 
                {
                    string arg = args[i];
                   
                    if (arg.StartsWith("/pagesize:"))
                    {
                        String pageSizeStr = arg.Substring("/pagesize:".Length, arg.Length - "/pagesize:".Length);
                        try
                        {
                            // Parsing ignores case, so /pagesize:a3 gives A3. An unknown name
                            // throws, and the program ends before any output is written.
                            pdfPageSize = (PdfPageSize)Enum.Parse(typeof(PdfPageSize), pageSizeStr, true);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Invalid page size.");
                            InvalidArguments();
                            return;
                        }
                    }

					if (arg.StartsWith("/compression:"))
					{
						String compressionStr = arg.Substring("/compression:".Length, arg.Length - "/compression:".Length);
						try
						{
							pdfCompressionLevel = (PDFCompressionLevel)Enum.Parse(typeof(PDFCompressionLevel), compressionStr, true);
						}
						catch (Exception)
						{
							Console.WriteLine("Invalid compression level.");
							InvalidArguments();
							return;
						}
					}

					if (arg.StartsWith("/orientation:"))
					{
						String orientationStr = arg.Substring("/orientation:".Length, arg.Length - "/orientation:".Length);
						try
						{
							pdfPageOrientation = (PDFPageOrientation)Enum.Parse(typeof(PDFPageOrientation), orientationStr, true);
						}
						catch (Exception)
						{
							Console.WriteLine("Invalid page orientation.");
							InvalidArguments();
							return;
						}
					}
                }


                PdfDocumentOptions pdfDocumentOptions = new PdfDocumentOptions();
                pdfDocumentOptions.PdfCompressionLevel = pdfCompressionLevel;
                pdfDocumentOptions.PdfPageSize = pdfPageSize;
                pdfDocumentOptions.PdfPageOrientation = pdfPageOrientation;



                // Options are fixed at construction, which is why the first pass has to finish
                // before this point.
                PDFMerge pdfMerge = new PDFMerge(pdfDocumentOptions);

                // Second pass appends content in command-line order, so /pdf:a.pdf /emptypage
                // /image:b.jpg yields the pages of a.pdf, then a blank page, then the image.
                // Arguments that match no prefix are skipped silently.
                for (int i = 0; i < args.Length; i++)
                {
                    string arg = args[i];
                    

                    if (arg.StartsWith("/out:"))
                    {
                        // get output file name form /out arguments
                        String outputFileStr = arg.Substring("/out:".Length, arg.Length - "/out:".Length);
						// Quotes are stripped before trimming, so a quoted value with spaces
						// inside the quotes still ends up trimmed. An empty result keeps the
						// previous name, and a later /out: replaces an earlier one.
						outputFileStr = RemoveQuotes(outputFileStr).Trim();
                        if (outputFileStr != null && outputFileStr.Length > 0)
                        {
                            outputFile = outputFileStr;
                        }
                    }

                    if (arg.StartsWith("/pdf:"))
                    {
                        // get pdf file param form "/pdf:"
                        String pdfFileStr = arg.Substring("/pdf:".Length, arg.Length - "/pdf:".Length);
						pdfFileStr = RemoveQuotes(pdfFileStr).Trim();
                        if (pdfFileStr != null && pdfFileStr.Length > 0)
                        {
                            pdfMerge.AppendPDFFile(pdfFileStr);
                        }
                        else
                        {
                            // Content already appended is never saved, because the method returns
                            // before the save call.
                            Console.WriteLine("Invalid pdf file name.");
                            InvalidArguments();
                            return;
                        }
                    }
                    
                    if (arg == "/emptypage")
                    {
                        // merge an empty pdf page
                        pdfMerge.AppendEmptyPage();
                    }


                    if (arg.StartsWith("/image:"))
                    {
                        // get image file param form "/image:"
                        String imageFileStr = arg.Substring("/image:".Length, arg.Length - "/image:".Length);
						imageFileStr = RemoveQuotes(imageFileStr).Trim();
                        if (imageFileStr != null && imageFileStr.Length > 0)
                        {
                            pdfMerge.AppendImageFile(imageFileStr);
                        }
                        else
                        {
                            Console.WriteLine("Invalid image file name.");
                            InvalidArguments();
                            return;
                        }
                    }

                }

                // Reached only after every argument was processed without error.
                pdfMerge.SaveMergedPDFToFile(outputFile);
            }
        }

        /// <summary>
        /// Strips at most one leading and at most one trailing double quote, each checked on its
        /// own. A value wrapped in quotes loses both, a value with only an opening quote loses that
        /// one, and a lone quote becomes an empty string because the second check then finds
        /// nothing to remove. Quotes inside the value are kept.
        /// </summary>
        public static string RemoveQuotes(string quotedString)
        {
            string oldString = quotedString;
            if (oldString.StartsWith("\""))
            {
                oldString = oldString.Substring(1, oldString.Length - 1);
            }
            if (oldString.EndsWith("\""))
            {
                oldString = oldString.Substring(0, oldString.Length - 1);
            }
            return oldString;
        }
        /// <summary>
        /// Prints the accepted syntax and an example. Every caller returns or ends Main right after
        /// calling it.
        /// </summary>
        static private void InvalidArguments()
        {
            Console.WriteLine("Usage: mergepdf.exe {[/pdf:pdf_file] | [/emptypage] | [/image:img_file] }+ [/pagesize:(A4|A3|A2|A1|A0)] [/compression:(NoCompression|Normal|Best)] [/orientation:(Portrait|Landscape)] /out:out_file");
            Console.WriteLine("You can specify pdf files and image files in any order.");
            Console.WriteLine("Example: epmergepdf.exe /pdf:\"C:\\Report.pdf\" /emptypage /image:\"C:\\Image.Jpeg\" /out:MergedDocument.pdf");
        }
    }
}
