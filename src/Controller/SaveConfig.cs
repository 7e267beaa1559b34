/*
 * Copies the state of WPF checkboxes, radio buttons, text boxes and collections into a list of
 * YamlStages, where each stage holds YamlTask entries whose inputs are kept as a
 * Dictionary<object, object>. SaveCheckboxTask adds a task to a stage or removes it. The other
 * methods return early unless Utils.TaskExists finds their task in the stage, so a task's inputs
 * are saved only after the task has been added. Those methods find the task and change or replace
 * its inputs dictionary. Methods that return a string give a resource message when the input is
 * rejected and null when the save went through or was skipped.
 */
using EC2InitAgentSettingsUI.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace EC2InitAgentSettingsUI.Controller
{
    class SaveConfig
    {
        /// <summary>
        /// Shared by every method except SaveTextboxWallpaper, whose Utils parameter hides this
        /// field.
        /// </summary>
        Utils utils = new Utils();
        /// <summary>
        /// Saves checkbox task config info to yaml
        /// </summary>
        internal void SaveCheckboxTask(List<YamlStages> stages, StagesEnum.Stage stagename, TasksEnum.Task taskname, CheckBox checkboxname)
        {
            // A checked box makes sure the task is listed under the stage, and an unchecked box
            // removes it.
            if (checkboxname.IsChecked.GetValueOrDefault())
            {
                // Three cases add the task: the stage is missing, so a new stage is created with
                // just this task; the stage has a null task list, so a new list is made; or the
                // stage lacks this task, so it is appended. If the task is already there, nothing
                // changes, so repeated calls never duplicate it.
                if (stages == null || !stages.Exists(x => x.stage == stagename.ToString()))
                {
                    YamlStages newEntryStage = new YamlStages();
                    newEntryStage.stage = stagename.ToString();
                    newEntryStage.tasks = new List<YamlTask>();
                    YamlTask newEntryTasks = new YamlTask();
                    newEntryTasks.task = taskname.ToString();
                    newEntryStage.tasks.Add(newEntryTasks);
                    stages.Add(newEntryStage);
                }
                else if (stages.Find(x => x.stage == stagename.ToString()).tasks == null)
                {
                    YamlStages temp = stages.Find(x => x.stage == stagename.ToString());
                    temp.tasks = new List<YamlTask>();
                    YamlTask newEntryTasks = new YamlTask();
                    newEntryTasks.task = taskname.ToString();
                    temp.tasks.Add(newEntryTasks);
                }
                else if (!stages.Find(x => x.stage == stagename.ToString()).tasks.Exists(y => y.task == taskname.ToString()))
                {
                    YamlTask newEntryTasks = new YamlTask();
                    newEntryTasks.task = taskname.ToString();
                    YamlStages temp = stages.Find(x => x.stage == stagename.ToString());
                    temp.tasks.Add(newEntryTasks);
                }
            }
            else
            {
                // The unchecked path returns quietly when the stage, its task list or the task is
                // missing.
                var temp = stages.Find(x => x.stage == stagename.ToString());
                if (temp == null)
                    return;
                var tasks = temp.tasks;
                if (tasks == null)
                    return;
                var temp2 = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == taskname.ToString());
                if (temp2 == null)
                    return;
                if (tasks.Exists(y => y.task == taskname.ToString()))
                {
                    tasks.Remove(temp2);
                }
                // A stage left with no tasks is removed as a whole, so an empty stage is never
                // kept. For example, unchecking the only task of a stage deletes that stage.
                if (tasks.Count == 0)
                {
                    stages.Remove(temp);
                }
            }
        }

        /// <summary>
        /// Saves the reboot checkbox value for setHostName
        /// </summary>
        internal void SaveCheckboxReboot(List<YamlStages> stages, StagesEnum.Stage stagename, CheckBox checkboxname)
        {
            if (!utils.TaskExists(stages, stagename, TasksEnum.Task.setHostName))
            {
                return;
            }
            YamlTask yamlTask = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setHostName.ToString());
            // A null inputs value becomes a new dictionary, and only the "reboot" key is
            // overwritten, so other keys such as hostName are kept.
            Dictionary<object, object> temp = (Dictionary<object, object>)yamlTask.inputs ?? new Dictionary<object, object>();
            temp["reboot"] = checkboxname.IsChecked.GetValueOrDefault();
            yamlTask.inputs = temp;
        }

        /// <summary>
        /// Saves the WallpaperInformation checkboxes value for setWallpaper
        /// </summary>
        internal void SaveCheckboxWallpaperAttributes(List<YamlStages> stages, StagesEnum.Stage stagename, CheckBox checkboxname, string attribute)
        {
            if (!utils.TaskExists(stages, stagename, TasksEnum.Task.setWallpaper))
            {
                return;
            }
            YamlTask yamlTask = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setWallpaper.ToString());
            Dictionary<object, object> inputs = (Dictionary<object, object>)yamlTask.inputs;
            // With no inputs yet, the dictionary starts with an empty "attributes" list.
            if (inputs == null)
            {
                inputs = new Dictionary<object, object>()
                {
                    {"attributes", new List<object>() }
                };
            }

            // An existing non-null attributes list is edited in place. Otherwise a fresh list is
            // used and stored at the end.
            List<object> attributeData = new List<object>();
            if (inputs.ContainsKey("attributes"))
            {
                if (inputs["attributes"] == null)
                {
                    inputs["attributes"] = new List<object>();
                }
                else
                {
                    attributeData = (List<object>)inputs["attributes"];
                }
            }
            // Checking adds the attribute once. Unchecking removes it, and removing an absent
            // attribute does nothing.
            if (checkboxname.IsChecked.GetValueOrDefault())
            {
                if (!attributeData.Contains(attribute))
                {
                    attributeData.Add(attribute);
                }
            }
            else
            {
                attributeData.Remove(attribute);
            }
            // An empty list drops the key, so no empty attributes entry is kept. For example,
            // ["a"] with "a" unchecked becomes empty and "attributes" is removed.
            if (attributeData.Count == 0)
            {
                inputs.Remove("attributes");
            }
            else
            {
                inputs["attributes"] = attributeData;
            }
            yamlTask.inputs = inputs;
        }

        /// <summary>
        /// Saves the admin username from RDP Yaml
        /// </summary>
        internal void SaveTextboxAdminUser(List<YamlStages> stages, StagesEnum.Stage stagename, TextBox textboxname)
        {
            if (!utils.TaskExists(stages, stagename, TasksEnum.Task.setAdminAccount))
            {
                return;
            }
            YamlTask yamlTask = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setAdminAccount.ToString());
            Dictionary<object, object> temp = (Dictionary<object, object>)yamlTask.inputs;
            if (temp == null)
            {
                temp = new Dictionary<object, object>()
                  {
                     {"name", textboxname.Text }
                  };
            }
            else
            {
                temp["name"] = textboxname.Text;
            }
            // Clearing the text box removes "name". With null inputs and empty text, this leaves
            // an empty dictionary as the inputs.
            if ((temp["name"] == null) || (temp["name"].ToString() == string.Empty))
                temp.Remove("name");
            yamlTask.inputs = temp;
        }

        /// <summary>
        /// Saves the wallpaper path from RDP Yaml
        /// </summary>
        internal string SaveTextboxWallpaper(Utils utils, List<YamlStages> stages, StagesEnum.Stage stagename, TextBox textboxname)
        {
            // Returns a resource message when the path is rejected, and null otherwise.
            if (!utils.TaskExists(stages, stagename, TasksEnum.Task.setWallpaper))
            {
                return null;
            }
            YamlTask yamlTask = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setWallpaper.ToString());
            Dictionary<object, object> temp = (Dictionary<object, object>)yamlTask.inputs;
            // When the task has no inputs yet, the text is stored without checks, and an empty
            // value is removed below.
            if (temp == null)
            {
                temp = new Dictionary<object, object>()
                  {
                     {"path", textboxname.Text }
                  };
            }
            else
            {
                // When inputs already exist, an empty path or a path with no file on disk returns
                // a message before anything is changed.
                if (textboxname.Text == string.Empty)
                {
                    return Properties.Resources.EmptyWallpaperPath;
                }
                else if (!System.IO.File.Exists(textboxname.Text))
                {
                    return Properties.Resources.InvalidWallpaperPath;
                }
                temp["path"] = textboxname.Text;
            }
            if ((temp["path"] == null) || (temp["path"].ToString() == string.Empty))
                temp.Remove("path");
            yamlTask.inputs = temp;
            return null;
        }

        /// <summary>
        /// Saves the radio button value from RDP Yaml
        /// </summary>
        internal void SaveRadioButtonPassword(List<YamlStages> stages, StagesEnum.Stage stagename, RadioButton donothing, RadioButton random, RadioButton specify, PasswordBox passworddata, String encryptedData, String decryptionKeyPath)
        {
            if (!utils.TaskExists(stages, stagename, TasksEnum.Task.setAdminAccount))
            {
                return;
            }
            // The whole "password" entry is replaced by this new dictionary, so keys from an
            // earlier type are dropped. For example, switching from encrypted to random leaves
            // only type "random".
            Dictionary<string, string> password = new Dictionary<string, string>();
            // The radio buttons are checked in order: random, then specify, then doNothing, and
            // the first one checked wins.
            if (random.IsChecked.GetValueOrDefault())
            {
                password["type"] = "random";
            }
            else if (specify.IsChecked.GetValueOrDefault())
            {
                password["type"] = "static";
                // An empty password box writes type "static" with no "data" key.
                if (passworddata.Password != string.Empty)
                    password["data"] = passworddata.Password;
            }
            else if (donothing.IsChecked.GetValueOrDefault())
            {
                password["type"] = "doNothing";
            }
            else
            {
                // With no radio button checked, a loaded encrypted password is written back; it
                // needs both values to be non-empty, else the existing entry is left as it is.
                if (!String.IsNullOrEmpty(encryptedData) && !String.IsNullOrEmpty(decryptionKeyPath))
                {
                    password["type"] = "encrypted";
                    password["encryptedData"] = encryptedData;
                    password["decryptionKeyPath"] = decryptionKeyPath;
                }
                else
                {
                    return;
                }
            }
            YamlTask yamlTask = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setAdminAccount.ToString());
            Dictionary<object, object> temp = (Dictionary<object, object>)yamlTask.inputs;
            if (temp == null)
            {
                temp = new Dictionary<object, object>()
                  {
                     {"password", password }
                  };
            }
            else
            {
                temp["password"] = password;
            }
            yamlTask.inputs = temp;
        }

        /// <summary>
        /// Saves the radio button value from Hostname Yaml
        /// </summary>
        internal string SaveRadioButtonComputerName(List<YamlStages> stages, StagesEnum.Stage stagename, RadioButton customOption, TextBox computerNameData)
        {
            if (!utils.TaskExists(stages, stagename, TasksEnum.Task.setHostName))
            {
                return null;
            }
            // Checking before the task lookup leaves the inputs untouched when the custom name is
            // empty.
            if (customOption.IsChecked.GetValueOrDefault() && computerNameData.Text == string.Empty)
            {
                return Properties.Resources.EmptyComputerName;
            }
            YamlTask yamlTask = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == TasksEnum.Task.setHostName.ToString());
            Dictionary<object, object> temp = (Dictionary<object, object>)yamlTask.inputs ?? new Dictionary<object, object>();
            // Only an explicit false removes hostName. A null (indeterminate) state falls to the
            // next branch, which stores a non-empty name.
            if (customOption.IsChecked == false)
                temp.Remove("hostName");
            else if (computerNameData.Text != string.Empty)
                temp["hostName"] = computerNameData.Text;

            yamlTask.inputs = temp;
            return null;
        }

        /// <summary>
        /// Saves the radio button value from initializeVolumes task
        /// </summary>
        internal string SaveInitiliazeVolumes(List<YamlStages> stages, StagesEnum.Stage stagename, RadioButton all, RadioButton devices, ObservableCollection<YamlInitializeVolumesInputsItems> drives)
        {
            TasksEnum.Task taskname = TasksEnum.Task.initializeVolume;
            if (!utils.TaskExists(stages, stagename, taskname))
            {
                return null;
            }
            YamlTask yamlTask = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == taskname.ToString());
            // A new dictionary replaces all earlier inputs, so if neither radio button is checked
            // the task ends up with empty inputs.
            Dictionary<object, object> temp = new Dictionary<object, object>();
            if (all.IsChecked.GetValueOrDefault())
            {
                temp["initialize"] = "all";
            }
            else if (devices.IsChecked.GetValueOrDefault())
            {
                temp["initialize"] = "devices";
                // The loop walks backwards so that RemoveAt does not skip the item that shifts
                // into the freed index. Blank rows are removed from the caller's collection
                // itself.
                for (int i = drives.Count - 1; i >= 0; i--)
                {
                    if (drives[i].Empty())
                        drives.RemoveAt(i);
                }
                // If no device remains, the method returns the message and the task's inputs stay
                // as they were.
                if (drives.Count == 0)
                    return Properties.Resources.EnterOneDevice;
                // The collection itself is stored, not a copy, so later edits to it show up in the
                // inputs.
                temp["devices"] = drives;
            }
            yamlTask.inputs = temp;
            return null;
        }

        /// <summary>
        /// Saves the dnsSuffix values
        /// </summary>
        internal void SaveDnsSuffix(List<YamlStages> stages, StagesEnum.Stage stagename, CheckBox dnsCheckbox, ObservableCollection<YamlDnsSuffix> suffixes)
        {
            TasksEnum.Task taskname = TasksEnum.Task.setDnsSuffix;
            if (!utils.TaskExists(stages, stagename, taskname))
            {
                return;
            }
            YamlTask yamlTask = stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == taskname.ToString());
            // Inputs are rebuilt each time. An unchecked box or an empty or null suffix collection
            // leaves the task with an empty dictionary.
            Dictionary<object, object> temp = new Dictionary<object, object>();
            ObservableCollection<string> suffixesList = new ObservableCollection<string>();
            if (dnsCheckbox.IsChecked.GetValueOrDefault() && suffixes != null && suffixes.Count != 0)
            {
                foreach (YamlDnsSuffix suffix in suffixes)
                {
                    // Only each entry's suffix string is kept, in collection order.
                    suffixesList.Add(suffix.suffix);
                }
                temp["suffixes"] = suffixesList;
            }
            yamlTask.inputs = temp;
        }

        /// <summary>
        /// Saves the wallpaper instance tag options.
        /// </summary>
        internal string SaveWallpaperInstanceTagSelections(List<YamlStages> stages, StagesEnum.Stage stage, ComboBox instanceTagsSelection, TextBox tagFilter)
        {
            TasksEnum.Task taskname = TasksEnum.Task.setWallpaper;
            if (!utils.TaskExists(stages, stage, taskname))
            {
                return null;
            }
            YamlTask yamlTask = stages.Find(z => z.stage == stage.ToString()).tasks.Find(y => y.task == taskname.ToString());
            Dictionary<object, object> configuration = (Dictionary<object, object>)yamlTask.inputs;

            if (configuration == null)
            {
                configuration = new Dictionary<object, object>();
            }

            // The selected value is compared as a string with the resource option texts. ShowAll
            // stores a keyword, Filtered stores a parsed tag list, and any other choice removes
            // "instanceTags".
            if (Properties.Resources.WallpaperInstanceTagOptionShowAll.Equals(instanceTagsSelection.SelectedValue.ToString()))
            {
                configuration["instanceTags"] = Properties.Resources.WallpaperInstanceTagKeywordShowAll;
            }
            else if (Properties.Resources.WallpaperInstanceTagOptionFiltered.Equals(instanceTagsSelection.SelectedValue.ToString()))
            {
                List<string> tags = new List<string>();

                // CRLF is changed to LF before splitting, so both line endings work. Blank lines
                // are skipped, so "a\r\n\r\nb" gives ["a", "b"].
                foreach (var tag in tagFilter.Text.Replace("\r\n", "\n").Split('\n'))
                {
                    if (tag.Length == 0)
                    {
                        continue;
                    }
                    // Allowed characters are a–z, '@' and A–Z, 0–9 and ':', the range '+' to '.'
                    // (which is '+', ',', '-', '.'), '=' and '_'. Any other character, such as a
                    // space, rejects the whole save.
                    bool invalidTag = !tag.All(c => ('a' <= c && c <= 'z') || ('@' <= c && c <= 'Z') || ('0' <= c && c <= ':') || ('+' <= c && c <= '.')  || c == '=' || c == '_');
                    if (invalidTag)
                    {
                        return Properties.Resources.WallpaperInstanceTagFilterInvalid;
                    }
                    // Only these exact names are refused. A tag such as "a.b" is accepted.
                    bool invalidTagName = tag.Equals(".") || tag.Equals("..") || tag.Equals("_index");
                    if (invalidTagName)
                    {
                        return Properties.Resources.WallpaperInstanceTagFilterDisallowed;
                    }
                    tags.Add(tag);
                }

                // The checks below run after every line has passed. Each early return happens
                // before configuration is changed, so the stored inputs stay as they were.
                if (tags.Count == 0)
                {
                    return Properties.Resources.EmptyWallpaperInstanceTagFilter;
                }

                // Duplicates are found with default string equality, which is case-sensitive, so
                // "Name" and "name" both pass.
                bool hasDuplicates = tags.GroupBy(x => x).Any(g => g.Count() > 1);
                if (hasDuplicates)
                {
                    return Properties.Resources.EmptyWallpaperInstanceTagDuplicates;
                }

                configuration["instanceTags"] = tags;
            }
            else
            {
                configuration.Remove("instanceTags");
            }

            // The dictionary is assigned back even when it is the same object, which covers the
            // case where it was newly created for null inputs.
            yamlTask.inputs = configuration;
            return null;
        }
    }
}
