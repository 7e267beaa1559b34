/*
 * Reads the agent's config file, fills the window's controls from its stages, and turns the
 * controls back into a config document written in the same format the file was read in, JSON or
 * YAML. At startup the constructor checks for the agent, the config and the unattend file, then
 * LoadDataUI pushes the parsed stages into the controls through LoadUI. Save, Exit and both
 * shutdown buttons call SerializeConfig, which writes control values back into the shared stages
 * list through SaveConfig, gathers validation errors and builds the document. ConfigChanged
 * compares that document with originalDoc, the file text as last read from disk. For YAML output,
 * an emission visitor drops empty collections and nulls.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using YamlDotNet.Core;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Security;
using System.Collections.ObjectModel;
using EC2InitAgentSettingsUI.Model;
using EC2InitAgentSettingsUI.Properties;

namespace EC2InitAgentSettingsUI
{
    /// <summary>
    /// Chained into the YamlDotNet serializer in buildConfigDocumentFromStages so that empty lists
    /// and null properties are left out of the saved YAML. Because string is IEnumerable, an empty
    /// string value is skipped the same way.
    /// </summary>
    public sealed class YamlIEnumerableSkipEmptyObjectGraphVisitor :
       YamlDotNet.Serialization.ObjectGraphVisitors.ChainedObjectGraphVisitor
    {
        public YamlIEnumerableSkipEmptyObjectGraphVisitor(YamlDotNet.Serialization.IObjectGraphVisitor<YamlDotNet.Core.IEmitter> nextVisitor)
            : base(nextVisitor) { }

        /// <summary>
        /// Runs before each value is emitted, and returning false skips the value. For a collection
        /// it opens an enumerator and asks for one element: a list with no items returns false,
        /// while a list with one item goes on to the next visitor. Values that are not collections
        /// always pass through.
        /// </summary>
        public override bool Enter( YamlDotNet.Serialization.IObjectDescriptor value, YamlDotNet.Core.IEmitter context)
        {
            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(value.Value.GetType()))
            {
                System.Collections.IEnumerable enumerable = (System.Collections.IEnumerable)value.Value;
                if (enumerable.GetEnumerator().MoveNext())
                {
                    return base.Enter(value, context);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return base.Enter(value, context);
            }
        }

        /// <summary>
        /// Property version: a null value returns false, so the property's key is not written
        /// either. An empty collection also keeps result false. Only the two branches that call
        /// base can return true.
        /// </summary>
        public override bool EnterMapping(YamlDotNet.Serialization.IPropertyDescriptor key, YamlDotNet.Serialization.IObjectDescriptor value, YamlDotNet.Core.IEmitter context)
        {
            bool result = false;
            if (value.Value == null)
                return result;
            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(value.Value.GetType()))
            {
                System.Collections.IEnumerable enumerable = (System.Collections.IEnumerable)value.Value;
                if (enumerable.GetEnumerator().MoveNext())
                {
                    result = base.EnterMapping(key, value, context);
                }
            }
            else
            {
                result = base.EnterMapping(key, value, context);
            }

            return result;
        }

        // Dictionary entries, such as a task's inputs, are left out by the same rules; else the
        // key is written and Enter drops its value.
        public override bool EnterMapping(YamlDotNet.Serialization.IObjectDescriptor key, YamlDotNet.Serialization.IObjectDescriptor value, YamlDotNet.Core.IEmitter context)
        {
            // The pattern variable means the MoveNext probe runs only when the value really is a
            // collection.
            if (value.Value == null || (value.Value is System.Collections.IEnumerable enumerable && !enumerable.GetEnumerator().MoveNext()))
                return false;
            return base.EnterMapping(key, value, context);
        }
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Result of SerializeConfig. configDocument is set only when validationErrors is empty,
        /// and otherwise stays null.
        /// </summary>
        private struct ValidatedAgentConfig
        {
            public string configDocument;
            public List<String> validationErrors;
        }

        /// <summary>
        /// Raw config text. getConfigFormat uses it to pick the output format, and ConfigChanged
        /// uses it as the baseline. SaveAgentConfig reloads it after every write.
        /// </summary>
        private string originalDoc = null;
        /// <summary>
        /// Filled by the out parameters of ProcessRadioButtonPassword when loading, and handed back
        /// unchanged to SaveRadioButtonPassword on every serialize.
        /// </summary>
        private string encryptedData = null;
        private string decryptionKeyPath = null;
        /// <summary>
        /// Public so the XAML bindings can reach them through DataContext = this. LoadUI fills
        /// suffixes and drives, and SaveConfig reads them back.
        /// </summary>
        public ObservableCollection<YamlDnsSuffix> suffixes { get; set; }
        public ObservableCollection<YamlInitializeVolumesInputsItems> drives { get; set; }
        public ObservableCollection<string> devices { get; set; }
        public ObservableCollection<string> wallpaperInstanceTagOptions { get; set; }
        private Controller.Utils utils = new Controller.Utils();
        /// <summary>
        /// The single in-memory copy of the config stages. SaveConfig methods update it in place,
        /// so edits from earlier serializes stay in it even when a save is refused.
        /// </summary>
        private List<YamlStages> stages = new List<YamlStages>();

        public MainWindow()
        {
            // Must run first, because the named controls used below and FindName need the loaded
            // XAML.
            InitializeComponent();
			suffixes = new ObservableCollection<YamlDnsSuffix>();
            drives = new ObservableCollection<YamlInitializeVolumesInputsItems>();
            devices = utils.GetDevices();
            wallpaperInstanceTagOptions = utils.GetWallpaperInstanceTagOptions();
            this.DataContext = this;

            // A missing agent ends the process with code 0 before anything is loaded. A missing
            // config only warns, and the try block below exits with code 1 if the file cannot be
            // read or parsed.
            if (!utils.CheckAgent())
            {
                MessageBox.Show(Properties.Resources.AgentNotFound + "\n\n" + Path.Combine(Config.EC2InitPath,Config.EC2InitExecutable), Properties.Resources.Error);
                System.Environment.Exit(0);
            }

            if (!utils.CheckConfig())
            {
                MessageBox.Show(Properties.Resources.ConfigFileNotFound + "\n\n" + Path.Combine(Config.ConfigPath,Config.ConfigFile), Properties.Resources.Warning);
            }

            // The sysprep button stays usable only while the unattend file is found.
            // SaveAgentConfig repeats this check.
            if (!utils.CheckUnattend())
            {
                ShutWSysprep.IsEnabled = false;
                MessageBox.Show(Properties.Resources.UnattendNotFound + "\n\n" + Path.Combine(Config.UnattendPath,Config.UnattendFile), Properties.Resources.Warning);
            }
            else
            {
                ShutWSysprep.IsEnabled = true;
            }

            try
            {
                // Read and save the raw text in order to better determine config file format
                originalDoc = File.ReadAllText(Config.ConfigFile);
                encryptedData = "";
                decryptionKeyPath = "";
                // Copies the parsed stages into the field, so later loads and saves work on this
                // list and not on the parsed document.
                utils.LoadConfig(Config.ConfigFile).config.ForEach(stage => { stages.Add(stage); });
                LoadDataUI();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.UnableToParseConfig + "\n\n" + ex.Message, Properties.Resources.Error);
                System.Environment.Exit(1);
            }
        }

        /// <summary>
        /// Moves stage data into the controls. SerializeConfig reads the same controls back with
        /// the matching SaveConfig calls.
        /// </summary>
        private void LoadDataUI()
        {
            Controller.LoadUI loadUI = new Controller.LoadUI();
            // Check boxes for tasks that just need tasks key
            foreach(var t in Config.TaskCheckboxes)
            {
                // Entries in Config.TaskCheckboxes that have no matching named control return null
                // from FindName and are skipped.
                var box = (CheckBox)this.FindName(t.checkboxname);
                if(box != null)
                    loadUI.ProcessCheckboxTask(stages, t.stage, t.task, box);
            }
            // Wallpaper attributes for each attribute
            foreach(var attrName in Config.WpAttributes)
            {
                var box = (CheckBox)this.FindName(attrName);
                if(box != null)
                    loadUI.ProcessCheckboxWallpaperAttributes(stages, StagesEnum.Stage.preReady, box, attrName);
            }


            loadUI.ProcessCheckboxInput(stages, StagesEnum.Stage.postReady, TasksEnum.Task.setHostName, Reboot, "reboot");
            loadUI.ProcessTextbox(stages, StagesEnum.Stage.preReady, TasksEnum.Task.setWallpaper, WallpaperPath, "path");
            loadUI.ProcessTextbox(stages, StagesEnum.Stage.preReady, TasksEnum.Task.setAdminAccount, UsernameBox, "name");
            loadUI.ProcessRadioButtonComputerName(stages, StagesEnum.Stage.postReady, IpComputerName, CustomComputerName, ComputerNameBox);
            // Keeps the password data found in the preReady stage, so a later SerializeConfig can
            // pass it to SaveRadioButtonPassword.
            loadUI.ProcessRadioButtonPassword(stages, StagesEnum.Stage.preReady, DoNothing, Random, Specify, PasswordBox, out encryptedData, out decryptionKeyPath);
            loadUI.ProcessRadioButtonVolumes(stages, StagesEnum.Stage.postReady, InitAll, InitDevices);
            loadUI.ProcessDnsDataGrid(suffixes, stages, DG2);
            loadUI.ProcessDrivesDataGrid(drives,stages,InitAll,DG1);
            loadUI.ProcessWallpaperInstanceTagsFields(stages,WallpaperInstanceTags, WallpaperInstanceTagFilter);

        }

        /// <summary>
        /// Serializes and validates first. Validation errors are shown and nothing is written, and
        /// an unchanged document is refused with a warning. Only then is the file written.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidatedAgentConfig validatedAgentConfig = SerializeConfig();
                
                if (validatedAgentConfig.validationErrors.Count > 0)
                {
                    displayBulletPointErrorList(validatedAgentConfig.validationErrors);
                    return;
                }
                /* ec2launch v2 agent will not process user-data unless config file is modified
                   therefore letting user save only if config file has been modified by the ui,
                   which will persist through sysprep */
                if (!ConfigChanged(validatedAgentConfig.configDocument)) {
                    MessageBox.Show(Properties.Resources.NoStagesToSave, Properties.Resources.Warning);                   
                    return;
                }
                SaveAgentConfig(validatedAgentConfig.configDocument);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.UnableToSaveConfig + "\n\n" + ex.Message, Properties.Resources.Error);
                return;
            }

            // Reached only when the write did not throw. The success message also depends on
            // utils.ValidConfig passing.
            if (utils.ValidConfig())
            {
                MessageBox.Show(Properties.Resources.ConfigurationSaved, Properties.Resources.Success);
            }
        }

        /// <summary>
        /// Shares SerializeConfig with Save, but decides whether to prompt before looking at
        /// validation errors.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Nearly same logic as Save, just needs to be wrapped in some exit prompt MessageBox logic
            ValidatedAgentConfig validatedAgentConfig = SerializeConfig();
            // When validation fails, configDocument is null and originalDoc.Equals(null) is false.
            // In that case the window always counts as changed and the prompt appears.
            if (!ConfigChanged(validatedAgentConfig.configDocument)) {
                // No extra prompting required if nothing is changed
                Environment.Exit(0);
            }
            //prompt to save config before quiting even if validation errors
            MessageBoxResult result = MessageBox.Show(Properties.Resources.MessageUnsavedChanges, Properties.Resources.Warning, MessageBoxButton.YesNoCancel);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // Choosing Yes with errors shows the list and leaves the window open, so the
                    // user can correct the values or pick No.
                    if (validatedAgentConfig.validationErrors.Count > 0)
                    {
                        displayBulletPointErrorList(validatedAgentConfig.validationErrors);
                        break;
                    }
                    SaveAgentConfig(validatedAgentConfig.configDocument);
                    Environment.Exit(0);
                    break;
                case MessageBoxResult.No:
                    Environment.Exit(0);
                    break;
                case MessageBoxResult.Cancel:
                    break;
            }
        }

        /// <summary>
        /// Each validating SaveConfig call returns an error string or null. Nulls are removed, so
        /// if two calls return messages the count is 2 and no document is built.
        /// </summary>
        private ValidatedAgentConfig SerializeConfig()
        {
            Controller.SaveConfig saveUI = new Controller.SaveConfig();
            // Guards against a null list, so the SaveConfig calls always have a list to write
            // into.
            if (stages == null)
            {
                stages = new List<YamlStages>();
            }

            foreach (var t in Config.TaskCheckboxes)
            {
                var box = (CheckBox)this.FindName(t.checkboxname);
                if (box != null)
                    saveUI.SaveCheckboxTask(stages, t.stage, t.task, box);
            }
            foreach(var attrName in Config.WpAttributes)
            {
                var box = (CheckBox)this.FindName(attrName);
                if(box != null)
                    saveUI.SaveCheckboxWallpaperAttributes(stages, StagesEnum.Stage.preReady, box, attrName);
            }


            var argValidationErrors = new List<String>();
            // Wallpaper tag selections, the wallpaper path, the custom computer name and the
            // volume settings are the calls that can report errors. The remaining calls only write
            // stages.
            argValidationErrors.Add(saveUI.SaveWallpaperInstanceTagSelections(stages, StagesEnum.Stage.preReady, WallpaperInstanceTags, WallpaperInstanceTagFilter));
            saveUI.SaveCheckboxReboot(stages, StagesEnum.Stage.postReady, Reboot);
            saveUI.SaveTextboxAdminUser(stages, StagesEnum.Stage.preReady, UsernameBox);
            argValidationErrors.Add(saveUI.SaveTextboxWallpaper(utils, stages, StagesEnum.Stage.preReady, WallpaperPath));
            argValidationErrors.Add(saveUI.SaveRadioButtonComputerName(stages, StagesEnum.Stage.postReady, CustomComputerName, ComputerNameBox));
            saveUI.SaveRadioButtonPassword(stages, StagesEnum.Stage.preReady, DoNothing, Random, Specify, PasswordBox,encryptedData,decryptionKeyPath);
            argValidationErrors.Add(saveUI.SaveInitiliazeVolumes(stages, StagesEnum.Stage.postReady, InitAll, InitDevices, drives));
            saveUI.SaveDnsSuffix(stages, StagesEnum.Stage.preReady, AddDnsSuffix, suffixes);

            var buildArgs = new ValidatedAgentConfig
            {
                validationErrors = argValidationErrors.FindAll(err => err != null)
            };
            
            if (buildArgs.validationErrors.Count == 0)
            {
                buildArgs.configDocument = buildConfigDocumentFromStages();
            }
            
            return buildArgs;
        }
        /// <summary>
        /// The document version comes from utils.GetDefaultDocVerion applied to the installed agent
        /// version, and the stages are copied into a fresh config list. The output format follows
        /// the original file's format.
        /// </summary>
        private string buildConfigDocumentFromStages()
        {
            var document = new Model.YamlDocument(utils.GetDefaultDocVerion(utils.GetAgentVersion()));
            document.config = new List<Model.YamlStages>();
            stages.ForEach(stage => { document.config.Add(stage); });
            YamlDotNet.Serialization.ISerializer serializer = new YamlDotNet.Serialization.SerializerBuilder()
                    .WithEmissionPhaseObjectGraphVisitor(args => new YamlIEnumerableSkipEmptyObjectGraphVisitor(args.InnerVisitor))
                    .Build();

            if (getConfigFormat().Equals("json"))
            {
                // The JSON path omits only null members. Unlike the YAML visitor, it still writes
                // empty collections.
                String json = Newtonsoft.Json.JsonConvert.SerializeObject(document, Newtonsoft.Json.Formatting.Indented,
                new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
                return json;
            }
            else
                return serializer.Serialize(document);
        }

        /// <summary>
        /// Puts each error on its own line, prefixed with " •", under the validation warning text.
        /// </summary>
        private void displayBulletPointErrorList(List<String> errs)
        {
            MessageBox.Show(Properties.Resources.ValidationWarning + "\n •"
                                            + String.Join("\n •", errs)
                                            , Properties.Resources.Warning);
        }
        /// <summary>
        /// Returns "json" when the original text deserializes as a YamlDocument without throwing,
        /// and "yaml" for any exception. It parses originalDoc again on each call.
        /// </summary>
        private String getConfigFormat()
        {
            try
            {
                Newtonsoft.Json.JsonConvert.DeserializeObject<YamlDocument>(originalDoc);
            }
            catch
            {
                return "yaml";
            }
            return "json";
        }
        /// <summary>
        /// Writes the new text, then reloads originalDoc so later ConfigChanged checks compare
        /// against what was just saved.
        /// </summary>
        private void SaveAgentConfig(string newConfig)
        {

            string filePath = Path.Combine(Config.ConfigPath,Config.ConfigFile);
			File.WriteAllText(filePath, newConfig);
            originalDoc = File.ReadAllText(Config.ConfigFile);
            if (Specify.IsChecked == true)
            {
                // Called only after the file has been written, and only when a specified password
                // was chosen.
                utils.EncryptPassword();
            }

            // Checks the unattend file again, so the sysprep button follows its current presence.
            if (!utils.CheckUnattend())
            {
                ShutWSysprep.IsEnabled = false;
            }
            else
            {
                ShutWSysprep.IsEnabled = true;
            }
        }

        /// <summary>
        /// Exact string comparison. Differences in spacing or key order from a hand-edited file
        /// count as a change even when the values match.
        /// </summary>
        private bool ConfigChanged(string newConfig)
        {
            return !originalDoc.Equals(newConfig);
        }

        /// <summary>
        /// Lets the user browse for a wallpaper. Any chosen file is accepted into the path box, and
        /// a non-.jpg file only brings a warning.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Jpeg images (*.jpg)|*.jpg|All files (*.*)|*.*";
            dlg.InitialDirectory = Config.WallpaperInitialDirectory;
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                WallpaperPath.Text = dlg.FileName;
                // The extension check is case-sensitive, so a file ending in ".JPG" also triggers
                // the warning.
                if (dlg.FileName != "" && Path.GetExtension(dlg.FileName) != ".jpg")
                {
                    MessageBox.Show(Properties.Resources.WallpaperJpg, Properties.Resources.Warning);
                }
            }
        }

        /// <summary>
        /// Fills in a default image only when the box is checked and the path is empty. It tries
        /// the first default, then the 2008 one, and leaves the path empty if neither exists.
        /// </summary>
        private void Wallpaper_Checked(object sender, RoutedEventArgs e)
        {
            if (Wallpaper.IsChecked == true && WallpaperPath.Text == string.Empty)
            {
                if (File.Exists(Config.DefaultWallpaperImage))
                    WallpaperPath.Text = Config.DefaultWallpaperImage;
                else if (File.Exists(Config.DefaultWallpaperImage_2008))
                    WallpaperPath.Text = Config.DefaultWallpaperImage_2008;
            }
        }

        /// <summary>
        /// Shows any exception from the shutdown sequence in a message box, so it does not escape
        /// the click handler.
        /// </summary>
        private void ShutWoSysprep_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShutdownWithoutSysprep();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.UnableShutdownWOSysprep + "\n\n" + ex.Message, Properties.Resources.Error);
            }
        }

        /// <summary>
        /// Does not save. It only adds an unsaved-changes warning to the confirmation, and a No
        /// answer aborts.
        /// </summary>
        private void ShutdownWithoutSysprep()
        {
            // make sure we've saved the settings
            ValidatedAgentConfig validatedAgentConfig = SerializeConfig();
            String unsavedConfigWarning = (ConfigChanged(validatedAgentConfig.configDocument) ? Properties.Resources.WarningUnsavedChanges + "\n\n" : "");
            var response = MessageBox.Show(unsavedConfigWarning + Properties.Resources.ImageNoSysprep,
                Properties.Resources.Information, MessageBoxButton.YesNo);
            if (response != MessageBoxResult.Yes)
            {
                return;
            }

            utils.RunEc2InitCommandAndWaitForExit("reset", out string stdOut, out string stdErr);

            // Success is judged by the word "error" appearing, in any case, in either output
            // stream, not by the exit code. If neither stream contains it, the machine shuts down
            // immediately and the app closes.
            if(!stdErr.ToLower().Contains("error") && !stdOut.ToLower().Contains("error")) {
                ProcessStartInfo info = new ProcessStartInfo("shutdown", "/s /t 0")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                Process.Start(info);
                Application.Current.Shutdown();
            }
            else {
                MessageBox.Show(
                    Properties.Resources.UnablePrepareInstance + ". " +
                    "Standard error: " +  stdErr + "\n\n" +
                    " Standard output: " + stdOut + "\n\n",
                    Properties.Resources.Error);
            }
        }

        /// <summary>
        /// Same exception-to-message wrapper as the shutdown without sysprep.
        /// </summary>
        private void ShutWSysprep_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShutdownWithSysprep();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.UnableShutdownWSysprep + "\n\n" + ex.Message, Properties.Resources.Error);
            }
        }

        /// <summary>
        /// Same confirmation as ShutdownWithoutSysprep, but it runs the agent's sysprep command.
        /// </summary>
        private void ShutdownWithSysprep()
        {
            // make sure we've saved the settings
            ValidatedAgentConfig validatedAgentConfig = SerializeConfig();
            String unsavedConfigWarning = (ConfigChanged(validatedAgentConfig.configDocument) ? Properties.Resources.WarningUnsavedChanges + "\n\n" : "");
            var response = MessageBox.Show(unsavedConfigWarning + Properties.Resources.ImageSysprep,
                Properties.Resources.Information, MessageBoxButton.YesNo);
            if (response != MessageBoxResult.Yes)
            {
                return;
            }

            // Here success is judged by a zero exit code. Nothing else happens in this method on
            // success, and the window stays open.
            if (utils.RunEc2InitCommandAndWaitForExit("sysprep -s", out string stdOut, out string stdErr) != 0) {
                MessageBox.Show(
                    "Error executing Sysprep: " +
                    "Standard error: " +  stdErr + "\n\n" +
                    " Standard output: " + stdOut + "\n\n",
                    Properties.Resources.Error);
            }
        }
    }
}
