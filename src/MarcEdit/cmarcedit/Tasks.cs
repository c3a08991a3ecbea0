/*
 * Runs a saved task list against a data file. RunTask reads the task file from the task data
 * folder, one action per non-blank line. It fills in placeholder tokens, splits each line on tabs
 * and dispatches on the lower-cased first column to a method of one meedit60 object. Each action
 * reads the working file path held in mData_Path; an adopted result path becomes the input of the
 * next action, so edits chain in file order. A task_list line recurses into another task file, and
 * the static tasks_in_process table, emptied by PrepTask, stops a nested file from being started
 * twice in one run. After the last line the working file is copied over the destination unless it
 * already is the destination.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using meedit60;
using marcvalidator;
using System.Text;
using melinked_data;
using Helpers;

namespace cmarcedit
{
    internal static class TaskClass
    {
        /// <summary>
        /// Keys are full task file paths recorded by task_list lines and values are the action
        /// name. Entries are only added during a run, so a second task_list line naming the same
        /// file is refused until PrepTask clears the table.
        /// </summary>
        private static Hashtable tasks_in_process = new Hashtable();

        /// <summary>
        /// Call this before a top-level RunTask. Otherwise task files recorded by an earlier run
        /// stay in the table, and nested task_list lines naming them are refused.
        /// </summary>
        internal static void PrepTask()
        {
            tasks_in_process.Clear();
        }

        /// <summary>
        /// sSource is the input file, sDest the final output and lpath the task file. bSilent only
        /// hides the "Prepping" and "Processing action" lines; result messages and input prompts
        /// still appear. Nested calls pass true.
        /// </summary>
        internal static void RunTask(string sSource, string sDest, string lpath, bool bSilent = false)
        {
            // mData_Path is the working file each action reads; it starts as the source and is
            // replaced by each adopted result path, while mOutput_Path stays fixed for the whole
            // call.
            string mData_Path = sSource;
            string mOutput_Path = sDest;

            try
            {
                string readData = "";
               string sAdvData;
                string outstring = "";
                // One editor object serves every action of this call; a nested task_list call
                // creates its own.
                meedit60.meedit60 objEdit = new meedit60.meedit60();
                ArrayList alProcessItems = new ArrayList();
                string[] arrList;
                string[] arrItem;

                // A rooted path keeps only its file name, which is joined to the task data folder,
                // so C:\x\t.txt and t.txt both load t.txt from that folder. A relative path is
                // appended as written, subfolders included.
                if (System.IO.Path.IsPathRooted(lpath))
                {
                    lpath = helpers.TaskDataPath(false) + Path.GetFileName(lpath);
                }
                else
                {
                    lpath = helpers.TaskDataPath(false) + lpath;
                }

                // The whole task file is read up front and whitespace-only lines are dropped, so
                // the loop below walks the remaining action lines in file order.
                StreamReader sr = new StreamReader(lpath);

                while (sr.Peek() > -1)
                {
                    readData = sr.ReadLine();
                    if (readData.Trim().Length > 0)
                    {
                        alProcessItems.Add(readData);
                    }
                }
                sr.Close();
                if (!bSilent) { Console.WriteLine("Prepping Tasks..."); }
                for (int i = 0; i < alProcessItems.Count; i++)
                {
                    sAdvData = (string)alProcessItems[i];

                    // Each {inputbox_Name} token prompts on the console with Name and is replaced
                    // by the typed text; e.g. {inputbox_Tag} answered with 245 becomes 245. An
                    // empty answer blanks the whole line, which then splits into one empty action
                    // that matches no case and is skipped.
                    while (Regex.IsMatch(sAdvData, "\\{inputbox_[^}]*"))
                    {
                        string iBoxString = Regex.Match(sAdvData, "\\{inputbox_[^}]*\\}").ToString();
                        string iBoxReplace = "";
                        Console.WriteLine("Enter data for " + iBoxString.Replace("{inputbox_", "").Replace("}", ""));
                        iBoxReplace = Console.ReadLine();
                        if (iBoxReplace.Trim().Length > 0)
                        {
                            sAdvData = sAdvData.Replace(iBoxString, iBoxReplace);
                        }
                        else
                        {
                            sAdvData = "";
                        }
                    }

                    // {current_file} becomes the sSource of this call, not the current working
                    // file. In a nested task that is the parent's working path at the time of its
                    // task_list line.
                    while (sAdvData.IndexOf("{current_file}") > -1)
                    {
                        sAdvData = sAdvData.Replace("{current_file}", sSource);
                    }

                    // The finally pass strips any token left behind if GetFileName throws, so the
                    // loop cannot repeat on the same token; after a successful replace it finds
                    // nothing left.
                    while (sAdvData.IndexOf("{current_filename}") > -1)
                    {
                        try
                        {
                            sAdvData = sAdvData.Replace("{current_filename}", System.IO.Path.GetFileName(sSource));
                        }
                        catch 
                        {
                            
                        }
                        finally 
                        {
                            sAdvData = sAdvData.Replace("{current_filename}", "");
                        }
                    }

                    // Columns are tab-separated: column 0 names the action and the rest are
                    // positional arguments whose meaning depends on the action. A missing required
                    // column throws IndexOutOfRangeException, and the outer catch rethrows it,
                    // ending the whole run including any parent task.
                    arrItem = sAdvData.Split("\t".ToCharArray());
                    if (!bSilent) { Console.WriteLine("Processing action: " + arrItem[0]); }
                    string sItem = arrItem[0].ToLower().Trim();
                    switch (sItem)
                    {
                        // Column 2 holds the nested task file, reduced to its name when rooted and
                        // looked up in the task data folder; column 1 is only shown in the refusal
                        // message.
                        case "task_list":
                            string tPath = arrItem[2];
                            if (System.IO.Path.IsPathRooted(tPath))
                            {
                                tPath = System.IO.Path.GetFileName(tPath);
                            }
                            tPath = helpers.TaskDataPath(false) + tPath;
                            // The path is recorded before the existence check, so a missing file
                            // is remembered too and a later line naming it is refused. The refusal
                            // waits for Enter on the console.
                            if (tasks_in_process.ContainsKey(tPath))
                            {
                                Console.WriteLine("You are attempting to run a task that is already running." + "\n" + "Task: " + arrItem[1] + "\n" + "This task will not be run.  Click Enter to continue.");
                                Console.ReadLine();
                                continue;
                            }
                            else
                            {
                                tasks_in_process.Add(tPath, arrItem[0]);
                            }
                            if (!System.IO.File.Exists(tPath)) { continue; }
                            // The nested run starts from the current working file and ends by
                            // copying its own working file onto the same destination, which is why
                            // the parent then continues from mOutput_Path.
                            RunTask(mData_Path, mOutput_Path, tPath, true);
                            mData_Path = mOutput_Path;
                            continue;
                        // Columns: 1 find text, 2 replacement, 3 option integer, and optionally 4
                        // a field and 5 field options. When column 5 parses, column 4 goes through
                        // fixRegEx as the tag filter and column 5 replaces the column 3 options;
                        // e.g. 4='245', 5='2' gives replace_options 2. A bad or absent column 5
                        // leaves replace_field_options at -1, so no tag filter is sent.
                        case "replace":
                            string replace_from = arrItem[1];
                            string replace_to = arrItem[2];
                            string replace_field = String.Empty;
                            int replace_field_options = -1;
                            if (arrItem.Length > 4)
                            {
                                try
                                {
                                    replace_field = arrItem[4];
                                    replace_field_options = Convert.ToInt32(arrItem[5]);
                                }
                                catch { }
                            }
                            string sOut = "";
                            string replace_tag = String.Empty;
                            // Column 3 is required and must be an integer; text here throws and
                            // ends the run.
                            int replace_options = Convert.ToInt32(arrItem[3]);
                            int replaceCount = 0;
                            if (replace_field_options > -1)
                            {
                                 replace_tag = objEdit.fixRegEx(replace_field);
                                 replace_options = replace_field_options;
                            }
                            sOut = objEdit.Replace_Special(ref mData_Path, ref replace_from, ref replace_to, 0, ref replace_tag, replace_options, ref replaceCount);

                            // The result is adopted only when a change was counted and a path came
                            // back, so a pass with no matches keeps the previous working file.
                            if (replaceCount > 0 && sOut.Length > 0)
                            {
                                mData_Path = sOut;
                            }
                            Console.WriteLine("Replace Results:" + "\n" + "Find: " + replace_from + "\n" + "Replace: " + replace_to + "\n" + "Results: " + replaceCount + " modifications were made." + "\n\n");
                            continue;
                        // arrList is positional for Copy_Fields. Slot 0 is '=' plus the tag from
                        // column 1, slots 1 and 4 come from column 2 split on '$', slot 2 is
                        // column 3, and slot 3 is the text flag from column 6. That flag stays
                        // "false" when column 6 is absent. Column 4 is an optional record filter.
                        case "copy":
                            sAdvData = arrItem[1];
                            outstring = "";
                            arrList = new string[5];
                            string copy_records = "";
                            string copy_from = arrItem[2];
                            string copy_to = arrItem[3];
                            string omit_if_subfield = "false";
                            if (arrItem.Length >= 5)
                            {
                                if (arrItem[4] != null)
                                {
                                    copy_records = arrItem[4];
                                }
                            }
                            if (arrItem.Length >= 7)
                            {
                                if (arrItem[6] != null)
                                {
                                    omit_if_subfield = arrItem[6];
                                }
                            }
                            arrList[3] = "false";
                            arrList[4] = "";
                            arrList[0] = "=" + sAdvData;
                           

                            // Only the first two pieces of the '$' split are used; e.g. 'a$b'
                            // gives arrList[1]='a' and arrList[4]='b', while 'a' alone leaves
                            // arrList[4] empty.
                            if (copy_from.IndexOf("$") > -1)
                            {
                                arrList[4] = copy_from.Split("$".ToCharArray())[1];
                                arrList[1] = copy_from.Split("$".ToCharArray())[0];
                            }
                            else
                            {
                                arrList[1] = copy_from;
                            }

                            arrList[2] = copy_to;
                            arrList[3] = omit_if_subfield;

                            int copy_fields_counter = 0;
                            outstring = objEdit.Copy_Fields(ref mData_Path, ref arrList, ref copy_records, ref copy_fields_counter);
                            // Either a non-blank result or a positive count is enough to switch
                            // the working file here, unlike replace, which needs both.
                            if (outstring.Trim().Length > 0 || copy_fields_counter > 0)
                            {
                                mData_Path = outstring;
                            }
                            Console.WriteLine("Copy Field Results:" + "\n" + copy_fields_counter + " modifications were made." + "\n\n");

                            continue;
                        // Columns: 1 tag, 2 field text, 3 mode integer, optional 4 record filter.
                        // The criteria string is '=' plus tag, two spaces and the field text; e.g.
                        // tag 500 with text x gives '=500  x', which is also what the result line
                        // prints.
                        case "add":
                            int subfieldEditCount = 0;
                            string add_records = "";
                            sAdvData = arrItem[1];
                            string addField = arrItem[2];
                            int add_mode = Convert.ToInt32(arrItem[3]);
                            if (arrItem.Length > 4)
                            {
                                add_records = arrItem[4];
                            }

                            int addCount = 0;
                            sAdvData = "=" + sAdvData + "  " + addField;

                            outstring = objEdit.AddField(ref mData_Path, ref sAdvData, add_mode, add_records, ref addCount);
                            if (outstring.Trim().Length > 0 || addCount > 0)
                            {
                                mData_Path = outstring;
                            }
                            Console.WriteLine("Add Field Results:" + "\n" + "Criteria: " + sAdvData + "\n" + addCount + " modifications were made." + "\n\n");

                            continue;
                        // Columns: 1 tag, 2 field criteria, 3 mode integer, then optional columns
                        // 4 and 5 read with Convert.ToBoolean. Those must read True or False; text
                        // such as 1 throws and stops the run.
                        case "delete":
                            int delete_mode = 0;
                            bool delete_check_ind = false;
                            bool delete_wildcard_ind = false;

                            sAdvData = arrItem[1];
                            string deleteField = arrItem[2];
                            delete_mode = Convert.ToInt32(arrItem[3]);
                            if (arrItem.Length > 4)
                            {
                                delete_check_ind = Convert.ToBoolean(arrItem[4]);

                                if (arrItem.Length > 5)
                                {
                                    delete_wildcard_ind =  Convert.ToBoolean(arrItem[5]);
                                }
                            }
                            
                            int deleteCount = 0;

                            outstring = objEdit.DeleteField(ref mData_Path, ref sAdvData, ref deleteField, delete_mode, delete_check_ind, delete_wildcard_ind, ref deleteCount);
                            if (outstring.Trim().Length > 0 || deleteCount > 0)
                            {
                                mData_Path = outstring;
                            }
                            Console.WriteLine("Delete Field Results:" + "\n" + "Criteria: " + sAdvData + "\n" + deleteCount + " modifications were made." + "\n\n");

                            continue;
                        // Six actions share this section. subfield_edit takes its pattern and
                        // replacement from the task line, while the case actions build a fixed
                        // regex pair. Both then reach the same dispatch on the tag.
                        case "subfield_edit":
                        case "lowercase":
                        case "uppercase":
                        case "titlecase":
                        case "initialcase":
                        case "initialcharactercase":
                            int[] adv_parameters = new int[2];
                              string[] meArgs = new string[4];
                              // For subfield_edit, meArgs is filled as '=' plus column 1, then
                              // columns 2, 3 and 4 in order, and adv_parameters holds mode then
                              // case option.
                              if (arrItem[0].ToLower() == "subfield_edit")
                              {
                                  sAdvData = arrItem[1];
                                  string edit_subfields = arrItem[2];
                                  sOut = arrItem[3];
                                  string edit_replace = arrItem[4];

                            adv_parameters[0] = 0;
                            meArgs[0] = "=" + sAdvData;
                            meArgs[1] = edit_subfields;
                            meArgs[2] = sOut;
                            meArgs[3] = edit_replace;
                            int editMode = 0;
                            int editCase = 0;
                            // Column 5 is either a single case option or 'mode|case', with empty
                            // parts read as 0. For example '|1' gives mode 0 and case 1, and
                            // '103|' gives mode 103 and case 0; mode 103 later selects
                            // Advanced_Edit.
                            string[] ndata = arrItem[5].Split("|".ToCharArray());
                            if (ndata.Length == 1)
                            {
                                editMode = 0;
                                editCase = Convert.ToInt32(ndata[0]);
                            }
                            else
                            {
                                if (ndata[0] == "") { ndata[0] = "0"; }
                                editMode = Convert.ToInt32(ndata[0]);
                                if (ndata[1] == "") { ndata[1] = "0"; }
                                editCase = Convert.ToInt32(ndata[1]);
                            }
                            adv_parameters[1] = editCase;
                            adv_parameters[0] = editMode;
                        }
                        else
                        {
                            // The case actions take column 1 as 'tag$subfield' and skip the line
                            // when it has no '$'. The case option is fixed to NocaseSensitive, so
                            // their replacement text always passes through fixRegEx below.
                            adv_parameters[0] = 0;
                            adv_parameters[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.NocaseSensitive);
                            string[] aCorder = arrItem[1].Split("$".ToCharArray());
                            if (aCorder.Length > 1)
                            {
                                meArgs[0] = "=" + aCorder[0];
                                meArgs[1] = aCorder[1];
                            }
                            else
                            {
                                continue;
                            }

                            sAdvData = arrItem[0].ToLower();
                            // Each action sets a find regex and a replacement that wraps group
                            // references in lcase, ucase or titlecase text. For example uppercase
                            // captures the first character as $1 and the rest as $+, the last
                            // group, giving '$1ucase($+)'.
                            switch (sAdvData)
                            {
                                case "lowercase":
                                    meArgs[2] = "(.)(.*)";
                                    meArgs[3] = "$1lcase($+)";
                                    break;
                                case "uppercase":
                                    meArgs[2] = "(.)(.*)";
                                    meArgs[3] = "$1ucase($+)";
                                    break;
                                case "titlecase":
                                    meArgs[2] = "(.)(.*)";
                                    meArgs[3] = "$1titlecase($2)";
                                    break;
                                case "initialcase":
                                    meArgs[2] = "(.)(.)(.*)";
                                    meArgs[3] = "$1ucase($2)lcase($3)";
                                    break;
                                case "initialcharactercase":
                                    meArgs[2] = "(^.)(.)";
                                    meArgs[3] = "$1ucase($2)";
                                    break;
                            }
                        }
                        sOut = "";
                        subfieldEditCount = 0;
                        // The tag is slot 0 without its '=' prefix. Numeric tags below 10 and ldr
                        // go to Edit_ControlField, and all other tags go to Edit_Subfield; e.g.
                        // 008 takes the first path and 245 the second. Mode 103 sends either kind
                        // to Advanced_Edit instead.
                        string tagName = meArgs[0].Substring(1);
                        if (adv_parameters[1] == Convert.ToInt32(meedit60.meedit60.TextCompare.NocaseSensitive))
                        {
                            meArgs[3] = objEdit.fixRegEx(meArgs[3]);

                        }

                        // IsNumeric is tested first, so a non-numeric tag other than ldr never
                        // reaches Convert.ToInt32 and falls to the else branch.
                        if (helpers.IsNumeric(tagName, "") || tagName.ToLower() == "ldr")
                        {
                            if (tagName.ToLower() == "ldr" || Convert.ToInt32(tagName) < 10)
                            {
                                if (adv_parameters[0] == 103)
                                {
                                    sOut = objEdit.Advanced_Edit(ref mData_Path, ref meArgs, ref adv_parameters, ref subfieldEditCount);
                                }
                                else { sOut = objEdit.Edit_ControlField(ref mData_Path, ref meArgs, ref subfieldEditCount); }
                                

                            }
                                
                            else
                            {

                                // Every '$' is removed, not only a leading one; e.g. '$a' becomes
                                // 'a' before Edit_Subfield or Advanced_Edit sees it.
                                if (meArgs[1].IndexOf("$") > -1)
                                {
                                    meArgs[1] = meArgs[1].Replace("$", "");
                                    
                                }
                                
                                if (adv_parameters[0] == 103)
                                {
                                    adv_parameters[0] = 103;
                                    sOut = objEdit.Advanced_Edit(ref mData_Path, ref meArgs, ref adv_parameters, ref subfieldEditCount);
                                }
                                else
                                {
                                    sOut = objEdit.Edit_Subfield(ref mData_Path, ref meArgs, ref adv_parameters, ref subfieldEditCount);
                                }
                            }
                        }

                        else
                        {
                            if (meArgs[1].IndexOf("$") > -1)
                            {
                                meArgs[1] = meArgs[1].Replace("$", "");
                            }
                            if (adv_parameters[0] == 103)
                            {
                                adv_parameters[0] = 103;
                                sOut = objEdit.Advanced_Edit(ref mData_Path, ref meArgs, ref adv_parameters, ref subfieldEditCount);
                            }
                            else
                            {
                                sOut = objEdit.Edit_Subfield(ref mData_Path, ref meArgs, ref adv_parameters, ref subfieldEditCount);
                            }
                        }

                         // As with replace, the result path is adopted only when both a change was
                         // counted and a path came back.
                         if (subfieldEditCount > 0 && sOut.Trim().Length > 0)
                         {
                             mData_Path = sOut;
                         }
                         Console.WriteLine("Edit Subfield Results:" + "\n" + subfieldEditCount + " modifications were made." + "\n\n");

                         continue;
                        // Columns: 1 tag, 2 and 3 fill aData[1] and aData[2], and 4 is the
                        // options. The padded strings written first are placeholders: aData[1] is
                        // overwritten right after, while aData[3] keeps two spaces.
                        case "subfield_remove":
                        sAdvData = arrItem[1];
                        string remove_subfield = arrItem[2];
                        string unwanted_subfield = arrItem[3];
                        string options = arrItem[4];

                        int removeMode = 0;
                        int iRemoveCount = 0;

                        int[] deleteParameters = new int[2];
                        deleteParameters[0] = 0;
                        string[] aData = new string[4];
                        aData[1] = "".PadRight(2);
                        aData[3] = "".PadRight(2);
                        aData[0] = "=" + sAdvData;
                        aData[1] = remove_subfield;
                        aData[2] = unwanted_subfield;

                        // Options are 'mode|value' or one number; e.g. '107|0' gives mode 107 and
                        // value 0, '3' gives mode 0 and value 3, and empty parts read as 0. Mode
                        // 107 selects Remove_Subfield; any other mode uses Remove_Subfield_Text.
                        string[] data = options.Split("|".ToCharArray());
                        if (data.Length > 1)
                        {
                            if (data[0] == "")
                            {
                                data[0] = "0";
                            }
                            removeMode = Convert.ToInt32(data[0]);
                            if (data[1] == "")
                            {
                                data[1] = "0";
                            }
                            iRemoveCount = Convert.ToInt32(data[1]);
                        }
                        else
                        {
                            removeMode = 0;
                            iRemoveCount = Convert.ToInt32(data[0]);
                        }

                        deleteParameters[1] = iRemoveCount;
                        deleteParameters[0] = removeMode;

                        int total_mod = 0;
                        sOut = "";
                        if (deleteParameters[0] == 107)
                        {
                            sOut = objEdit.Remove_Subfield(ref mData_Path, ref aData, ref deleteParameters, ref total_mod);
                        }
                        else
                        {
                            sOut = objEdit.Remove_Subfield_Text(ref mData_Path, ref aData, ref deleteParameters, ref total_mod);
                        }
                        // No result line is printed when nothing changed, unlike replace, copy or
                        // delete.
                        if (total_mod > 0 && sOut.Trim().Length > 0)
                        {
                            mData_Path = sOut;
                            Console.WriteLine("Delete Subfield Results:" + "\n" + total_mod.ToString() + " modifications were made." + "\n\n");
                        }

                        continue;
                        // Columns: 1 tag, 2 field criteria, 3 integer option, 4 replacement,
                        // optional 5. For control tags below 10 and ldr, '|' and column 5 are
                        // appended to the tag; e.g. '008' with column 5 '5' becomes '008|5', and
                        // without column 5 it becomes '008|'.
                        case "editfield":
                        sAdvData = arrItem[1];
                        string editField = arrItem[2];
                        string repString = arrItem[4];
                        int editIndicators = Convert.ToInt32(arrItem[3]);
                        string editSubfield = "";
                        if (arrItem.Length > 5)
                        {
                            editSubfield = arrItem[5];
                        }

                        if ((helpers.IsNumeric(sAdvData, "") && Convert.ToInt32(sAdvData) < 10) || sAdvData.ToLower() == "ldr")
                        {
                            sAdvData += "|" + editSubfield;
                        }
                        int iEditCount = 0;                        
                            string edittedString = objEdit.Edit_Field(ref mData_Path, ref sAdvData, ref editField, ref repString, editIndicators, ref iEditCount);
                            if (iEditCount > 0 && edittedString.Trim().Length > 0)
                                mData_Path = edittedString;
                        Console.WriteLine("Edit Field Process Complete" + "\n" + iEditCount.ToString() +" modifications made.");
                        continue;
                        // Columns 1 to 3 are required; 4 to 6 are optional and default to '0',
                        // '001' and '0'. linkHash only renames the columns before they are copied
                        // into hashTable.
                        case "linkeddata":
                        string ld_optionOne = arrItem[1];
                        string ld_optionTwo = arrItem[2];
                        string ld_optionThree = arrItem[3];
                        string ld_optionFour = "0";
                        string ld_optionFive = "001";
                        string ld_optionSix = "0";
                        
                        if (arrItem.Length > 4)
                        {
                            ld_optionFour = arrItem[4];
                        }
                        if (arrItem.Length > 5)
                        {
                            ld_optionFive = arrItem[5];
                        }
                        if (arrItem.Length > 6)
                        {
                            ld_optionSix = arrItem[6];
                        }


                        Hashtable linkHash = new Hashtable();
                        linkHash["option1"] = ld_optionOne;
                        linkHash["option2"] = ld_optionTwo;
                        linkHash["option3"] = ld_optionThree;
                        linkHash["option4"] = ld_optionFour;
                        linkHash["option5"] = ld_optionFive;
                        linkHash["option6"] = ld_optionSix;

                        objEdit.MARCEDIT_VERSION = "6.2";
                        
                            Hashtable hashTable = new Hashtable();
                            // Columns 1, 2, 3, 4 and 6 must be integers and count as true when
                            // non-zero, so '2' is true and '0' false. Column 5 is passed as text
                            // under OCLCFIELD.
                            hashTable["VIAF"] = Convert.ToBoolean(Convert.ToInt32(linkHash["option3"]));
                            hashTable["VIAFINDEX"] = "";
                            hashTable["LCID"] = Convert.ToBoolean(Convert.ToInt32(linkHash["option1"]));
                            hashTable["OCLCWORKID"] = Convert.ToBoolean(Convert.ToInt32(linkHash["option4"]));
                            hashTable["AUTOSUBJECT"] = Convert.ToBoolean(Convert.ToInt32(linkHash["option2"]));
                            hashTable["OCLCFIELD"] = linkHash["option5"];
                            hashTable["F3xx"] = Convert.ToBoolean(Convert.ToInt32(linkHash["option6"]));

                            hashTable["LIMITCOLLECTION"] = "";

                            // RULESFILE is set only when the profile exists in the config folder;
                            // otherwise the key is absent from the table.
                            if (File.Exists(helpers.ConfigDataPath() + "linked_data_profile.xml"))
                            {
                                hashTable["RULESFILE"] = helpers.ConfigDataPath() + "linked_data_profile.xml";
                            }

                            // BuildLinks is given both the working path and the destination. Any
                            // non-blank returned path becomes the working file, with no change
                            // count checked.
                            string sRetVar = objEdit.BuildLinks(mData_Path, mOutput_Path, hashTable);

                            if (sRetVar.Trim().Length > 0)
                            {
                                mData_Path = sRetVar;
                            }

                            Console.WriteLine("Build Links Process has completed." + "\n" );
                        
                        continue;
                        // Columns: 1 pattern, 2 and 3 integers, optional 4 and 5 integers. The
                        // defaults set first remain when optional columns are missing or
                        // unparsable. Column 4 is stored before column 5 is read, so with exactly
                        // five columns ifNotPresent is kept and AlwayAdd stays 0.
                        case "buildnewfield":
                            Hashtable bNF = new Hashtable();
                            bNF["pattern"] = "0";
                            bNF["isEscaped"] = 0;
                            bNF["ReplaceIfFound"] = 0;
                            bNF["ifNotPresent"] = 0;
                            bNF["AlwayAdd"] = 0;
                            bNF["pattern"] = arrItem[1];
                            bNF["isEscaped"] = Convert.ToInt32(arrItem[2]);
                            bNF["ReplaceIfFound"] = Convert.ToInt32(arrItem[3]);

                            if (arrItem.Length > 4)
                            {
                                try
                                {
                                    bNF["ifNotPresent"] = Convert.ToInt32(arrItem[4]);
                                    bNF["AlwayAdd"] = Convert.ToInt32(arrItem[5]);
                                }
                                catch { }
                            }

                            ArrayList proxydata = new ArrayList();
                            string pattern = (string)bNF["pattern"];
                            // Finds each braced placeholder in one of four shapes, tried in order:
                            // three characters, '$', up to eight characters, '.', a lowercase name
                            // and a bracketed argument; the same without the '$' part; three
                            // characters, '$' and up to eight characters; or three characters
                            // alone. For example '{245$a}' yields '245$a' and '{100}' yields '100'
                            // once the braces are trimmed.
                            string getParams = @"(\{.{3}\$[^\}]{1,8}\.[a-z]*\([^{]*\)\})|(\{.{3}\.[a-z]*\([^{]*\)\})|(\{.{3}\$[^\}]{1,8}\})|(\{.{3}\})";


                            foreach (Match match in Regex.Matches(pattern, getParams))
                            {
                                proxydata.Add(match.ToString().Trim(@"{}".ToCharArray()));
                            }

                            bNF["proxyParams"] = proxydata;
                            
                       
                        int bNFC = 0;
                        string sRetVar_bNFC = objEdit.BuildNewField(mData_Path, bNF, ref bNFC);
                        if (bNFC > 0 && sRetVar_bNFC.Trim().Length > 0)
                        {
                            mData_Path = sRetVar_bNFC;
                        }
                        Console.WriteLine("Build New Field Task has completed.\nCritiera: " + bNF["pattern"] + "\n" + bNFC.ToString() + " modifications have been made.");
                        continue;
                    // Column 1 is a '|' list of integer flags mapped by position onto the sixteen
                    // RDAFields members in the order below. Positions past the sixteenth are
                    // ignored, and a value with no '|' skips the action. For example '1|0' sets
                    // f336 true and f337_338 false and assigns nothing else here.
                    case "rdahelper":
                            meedit60.meedit60.RDAFields rdaFields = new meedit60.meedit60.RDAFields();
                        
                            if(arrItem[1].IndexOf("|") > -1)
                            {
                                string[] fieldList = arrItem[1].Split("|".ToCharArray());
                                int fieldIndex = 0;
                                foreach (string field in fieldList)
                                {
                                    switch (fieldIndex)
                                    {
                                        case 0:
                                            rdaFields.f336 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 1:
                                            rdaFields.f337_338 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 2:
                                            rdaFields.f344 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 3:
                                            rdaFields.f345 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 4:
                                            rdaFields.f346 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 5:
                                            rdaFields.f347 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 6:
                                            rdaFields.f380 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 7:
                                            rdaFields.f381 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 8:
                                            rdaFields.fQualified_Info = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 9:
                                            rdaFields.f040 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 10:
                                            rdaFields.f260 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 11:
                                            rdaFields.dGMD = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 12:
                                            rdaFields.fGMD = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 13:
                                            rdaFields.fAbbrev = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 14:
                                            rdaFields.f264_sign = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;
                                        case 15:
                                            rdaFields.f502 = Convert.ToBoolean(Convert.ToInt32(fieldList[fieldIndex]));
                                            break;

                                    }
                                    fieldIndex++;
                                }

                                string abbrevFile = helpers.ConfigDataPath() + "rda_abbrev.txt";
                                string fieldFile = helpers.ConfigDataPath() + "rda_fields.txt";

                                int rdaCount = 0;
                                // AACR2TwoRDA writes to the destination and its return value is
                                // not used, so the working file switches to the destination
                                // whatever rdaCount holds.
                                objEdit.AACR2TwoRDA(mData_Path, mOutput_Path, rdaFields, abbrevFile, fieldFile, ref rdaCount);
                                mData_Path = mOutput_Path;
                                

                               
                                Console.WriteLine("RDA Process has completed.");
                                }
                            continue;
                        // meChanges holds '=' plus the column 1 tag, column 2, an empty string and
                        // column 4. The working path is not reassigned from a return value; it is
                        // passed by ref, so only Change_Indicators can move it, and no result line
                        // is printed.
                        case "indicator":
                             sAdvData = arrItem[1];
                          sOut  = arrItem[3];
                            deleteField = "";
                            string replaceString = arrItem[2];
                            repString = arrItem[4];
                            string[] meChanges = new string[4] { "=" + sAdvData, replaceString, deleteField, repString };
                            int intTotal = 0;

                            objEdit.Change_Indicators(ref mData_Path, ref meChanges, ref intTotal);
                            continue;
                        // Columns 1 to 9 are required, with 8 and 9 integers. Columns 10 to 14 are
                        // optional and default to match case 1, an empty regex and 0 for reverse,
                        // fuzzy and copy-before. Swap_Fields gets three positional arrays built
                        // from them.
                        case "swap":
                            var swap_tag = arrItem[1];
                            var swap_subfields = arrItem[2];
                            var swap_newtag = arrItem[3];
                            var swap_newsubfield = arrItem[4];
                            var container1HasIndicator1 = arrItem[5];
                            var container1HasIndicator2 = arrItem[6];
                            var container1HasSubfield = arrItem[7];
                            var container1Regex = "";
                            var container1MaxOccurance = Convert.ToInt32(arrItem[8]);
                            var container1MaxSubfieldOccurance = Convert.ToInt32(arrItem[9]);
                            var container1MatchCase = 1;
                            var container1ReverseMatch = 0;
                            var container1FuzzyMatch = 0;
                            var container1Copy_BeforeController = 0;

                            if (arrItem.Length >= 11)
                            {
                                container1MatchCase = Convert.ToInt32(arrItem[10]);
                            }
                            if (arrItem.Length >= 12)
                            {
                                container1Regex = arrItem[11];
                            }
                            if (arrItem.Length >= 13)
                            {
                                container1ReverseMatch = Convert.ToInt32(arrItem[12]);
                            }

                            if (arrItem.Length >= 14)
                            {
                                container1FuzzyMatch = Convert.ToInt32(arrItem[13]);
                            }

                            if (arrItem.Length >= 15)
                            {
                                container1Copy_BeforeController = Convert.ToInt32(arrItem[14]);
                            }

                            // The first array holds tags and subfields plus the copy-before flag
                            // as text. The second holds the indicator, subfield and regex
                            // conditions plus the fuzzy flag as 'True' or 'False'. The int array
                            // holds the occurrence limits, match case and reverse flag.
                            string[] swap_container1Information = new string[] { swap_tag, swap_subfields, swap_newtag, swap_newsubfield, container1Copy_BeforeController.ToString() };
                            // An empty subfield list is sent as '**'.
                            if (swap_container1Information[1].Length == 0)
                                swap_container1Information[1] = "**";

                            string[] swap_container2Information = new string[5] { container1HasIndicator1, container1HasIndicator2, container1HasSubfield, container1Regex, "0" };

                            if (container1FuzzyMatch == 0) { swap_container2Information[4] = Convert.ToBoolean(0).ToString(); } else { swap_container2Information[4] = Convert.ToBoolean(1).ToString(); }


                            int[] swap_otherInformation = new int[4] { container1MaxOccurance, container1MaxSubfieldOccurance, container1MatchCase, container1ReverseMatch };
                            int swap_count = 0;
                            string swapString = objEdit.Swap_Fields(ref mData_Path, ref swap_container1Information, ref swap_container2Information, ref swap_otherInformation, ref swap_count);
                            if (swap_count > 0 && swapString.Trim().Length > 0)
                            {
                                mData_Path = swapString;
                            }
                            
                            Console.WriteLine("Swap Field Function Completed.\n" + swap_count.ToString() + " modifications were made.");

                            continue;
                        // Column 1 is expected as a ':'-separated field part and four coordinate
                        // parts, e.g. 'x:a:b:c:d'. A value without ':' prints a failure and skips
                        // the action. decimalParams only checks that form; ConvertToDecimalDegrees
                        // receives the raw column.
                        case "converttodecimal":
                          if (!String.IsNullOrEmpty(arrItem[1]))
                            {
                                string[] decimalParams = new string[4];
                                string swap_dec = arrItem[1];

                                string[] decimalTest = swap_dec.Split(":".ToCharArray());
                                if (decimalTest.Length > 1)
                                {
                                    decimalParams[0] = decimalTest[1];
                                    decimalParams[1] = decimalTest[2];
                                    decimalParams[2] = decimalTest[3];
                                    decimalParams[3] = decimalTest[4];
                                }
                                else { Console.WriteLine("Convert degrees to decimal degrees failed. Function requires the definition of a field and four coordinates."); continue; }
                                int decimalCount = 0;

                                string DecimalString = objEdit.ConvertToDecimalDegrees(mData_Path, arrItem[1], ref decimalCount);
                                // The working file changes and the message prints only when at
                                // least one conversion is counted.
                                if (decimalCount > 0)
                                {
                                    mData_Path = DecimalString;
                                    Console.WriteLine("Convert to Decimal Degrees completed.\n" + decimalCount.ToString() + " modifications made.");
                                }
                            }
                            else
                            {
                                Console.WriteLine("Convert degrees to decimal degrees failed. Task provided no field data for evaluation.");

                            }
                            continue;
                        // Column 1 names a UTF-8 mapping file in the config folder, read with
                        // byte-order-mark detection off. Lines containing a tab are 'from<TAB>to'
                        // pairs, and only the first mapping for each key is kept.
                        case "cleansmartcharacters":
                            Hashtable hashT = new Hashtable();
                            StreamReader sreader = new StreamReader(helpers.ConfigDataPath() + arrItem[1], Encoding.UTF8, false);
                            string textLine = "";
                            string regexFlag = "";

                            while (sreader.Peek() > -1)
                            {

                                textLine = sreader.ReadLine();
                                if (textLine.Trim().Length > 0)
                                {
                                    // Once a '#' line mentions regex but not basic, every later
                                    // key is stored with the '#regex_' prefix; e.g. a later pair
                                    // 'a<TAB>b' is stored as '#regex_a' with value 'b'. The prefix
                                    // is never cleared within the file.
                                    if (textLine.StartsWith("#") && textLine.ToLower().IndexOf("regex") > -1 && textLine.ToLower().IndexOf("basic") == -1)
                                    {
                                        regexFlag = "#regex_";
                                    }


                                    if (textLine.IndexOf("\t") > -1)
                                    {
                                        string[] lineParts = textLine.Split("\t".ToCharArray());
                                        {
                                            if (!hashT.ContainsKey(regexFlag + lineParts[0]))
                                            {
                                                hashT.Add(regexFlag + lineParts[0], lineParts[1]);
                                            }
                                        }
                                    }
                                }

                            }
                            sreader.Close();

                            string cleanString = "";
                            int numChanged = 0;
                            bool cleanSmartIT = false;
                          cleanString = objEdit.CleanSmartCharaters(mData_Path, hashT, ref cleanSmartIT, ref numChanged);

                             // Adoption here depends only on the cleanSmartIT flag set by the
                             // call, not on the count or the result text.
                             if (cleanSmartIT) { mData_Path = cleanString;
                                    Console.WriteLine("Smart Character Clean-up has completed. Characters Changed: " + numChanged.ToString());
                                    }
                            continue;
                        case "removeblanklines":
                            int rbc = 0;

                            string rbs = objEdit.RemoveBlankLines(ref mData_Path, ref rbc);
                            // Same rule as replace: a counted change and a non-blank result path
                            // are both needed before the working file moves.
                            if (rbc > 0 && rbs.Trim().Length > 0)
                            {
                                 mData_Path = rbs;
                            }

                            Console.WriteLine("Remove Blank Lines Processed.\n" + rbc.ToString() + " modifications made.");
                            continue;

                    }

                    

                }
                // If the working file differs from the destination, it is copied over the
                // destination, replacing any existing file; with no adopted changes this copies
                // the source itself. After task_list or rdahelper the working file already is the
                // destination, so nothing is copied unless a later action moved it.
                if (mData_Path != mOutput_Path) File.Copy(mData_Path, mOutput_Path, true);
            }
            catch (Exception)
            { throw; }
        }

    }
}
