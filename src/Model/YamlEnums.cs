/*
 * Fixed file-system locations for the agent's config, executable, sysprep answer file and
 * wallpaper images, built once from Windows special folders, plus lookup tables. One table names
 * the wallpaper attributes, one ties each settings checkbox to a stage and task, and one maps a
 * config version string to a Version. The enums list partition types, the four stages and the
 * known tasks.
 */
using System.Collections.Generic;
using EC2InitAgentSettingsUI.Properties;
using System.IO;
using System;

namespace EC2InitAgentSettingsUI.Model
{
    /*
        Get Config File Path
    */

    public class Config
    {
        /// <summary>
        /// CommonApplicationData is machine-wide, so every user resolves the same config folder and
        /// the agent-config.yml inside it.
        /// </summary>
        public static readonly string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Amazon\\EC2Launch\\config");
        public static readonly string ConfigFile = Path.Combine(ConfigPath, "agent-config.yml");
        /// <summary>
        /// SpecialFolder.ProgramFiles resolves to the x86 Program Files folder when the process
        /// runs as 32-bit on 64-bit Windows.
        /// </summary>
        public static readonly string EC2InitPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Amazon\\EC2Launch");
        public static readonly string EC2InitExecutable = Path.Combine(EC2InitPath, "EC2Launch.exe");
        public static readonly string UnattendPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Amazon\\EC2Launch\\sysprep");
        public static readonly string UnattendFile = Path.Combine(UnattendPath, "unattend.xml");
        /// <summary>
        /// Written as a fixed absolute path instead of coming from a special folder, so it assumes
        /// Windows is on drive C.
        /// </summary>
        public static readonly string WallpaperInitialDirectory = "C:\\Windows\\Web\\Wallpaper";

        public static readonly string DefaultWallpaperImage = Path.Combine(WallpaperInitialDirectory, "Windows\\img0.jpg");
        public static readonly string DefaultWallpaperImage_2008 = Path.Combine(WallpaperInitialDirectory, "server.jpg");

        /// <summary>
        /// Nine attribute keys in a fixed declared order.
        /// </summary>
        public static List<String> WpAttributes = new List<String>() { "hostName", "instanceId", "privateIpAddress", "publicIpAddress", "ipv6Address", "instanceSize", "availabilityZone", "architecture", "osProductName"};
        /// <summary>
        /// Ten entries, each tying a checkbox name to one stage and task: one boot, four preReady
        /// and five postReady. No entry uses the network stage or executeProgram, executeScript or
        /// writeFile.
        /// </summary>
        public static List<TasksCheckboxes> TaskCheckboxes = new List<TasksCheckboxes>() { new TasksCheckboxes(StagesEnum.Stage.boot, TasksEnum.Task.extendRootPartition, "ExtendVolume"),
                                                                                            new TasksCheckboxes(StagesEnum.Stage.preReady, TasksEnum.Task.setWallpaper, "Wallpaper"),
                                                                                            new TasksCheckboxes(StagesEnum.Stage.preReady, TasksEnum.Task.setDnsSuffix, "AddDnsSuffix"),
                                                                                            new TasksCheckboxes(StagesEnum.Stage.preReady, TasksEnum.Task.setAdminAccount, "SetUsername"),
                                                                                            new TasksCheckboxes(StagesEnum.Stage.preReady, TasksEnum.Task.enableOpenSsh, "EnableSsh"),
                                                                                            new TasksCheckboxes(StagesEnum.Stage.postReady, TasksEnum.Task.setHostName, "ComputerName"),
                                                                                            new TasksCheckboxes(StagesEnum.Stage.postReady, TasksEnum.Task.startSsm, "StartSsm"),
                                                                                            new TasksCheckboxes(StagesEnum.Stage.postReady, TasksEnum.Task.optimizeEna, "OptimizeEna"),
                                                                                            new TasksCheckboxes(StagesEnum.Stage.postReady, TasksEnum.Task.enableJumboFrames, "EnableJumboFrames"),
                                                                                            new TasksCheckboxes(StagesEnum.Stage.postReady, TasksEnum.Task.initializeVolume, "InitializeVolumes")
        };

        /// <summary>
        /// Holds a single entry keyed by "1.0". Indexing with any other key throws
        /// KeyNotFoundException, so unknown keys need TryGetValue or ContainsKey.
        /// </summary>
        public static Dictionary<string, Version> versionMap = new Dictionary<string, Version>()
        {
            {"1.0", new Version("2.0")}
        };
    }

    /// <summary>
    /// Plain holder with public mutable fields, set only through the constructor here.
    /// </summary>
    public class TasksCheckboxes
    {
        public StagesEnum.Stage stage;
        public TasksEnum.Task task;
        public string checkboxname;

        public TasksCheckboxes(StagesEnum.Stage stage, TasksEnum.Task task, string checkboxname)
        {
            this.stage = stage;
            this.task = task;
            this.checkboxname = checkboxname;
        }
    }

    public class PartitionTypes
    {
        public enum PartitionType
        {
            mbr,
            gpt
        }
    }

    public class StagesEnum
    {
        /// <summary>
        /// ToString() returns these exact identifiers, e.g. Stage.preReady gives "preReady". The
        /// underlying values run 0 to 3 in declared order.
        /// </summary>
        public enum Stage
        {
            boot,
            network,
            preReady,
            postReady
        }
    }

    public class TasksEnum
    {
        /// <summary>
        /// The trailing comments mark groups only. Config.TaskCheckboxes sets each checkbox task's
        /// actual stage, and it puts setAdminAccount, setDnsSuffix and setWallpaper under preReady.
        /// </summary>
        public enum Task
        {
            extendRootPartition, // boot
            setAdminAccount,
            setDnsSuffix,
            setWallpaper,
            enableOpenSsh, // preReady
            setHostName, // postReady
            executeProgram,
            executeScript,
            initializeVolume,
            writeFile,
            startSsm,
            optimizeEna,
            enableJumboFrames
        }
    }
}
