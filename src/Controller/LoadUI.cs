/*
 * Fills WPF controls from a parsed YAML settings model, which is a list of stages, each holding
 * tasks whose `inputs` are loosely typed objects. Each method checks a stage and task pair through
 * the shared Utils instance, then finds that task's `inputs` and casts them to Dictionary<object,
 * object>. It reads known keys from them to set checkboxes, text boxes, radio buttons, a combo box
 * or data grids. The methods do not depend on one another. The grid loaders append to
 * ObservableCollections owned by the caller and then bind them as ItemsSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using EC2InitAgentSettingsUI.Model;
using EC2InitAgentSettingsUI.Properties;

namespace EC2InitAgentSettingsUI.Controller
{
    /// <summary>
    /// Stateless apart from the Utils helper, so one instance can load any number of controls in
    /// any order.
    /// </summary>
    class LoadUI
    {
        /// <summary>
        /// Shared by every method for the TaskExists and InputExists checks that run before any
        /// dictionary lookup.
        /// </summary>
        private Utils utils = new Utils();

        // scans yaml model and sets checkboxes that have a corresponding task in the yaml file
        internal void ProcessCheckboxTask(List<YamlStages> stages, StagesEnum.Stage stagename, TasksEnum.Task taskname, CheckBox checkboxname)
        {
            // Only the presence of the task matters here, and its inputs are never read, so a task
            // listed with empty or unrelated inputs still checks the box.
            bool exists = utils.TaskExists(stages, stagename, taskname);

            if (exists == false)
            {
                checkboxname.IsChecked = false;
            }
            else
                checkboxname.IsChecked = true;
        }

        // scans yaml model and sets checkboxes that have a corresponding input task in the yaml file
        internal void ProcessCheckboxInput(List<YamlStages> stages, StagesEnum.Stage stagename, TasksEnum.Task taskname,
            CheckBox checkboxname, string inputname)
        {
            // The lookup chain below dereferences the Find results directly, so it relies on this
            // check having found the stage and task.
            bool exists = utils.InputExists(stages, stagename, taskname);

            if (exists == false)
            {
                checkboxname.IsChecked = false;
                return;
            }

            // List.Find returns the first match, so if a stage or task name appears twice only the
            // first entry is read.
            object data = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == taskname.ToString()).inputs;

            // The direct cast throws InvalidCastException when the inputs are anything other than
            // a Dictionary<object, object>.
            Dictionary<object, object> dictionaryData = (Dictionary<object, object>)data;

            // Compared as text, so only a lowercase "true" checks the box; "True", "yes" or no
            // such input leave it unchecked.
            if (dictionaryData.ContainsKey(inputname) && dictionaryData[inputname].ToString() == "true")
                checkboxname.IsChecked = true;
            else
                checkboxname.IsChecked = false;    
        }

        // scans yaml model and sets checkboxes that have a corresponding input task for wallpaper attribute in the yaml file
        internal void ProcessCheckboxWallpaperAttributes(List<YamlStages> stages, StagesEnum.Stage stagename,
            CheckBox checkboxname, string attribute)
        {
            // Unlike ProcessCheckboxInput, a missing wallpaper input returns without touching the
            // checkbox, so it keeps whatever state it already had.
            bool exists = utils.InputExists(stages, stagename, TasksEnum.Task.setWallpaper);

            if (exists == false)
            {
                return;
            }

            object data = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setWallpaper.ToString()).inputs;

            Dictionary<object, object> dictionaryData = (Dictionary<object, object>)data;

            List<object> attributeList;

            if (dictionaryData.ContainsKey("attributes"))
            {
                // The value under "attributes" must be a sequence parsed as List<object>, and a
                // single scalar value would fail this cast.
                attributeList = (List<object>)dictionaryData["attributes"];
            }
            else
            {
                // if there is no attributes key, attribute scan can be skipped, even though wallpaper exists
                return;
            }

            // Contains uses object.Equals, so matching is exact and case-sensitive: an attribute
            // "hostName" matches a list entry "hostName" but not "HostName".
            if (attributeList.Contains(attribute))
            {
                checkboxname.IsChecked = true;
            }
            else
            {
                checkboxname.IsChecked = false;
            }

            
        }


        // scans yaml model and sets textboxes that have a corresponding random text input in the yaml file
        internal void ProcessTextbox(List<YamlStages> stages, StagesEnum.Stage stagename, TasksEnum.Task taskname,
            TextBox textboxname, string input)
        {
            // Both the task and its inputs must exist, and the text box is left unchanged when
            // either is absent.
            bool exists = utils.TaskExists(stages, stagename, taskname);

            if (exists == false)
            {
                return;
            }

            bool correctobjectexists = utils.InputExists(stages, stagename, taskname);

            if (correctobjectexists == false)
            {
                return;
            }

            object data = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == taskname.ToString()).inputs;

            Type objectType = data.GetType();
            // Inputs given as a list or plain string fail this generic Dictionary<,> check and
            // return quietly instead of reaching the cast.
            bool istypedictionary = objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>);
            
            if (!istypedictionary)
            {
                return;
            }

            Dictionary<object, object> dictionaryData = (Dictionary<object, object>)data;

            if (dictionaryData.ContainsKey(input))
            {
                // The key is present, so the value is cast straight to string; a non-string value
                // throws here, while a missing key leaves the text box as it was.
                textboxname.Text = (string)dictionaryData[input];
            }
            

        }


        /// <summary>
        /// Selects one of three radio buttons from the setAdminAccount password settings, or
        /// returns encrypted values through the out parameters. Both out strings start empty and
        /// are filled only for type "encrypted", so callers get empty strings in every other case.
        /// </summary>
        internal void ProcessRadioButtonPassword(List<YamlStages> stages, StagesEnum.Stage stagename,
            RadioButton donothing, RadioButton random, RadioButton specify, PasswordBox passworddata,
            out string encryptedData, out string decryptionKeyPath)
        {
            encryptedData = "";
            decryptionKeyPath = "";

            bool exists = utils.TaskExists(stages, stagename, TasksEnum.Task.setAdminAccount);

            if (exists == false)
            {
                donothing.IsChecked = true;
                return;
            }

            bool correctobjectexists = utils.InputExists(stages, stagename, TasksEnum.Task.setAdminAccount);

            if (correctobjectexists == false)
            {
                donothing.IsChecked = true;
                return;
            }

            object data = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setAdminAccount.ToString()).inputs;

            Type objecttype = data.GetType();
            bool istypedictionary = objecttype.IsGenericType && objecttype.GetGenericTypeDefinition() == typeof(Dictionary<,>);
            
            if (!istypedictionary)
            {
                return;
            }

            Dictionary<object,object> dictionaryData = (Dictionary<object, object>)data;

            if (dictionaryData == null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.NoDataPassword, Properties.Resources.Warning);
                return;
            }

            // From here each missing piece of password data shows a warning box and returns,
            // leaving all radio buttons and the password box unchanged.
            if (!dictionaryData.ContainsKey("password"))
            {
                System.Windows.MessageBox.Show(Properties.Resources.NoDataPassword, Properties.Resources.Warning);
                return;
            }

            // The "password" value must itself be a mapping holding at least a "type" key.
            Dictionary<object, object> password = (Dictionary<object,object>)dictionaryData["password"];

            if (password == null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.NoDataPassword, Properties.Resources.Warning);
                return;
            }

            if (!password.ContainsKey("type"))
            {
                System.Windows.MessageBox.Show(Properties.Resources.NoDataPassword, Properties.Resources.Warning);
                return;
            }

            string type = (string)password["type"];


            // The comparisons are exact and case-sensitive, and an unrecognised type sets no radio
            // button. For "encrypted", no button is chosen and only the out values are set; both
            // keys must exist, because the indexer throws KeyNotFoundException otherwise.
            if (type == "random")
                random.IsChecked = true;
            else if (type == "static")
            {
                specify.IsChecked = true;
                if (!password.ContainsKey("data"))
                {   // this should've been thrown by schema validation
                    return;
                }
                // The static password text goes into the PasswordBox so it is masked in the UI.
                passworddata.Password = (string)password["data"];
            }
            else if (type == "encrypted")
            {
                encryptedData = (string)password["encryptedData"];
                decryptionKeyPath = (string)password["decryptionKeyPath"];
            }
            else if (type == "doNothing")
            {
                donothing.IsChecked = true;
            }
        }

        /// <summary>
        /// Chooses between the IP-based and custom computer name options. The IP option is the
        /// default whenever the setHostName task or its inputs are missing.
        /// </summary>
        internal void ProcessRadioButtonComputerName(List<YamlStages> stages, StagesEnum.Stage stagename,
            RadioButton ipOption, RadioButton customOption, TextBox computerNameData)
        {
            bool exists = utils.TaskExists(stages, stagename, TasksEnum.Task.setHostName);

            if (exists == false)
            {
                ipOption.IsChecked = true;
                return;
            }

            bool correctobjectexists = utils.InputExists(stages, stagename, TasksEnum.Task.setHostName);

            if (correctobjectexists == false)
            {
                ipOption.IsChecked = true;
                return;
            }

            object data = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setHostName.ToString()).inputs;

            Type objectType = data.GetType();
            bool istypedictionary = objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>);

            if (!istypedictionary)
            {
                // Non-dictionary inputs return without checking either radio button.
                return;
            }

            Dictionary<object, object> dictionaryData = (Dictionary<object, object>)data;

            if (dictionaryData.ContainsKey("hostName"))
            {
                customOption.IsChecked = true;
                computerNameData.Text = (string)dictionaryData["hostName"];
            }
            else
            {
                ipOption.IsChecked = true;
            }
        }

        internal void ProcessRadioButtonVolumes(List<YamlStages> stages, StagesEnum.Stage stagename,
            RadioButton initall, RadioButton initdevices)
        {
            // A missing initializeVolume task selects initialize-all, but if the task exists with
            // null inputs the method returns with neither option set.
            bool exists = utils.TaskExists(stages, stagename, TasksEnum.Task.initializeVolume);

            if (exists == false)
            {
                initall.IsChecked = true;
                return;
            }

            object data = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.initializeVolume.ToString()).inputs;

            if (data == null)
            {
                return;
            }

            Type objectType = data.GetType();
            bool istypedictionary = objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>);

            if (!istypedictionary)
            {
                return;
            }

            Dictionary<object, object> dictionaryData = (Dictionary<object, object>)data;

            // "initialize" must be present, because the Dictionary indexer throws
            // KeyNotFoundException for a missing key.
            object initialize = dictionaryData["initialize"];

            // "default" also selects initialize-all, and any other value leaves both radio buttons
            // as they were.
            switch (initialize.ToString())
            {
                case "all":
                    initall.IsChecked = true;
                    break;
                case "devices":
                    initdevices.IsChecked = true;
                    break;
                case "default":
                    initall.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Always reads the postReady stage rather than taking a stage argument. Rows are appended
        /// to the caller's `drives` collection, which is never cleared here, so loading twice
        /// duplicates them.
        /// </summary>
        internal void ProcessDrivesDataGrid(System.Collections.ObjectModel.ObservableCollection<YamlInitializeVolumesInputsItems> drives, List<YamlStages> stages, RadioButton initall, DataGrid DG1)
        {
            bool exists = utils.TaskExists(stages, StagesEnum.Stage.postReady, TasksEnum.Task.initializeVolume);

            if (exists == false)
            {
                return;
            }

            object data = stages.Find(x => x.stage == StagesEnum.Stage.postReady.ToString()).tasks.Find(y => y.task == TasksEnum.Task.initializeVolume.ToString()).inputs;

            if(data == null)
            {
                return;
            }

            Dictionary<object, object> dictionaryData = (Dictionary<object, object>)data;

            // Anything other than "all", including "default", is treated as a device list and
            // reads the "devices" key when there is one.
            string initialize = dictionaryData["initialize"].ToString();

            if (initialize == "all")
            {
                initall.IsChecked = true;
            }
            else
            {
                // TryGetValue leaves `devices` null when the key is missing, and that path returns
                // before ItemsSource is set.
                dictionaryData.TryGetValue("devices", out object devices);

                if(devices == null)
                {
                    return;
                }

                foreach (object device in (List<object>)devices)
                {
                    // Each device entry must be a mapping. Any missing field becomes an empty
                    // string so the grid shows a blank cell: for example, {device: xvdf, letter:
                    // D} yields name "" and partition "".
                    Dictionary<object, object> dict = (Dictionary<object, object>)device;

                    YamlInitializeVolumesInputsItems drvdata = new YamlInitializeVolumesInputsItems();

                    if (dict.ContainsKey("device"))
                    {
                        drvdata.device = dict["device"].ToString();
                    }
                    else
                    {
                        drvdata.device = "";
                    }

                    if (dict.ContainsKey("name"))
                    {
                        drvdata.name = dict["name"].ToString();
                    }
                    else
                    {
                        drvdata.name = "";
                    }

                    if (dict.ContainsKey("letter"))
                    {
                        drvdata.letter = dict["letter"].ToString();
                    }
                    else
                    {
                        drvdata.letter = "";
                    }

                    if (dict.ContainsKey("partition"))
                    {
                        drvdata.partition = dict["partition"].ToString();
                    }
                    else
                    {
                        drvdata.partition = "";
                    }

                    drives.Add(drvdata);

                }
                // The grid is bound only after all rows are added, and only on the device-list
                // path.
                DG1.ItemsSource = drives;
            }
        }

        /// <summary>
        /// Reads the preReady setDnsSuffix task and appends one row per suffix to the caller's
        /// collection, which is not cleared first. The "suffixes" key must exist or the indexer
        /// throws, and a null value returns without binding the grid.
        /// </summary>
        internal void ProcessDnsDataGrid(System.Collections.ObjectModel.ObservableCollection<YamlDnsSuffix> suffixes, List<YamlStages> stages, DataGrid DG)
        {
            bool exists = utils.TaskExists(stages, StagesEnum.Stage.preReady, TasksEnum.Task.setDnsSuffix);

            if (exists == false)
            {
                return;
            }

            object data = stages.Find(x => x.stage == StagesEnum.Stage.preReady.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setDnsSuffix.ToString()).inputs;

            if (data == null)
            {
                return;
            }

            Dictionary<object, object> dictionaryData = (Dictionary<object, object>)data;

            object suffixList = dictionaryData["suffixes"];

            if(suffixList == null)
            {
                return;
            }

            // The list must parse as List<object>, and each element is stored through ToString, so
            // non-string entries appear as their text form.
            foreach (object suffix in (List<object>)suffixList)
            {
                YamlDnsSuffix suffixdata = new YamlDnsSuffix();
                suffixdata.suffix = suffix.ToString();
                suffixes.Add(suffixdata);
            }
            DG.ItemsSource = suffixes;
        }

        // Sets the values for the WallpaperInstanceTags fields (combobox, textbox)
        internal void ProcessWallpaperInstanceTagsFields(
            List<YamlStages> stages,
            ComboBox instanceTagsComboBox,
            TextBox filterTextBox
        )
        {
            // These defaults (disabled option, empty filter) are what gets written when the task,
            // inputs or "instanceTags" key is missing.
            string combboxOption = Properties.Resources.WallpaperInstanceTagOptionDisabled;
            string textboxValue = string.Empty;

            bool taskKeyExists = utils.TaskExists(stages, StagesEnum.Stage.preReady, TasksEnum.Task.setWallpaper);
            bool wallpaperInputKeyExists = utils.InputExists(stages, StagesEnum.Stage.preReady, TasksEnum.Task.setWallpaper);
            
            if (taskKeyExists && wallpaperInputKeyExists) {
                // extract wallpaper data instanceTags
                object data = stages.Find(x => x.stage == StagesEnum.Stage.preReady.ToString())
                    .tasks
                    .Find(y => y.task == TasksEnum.Task.setWallpaper.ToString())
                    .inputs;

                Type objecttype = data.GetType();
                bool istypedictionary = objecttype.IsGenericType && objecttype.GetGenericTypeDefinition() == typeof(Dictionary<,>);

                if (istypedictionary)
                {
                    Dictionary<object, object> dictionaryData = (Dictionary<object, object>)data;

                    if (dictionaryData.ContainsKey("instanceTags"))
                    {
                        Type dataType = dictionaryData["instanceTags"].GetType();

                        // Show-all is recognised only when the value is a string equal to the
                        // resource keyword, and that comparison is ordinal and case-sensitive.
                        if (dataType.Equals(typeof(string)) && Properties.Resources.WallpaperInstanceTagKeywordShowAll.Equals(dictionaryData["instanceTags"] as string))
                        {
                            // Show all option
                            combboxOption = Properties.Resources.WallpaperInstanceTagOptionShowAll;
                        }
                        else if (dataType.IsGenericType && dataType.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            // filtered option
                            List<object> instanceTagsList = (List<object>)dictionaryData["instanceTags"];
                            combboxOption = Properties.Resources.WallpaperInstanceTagOptionFiltered;
                            // string.Join calls ToString on each tag and puts one tag per line,
                            // then Replace strips every space, including spaces inside a tag:
                            // ["Name", "Env Type"] becomes "Name\nEnvType".
                            textboxValue = string.Join("\n", instanceTagsList.ToArray()).Replace(" ", "");
                        }
                        else {
                            // unknown/unsupported datatype
                            textboxValue = dataType.ToString();
                        }
                    }
                }
            }
            // Both controls are assigned once at the end, so every path, including early misses,
            // overwrites whatever they held before.
            instanceTagsComboBox.SelectedValue = combboxOption;
            filterTextBox.Text = textboxValue;
        }

    }





}
