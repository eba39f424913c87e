/*
 * Merges the PDF files listed in a semicolon-separated description file into one output PDF whose
 * bookmark tree follows each line's indent level. Main takes the paths from the command line, or
 * from fixed defaults, and calls Merge. Merge reads the list line by line and hands deeper levels
 * to the recursive MergeChildren; both share the open reader, the running file count and the
 * target document. Each listed file with a non-blank path first goes through CheckDocument, which
 * scans for Flash content and trial-merges the file into a numbered temp file. A file that fails
 * is replaced by a notice page from MoveDocument, and the temp files are removed once the output
 * is drawn.
 */
using ceTe.BelleTor.PageElements;
using ceTe.BelleTor;
using System;
using ceTe.BelleTor.Merger;
using System.Windows.Forms;
using System.Text;
using System.IO;

namespace PDFMergeDocuments
{
    class Program
    {
        /// <summary>
        /// Expects the description file and the output path, plus an optional /B flag; with fewer
        /// than two arguments it shows the usage text and falls back to fixed default paths.
        /// </summary>
        static void Main(string[] args)
        {

            try
            {
                if (args.Length > 1)
                {
                    Merge(args);
                }
                else
                {                    
                    MessageBox.Show("PDFMerge mergeDescription.txt output.pdf [/B]");
                    // The two trailing nulls make the array long enough for Merge's flag test,
                    // which then finds no match for /B.
                    args = new string[] { @"c:\temp\SparaSomPDF\Sammanfoga.txt",@"c:\temp\SparaSomPDF\Output.pdf", null, null };
                    Merge(args);              
                }
            }
            catch (Exception e)
            {
                // Any failure that reaches this point, such as a non-numeric indent field, is
                // shown and the output file is deleted. When the defaults were used, args here is
                // the reassigned array.
                MessageBox.Show(e.ToString());
                File.Delete(args[1]);
            }
        }

        public static void Merge(string[] args)
        {

            Document.AddLicense("YOUR_LICENSE_KEY");

            bool usedForBokslut = false;
            // A third argument of /B, in any case, stops MoveDocument from copying failed files
            // aside and shortens its notice text.
            if (args.Length > 2)
            {
                if (string.Compare(args[2], "/B", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    usedForBokslut = true;
                }
            }

            MergeDocument mergeDocument = new MergeDocument();

            // Passed by ref to CheckDocument so each trial merge writes its own temp file, e.g.
            // output.pdf.tmp1, then output.pdf.tmp2.
            int fileCount = 0;
            Outline lastMainOutline = null;
            int indentLevel = 0;
            string errorMessage = "";
            string filePathForCheckingFileIntegrity = args[1] + ".tmp";

            string line;
            using (StreamReader file = new StreamReader(args[0]))
            while ((line = file.ReadLine()) != null)
            {
                string[] items = line.Split(';');
                // Only lines with exactly five fields count: field 0 is the path, 2 the merge
                // option, 3 the outline title and 4 the indent level. Other lines are skipped.
                if (items.Length == 5)
                {
                    // The first valid line always becomes a top-level outline whatever its indent
                    // field says, since that field is not parsed here.
                    if (lastMainOutline == null)
                    {
                        // Points at the page just past the current last page, which is the first
                        // page the next appended file or notice page will occupy; with 3 pages so
                        // far it targets page 4.
                        lastMainOutline = mergeDocument.Outlines.Add(items[3], new XYDestination(mergeDocument.Pages.Count + 1, 0.0f, 0.0f));
                        lastMainOutline.Expanded = false;
                        // A blank path gives a heading-only outline. Exceptions from checking or
                        // appending become a notice page carrying the exception text instead of
                        // ending the run.
                        try
                        {
                            if (items[0].Trim().Length > 0)
                            {
                                if (CheckDocument(items[0], ref fileCount, filePathForCheckingFileIntegrity, items[2], out errorMessage))
                                {
                                    mergeDocument.Append(items[0], GetMergeOption(items[2]));
                                }
                                else
                                {
                                    MoveDocument(mergeDocument, items, errorMessage, usedForBokslut);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MoveDocument(mergeDocument, items, e.ToString(), usedForBokslut);
                        }

                    }
                    else
                    {
                        // Every later line goes to MergeChildren at level 1 under the last
                        // top-level outline, which returns the first line below level 1, or null
                        // at end of file. For levels 0,1,2,1,0 the 2 nests under the first 1, the
                        // second 1 joins the first, and the final 0 comes back here.
                        line = MergeChildren(file, line, mergeDocument, ref fileCount, indentLevel + 1, lastMainOutline, usedForBokslut, filePathForCheckingFileIntegrity);
                        if (line != null)
                        {
                            // The returned line opens the next top-level outline; the while
                            // condition then reads the line after it, so no line is read twice or
                            // skipped.
                            items = line.Split(';');
                            if (items.Length == 5)
                            {
                                lastMainOutline = mergeDocument.Outlines.Add(items[3], new XYDestination(mergeDocument.Pages.Count + 1, 0.0f, 0.0f));
                                lastMainOutline.Expanded = false;
                                try
                                {
                                    if (items[0].Trim().Length > 0)
                                    {
                                        if (CheckDocument(items[0], ref fileCount, filePathForCheckingFileIntegrity, items[2], out errorMessage))
                                        {
                                            mergeDocument.Append(items[0], GetMergeOption(items[2]));
                                        }
                                        else
                                        {
                                            MoveDocument(mergeDocument, items, errorMessage, usedForBokslut);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    MoveDocument(mergeDocument, items, e.ToString(), usedForBokslut);
                                }
                            }
                        }                        
                    }
                }
            }
       
            mergeDocument.Draw(args[1]);

            //Radera tempfiler
            string deleteFilePath = Path.GetDirectoryName(args[1]);
            DirectoryInfo di = new DirectoryInfo(deleteFilePath);
            // Matches every file in the output folder whose name starts with the output name plus
            // .tmp; a file that cannot be deleted is left in place without notice.
            foreach (FileInfo fi in di.GetFiles(Path.GetFileName(filePathForCheckingFileIntegrity) + "*"))
            {
                try
                {
                    fi.Delete();
                }
                catch (Exception)
                {
                    
                }
            }

        }

        /// <summary>
        /// Handles a run of lines at one indent level under parentOutline, recursing for deeper
        /// levels. It returns the first line whose level is below indentLevel, still unprocessed,
        /// or null when the file ends.
        /// </summary>
        private static string MergeChildren(StreamReader file, string line, MergeDocument mergeDocument, ref int fileCount, int indentLevel, Outline parentOutline, bool usedForBokslut, string filePathForCheckingFileIntegrity)
        {

            // Starting at the parent means a deeper line with no sibling before it nests directly
            // under the parent.
            Outline lastOutline = parentOutline;
            string errorMessage = "";
            do
            {
                string[] items = line.Split(';');
                if (items.Length == 5)
                {
                    // A non-numeric level field makes int.Parse throw; nothing in this method
                    // catches it, so it reaches Main.
                    int il = int.Parse(items[4]);

                    if (il < indentLevel)
                    {
                        // The line belongs to an ancestor level; breaking skips the ReadLine
                        // below, so the line is returned intact.
                        break;
                    }
                    else if (il == indentLevel)
                    {
                        {
                            lastOutline = parentOutline.ChildOutlines.Add(items[3], new XYDestination(mergeDocument.Pages.Count + 1, 0.0f, 0.0f));
                            lastOutline.Expanded = false;
                        }
                        try
                        {
                            if (items[0].Trim().Length > 0)
                            {
                                if (CheckDocument(items[0], ref fileCount, filePathForCheckingFileIntegrity, items[2], out errorMessage))
                                {
                                    
                                    mergeDocument.Append(items[0], GetMergeOption(items[2]));
                                }
                                else
                                {
                                    MoveDocument(mergeDocument, items, errorMessage, usedForBokslut);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MoveDocument(mergeDocument, items, e.ToString(), usedForBokslut);
                        }

                    }
                    else
                    {
                        // A deeper line recurses with the latest sibling as parent. The callee
                        // returns only a line below its own level, so the result is at this level
                        // or above, or null.
                        line = MergeChildren(file, line, mergeDocument, ref fileCount, indentLevel + 1, lastOutline, usedForBokslut, filePathForCheckingFileIntegrity);
                        if (line == null)
                        {
                            break;
                        }

                        // An equal level is added as a sibling; a lower one breaks out and is
                        // passed up unprocessed.
                        items = line.Split(';');
                        if (items.Length == 5)
                        {
                            il = int.Parse(items[4]);

                            if (il < indentLevel)
                            {
                                break;
                            }
                            else if (il == indentLevel)
                            {
                                lastOutline = parentOutline.ChildOutlines.Add(items[3], new XYDestination(mergeDocument.Pages.Count + 1, 0.0f, 0.0f));
                                lastOutline.Expanded = false;
                                try
                                {
                                    if (items[0].Trim().Length > 0)
                                    {
                                        if (CheckDocument(items[0], ref fileCount, filePathForCheckingFileIntegrity, items[2], out errorMessage))
                                        {
                                            mergeDocument.Append(items[0], GetMergeOption(items[2]));
                                        }
                                        else
                                        {
                                            MoveDocument(mergeDocument, items, errorMessage, usedForBokslut);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    MoveDocument(mergeDocument, items, e.ToString(), usedForBokslut);
                                }
                            }
                        }
                    }
                }


                line = file.ReadLine();

            } while (line != null);
            return line;
        }
        
        /// <summary>
        /// Unless /B was given, copies the failed file into a sibling folder named Okonverterade
        /// dokument. It then appends a page showing the outline title and the error, which is the
        /// page the entry's outline points at.
        /// </summary>
        private static void MoveDocument(MergeDocument mergeDocument, string[] items, string errorMessage, bool usedForBokslut)
        {
            //Kopiera filen till en undermapp
            if (!usedForBokslut)
            {
                string path = items[0];
                Directory.CreateDirectory(path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.InvariantCultureIgnoreCase) + 1) + "Okonverterade dokument");
                // For names containing two spaces before a dot, the copy keeps the first six name
                // characters and everything from the ninth on. For example, abcdefXYname  .pdf
                // becomes abcdefname  .pdf, and the Replace below turns that into abcdefname.pdf.
                if (path.Contains("  ."))
                {
                    path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.InvariantCultureIgnoreCase) + 1) + "Okonverterade dokument" + Path.DirectorySeparatorChar +
                        path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.InvariantCultureIgnoreCase) + 1, 6) + path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.InvariantCultureIgnoreCase) + 9);
                }
                else
                {
                    path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.InvariantCultureIgnoreCase) + 1) + "Okonverterade dokument" + Path.DirectorySeparatorChar +
                        path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.InvariantCultureIgnoreCase) + 1);
                }
                path = path.Replace("  .", ".");
                // An existing copy with the same name is overwritten.
                File.Copy(items[0], path, true);
            }

            Page page = new Page(PageSize.A4, PageOrientation.Portrait, 54.0f);            
            string textMessage = string.Format("\n\n\nDokumentet '{0}' kunde inte sparas tillsammans med andra dokument.\n\nDokumentet sparas separat i sitt originalformat. \n\n\n Felmeddelande:\n {1}", items[3], errorMessage);
            // With /B no copy was made, so the sentence saying the document is kept separately is
            // left out.
            if (usedForBokslut)
            {
                textMessage = string.Format("\n\n\nDokumentet '{0}' kunde inte sparas tillsammans med andra dokument.\n\n\n Felmeddelande:\n {1}", items[3], errorMessage);
            }
            ceTe.BelleTor.PageElements.Label orphanageLabel = new ceTe.BelleTor.PageElements.Label(textMessage, 0, 0, 504, 800, Font.Helvetica, 14, TextAlign.Center);            
            page.Elements.Add(orphanageLabel);
            mergeDocument.Pages.Add(page);            
        
        }

        /// <summary>
        /// Include, in any case, appends the file's pages without its own bookmarks; any other
        /// value uses the None options. Both keep page annotations.
        /// </summary>
        private static MergeOptions GetMergeOption(string setting)
        {
            if (string.Compare(setting, "Include", true) == 0)
            {
                MergeOptions mo = MergeOptions.Append;
                mo.PageAnnotations = true;
                mo.Outlines = false;
                return mo;
            }
            else
            {
                MergeOptions mo = MergeOptions.None;
                mo.PageAnnotations = true;
                return mo;
            }
        }

        //Kollar om dokumentet innehåller Flash-element av något slag och om det går att sammanfoga
        private static bool CheckDocument(string filePath, ref int fileCount, string filePathForCheckingFileIntegrity, string mergeOptions, out string errorMessage)
        {
            // Counting before any check gives each call a distinct temp suffix even when the file
            // later fails. Opening can throw, for example on a missing file, and the callers then
            // add a notice page.
            fileCount++;
            errorMessage = "";            
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] content = new byte[fs.Length];
                int len = (int)fs.Length;
                
                int chunckRead = 0;                
                // A single Read is used; if it returns fewer bytes than the length, the Flash scan
                // is skipped and only the trial merge below runs.
                chunckRead = fs.Read(content, chunckRead, len);
                if (chunckRead == fs.Length)
                {
                    // ASCII decoding maps each byte to one character, so the text search works
                    // directly on the raw file content.
                    string strContent = Encoding.ASCII.GetString(content);
                    int pos = 0;
                    int posFound = strContent.IndexOf("/LoadType/", pos, StringComparison.InvariantCultureIgnoreCase);
                    while (posFound >= 0)
                    {
                        int posSWF = 0;
                        pos = posFound;

                        // Finds the next /SWF after each /LoadType/ and rejects the file when it
                        // starts fewer than 200 characters later, e.g. hits at 1000 and 1150. A
                        // /SWF at 1300 instead moves the scan on to the next /LoadType/.
                        posSWF = strContent.IndexOf("/SWF", pos, StringComparison.InvariantCultureIgnoreCase);
                        if (posSWF >= 0 && posSWF - posFound < 200)
                        {
                            errorMessage = "PDF-filen innehåller delar som kräver Flash Player.";
                            return false;
                        }

                        pos = posFound + 1;
                        posFound = strContent.IndexOf("/LoadType/", pos, StringComparison.InvariantCultureIgnoreCase);
                    }

                }               
            }

            {
                // A separate document keeps a file that fails to append or draw out of the main
                // document; on success the temp file it writes is deleted by Merge at the end.
                MergeDocument checkDoc = new MergeDocument();
                try
                {
                    checkDoc.Append(filePath, GetMergeOption(mergeOptions));
                    checkDoc.Draw(filePathForCheckingFileIntegrity + fileCount.ToString());
                }
                catch (Exception ex)
                {
                    errorMessage = "PDF-filen innehåller felaktigheter.\n\n" + ex.Message;
                    return false;
                }
            }

            return true;
        }

    }
}
