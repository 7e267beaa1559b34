/*
 * Root of the config: a version string plus an ordered list of stages.
 */
using System;
using System.Collections.Generic;

namespace EC2InitAgentSettingsUI.Model
{
    [Serializable]
    public sealed class YamlDocument
    {
        public string version { get; set; }
        public List<YamlStages> config { get; set; }
        public YamlDocument() { }
        /// <summary>
        /// Starts with an empty stage list; the parameterless constructor leaves config null.
        /// </summary>
        public YamlDocument(string ver)
        {
            this.version = ver;
            this.config = new List<YamlStages>();
        }
    }
}
