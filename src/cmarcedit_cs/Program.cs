/*
 * Runs one MARC conversion, validation, viewing or linking job from the command line, then exits.
 * With arguments, the switch loop fills a set of local settings: paths, the function name, the
 * record-type code, the encoding name and several flags. With no arguments, it prompts for source,
 * destination and break/make instead. One branch of the sFunction chain then calls the shared
 * mengine60 engine, a marcvalidator.Validator, meedit60 or an external task process, times the
 * call where it does, and prints a count or an error number. The only static state, icount, is
 * reset before link building and advanced by the UpdateStatus handler.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Xml;
using mengine60;
using meedit60;
using marcvalidator;
using Helpers;
using melinked_data;
namespace cmarcedit
{
    /// <summary>
    /// All members are static, and nothing keeps state between separate runs except the icount
    /// counter used during link building.
    /// </summary>
    class CommandLine
    {
        /// <summary>
        /// Running record number printed by objE_UpdateStatus; the buildlinks branch sets it back
        /// to 0 before BuildLinks so the first event prints 1.
        /// </summary>
        static int icount = 0;
        
        #region internal functions
        /// <summary>
        /// Treats a file as binary MARC when its first five characters are all digits, the numeric
        /// record-length prefix of a MARC leader. For example "00714cam..." returns true, while a
        /// mnemonic file starting "=LDR" fails at '=' and returns false. The file must exist, since
        /// the FileStream is opened without a check.
        /// </summary>
        private static Boolean IsMARC(string sSource)
        {
            // Buffer slots that the read does not fill stay '\0', which is not a digit, so an
            // empty or very short file returns false.
            char[] cBuffer = new char[1024];
            FileStream objF = new FileStream(sSource, FileMode.Open, FileAccess.Read);
            // Windows-1252 maps every byte to one char, so the first five chars are the first five
            // bytes of the file.
            StreamReader objS = new StreamReader(objF, Encoding.GetEncoding(1252));
            
            // Only the first five characters are ever examined; the rest of the 1024-char read is
            // unused.
            objS.Read(cBuffer, 0, 1024);
            objS.Close();
            objF.Close();
            
            // A single non-digit among positions 0 to 4 decides the result; the rest of the leader
            // is not checked.
            for (int i = 0; i < 5; i++)
            {
                if (!Char.IsNumber(cBuffer[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps a value in double quotes so that standard Windows argument splitting returns it
        /// unchanged to the launched task process. Backslashes are literal unless they come before
        /// a quote, so only those runs are doubled. For example C:\dir\ becomes "C:\dir\\", and a"b
        /// becomes "a\"b". A null value is quoted as the empty string "".
        /// </summary>
        private static string QuoteArgument(string sValue)
        {
            if (sValue == null)
                sValue = "";
            StringBuilder sb = new StringBuilder("\"");
            // Length of the current run of backslashes, held back until the next character shows
            // whether the run must be doubled.
            int iSlashes = 0;
            foreach (char c in sValue)
            {
                // Backslashes are not written yet; they are counted and emitted together once the
                // following character is known.
                if (c == '\\')
                {
                    iSlashes++;
                    continue;
                }
                // Before a literal quote, each pending backslash is doubled and one more is added
                // to escape the quote, giving 2n+1. For example \" becomes \\\".
                if (c == '"')
                    sb.Append('\\', iSlashes * 2 + 1);
                else
                    sb.Append('\\', iSlashes);
                // The run has been written, so counting starts again from zero for the next run.
                iSlashes = 0;
                sb.Append(c);
            }
            // A trailing run sits just before the closing quote, so it is doubled to keep that
            // quote as a delimiter. For example a\ ends as "a\\".
            sb.Append('\\', iSlashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// STAThread puts the entry point in a single-threaded apartment. Main parses switches or
        /// prompts, then runs the single selected function and returns.
        /// </summary>
        [System.STAThread]
        static void Main(string[] args)
        {
           // Serves first as records-per-file for -split (default 1000, changed by -records), then
           // is overwritten by each branch with the engine's returned count.
           int iRecords = 1000;
           string sStartTime = "";
           // The header's "Modified" date comes from the running assembly's last-write time, built
           // as year/month/day with no zero padding.
           FileInfo objF = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
           sStartTime = objF.LastWriteTime.Year + "/" + objF.LastWriteTime.Month + "/" + objF.LastWriteTime.Day;

           //Local Variables
           String InputFile = "";
           String OutputFile = "";
           String Rules_File = "";
           String TaskFile = "";
           String XSLT_File = "";
           String MXSLT_File = "";
           // Kept as a string because -view accepts either a number or "all"; it is parsed only in
           // the view branch.
           string sBufferSize = "2000";
           bool bIsPretty = false;
           bool bsilent = false;
           // "marc8" acts as the no-override marker. Branches set objE.UserDefined_Encoding only
           // when this value has been changed by -encoding.
           string sEncoding = "marc8";
           String sFunction = "";

           string sOptions = "";

           bool bexperimental = false;
           // Printed only by -help and by the prompted mode.
           string sHeader = "***************************************************************\n" + 
                            "* MarcEdit 6.2 Console Application                         \n" + 
                            "* By Jordan Vale                                                \n" + 
                            "* email: jvale@mail.example\t\t\t\t\t\t\n" + 
                            "* Modified: " + sStartTime + "                                \n" + 
                            "***************************************************************\n";
           // Record-type code from the switches: 1 by default, 2 for -raw, 3 for -marc8, 4 for
           // -utf8. Each branch remaps it to the values its own engine call takes.
           int iMarcType = 0;
           
           DateTime dSTime = new DateTime();
           DateTime dFTime = new DateTime();
           TimeSpan tsProcessTime = new TimeSpan();
           // One engine instance serves most branches; the view and buildlinks branches create
           // their own. Its COMOutput text is printed after the break and marcxml runs.
           mengine60.mengine60 objE = new mengine60.mengine60();
           
           objE.IsCOM = true;
           // Error number returned through out parameters. Most single-file branches treat any
           // value above zero as failure and skip the count message.
           int iErrorMSG = 0;
           int iRecordCount = 0;

           // Set by -batch; in batch mode -s and -d name folders or lists for the engine instead
           // of single files.
           bool bBatch = false;
           // Set by -clean and passed to the structure validators so they also write a cleaned
           // copy.
           bool bClean = false;
           

           iMarcType = 1;

           // Any argument at all selects switch mode; the interactive prompts run only when args
           // is empty.
           if (args.Length != 0)
           {
               // Switches can appear in any order. Those that take a value read args[i + 1] and
               // advance i past it, and the function switches overwrite sFunction, so the last one
               // given wins.
               for (int i = 0; i < args.Length; i++)
               {
                   if (args[i] == "-pd")
                       objE.PanicDump = true;
                   else if (args[i] == "-validate")
                       sFunction = "validate";
                   else if (args[i] == "-dups?")
                       sFunction = "dups?";
                   else if (args[i] == "-batch")
                   {
                       bBatch = true;
                   }
                   else if (args[i] == "-ext")
                   {
                       // -ext and -d both write OutputFile, so whichever comes later is used. In
                       // the batch marctoxml and xmltomarc runs this value is read as a
                       // ";"-separated list of file-name endings.
                       OutputFile = args[i + 1];
                       i++;
                   }
                   else if (args[i] == "-clean")
                   {
                       bClean = true;
                   }
                   else if (args[i] == "-rules")
                   {
                       // A rules path is kept as given if it exists, else the current-directory
                       // form is tried. If neither exists the value stays as typed, and the
                       // validate branch later stops on it.
                       Rules_File = args[i + 1];
                       if (!(File.Exists(Rules_File)))
                       {
                           if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + Rules_File))
                               Rules_File = Environment.CurrentDirectory + Path.DirectorySeparatorChar + Rules_File;
                       }
                       i++;
                   }
                   else if (args[i] == "-s")
                   {
                       // Same lookup as -rules. A ";"-joined list for -join matches neither test
                       // and is kept unchanged, as the join branch needs.
                       InputFile = args[i + 1];
                       if (!(File.Exists(InputFile)))
                       {
                           if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + InputFile))
                               InputFile = Environment.CurrentDirectory + Path.DirectorySeparatorChar + InputFile;
                       }
                       i++;
                   }
                   else if (args[i] == "-mxslt")
                   {
                       // Unlike -s and -rules, a stylesheet path that resolves nowhere stops the
                       // program at once with a message.
                       MXSLT_File = args[i + 1];
                       if (!(File.Exists(MXSLT_File)))
                       {
                           if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + MXSLT_File))
                               MXSLT_File = Environment.CurrentDirectory + Path.DirectorySeparatorChar + MXSLT_File;
                           else
                           {
                               Console.WriteLine(MXSLT_File + " was unable to be located.  Stopping.");
                               return;
                           }
                           i++;
                       }
                   }
                   else if (args[i] == "-xslt")
                   {
                       // Same resolution and stop rule as -mxslt, for the stylesheet used by the
                       // xml, marctoxml and xmltomarc branches.
                       XSLT_File = args[i + 1];
                       if (!(File.Exists(XSLT_File)))
                       {
                           if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + XSLT_File))
                               XSLT_File = Environment.CurrentDirectory + Path.DirectorySeparatorChar + XSLT_File;
                           else
                           {
                               Console.WriteLine(XSLT_File + " was unable to be located.  Stopping.");
                               return;
                           }
                           i++;
                       }
                   }
                   else if (args[i] == "-d")
                   {
                       // The destination file is created, or truncated if it already exists, while
                       // arguments are still being parsed, before any processing starts.
                       OutputFile = args[i + 1];

                       try
                       {
                           // Skipped when -split appears anywhere in args, because the split
                           // destination names a folder. Any failure, such as a folder or invalid
                           // path, is swallowed here.
                           if (Array.IndexOf(args, "-split") < 0) File.Create(OutputFile).Close();
                       }
                       catch
                       {
                           //do nothing
                       }
                       finally
                       {
                           // Runs in finally, so the value after -d is skipped even when
                           // File.Create throws.
                           i++;
                       }
                   }
                   else if (args[i] == "-task")
                   {
                       sFunction = "task";
                       // The task file path is handed unchanged to the task runner; -s and -d
                       // supply its source and destination.
                       TaskFile = args[i + 1];
                       i++;
                   }
                   else if (args[i] == "-experimental")
                       bexperimental = true;
                   else if (args[i] == "-silent")
                       bsilent = true;
                   else if (args[i] == "-view")
                       sFunction = "view";
                   else if (args[i] == "-buffer")
                   {
                       // Stored as text and checked in the view branch, where a number or "all" is
                       // expected.
                       sBufferSize = args[i + 1];
                       i++;
                   }
                   else if (args[i] == "-pretty")
                       bIsPretty = true;
                   else if (args[i] == "-collections")
                       sFunction = "collections";
                   else if (args[i] == "-buildlinks")
                       sFunction = "buildlinks";
                   else if (args[i] == "-options")
                       sOptions = args[i + 1];
                   else if (args[i] == "-break")
                       sFunction = "break";
                   else if (args[i] == "-encoding")
                   {
                       // A numeric code page is converted to its web name, for example 65001
                       // becomes "utf-8". Any non-numeric text, or a number the platform rejects,
                       // is stored as typed and checked when a branch calls Encoding.GetEncoding.
                       try { sEncoding = Encoding.GetEncoding(int.Parse(args[i + 1])).WebName; } catch { sEncoding = args[i + 1]; }
                       i++;
                   }
                   else if (args[i] == "-make")
                       sFunction = "make";
                   else if (args[i] == "-marcxml")
                       sFunction = "marcxml";
                   else if (args[i] == "-xmlmarc")
                       sFunction = "xmlmarc";
                   else if (args[i] == "-marctoxml")
                       sFunction = "marctoxml";
                   else if (args[i] == "-xmltomarc")
                       sFunction = "xmltomarc";
                   else if (args[i] == "-marc2json")
                       sFunction = "marc2json";
                   else if (args[i] == "-json2marc")
                       sFunction = "json2marc";
                   else if (args[i] == "-xml")
                       sFunction = "xml";
                   else if (args[i] == "-split")
                       sFunction = "split";
                   else if (args[i] == "-join")
                       sFunction = "join";
                   else if (args[i] == "-character")
                       sFunction = "character";
                   else if (args[i] == "-raw")
                       iMarcType = 2;
                   else if (args[i] == "-utf8")
                       iMarcType = 4;
                   else if (args[i] == "-marc8")
                       iMarcType = 3;
                   else if (args[i] == "-records")
                   {
                       // Convert.ToInt32 parses the count for -split; text that is not a number
                       // raises an exception here.
                       iRecords = System.Convert.ToInt32(args[i + 1]);
                       i++;
                   }
                   else if ((args[i] == "-help") || (args[i] == "-h"))
                   {
                       // Help prints usage and returns at once, so switches after -help are never
                       // read and no processing happens.
                       Console.Write(sHeader);
                       Console.WriteLine("Arguments:");
                       Console.WriteLine("\t-s:\tPath to file to be processed.\n" +
                                         "\t\t\tIf calling the join utility, source must be files \n" +
                                         "\t\t\tdelimited by the \";\" character");
                       Console.WriteLine("\t-d:\tPath to destination file.\n" +
                                       "\t\t\t  If call the split utility, dest should specify a folder \n" +
                                       "\t\t\twhere split files will be saved.\n" +
                                       "\t\t\tIf this folder doesn't exist, one will be created.");
                       Console.WriteLine("\t-rules:\tRules file for the MARC Validator or Linked Data Tool (depending on context).");
                       Console.WriteLine("\t-view:\tView the specified source file.  Default, 2K will be printed.");
                       Console.WriteLine("\t-buffer:\tAmount of data to be viewed.  This is an optional Parameter.");
                       Console.WriteLine("\t-pretty:\tWhen paired with the -view command, will always output data in mnemonic format if data is MARC");
                       Console.WriteLine("\t-mxslt:\tPath to the MARCXML XSLT file.");
                       Console.WriteLine("\t-xslt:\tPath to the XML XSLT file.");
                       Console.WriteLine("\t-batch:\tSpecifies Batch Processing Mode");
                       Console.WriteLine("\t-encoding:\tSpecifies the file encoding when translating to UTF8 or XML.  Must be a windows codepage");
                       Console.WriteLine("\t-character:\tSpecifies character conversion mode.");
                       Console.WriteLine("\t-break:\tSpecifies MarcBreaker algorithm");
                       Console.WriteLine("\t-make:\tSpecifies MarcMaker algorithm");
                       Console.WriteLine("\t-marcxml:\tSpecifies MARCXML algorithm");
                       Console.WriteLine("\t-xmlmarc:\tSpecifies the MARCXML to MARC algorithm");
                       Console.WriteLine("\t-marc2json:\tSpecifies the MARC 2 JSON algorithm");
                       Console.WriteLine("\t-json2marc:\tSpecifies the JSON 2 MARC algorithm");
                       Console.WriteLine("\t-marctoxml:\tSpecifies MARC to XML algorithm");
                       Console.WriteLine("\t-xmltomarc:\tSpecifies XML to MARC algorithm");
                       Console.WriteLine("\t-xml:\tSpecifies the XML to XML algorithm");
                       Console.WriteLine("\t-validate:\tSpecifies the MARCValidator algorithm.  If -rules options is present, validation validates against rules.  Without, it validates structure");
                       Console.WriteLine("\t-dups?: \tWill report if duplicate records are likely.");
                       Console.WriteLine("\t-clean:\tIf present with the -validate option, the program will clean invalid records from the file.  If not set, the program will just return structure errors.");
                       Console.WriteLine("\t-task:\tPath of a task file to run.  Must have a -s and -d values defined.  -silent is optional");
                       Console.WriteLine("\t-silent:\tRemoves all dialogs when running tasks.");
                       Console.WriteLine("\t-join:\tSpecifies join MARC File algorithm");
                       Console.WriteLine("\t-split:\tSpecifies split MARC File algorithm");
                       Console.WriteLine("\t-records:\tSpecifies number of records per file [used with split command].");
                       Console.WriteLine("\t-raw:\t[Optional] Turns of mnemonic processing (returns raw data)");
                       Console.WriteLine("\t-utf8:\t[Optional] Turns on UTF-8 processing");
                       Console.WriteLine("\t-marc8:\t[Optional] Turns on MARC-8 processing");
                       Console.WriteLine("\t-pd:\t[Optional] When a Malformed record is encountered, it will modify the process from a stop process to one where an error is simply noted and a stub note is added to the result file.");
                       Console.WriteLine("\t-collections:\tPrint out all Linked Data Collections currently profiled.");
                       Console.WriteLine("\t-buildlinks:\tSpecifies the Semantic Linking algorithm\n" +
                           "This function needs to be paired with the -options parameter");
                       Console.WriteLine("\t-options\tSpecifies linking options to use: example: lcid,viaf:lc,oclcworkid:001,autodetect,3xx" +
                                    "\t\tlcid: autodetects main entry\n" +
                                    "\t\tautodetect: autodetects subjects and links to know values\n" +
                                    "\t\toclcworkid: inserts link to oclc work id if present\n" +
                                    "\t\t3xx: autodetects values in 3xx fields and links to known values\n" +
                                    "\t\tlimit: limits values to specific defined collections.  Example: limit:mesh (limits to just mesh headings" +
                                    "\t\trules: path to the linked data rules file." +
                                    "\t\tviaf: linking 1xx/7xx using viaf.  Specify index after colon. If no index is provided, lc is assumed.\n" +
                                    "\t\t\tVIAF Index Values:\n" +
                                    "\t\t\tall -- all of viaf\n" +
                                    "\t\t\tnla -- Australia's national index\n" +
                                    "\t\t\tvlacc -- Belgium's Flemish file\n" +
                                    "\t\t\tlac -- Canadian national file\n" +
                                    "\t\t\tbnc -- Catalunya\n" +
                                    "\t\t\tnsk -- Croatia\n" +
                                    "\t\t\tnkc -- Czech.\n" +
                                    "\t\t\tdbc -- Denmark (dbc)\n" +
                                    "\t\t\tegaxa -- Egypt\n" +
                                    "\t\t\tbnf -- France (BNF) \n" +
                                    "\t\t\tsudoc -- France (SUDOC)\n" +
                                    "\t\t\tdnb -- Germany\n" +
                                    "\t\t\tjpg -- Getty (ULAN)\n" +
                                    "\t\t\tbnc+bne -- Hispanica\n" +
                                    "\t\t\tnszl -- Hungary\n" +
                                    "\t\t\tisni -- ISNI\n" +
                                    "\t\t\tndl -- Japan (NDL) \n" +
                                    "\t\t\tnli -- Israel \n" +
                                    "\t\t\ticcu -- Italy \n" +
                                    "\t\t\tLNB -- Latvia \n" +
                                    "\t\t\tLNL -- Lebannon \n" +
                                    "\t\t\tlc -- LC (NACO)\n" +
                                    "\t\t\tnta -- Netherlands\n" +
                                    "\t\t\tbibsys -- Norway\n" +
                                    "\t\t\tperseus -- Perseus\n" +
                                    "\t\t\tnlp -- Polish National Library\n" +
                                    "\t\t\tnukat -- Poland (Nukat)\n" +
                                    "\t\t\tptbnp -- Portugal\n" +
                                    "\t\t\tnlb -- Singapore\n" +
                                    "\t\t\tbne -- Spain\n" +
                                    "\t\t\tselibr -- Sweden\n" +
                                    "\t\t\tswnl -- Swiss National Library\n" +
                                    "\t\t\tsrp -- Syriac\n" +
                                    "\t\t\trero -- Swiss RERO\n" +
                                    "\t\t\trsl -- Russian \n" +
                                    "\t\t\tbav -- Vatican\n" +
                                    "\t\t\twkp -- Wikipedia\n");
                       Console.WriteLine("\t-help:\tReturns usage information");
                       return;
                   }
               }
           }
           else
           {
               //do the prompted approach
               Console.Write(sHeader);

               // Prompted mode gets only source, destination and operation; every other setting
               // keeps the default set above.
               Console.Write("Source File: ");
               InputFile = Console.ReadLine();
               Console.Write("Destination File: ");
               OutputFile = Console.ReadLine();

               // Loops until the trimmed answer is exactly "break" or "make"; any other answer,
               // including a different case, is cleared and asked again.
               while (sFunction.Length == 0)
               {
                   Console.Write("Type of operation: (break/make): ");
                   sFunction = Console.ReadLine().Trim();
                   if (sFunction != "break" && sFunction != "make")
                   {
                       Console.WriteLine("You must enter \"make\" or \"break\"...\n");
                       sFunction = "";
                   }
               }
 
           }
           // Printed before dispatch for every function, including unknown ones.
           Console.WriteLine("Beginning Process...");
           // Break branch: converts binary MARC to the mnemonic text form, either folder-wide in
           // batch mode or for one file.
           if (sFunction == "break")
           {
               dSTime = System.DateTime.Now;
               
               if (bBatch == true)
               {
                   // In batch mode the return value is a count of generated files; zero or less
                   // counts as failure and iErrorMSG is reported.
                   iRecords = objE.BatchProcess(ref InputFile, ref OutputFile,
                                mengine60.mengine60.BATCH_FUNCTIONS.break_marc, out iErrorMSG,false);
                   dFTime = System.DateTime.Now;

                   if (iRecords > 0)
                   {
                       tsProcessTime = dFTime.Subtract(dSTime);
                       
                       // Any text the engine left in COMOutput is shown before the timing line.
                       if (objE.COMOutput != "")
                           Console.WriteLine(objE.COMOutput);
                       
                       Console.WriteLine(iRecords.ToString() + " files have been generated in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
                   }
                   else
                   {
                       Console.WriteLine("An error occurred during the batch process.\nError Number: " + iErrorMSG.ToString());
                       Console.WriteLine("You can use the -pd switch to force output of malformed data");
                   }
               }
               else
               {
                   //3 translations needs a little time as well
                   //3 = marc8, 4 = utf8, char conversion
                   switch (iMarcType)
                   {
                       // Remaps the switch code for ReadMarc: -marc8 (3) becomes 5, -utf8 (4)
                       // stays 4, and anything else, including -raw (2), becomes 1. For example
                       // "-raw -break" calls ReadMarc with 1.
                       case 3:
                           iMarcType = 5;
                           break;
                       case 4:
                           iMarcType = 4;
                           break;
                       default:
                           iMarcType = 1;
                           break;
                   }
                   // A user encoding is applied only in UTF-8 mode and only when -encoding changed
                   // sEncoding. An unknown name stops the run before any file is read.
                   if (iMarcType == 4)
                   {
                       if (sEncoding != "marc8")
                       {
                           try
                           {
                               objE.UserDefined_Encoding = Encoding.GetEncoding(sEncoding);
                           }
                           catch
                           {
                               Console.WriteLine("Provided encoding: " + sEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping");
                               return;
                           }
                       }
                   }
                   // InputFile and OutputFile are passed by ref, so the engine may change them.
                   iRecords = objE.ReadMarc(ref InputFile, ref OutputFile,
                                            out iErrorMSG, iMarcType);
                   dFTime = System.DateTime.Now;

                    // The error number is checked first. Only when it is zero does the record
                    // count decide between the timing message and the generic error.
                    if (iErrorMSG > 0)
                   {
                       Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrorMSG.ToString());
                       Console.WriteLine("You can use the -pd switch to force output of malformed data");
                   }
                   else
                   {
                       tsProcessTime = dFTime.Subtract(dSTime);
                       
                        if (objE.COMOutput != "")
                            Console.WriteLine(objE.COMOutput);
                       
                       // A zero count with no error number still counts as failure.
                       if (iRecords > 0)
                       {
                           Console.WriteLine(iRecords.ToString() + " records have been processed in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
                       }
                       else
                       {
                           Console.WriteLine("An error has occurred while processing your file.\nYou can use the -pd switch to force output of malformed data");
                       }
                   }
               }
               
           }
           else if (sFunction == "marcxml")
           {
               // Marcxml branch: reads MARCXML through the engine, singly or as a batch job; the
               // encoding override is checked first in both paths.
               dSTime = System.DateTime.Now;
               if (bBatch == true)
               {
                   // Batch and single-file runs check the encoding the same way, so an invalid
                   // -encoding stops either before any file is touched.
                   if (sEncoding != "marc8")
                   {
                       try
                       {
                           objE.UserDefined_Encoding = Encoding.GetEncoding(sEncoding);
                       }
                       catch
                       {
                           Console.WriteLine("Provided encoding: " + sEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping");
                           return;
                       }
                   }
                   // Same file-count success rule as the batch break path, using the marc2xml
                   // batch function.
                   iRecords = objE.BatchProcess(ref InputFile, ref OutputFile,
                       mengine60.mengine60.BATCH_FUNCTIONS.marc2xml, out iErrorMSG,false);
                   dFTime = System.DateTime.Now;

                   if (iRecords > 0)
                   {
                       tsProcessTime = dFTime.Subtract(dSTime);
                       Console.WriteLine(iRecords.ToString() + " files have been generated in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");

                   }
                   else
                   {
                       Console.WriteLine("An error occurred during the batch process.\nError Number: " + iErrorMSG.ToString());
                   }
               }
               else
               {
                   // 1 = raw marc-8, 2 = raw utf8, 3 = mnemonic marc-8, 4 = mnemoninc utf-8, char conversion
                   if (sEncoding != "marc8")
                   {
                       try
                       {
                           objE.UserDefined_Encoding = Encoding.GetEncoding(sEncoding);
                       }
                       catch
                       {
                           Console.WriteLine("Provided encoding: " + sEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping");
                           return;
                       }
                   }
                   // Unlike the other single-file calls, this one passes no record-type code, so
                   // -raw, -utf8 and -marc8 have no effect here.
                   iRecords = objE.ReadMARCXML(ref InputFile, ref OutputFile, true,
                       out iErrorMSG);
                   dFTime = System.DateTime.Now;

                   if (iErrorMSG > 0)
                   {
                       Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrorMSG.ToString());
                   }
                   else
                   {
                       tsProcessTime = dFTime.Subtract(dSTime);
                       
                        if (objE.COMOutput != "")
                            Console.WriteLine(objE.COMOutput);
                       
                       Console.WriteLine(iRecords.ToString() + " records have been processed in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
                   }
               }
               
           }
           else if (sFunction == "xmlmarc")
           {
               // Xmlmarc branch: converts MARCXML to MARC, with the -mxslt stylesheet passed to
               // the engine in both batch and single-file runs.
               dSTime = System.DateTime.Now;
               if (bBatch == true)
               {
                   // This BatchProcess overload takes the stylesheet path as well, which the other
                   // batch calls do not pass.
                   iRecords = objE.BatchProcess(ref InputFile, ref OutputFile,
                                 ref MXSLT_File, mengine60.mengine60.BATCH_FUNCTIONS.xml2marc, out iErrorMSG,false);
                   dFTime = System.DateTime.Now;

                   if (iRecords > 0)
                   {
                       tsProcessTime = dFTime.Subtract(dSTime);
                       Console.WriteLine(iRecords.ToString() + " files have been generated in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");

                   }
                   else
                   {
                       Console.WriteLine("An error occurred during the batch process.\nError Number: " + iErrorMSG.ToString());
                   }
               }
               else
               {
                   // 1 = raw marc-8, 2 = raw utf8, 3 = mnemonic marc-8, 4 = mnemoninc utf-8, char conversion
                   switch (iMarcType)
                   {
                       // Remap for ReadMARCXMLtoMARC: -marc8 (3) stays 3, -utf8 (4) becomes 2, and
                       // anything else, including -raw (2), becomes 1.
                       case 3:
                           iMarcType = 3;
                           break;
                       case 4:
                           iMarcType = 2;
                           break;
                       default:
                           iMarcType = 1;
                           break;
                   }
                   iRecords = objE.ReadMARCXMLtoMARC(ref InputFile, ref OutputFile, ref MXSLT_File, false,
                       out iErrorMSG, iMarcType);
                   dFTime = System.DateTime.Now;

                   if (iErrorMSG > 0)
                   {
                       Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrorMSG.ToString());
                   }
                   else
                   {
                       tsProcessTime = dFTime.Subtract(dSTime);
                       Console.WriteLine(iRecords.ToString() + " records have been processed in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
                   }
               }
               
           }
           else if (sFunction == "xml")
           {
               // Xml branch: a single-file XML-to-XML run with the -xslt stylesheet; there is no
               // batch form and no encoding handling.
               dSTime = System.DateTime.Now;
               
               iRecords = objE.ReadXMLtoXML(ref InputFile, ref OutputFile,
                             ref XSLT_File, out iErrorMSG);
               dFTime = System.DateTime.Now;

               if (iErrorMSG > 0)
               {
                   Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrorMSG.ToString());
               }
               else
               {
                   tsProcessTime = dFTime.Subtract(dSTime);
                   Console.WriteLine(iRecords.ToString() + " records have been processed in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
               }
               
           }
           else if (sFunction == "marctoxml")
           {
               // Marctoxml branch; it uses the same remap as xmlmarc, so -utf8 becomes 2 and -raw
               // becomes 1.
               dSTime = System.DateTime.Now;
               switch (iMarcType)
               {
                   case 3:
                       iMarcType = 3;
                       break;
                   case 4:
                       iMarcType = 2;
                       break;
                   default:
                       iMarcType = 1;
                       break;
               }
               // The encoding is applied before the batch or single-file split, so both runs use
               // it.
               if (sEncoding != "marc8")
               {
                   try
                   {
                       objE.UserDefined_Encoding = Encoding.GetEncoding(sEncoding);
                   }
                   catch
                   {
                       Console.WriteLine("Provided encoding: " + sEncoding + " is not valid.  Valid codepages are found in the Windows Knowledge-Base...stopping");
                       return;
                   }
               }
               //if a batch process is identified, be sure that times are handled correctly
               if (bBatch == true)
               {
                   // In batch mode InputFile is a folder and OutputFile holds the ";"-separated
                   // name endings to convert; results go to a processed_files subfolder.
                   iRecords = 0;
                   //process this puppy
                   string[] sTypes = OutputFile.Split(";".ToCharArray());
                   // Holds the matched source path for the current file, or "" when the file is to
                   // be skipped.
                   string sFile = "";
                   iErrorMSG = 0;
                   if (!Directory.Exists(InputFile))
                       iRecords = -1;

                   string sChar = Path.DirectorySeparatorChar.ToString();
                   try
                   {
                       // A trailing separator is added so that the later string joins form valid
                       // child paths.
                       if (!(InputFile.EndsWith(sChar)))
                           InputFile = InputFile + sChar;
                       // CreateDirectory does nothing if the folder already exists, so rerunning
                       // into the same folder is allowed.
                       Directory.CreateDirectory(InputFile + "processed_files");
                   }
                   catch (Exception Err)
                   {
                       iRecords = -1;
                       Console.WriteLine(Err.ToString());
                       return;
                   }

                   // GetFiles lists only the top level, so files already written into
                   // processed_files are not picked up again.
                   foreach (string sSource in Directory.GetFiles(InputFile))
                   {
                       sFile = "";
                       // With no filter, OutputFile is "" and Split gives one empty entry, which
                       // makes every file match.
                       if ((sTypes.Length == 1))
                       {
                           if (sTypes[0] == "")
                               sFile = sSource;
                       }
                       if (sFile.Length == 0)
                       {
                           foreach (string s in sTypes)
                           {
                               // A case-insensitive suffix test on the full path. For example the
                               // filter "mrc;dat" accepts "A.MRC" and skips "a.xml". Because it is
                               // a suffix test rather than an extension test, "mrc" also matches a
                               // name ending in "xmrc".
                               if (sSource.ToLower().EndsWith(s.ToLower()))
                               {
                                   sFile = sSource;
                                   break;
                               }
                           }
                       }
                       string sDest = "";
                       if (sFile != "")
                       {
                           // The output name is the source base name plus ".xml", so two sources
                           // sharing a base name write to the same destination.
                           sDest = InputFile + "processed_files" + sChar + Path.GetFileNameWithoutExtension(sSource) + ".xml";
                           // Counts add up across files, but iErrorMSG is replaced by each call,
                           // so the check after the loop sees only the last file's code.
                           iRecords += objE.ReadMARCtoXML(ref sFile, ref sDest, ref XSLT_File, false, out iErrorMSG);
                       }
                   }

               }
               else
               {
                   iRecords = objE.ReadMARCtoXML(ref InputFile, ref OutputFile,
                         ref XSLT_File, false, out iErrorMSG);
               }
               dFTime = System.DateTime.Now;

               // Shared result check for both the batch and the single-file runs.
               if (iErrorMSG > 0)
               {
                   Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrorMSG.ToString());
               }
               else
               {
                   tsProcessTime = dFTime.Subtract(dSTime);
                   Console.WriteLine(iRecords.ToString() + " records have been processed in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
               }

           }
           else if (sFunction == "xmltomarc")
           {
               // Holds the matched source path, not a type; "" means the current file is skipped.
               string sType = "";
               dSTime = System.DateTime.Now;

               // Same remap as marctoxml: 3 stays 3, 4 becomes 2, and anything else becomes 1.
               switch (iMarcType)
               {
                   case 3:
                       iMarcType = 3;
                       break;
                   case 4:
                       iMarcType = 2;
                       break;
                   default:
                       iMarcType = 1;
                       break;
               }
               if (bBatch == true)
               {
                   iRecords = 0;
                   string[] sTypes = OutputFile.Split(";".ToCharArray());
                   iErrorMSG = 0;
                   // A missing source folder ends the run with no message and no timing line.
                   if (!Directory.Exists(InputFile))
                   {
                       iRecords = -1;
                       
                       return;
                   }
                       

                   string sChar = Path.DirectorySeparatorChar.ToString();
                   try
                   {
                       if (!(InputFile.EndsWith(sChar)))
                           InputFile = InputFile + sChar;
                       Directory.CreateDirectory(InputFile + "processed_files");
                   }
                   catch (Exception Err)
                   {
                       iRecords = -1;
                       Console.WriteLine(Err.ToString());
                       return;
                   }
                   // Same top-level file listing and suffix filter as the marctoxml batch loop.
                   foreach (string sSource in Directory.GetFiles(InputFile))
                   {
                       sType = "";
                       if ((sTypes.Length == 1))
                       {
                           if (sTypes[0] == "")
                               sType = sSource;
                       }
                       if (sType.Length == 0)
                       {
                           foreach (string s in sTypes)
                           {
                               if (sSource.ToLower().EndsWith(s.ToLower()))
                               {
                                   sType = sSource;
                                   break;
                               }
                           }
                       }
                       string sDest = "";
                       if (sType != "")
                       {
                           // Output files take the ".mrc" extension inside processed_files.
                           sDest = InputFile + "processed_files" + sChar + Path.GetFileNameWithoutExtension(sSource) + ".mrc";
                           // Both stylesheets are passed, -xslt first and then -mxslt, along with
                           // the remapped record type.
                           iRecords += objE.ReadXMLtoMARC(ref sType, ref sDest, ref XSLT_File,
                             ref MXSLT_File, false, out iErrorMSG, iMarcType);
                       }
                   }

               }
               else
               {
                   // Single-file form of the same call, writing straight to OutputFile.
                   iRecords = objE.ReadXMLtoMARC(ref InputFile, ref OutputFile, ref XSLT_File,
                         ref MXSLT_File, false, out iErrorMSG, iMarcType);
               }

               dFTime = System.DateTime.Now;
               if (iErrorMSG > 0)
               {
                   Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrorMSG.ToString());
               }
               else
               {
                   tsProcessTime = dFTime.Subtract(dSTime);
                   Console.WriteLine(iRecords.ToString() + " records have been processed in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
               }
               
           }
           else if (sFunction == "make")
           {
               // Make branch: converts the mnemonic text form back to binary MARC, folder-wide in
               // batch mode or for one file.
               dSTime = System.DateTime.Now;
               
               if (bBatch == true)
               {
                   iRecords = objE.BatchProcess(ref InputFile, ref OutputFile,
                                mengine60.mengine60.BATCH_FUNCTIONS.make_marc, out iErrorMSG,false);
                   dFTime = System.DateTime.Now;

                   if (iRecords > 0)
                   {
                       tsProcessTime = dFTime.Subtract(dSTime);
                       Console.WriteLine(iRecords.ToString() + " files have been generated in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");

                   }
                   else
                   {
                       Console.WriteLine("An error occurred during the batch process.\nError Number: " + iErrorMSG.ToString());
                   }
               }
               else
               {
                   //1 = marc8, 2 = utf8, 3 = char conv
                   switch (iMarcType)
                   {
                       // Remap for ReadMnemonic: -marc8 (3) stays 3, -utf8 (4) becomes 2, and
                       // anything else, including -raw, becomes 1.
                       case 3:
                           iMarcType = 3;
                           break;
                       case 4:
                           iMarcType = 2;
                           break;
                       default:
                           iMarcType = 1;
                           break;
                   }

                   iRecords = objE.ReadMnemonic(ref InputFile, ref OutputFile,
                                            out iErrorMSG, iMarcType);
                   dFTime = System.DateTime.Now;

                   if (iErrorMSG > 0)
                   {
                       Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrorMSG.ToString());
                   }
                   else
                   {
                       tsProcessTime = dFTime.Subtract(dSTime);
                       Console.WriteLine(iRecords.ToString() + " records have been processed in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
                   }
               }
               
           }
           else if (sFunction == "json2marc")
           {
               // Json2marc branch: a single-file call with no record-type or encoding options.
               dSTime = System.DateTime.Now;

               iRecords = objE.ReadJSONtoMARC(ref InputFile, ref OutputFile, out iErrorMSG);
               dFTime = System.DateTime.Now;

               if (iErrorMSG > 0)
               {
                   Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrorMSG.ToString());
               }
               else
               {
                   tsProcessTime = dFTime.Subtract(dSTime);
                   Console.WriteLine(iRecords.ToString() + " records have been processed in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
               }


           }
           else if (sFunction == "marc2json")
           {
               // Marc2json branch: a single-file call with the same error-then-count reporting as
               // json2marc.
               dSTime = System.DateTime.Now;
               iRecords = objE.ReadMARCtoJSON(ref InputFile, ref OutputFile, out iErrorMSG);
               dFTime = System.DateTime.Now;

               if (iErrorMSG > 0)
               {
                   Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iErrorMSG.ToString());
               }
               else
               {
                   tsProcessTime = dFTime.Subtract(dSTime);
                   Console.WriteLine(iRecords.ToString() + " records have been processed in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds.");
               }

           }
           else if (sFunction == "split")
           {
               dSTime = System.DateTime.Now;

               // At this point iRecords still holds the -records value, or 1000 by default, and is
               // passed as records per output file.
               Console.WriteLine("Source: " + InputFile + "\nDest: " + OutputFile + "\nrecords: " + iRecords.ToString());
               // OutputFile names a folder here; the -d step skipped File.Create because -split is
               // present.
               iRecords = objE.Split_MARCFile(ref InputFile, ref OutputFile, iRecords);
               
               
               dFTime = System.DateTime.Now;
               tsProcessTime = dFTime.Subtract(dSTime);
               
               //this gets off because of the header counting
               iRecords += 1;
               // The printed file count is the engine's return value plus one; for example a
               // return of 4 is reported as "5 files".
               Console.WriteLine(iRecords.ToString() + " files have been generated in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds");
           }
           else if (sFunction == "join")
           {
               dSTime = System.DateTime.Now;

               // The -s value is a ";"-separated list that Join_MARCFile receives pipe-delimited,
               // so "a.mrc;b.mrc" becomes "a.mrc|b.mrc".
               InputFile = InputFile.Replace(";", "|");
               // No count or error code comes back, so the success message prints unconditionally.
               objE.Join_MARCFile(ref InputFile, ref OutputFile);
               dFTime = System.DateTime.Now;
               tsProcessTime = dFTime.Subtract(dSTime);
               Console.WriteLine("Files have been joined in " + tsProcessTime.TotalSeconds.ToString("#0.000000") + " seconds");
           }
           else if (sFunction == "task")
           {
               // Task branch: runs a saved task either in a child process or, with -experimental,
               // inside this process.
               dSTime = System.DateTime.Now;
               
               ProcessStartInfo objSInfo = new ProcessStartInfo();
               // GetTempFileName creates an empty file and returns its path. The child gets that
               // path as its fourth argument, and its contents are printed after the child exits.
               string sTempFile = System.IO.Path.GetTempFileName();

               // The default path launches the companion executable found in helpers.AppPath();
               // -experimental calls TaskClass.RunTask directly.
               if (bexperimental == false)
               {
                   
                   // Under Mono the executable is run through the "mono" command, with the
                   // executable path as the first argument.
                   if (!IsWindows())
                   {
                       objSInfo.FileName = "mono";
                       objSInfo.Arguments = helpers.AppPath() + "MarcEdit.exe /task " + QuoteArgument(TaskFile)
                                                    + " " + QuoteArgument(InputFile) + " " + QuoteArgument(OutputFile)
                                                    + " " + QuoteArgument(sTempFile) + " " + Convert.ToInt32(bsilent).ToString();
                       Console.WriteLine("IsWindows? " + IsWindows().ToString());
                       Console.WriteLine(objSInfo.FileName);
                       Console.WriteLine(objSInfo.Arguments);
                   }
                   else
                   {
                       // On Windows the executable itself is the FileName, quoted so that an
                       // install path containing spaces still resolves.
                       objSInfo.FileName = "\"" + helpers.AppPath() + "MarcEdit.exe\"";

                       // Argument order is /task, task file, source, destination, temp file, then
                       // 1 or 0 for -silent, since Convert.ToInt32 maps true to 1 and false to 0.
                       objSInfo.Arguments = "/task " + QuoteArgument(TaskFile)
                                                    + " " + QuoteArgument(InputFile) + " " + QuoteArgument(OutputFile)
                                                    + " " + QuoteArgument(sTempFile) + " " + Convert.ToInt32(bsilent).ToString();
                       Console.WriteLine("IsWindows? " + IsWindows().ToString());
                       Console.WriteLine(objSInfo.FileName);
                       Console.WriteLine(objSInfo.Arguments);
                   }

                   
                   // With UseShellExecute false the process is started directly from FileName
                   // rather than through the shell.
                   objSInfo.UseShellExecute = false;
                   System.Diagnostics.Process objP = new System.Diagnostics.Process();
                   objP.StartInfo = objSInfo;
                   objP.Start();
                   
                   // Waiting for exit ensures the child has finished writing the temp file before
                   // it is read.
                   objP.WaitForExit();
                   // The temp file is read in full, printed and then deleted; a failed delete is
                   // ignored.
                   if (File.Exists(sTempFile))
                   {
                       StreamReader objS = new StreamReader(sTempFile);
                       Console.WriteLine(objS.ReadToEnd());
                       objS.Close();
                       try
                       {
                           File.Delete(sTempFile);
                       }
                       catch
                       {
                           //do nothing
                       }
                   }
               }
               else
               {
                   try
                   {
                       // The in-process runner gets the same source, destination and task file
                       // paths. Any exception is caught and printed instead of ending the program.
                       TaskClass.RunTask(InputFile, OutputFile, TaskFile, false);
                   }
                   catch (Exception ex)
                   {
                       Console.WriteLine("Error processing Task.  Error Information:\n" + ex.ToString());
                   }
               }
           }
           else if (sFunction == "dups?")
           {
               // Duplicate check: needs an existing source file and prints only when duplicates
               // are likely; a negative result prints nothing.
               if (!(File.Exists(InputFile)))
               {
                   Console.WriteLine("Source File does not exist...Stopping.");
                   return;
               }
               else
               {
                   // The binary-or-mnemonic decision from IsMARC tells Quick_Dup_Test how to read
                   // the file.
                   Boolean bIsBinaryMARC = IsMARC(InputFile);
                   marcvalidator.Validator objQuickTest = new marcvalidator.Validator();
                   if (objQuickTest.Quick_Dup_Test(InputFile, bIsBinaryMARC) == true)
                   {
                       // CONTROL_FIELDS is read after the test and lists the match points the
                       // validator used.
                       Console.WriteLine("This file likely has duplicate records. Duplicates determined by using the following criteria: " 
                                           + objQuickTest.CONTROL_FIELDS + " as match points.");
                       return;
                   }
               }
           }
           else if (sFunction == "validate")
           {
               // Validate branch: rules-based tag validation when -rules is given, otherwise
               // structure validation chosen by file type.
               if (!(File.Exists(InputFile)))
               {
                   Console.WriteLine("Source File does not exist...Stopping.");
                   return;
               }
               else if (!(String.IsNullOrEmpty(Rules_File)) && (!(File.Exists(Rules_File))))
               {
                   // Reached when -rules named a path that exists neither as given nor under the
                   // current directory. An empty -rules value goes on to structure validation
                   // instead.
                   Console.WriteLine("Rules file cannot be left blank....Stopping.");
                   return;
               }
               else
               {
                   if (!(String.IsNullOrEmpty(Rules_File)))
                   {  //Rules file validation
                       // The IsMARC result tells Validate_Tags whether to read the file as binary
                       // or mnemonic.
                       Boolean bIsBinaryMARC = IsMARC(InputFile);
                       marcvalidator.Validator objVal = new marcvalidator.Validator();
                       int iErrorCode = 0;
                       string sOutput = "";
                       // Returns the path of the report it produced. When that file is missing,
                       // nothing is printed and the run ends after the chain.
                       sOutput = objVal.Validate_Tags(Rules_File, InputFile, 
                                                    bIsBinaryMARC, ref iErrorCode);
                       if (File.Exists(sOutput))
                       {
                           try
                           {
                               // The report is copied over OutputFile, replacing any existing
                               // file; a copy failure prints the stop message.
                               File.Copy(sOutput, OutputFile, true);
                               Console.WriteLine("Validation has been completed.  Report has been saved to: " + OutputFile);
                           }
                           catch
                           {
                               Console.WriteLine("Validation could not be completed...stopping.");
                           }
                           return;
                       }
                   }
                   else
                   {//MARC Structure Validation
                       // Structure validation picks its validator by file type: CheckFile for
                       // binary MARC, ReadMnemonicFile for the text form.
                       if (IsMARC(InputFile))
                       {  //Binary MARC
                           string[] sReturnVal;
                           marcvalidator.Validator objValidator = new marcvalidator.Validator();
                           // Element 0 is the report path. When three elements come back, elements
                           // 2 and 1 are printed as the cleaned file and the error file.
                           sReturnVal = objValidator.CheckFile(InputFile, bClean);
                           // The array length is printed before the report.
                           Console.WriteLine(sReturnVal.Length.ToString());
                           if (File.Exists(sReturnVal[0]))
                           {
                               if (sReturnVal.Length == 3)
                               {
                                   Console.WriteLine(@"File has been cleaned." + Environment.NewLine + "Cleaned File: " 
                                                       + sReturnVal[2] + Environment.NewLine + @"Error File: " + sReturnVal[1] 
                                                       + Environment.NewLine + Environment.NewLine);
                               }
                               // The report is read as Windows-1252 with byte-order-mark detection
                               // turned off.
                               StreamReader objR = new StreamReader(sReturnVal[0], Encoding.GetEncoding(1252), false);
                               Console.WriteLine(objR.ReadToEnd());
                               objR.Close();     
                           }
                       }
                       else
                       {
                           // bClean is passed as ReadMnemonicFile's second parameter, which
                           // chooses cleaning and the matching message.
                           ReadMnemonicFile(InputFile, bClean);   //Mnemonic MARC
                       }
                   }
               }
           }
           else if (sFunction == "character")
           {
               //1 = marc8 raw, 2= utf8, 3 = marc8, 4 = utf8
               int iErrorCode = 0;
               // Temp file that holds the intermediate mnemonic form when the source is binary
               // MARC.
               string sTemp = Path.GetTempFileName();

               // The check is an exact string comparison, so the same file written two different
               // ways is not caught here.
               if (InputFile == OutputFile)
               {
                   Console.WriteLine("The Source file and Destination file cannot be identical.");
                   return;
               }
               else
               {
                   // Binary input is broken to the temp file using the switch code iMarcType
                   // without any remap, then compiled back into OutputFile. The conversion happens
                   // in that round trip.
                   if (IsMARC(InputFile))
                   {
                       // ReadMarc takes the switch code as given, so -marc8 passes 3 here, while
                       // the break branch remaps it to 5.
                       iRecords = objE.ReadMarc(ref InputFile, ref sTemp, out iErrorCode, iMarcType);

                       if (iRecords > 0)
                       {
                           // The second pass takes no type code, so only the first pass uses the
                           // -raw, -utf8 or -marc8 choice.
                           iRecords = objE.ReadMnemonic(ref sTemp, ref OutputFile, out iErrorCode);
                           if (iRecords > 0)
                           {
                               Console.WriteLine("Records have been processed.");
                           }
                           else
                           {
                               Console.WriteLine("Error processing data files.");
                           }
                       }
                       else
                       {
                           Console.WriteLine("Error processing data files.");
                       }
                   }
                   else
                   {
                       // Mnemonic input is compiled directly into OutputFile with the unmapped
                       // switch code.
                       iRecords = objE.ReadMnemonic(ref InputFile, ref OutputFile, out iErrorCode, iMarcType);

                       if (iRecords > 0)
                       {
                           Console.WriteLine("Records have been processed.");
                       }
                       else
                       {
                           Console.WriteLine("Error processing the data file.");
                       }
                   }
               }
           }
           else if (sFunction == "view")
           {
               // Set only when InputFile has been swapped for a temp mnemonic copy, so that copy
               // is deleted at the end and never the user's file.
               bool bflag = false;

               if (!(File.Exists(InputFile)))
               {
                   Console.WriteLine("Source file not defined.  Usage: cmarcedit.exe -s [file] -view [optional: -buffer all|#]");
                   return;
               }

               // Default number of characters shown when -buffer is absent, zero or not a positive
               // number.
               int iBuffer = 2000;
               
               // With -pretty, binary MARC is first broken into a temp mnemonic file so the view
               // shows readable text; mnemonic input is shown as is.
               if ((bIsPretty == true) && (IsMARC(InputFile)))
               {
                   //Create a temp file, run through marcbreaker and then override the sourcefile variable
                   string sTemp = System.IO.Path.GetTempFileName();
                   mengine60.mengine60 objEngine = new mengine60.mengine60();
                   int treturn = 0;
                   // This call uses the three-argument ReadMarc, without a type code.
                   int iReturn = objEngine.ReadMarc(ref InputFile, ref sTemp, out treturn);
                   // A zero return leaves InputFile pointing at the original file, so the raw data
                   // is shown instead.
                   if (iReturn != 0)
                   {
                       bflag = true;
                       InputFile = sTemp;
                   }
               }

               // A numeric -buffer sets the read length only when it parses as a positive int. For
               // example "500" shows 500 characters, while "0" falls back to 2000.
               if (sBufferSize.Trim().Length > 0 && helpers.IsNumeric(sBufferSize, ""))
               {
                   int iRequested = 0;
                   if (int.TryParse(sBufferSize.Trim(), out iRequested) && iRequested > 0)
                       iBuffer = iRequested;
                   StreamReader objStream = new StreamReader(InputFile, Encoding.GetEncoding(1252), false);
                   // ReadBlock fills at most iBuffer characters. Unfilled slots stay '\0', and
                   // WriteLine writes the whole array, including those slots.
                   char[] data = new char[iBuffer];
                   objStream.ReadBlock(data, 0, data.Length);
                   Console.WriteLine(data);
                   objStream.Close();
               }
               else if (sBufferSize.ToLower() == "all")
               {
                   // "all", in any letter case, prints the whole file; any other non-numeric
                   // -buffer value prints nothing.
                   StreamReader objStream = new StreamReader(InputFile, Encoding.GetEncoding(1252), false);
                   Console.WriteLine(objStream.ReadToEnd());
                   objStream.Close();
               }

               // Deletes only the temp copy made for -pretty; a failed delete is ignored.
               if (bIsPretty & bflag)
               {
                   try
                   {
                       File.Delete(InputFile);
                   }
                   catch
                   {
                       //do nothing
                   }
               }
           }
           else if (sFunction == "collections")
           {
               //This will be a simple collection request...return the collections defined for use in the linking profile.
               if (Rules_File.Trim().Length == 0)
                   Rules_File = helpers.ConfigDataPath() + "linked_data_profile.xml";
               //We want to load all the collections
               //Check to see if the file exists...

               if (File.Exists(Rules_File))
               {
                   // Collections branch: when -rules is empty, the profile path defaults to
                   // linked_data_profile.xml under helpers.ConfigDataPath(), and a missing file
                   // prints nothing. The file is read as UTF-8 text and parsed with LoadXml.
                   string Temp = File.ReadAllText(Rules_File, Encoding.UTF8);
                   XmlDocument xRuleDoc = new XmlDocument();
                   // With no resolver set, DTDs and other external references in the profile are
                   // not fetched during parsing.
                   xRuleDoc.XmlResolver = null;
                   xRuleDoc.LoadXml(Temp);

                   // Each collection element under the root's collections node prints its name,
                   // then one line per label child.
                   XmlNodeList xNodelist = xRuleDoc.SelectNodes("/marcedit_linked_data_profile/collections/collection");
                   Console.WriteLine("Linked Data Resources Profiled:");
                   foreach (XmlNode xNode in xNodelist)
                   {
                       XmlNode xNodeName = xNode.SelectSingleNode("name");
                       XmlNodeList xNodeIdentifier = xNode.SelectNodes("label");

                       if (xNodeIdentifier != null)
                       {
                           Console.WriteLine("Collection Name: " + xNodeName.InnerText);
                           foreach (XmlNode xNodeID in xNodeIdentifier)
                           {
                               Console.WriteLine("Collection Identifier: " + xNodeID.InnerText);
                           }
                       }

                       // A blank line separates one collection from the next.
                       Console.WriteLine("");
                   }
               }
           }
           else if (sFunction == "buildlinks")
           {
               //Build links specific parameter handling
               string[] sOptionList = null;

               // Link options are a comma-separated list, for example
               // "lcid,viaf:lc,oclcworkid:035"; the branch stops with usage text when the list is
               // empty.
               if (!string.IsNullOrEmpty(sOptions))
                   sOptionList = sOptions.Split(",".ToCharArray());
               else
               {
                   Console.WriteLine("Usage: cmarcedit.exe -s [source] -d [dest] -buildlinks -options [options]\n" +
                                    "You must define linking options.  Type -help for linking option values.");
                   Console.WriteLine("\n");
                   return;
               }

               // Option switches become named keys in this table, which is handed to BuildLinks;
               // keys for options that are not given are simply absent.
               Hashtable objOptionHash = new Hashtable();

               // Items are matched case-sensitively and without trimming, so " lcid" or "LCID" is
               // ignored.
               foreach (string s in sOptionList)
               {
                   switch (s)
                   {
                       case "lcid":
                           objOptionHash["LCID"] = true;
                           break;
                       case "autodetect":
                           objOptionHash["AUTOSUBJECT"] = true;
                           break;
                       case "oclcworkid":
                           // A bare "oclcworkid" defaults the work-id field to "001".
                           objOptionHash["OCLCWORKID"] = true;
                           objOptionHash["OCLCFIELD"] = "001";
                           break;
                       case "3xx":
                           objOptionHash["F3xx"] = true;
                           break;
                       default:
                           {
                               // "oclcworkid:035" sets OCLCFIELD to "035"; Split takes only the
                               // text after the first colon.
                               if (s.StartsWith("oclcworkid"))
                               {
                                   objOptionHash["OCLCWORKID"] = true;
                                   string FN = s.Split(":".ToCharArray())[1];
                                   objOptionHash["OCLCFIELD"] = FN;
                               }

                               // "viaf:all" stores an empty index, "viaf:bnf" stores "bnf", and a
                               // bare "viaf" uses the KnownValues LC NACO index.
                               if (s.StartsWith("viaf"))
                               {
                                   objOptionHash["VIAF"] = true;
                                   if (s.IndexOf(":") > -1)
                                   {
                                       string VIAF_KEY = s.Split(":".ToCharArray())[1];
                                       if (VIAF_KEY == "all")
                                       {
                                           objOptionHash["VIAFINDEX"] = "";
                                       }
                                       else
                                       {
                                           objOptionHash["VIAFINDEX"] = VIAF_KEY;
                                       }
                                   }
                                   else
                                       objOptionHash["VIAFINDEX"] = KnownValues.VIAF_INDEX_LC_NACO;
                               }

                               // "limit:mesh" stores "mesh" as LIMITCOLLECTION.
                               if (s.StartsWith("limit"))
                                   objOptionHash["LIMITCOLLECTION"] = s.Split(":".ToCharArray())[1];
                           }
                           break;
                   }

               }
               // RULESFILE is the -rules file if it exists, otherwise the default profile under
               // ConfigDataPath if that exists; when neither exists the key is left out.
               if (Rules_File != "")
               {
                   if (File.Exists(Rules_File))
                       objOptionHash["RULESFILE"] = Rules_File;

                   else if (File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
                       objOptionHash["RULESFILE"] = helpers.ConfigDataPath() + "linked_data_profile.xml";
               }
               else
               {
                   if (File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
                       objOptionHash["RULESFILE"] = helpers.ConfigDataPath() + "linked_data_profile.xml";
               }

               //proceed with the processing
               mengine60.mengine60 objReader = new mengine60.mengine60();
               // Destination and source are both checked before any conversion or profile copying
               // happens.
               if (OutputFile.Trim().Length == 0)
               {
                   Console.WriteLine("Save File cannot be left blank.");
                   Console.WriteLine("\n");
                   return;
               }
               if (InputFile.Trim().Length == 0)
               {
                   Console.WriteLine("Source file cannot be left blank.");
                   Console.WriteLine("\n");
                   return;
               }

               if (!File.Exists(InputFile))
               {
                   Console.WriteLine("Source file doesn't appear to exist.");
                   Console.WriteLine("\n");
                   return;
               }
               // For mnemonic input BuildLinks writes straight to OutputFile; binary input
               // replaces this with a temp path below.
               string sDest = OutputFile;
               bool bIsMARC = false;

               // Binary MARC is broken into the mnemonic form with type code 4, and links are
               // built on that temp copy. If the break yields no records, InputFile stays the
               // original binary file.
               if (IsMARC(InputFile))
               {
                   bIsMARC = true;
                   string sTemp = System.IO.Path.GetTempFileName();
                   sDest = System.IO.Path.GetTempFileName();
                   int iReturn = 0;
                   iRecordCount = objReader.ReadMarc(ref InputFile,
                                ref sTemp, out iReturn, 4);
                   if (iRecordCount > 0)
                       InputFile = sTemp;
               }
               //Copy new rules file to profile directory if updated
               try
               {
                   //make sure we have a rules file
                   if (!File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
                   {
                       // The config profile is copied from ShadowPath's configs folder when it is
                       // missing, or when its size differs from that copy. Any failure in this
                       // block is ignored.
                       if (File.Exists(helpers.ShadowPath() + "configs" + Path.DirectorySeparatorChar + "linked_data_profile.xml"))
                           File.Copy(helpers.ShadowPath() + "configs" + Path.DirectorySeparatorChar + "linked_data_profile.xml", helpers.ConfigDataPath() + "linked_data_profile.xml", true);
                   }
                   else
                   {
                       // Only file lengths are compared, so a changed profile of the same size is
                       // not replaced.
                       long iDest = new FileInfo(helpers.ConfigDataPath() + "linked_data_profile.xml").Length;
                       long iSource = new FileInfo(helpers.ShadowPath() + "configs" + Path.DirectorySeparatorChar + "linked_data_profile.xml").Length;
                       if (iDest != iSource)
                           File.Copy(helpers.ShadowPath() + "configs" + Path.DirectorySeparatorChar + "linked_data_profile.xml", helpers.ConfigDataPath() + "linked_data_profile.xml", true);
                   }
               }
               catch
               { }

               // The status handler numbers records from here, so each run starts again at 1.
               icount = 0;

               meedit60.meedit60 objSemantic = new meedit60.meedit60();
               objSemantic.UpdateStatus += new meedit60.ProcessedRecord(objE_UpdateStatus);
               // BuildLinks returns the output path, or "" when it could not finish, and that
               // stops the branch before any conversion back.
               sDest = objSemantic.BuildLinks(InputFile, sDest, objOptionHash);

               if (sDest == "")
               {
                   Console.WriteLine("Linked data process could not be completed..No changes were made.");
                   Console.WriteLine("\n");
                   return;
               }


               // For binary input the linked mnemonic temp is compiled into OutputFile, unless
               // OutputFile ends in ".mrk", in which case the text is copied as is.
               if (bIsMARC == true)
               {
                   if (!OutputFile.ToLower().EndsWith(".mrk"))
                   {
                       int iReturn = 0;
                       iRecordCount = objReader.ReadMnemonic(ref sDest,
                                          ref OutputFile, out iReturn);
                   }
                   else
                   {
                       try
                       {
                           File.Copy(sDest, OutputFile, true);
                           // The temp file is removed only after a successful copy; any failure in
                           // either step is ignored.
                           File.Delete(sDest);
                       }
                       catch
                       {
                           //do nothing
                       }
                   }
               }
               else
               {
                   // For mnemonic input with a ".mrc" destination, the linked text already in
                   // OutputFile is copied to a temp and compiled back over OutputFile.
                   if (OutputFile.ToLower().EndsWith(".mrc"))
                   {
                       sDest = System.IO.Path.GetTempFileName();
                       File.Copy(OutputFile, sDest, true);
                       int iReturn = 0;
                       iRecordCount = objReader.ReadMnemonic(ref sDest,
                                          ref OutputFile, out iReturn);
                       try
                       {
                           File.Delete(sDest);
                       }
                       catch
                       {
                           //do nothing
                       }
                   }
               }

               
               // Printed after every path that reaches this point, whether or not a conversion
               // back was done.
               Console.WriteLine("Linked Data Process has been completed.");
           }
           else
           {
               // Reached for an empty or unrecognised function, for example when only -s and -d
               // were given.
               Console.WriteLine("Error: Couldn't discern break type.\n\n");
           }
           // Final newline written after every branch that does not return early.
           Console.Write("\n");
           return;
        }

        /// <summary>
        /// Prints the ValidateMnemonic report for a text-form MARC file. The bprint flag is passed
        /// on to the validator and adds a message naming the cleaned and error files, whose names
        /// add "_clean_rev.mrk" and "_errors_rev.mrk" to the source path. Reports larger than 10260
        /// bytes are moved to a log under helpers.UserDataPath() instead of being printed.
        /// </summary>
        static void ReadMnemonicFile(String sSource, bool bprint=false)
        {
            if (!(File.Exists(sSource)))
            {
               Console.WriteLine("Unable to check file.");
               return;
            }
            
            string sFinal = "";

            // The validator returns the path of its report file, which is then either printed or
            // moved to a log.
            sFinal = new marcvalidator.Validator().ValidateMnemonic(sSource, bprint);
            string sOutput = "";
            if (bprint == true)
            {
                sOutput = @"File has been cleaned." + Environment.NewLine + "Cleaned File: " + sSource
                          + "_clean_rev.mrk" + Environment.NewLine + @"Error File: " + sSource
                          + "_errors_rev.mrk" + Environment.NewLine + Environment.NewLine;
            }
           
            FileInfo fs = new FileInfo(sFinal);
            // Size limit for printing: above 10260 bytes only the size and location are shown.
            if (fs.Length > 10260)
            {
                // The log name includes only the millisecond part of the current time (0 to 999),
                // so the name can repeat; an existing file with that name is deleted first.
                string sPath = helpers.UserDataPath() + @"valiatorlog" + DateTime.Now.Millisecond.ToString() + ".log";
                if (File.Exists(sPath))
                {
                    try
                    {
                        File.Delete(sPath);
                        // When the delete or the move fails, the message points at the report's
                        // original location instead.
                        File.Move(sFinal, sPath);
                        Console.WriteLine(sOutput + "Log file generated is " + fs.Length.ToString() + "\nLog file can be found at: " + sPath);
                    }
                    catch
                    {
                        Console.WriteLine(sOutput + "Log file generated is " + fs.Length.ToString() + "\nLog file can be found at: " + sFinal);
                    }
                }
                else
                {
                    try
                    {
                        File.Move(sFinal, sPath);
                        Console.WriteLine(sOutput + "Log file generated is " + fs.Length.ToString() + "\nLog file can be found at: " + sPath);
                    }
                    catch
                    {
                        Console.WriteLine(sOutput + "Log file generated is " + fs.Length.ToString() + "\nLog file can be found at: " + sFinal);
                    }
                    
                }
            }
            else
            {
                string sData = "";
                // Small reports are read as Windows-1252 without byte-order-mark detection and
                // printed after the cleaned-file message, if any.
                StreamReader objFile = new StreamReader(sFinal, Encoding.GetEncoding(1252), false);
                sData = objFile.ReadToEnd();
                objFile.Close();
                Console.WriteLine(sOutput + sData);
            }
        }



        #region UI Class for Mono calls

        /// <summary>
        /// Returns false whenever the Mono.Runtime type can be loaded, so a Mono run on Windows
        /// also reports false; otherwise it returns true.
        /// </summary>
        static Boolean IsWindows()
        {
            #region monodetect
            if (Type.GetType("Mono.Runtime") != null)
            {
                return false;
            }
            else
            {
                return true;
            }
            #endregion
        }

        /// <summary>
        /// Handler for meedit60's UpdateStatus event during BuildLinks: raises the shared counter
        /// by one per event and prints it.
        /// </summary>
        static void objE_UpdateStatus(object sender, EventArgs e)
        {
            icount += 1;
            Console.WriteLine("Processing Record #: " + icount.ToString() + "...Please Wait.");
        }
        #endregion
    }
}
