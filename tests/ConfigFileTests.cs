/*
 * Tests that Utils reads agent config files and writes them back correctly, using real files in a
 * temporary folder. Each test writes text through Write, loads it with LoadConfig and checks the
 * resulting YamlDocument. The YAML and JSON tests share AssertSample, so both formats must give
 * the same object graph. The save test builds a document in memory, serializes it with the
 * skip-empty visitor and reloads it. The version test adds entries to the static Config.versionMap
 * and must take them out again, since that map is shared by every test.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using EC2InitAgentSettingsUI;
using EC2InitAgentSettingsUI.Controller;
using EC2InitAgentSettingsUI.Model;
using EC2InitAgentSettingsUI.Properties;
using Xunit;

namespace EC2InitAgentSettingsUI.Tests
{
    public class ConfigFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own random
        /// folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Utils utils = new Utils();

        public ConfigFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive delete also removes every file that Write created.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The file name is relative to the per-test folder, and the full path is returned so it
        /// can go straight to LoadConfig.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static Dictionary<object, object> Inputs(YamlDocument document, string stage, string task)
        {
            // Finds the stage and then the task by name. Find returns null when nothing matches,
            // so a missing stage or task gives a NullReferenceException rather than a failed
            // assert. The cast only holds when inputs was read as a mapping.
            return (Dictionary<object, object>)document.config.Find(x => x.stage == stage).tasks.Find(y => y.task == task).inputs;
        }

        // What LoadUI reads from the sample config, whichever format it was written in.
        private void AssertSample(YamlDocument document)
        {
            Assert.Equal("1.0", document.version);
            // Stage order is kept, and network is still listed although it has no tasks.
            Assert.Equal(new[] { "boot", "network", "preReady", "postReady" }, document.config.ConvertAll(x => x.stage));
            Assert.Equal(new List<object> { "hostName", "instanceId" }, Inputs(document, "preReady", "setWallpaper")["attributes"]);
            Dictionary<object, object> hostName = Inputs(document, "postReady", "setHostName");
            Assert.Equal("web1", hostName["hostName"]);
            // The value comes back as the string "true", even from the JSON file, where it is
            // written as a boolean literal.
            Assert.Equal("true", hostName["reboot"]);

            List<YamlStages> stages = document.config;
            Assert.True(utils.TaskExists(stages, StagesEnum.Stage.boot, TasksEnum.Task.extendRootPartition));
            Assert.False(utils.TaskExists(stages, StagesEnum.Stage.boot, TasksEnum.Task.setWallpaper));
            Assert.False(utils.TaskExists(stages, StagesEnum.Stage.network, TasksEnum.Task.setWallpaper));
            // extendRootPartition exists but has no inputs, so InputExists is false while
            // TaskExists is true.
            Assert.False(utils.InputExists(stages, StagesEnum.Stage.boot, TasksEnum.Task.extendRootPartition));
            Assert.True(utils.InputExists(stages, StagesEnum.Stage.postReady, TasksEnum.Task.setHostName));
            // stages is the same list object as document.config, so removing index 0 drops boot
            // from the document. After that, the same TaskExists check returns false.
            stages.RemoveAt(0);
            Assert.False(utils.TaskExists(stages, StagesEnum.Stage.boot, TasksEnum.Task.extendRootPartition));
        }

        [Fact]
        public void OpensYamlConfig()
        {
            string path = Write("agent-config.yml",
                "version: 1.0\n" +
                "config:\n" +
                "- stage: boot\n" +
                "  tasks:\n" +
                "  - task: extendRootPartition\n" +
                "- stage: network\n" +
                "- stage: preReady\n" +
                "  tasks:\n" +
                "  - task: setWallpaper\n" +
                "    inputs:\n" +
                "      path: C:\\Windows\\Web\\Wallpaper\\Windows\\img0.jpg\n" +
                "      attributes:\n" +
                "      - hostName\n" +
                "      - instanceId\n" +
                "- stage: postReady\n" +
                "  tasks:\n" +
                "  - task: setHostName\n" +
                "    inputs:\n" +
                "      hostName: web1\n" +
                "      reboot: true\n");

            AssertSample(utils.LoadConfig(path));
            // The flow sequence is never closed, so parsing fails. ThrowsAny also accepts
            // exception types derived from YamlException.
            Assert.ThrowsAny<YamlDotNet.Core.YamlException>(() => utils.LoadConfig(Write("broken.yml", "version: 1.0\nconfig: [\n")));
        }

        [Fact]
        public void OpensJsonConfig()
        {
            // In the C# source each backslash is written four times, which the C# string turns
            // into an escaped backslash pair in the JSON. JSON then reads that pair as the single
            // backslash the YAML test uses.
            string path = Write("agent-config.json",
                "{\"version\": \"1.0\", \"config\": [" +
                "{\"stage\": \"boot\", \"tasks\": [{\"task\": \"extendRootPartition\"}]}," +
                "{\"stage\": \"network\"}," +
                "{\"stage\": \"preReady\", \"tasks\": [{\"task\": \"setWallpaper\", \"inputs\": " +
                "{\"path\": \"C:\\\\Windows\\\\Web\\\\Wallpaper\\\\Windows\\\\img0.jpg\", \"attributes\": [\"hostName\", \"instanceId\"]}}]}," +
                "{\"stage\": \"postReady\", \"tasks\": [{\"task\": \"setHostName\", \"inputs\": {\"hostName\": \"web1\", \"reboot\": true}}]}" +
                "]}");

            AssertSample(utils.LoadConfig(path));
        }

        [Fact]
        public void SavedYamlLeavesOutEmptyEntriesAndReadsBack()
        {
            YamlDocument document = new YamlDocument("1.0");
            document.config.Add(new YamlStages { stage = "boot", tasks = new List<YamlTask>() });
            document.config.Add(new YamlStages
            {
                stage = "preReady",
                tasks = new List<YamlTask>
                {
                    new YamlTask { task = "setDnsSuffix", inputs = new Dictionary<object, object> { { "suffixes", new ObservableCollection<string> { "corp.example" } } } },
                    new YamlTask { task = "enableOpenSsh", inputs = new Dictionary<object, object>() },
                    new YamlTask { task = "setAdminAccount" }
                }
            });
            document.config.Add(new YamlStages
            {
                stage = "postReady",
                tasks = new List<YamlTask>
                {
                    new YamlTask { task = "setHostName", inputs = new Dictionary<object, object> { { "hostName", "web1" }, { "reboot", true } } },
                    // Empty or null entries read from a file are left out of the task's inputs.
                    new YamlTask { task = "writeFile", inputs = new List<object> { new Dictionary<object, object> { { "destination", "C:\\empty.txt" }, { "content", "" }, { "frequency", null }, { "lines", new List<object>() } } } }
                }
            });
            // The visitor wraps the inner emission visitor so empty collections are skipped while
            // the YAML is written.
            YamlDotNet.Serialization.ISerializer serializer = new YamlDotNet.Serialization.SerializerBuilder()
                    .WithEmissionPhaseObjectGraphVisitor(args => new YamlIEnumerableSkipEmptyObjectGraphVisitor(args.InnerVisitor))
                    .Build();

            string yaml = serializer.Serialize(document);

            Assert.DoesNotContain("[]", yaml);
            Assert.DoesNotContain("{}", yaml);
            // Only setDnsSuffix, setHostName and writeFile keep an inputs key. The empty map on
            // enableOpenSsh and the null on setAdminAccount are not written.
            Assert.Equal(3, yaml.Split(new[] { "inputs:" }, StringSplitOptions.None).Length - 1);
            YamlDocument saved = utils.LoadConfig(Write("saved.yml", yaml));
            Assert.Equal("1.0", saved.version);
            // boot's empty task list was not written, so it reads back as null rather than an
            // empty list.
            Assert.Null(saved.config[0].tasks);
            Assert.Equal(new[] { "setDnsSuffix", "enableOpenSsh", "setAdminAccount" }, saved.config[1].tasks.ConvertAll(x => x.task));
            // The ObservableCollection reloads as a plain List<object>.
            Assert.Equal(new List<object> { "corp.example" }, Inputs(saved, "preReady", "setDnsSuffix")["suffixes"]);
            Assert.Null(saved.config[1].tasks[1].inputs);
            Assert.Null(saved.config[1].tasks[2].inputs);
            // The boolean true is read back as the string "true".
            Assert.Equal(new Dictionary<object, object> { { "hostName", "web1" }, { "reboot", "true" } }, Inputs(saved, "postReady", "setHostName"));
            // Of the four writeFile keys, only destination survives: the empty content string, the
            // null frequency and the empty lines list are all gone.
            Assert.Equal(new List<object> { new Dictionary<object, object> { { "destination", "C:\\empty.txt" } } }, saved.config[2].tasks[1].inputs);
        }

        [Fact]
        public void DocumentVersionIsTheHighestTheAgentReaches()
        {
            Config.versionMap.Add("1.1", new Version("2.5"));
            Config.versionMap.Add("0.5", new Version("1.5"));
            // The finally block takes out the added keys, because a leftover key would make Add
            // throw the next time this runs in the same process.
            try
            {
                // Agent 2.5 reaches the 2.5 threshold added for "1.1". Agent 2.4.9 falls short of
                // it and gets "1.0".
                Assert.Equal("1.1", utils.GetDefaultDocVerion(new Version(2, 5, 0, 0)));
                Assert.Equal("1.0", utils.GetDefaultDocVerion(new Version(2, 4, 9, 0)));
                Assert.Equal("0.5", utils.GetDefaultDocVerion(new Version(1, 9, 0, 0)));
                // Agent 1.0 is below every threshold, including the 1.5 added for "0.5", so the
                // Resources.LatestConfigVersion fallback is returned.
                Assert.Equal(Resources.LatestConfigVersion, utils.GetDefaultDocVerion(new Version(1, 0, 0, 0)));
            }
            finally
            {
                Config.versionMap.Remove("1.1");
                Config.versionMap.Remove("0.5");
            }
        }
    }
}
