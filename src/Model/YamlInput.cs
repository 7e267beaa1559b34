/*
 * Plain data shapes for the config tree. A stage names itself and lists tasks, and each task pairs
 * a name with inputs typed as object, so any input class here, a list of item classes or another
 * value can sit there. Every class has a public parameterless constructor and leaves its
 * properties null or default until set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EC2InitAgentSettingsUI.Model
{
    [Serializable]
    public sealed class YamlDnsSuffix
    {
        public string suffix { get; set; }
        public YamlDnsSuffix() {}
    }

    [Serializable]
    public sealed class YamlAddDnsSuffix
    {
        public List<string> suffixes { get; set; }
        public YamlAddDnsSuffix() {}
    }

    [Serializable]
    public sealed class YamlExecuteProgramInputsItems
    {
        public string frequency { get; set; }
        public string path { get; set; }
        public List<string> arguments { get; set; }

        public YamlExecuteProgramInputsItems() {}
    }

    [Serializable]
    public sealed class YamlExecuteScriptInputsItems
    {
        public string frequency { get; set; }      
        public string type { get; set; }
        public string[] arguments { get; set; }
        public string content { get; set; }
        public string runAs { get; set; }
        /// <summary>
        /// Defaults to false when not set, like reboot in YamlSetHostname.
        /// </summary>
        public bool detach { get; set; }

        public YamlExecuteScriptInputsItems() {}
    }

    [Serializable]
    public sealed class YamlInitializeVolumesInputs
    {
        public string initialize { get; set; }
        /// <summary>
        /// An ObservableCollection raises change events when devices are added or removed, so a
        /// bound list can follow edits.
        /// </summary>
        public ObservableCollection<YamlInitializeVolumesInputsItems> devices { get; set; }

        public YamlInitializeVolumesInputs() {}
    }

    [Serializable]
    public sealed class YamlInitializeVolumesInputsItems
    {
        public string device { get; set; }
        public string name { get; set; }
        public string letter { get; set; }
        public string partition { get; set; }

        /// <summary>
        /// True only when all four fields are null or "". Whitespace counts as content, so an item
        /// whose letter is " " is not empty.
        /// </summary>
        public bool Empty()
        {
            return string.IsNullOrEmpty(device) && string.IsNullOrEmpty(name) && string.IsNullOrEmpty(letter) && string.IsNullOrEmpty(partition);
        }

        public YamlInitializeVolumesInputsItems() {}
    }

    [Serializable]
    public sealed class YamlSetAdminAccountInputs
    {
        public string name { get; set; }
        public Dictionary<string, string> password { get; set; }
        public YamlSetAdminAccountInputs() {}
    }

    [Serializable]
    public sealed class YamlSetHostname
    {
        public string hostName { get; set; }
        public bool reboot { get; set; }
        public YamlSetHostname() {}
    }

    [Serializable]
    public sealed class YamlSetWallpaperInputs
    {
        public string path { get; set; }
        public List<string> attributes { get; set; }
        /// <summary>
        /// Typed as object, so any tag value can be held; nothing here constrains its shape.
        /// </summary>
        public object instanceTags { get; set; }

        public YamlSetWallpaperInputs() {}
    }

    [Serializable]
    public sealed class YamlStages
    {
        public string stage { get; set; }
        public List<YamlTask> tasks { get; set; }

        public YamlStages() {}
    }

    [Serializable]
    public sealed class YamlTask
    {
        public string task { get; set; }
        /// <summary>
        /// Holds whichever input shape the task needs, so readers must check or cast its runtime
        /// type.
        /// </summary>
        public object inputs { get; set; }

        public YamlTask() {}
    }

    [Serializable]
    public sealed class YamlWriteFileInputsItems
    {
        public string frequency { get; set; }
        public string destination { get; set; }
        public string content { get; set; }

        public YamlWriteFileInputsItems() {}
    }
}
