using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using EC2InitAgentSettingsUI.Model;
using EC2InitAgentSettingsUI.Properties;

namespace EC2InitAgentSettingsUI.Controller
{
    /// <summary>
    /// File checks, config loading and lookups, and the agent commands that the window and the
    /// controllers share.
    /// </summary>
    class Utils
    {
        internal bool CheckAgent()
        {
            return File.Exists(Config.EC2InitExecutable);
        }

        internal bool CheckConfig()
        {
            return File.Exists(Config.ConfigFile);
        }

        internal bool CheckUnattend()
        {
            return File.Exists(Config.UnattendFile);
        }

        // JSON is YAML too, so one deserializer reads both formats; inputs come back as
        // Dictionary<object, object>, lists as List<object> and scalars as strings.
        internal YamlDocument LoadConfig(string path)
        {
            YamlDotNet.Serialization.IDeserializer deserializer = new YamlDotNet.Serialization.DeserializerBuilder().Build();
            return deserializer.Deserialize<YamlDocument>(File.ReadAllText(path));
        }

        // A missing stage or a null task list gives false rather than a throw.
        internal bool TaskExists(List<YamlStages> stages, StagesEnum.Stage stagename, TasksEnum.Task taskname)
        {
            YamlStages stage = stages.Find(x => x.stage == stagename.ToString());
            return stage != null && stage.tasks != null && stage.tasks.Exists(y => y.task == taskname.ToString());
        }

        internal bool InputExists(List<YamlStages> stages, StagesEnum.Stage stagename, TasksEnum.Task taskname)
        {
            return TaskExists(stages, stagename, taskname)
                && stages.Find(x => x.stage == stagename.ToString()).tasks.Find(y => y.task == taskname.ToString()).inputs != null;
        }

        internal ObservableCollection<string> GetWallpaperInstanceTagOptions()
        {
            return new ObservableCollection<string>()
            {
                Resources.WallpaperInstanceTagOptionDisabled,
                Resources.WallpaperInstanceTagOptionShowAll,
                Resources.WallpaperInstanceTagOptionFiltered
            };
        }

        // Device names of attachable volumes, xvdb to xvdz.
        internal ObservableCollection<string> GetDevices()
        {
            ObservableCollection<string> devices = new ObservableCollection<string>();
            for (char letter = 'b'; letter <= 'z'; letter++)
            {
                devices.Add("xvd" + letter);
            }
            return devices;
        }

        internal Version GetAgentVersion()
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Config.EC2InitExecutable);
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }

        // The document version whose lowest agent version is the highest one the agent reaches.
        internal string GetDefaultDocVerion(Version agentVersion)
        {
            string docVersion = Resources.LatestConfigVersion;
            Version reached = null;
            foreach (KeyValuePair<string, Version> entry in Config.versionMap)
            {
                if (agentVersion >= entry.Value && (reached == null || entry.Value > reached))
                {
                    reached = entry.Value;
                    docVersion = entry.Key;
                }
            }
            return docVersion;
        }

        // Runs the agent's validate command on the saved config; a non-zero exit shows its output.
        internal bool ValidConfig()
        {
            if (RunEc2InitCommandAndWaitForExit("validate", out string stdOut, out string stdErr) == 0)
            {
                return true;
            }
            System.Windows.MessageBox.Show(Resources.ValidationWarning + "\n\n" + stdOut + stdErr, Resources.Warning);
            return false;
        }

        // Has the agent encrypt the static password just written to the config file.
        internal void EncryptPassword()
        {
            RunEc2InitCommandAndWaitForExit("encrypt-password", out _, out _);
        }

        /// <summary>
        /// Both streams are read while the command runs and handed back with its exit code. The
        /// call waits on the calling thread until the process ends.
        /// </summary>
        internal int RunEc2InitCommandAndWaitForExit(string arguments, out string stdOut, out string stdErr)
        {
            System.Diagnostics.ProcessStartInfo processStartInfo =
                new System.Diagnostics.ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = Path.Combine(
                        Config.EC2InitPath,
                        Config.EC2InitExecutable),
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };

            using (var process = new Process())
            {
                process.StartInfo = processStartInfo;
                process.Start();
                // stderr is read on another thread, so neither full pipe can block the command.
                var stdErrTask = process.StandardError.ReadToEndAsync();
                stdOut = process.StandardOutput.ReadToEnd();
                stdErr = stdErrTask.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
