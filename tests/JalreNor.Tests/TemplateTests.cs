using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVBEBEX.Template;
using EVBEBEX.Template.Arguments;
using EVBEBEX.Template.Enums;
using EVBEBEX.Template.Interfaces;
using EVBEBEX.TemplateSerializer;
using Xunit;

namespace JalreNor.Tests
{
    public class TemplateTests
    {
        /// <summary>
        /// The group index 4 does not survive import: the storage assigns indexes, so lookups use
        /// groups.Items' index.
        /// </summary>
        private static TemplateContainer Container(string guid = "g-1", int version = 1) => new TemplateContainer(
            new CodeGroup { Index = 4, Name = "Contact ID", GUID = guid, Version = version },
            new List<CodeItem>
            {
                new CodeItem(4, "E130", EventType.Alarm, "Burglary", 1, 2),
                new CodeItem(4, "R130", EventType.AlarmReload, "Burglary restore", 1, 2),
                new CodeItem(4, "E401", EventType.Disarmed, "Opening", 0, 0),
            });

        [Fact]
        public void Serializers_WriteAndReadTheContainer_AsStringAndFile()
        {
            // Both serializers must pass the same checks, from a string and from a file.
            foreach (var serializer in new[] { Factory.Xml(), Factory.Json() })
            {
                var file = Path.Combine(TestHelpers.NewTempDirectory(), "template");
                serializer.SerializeFile(Container(), file);
                foreach (var read in new[] { serializer.Deserialize(serializer.Serialize(Container())), serializer.DeserializeFile(file) })
                {
                    Assert.Equal(("Contact ID", "g-1", 1), (read.Group.Name, read.Group.GUID, read.Group.Version));
                    Assert.Equal(new[] { "E130", "R130", "E401" }, read.Codes.Select(c => c.Code));
                    Assert.Equal((EventType.AlarmReload, "Burglary restore", 1, 2), (read.Codes[1].Type, read.Codes[1].Description, read.Codes[1].DefaultSection, read.Codes[1].DefaultZone));
                }

                // Damaged content must throw; any exception type is accepted.
                File.WriteAllText(file, "{<damaged");
                Assert.ThrowsAny<Exception>(() => serializer.DeserializeFile(file));
            }
        }

        [Fact]
        public void TypeGrouper_PutsEachEventTypeInItsCategory()
        {
            var expected = new Dictionary<EventType, CategoryType>
            {
                [EventType.MobileArm] = CategoryType.Armed, [EventType.Disarmed] = CategoryType.Disarmed,
                [EventType.GasLeak] = CategoryType.Alarm, [EventType.AlarmReload] = CategoryType.AlarmReload,
                [EventType.TempHigh] = CategoryType.Temperature, [EventType.DefectSensorBattery] = CategoryType.DefectVolt,
                [EventType.Defect220Reload] = CategoryType.DefectVoltReload, [EventType.DefectOther] = CategoryType.Defect,
                [EventType.DefectReload] = CategoryType.DefectReolad, [EventType.GuardCheckpoint] = CategoryType.GuardCheckpoint,
                [EventType.PassageControl] = CategoryType.AccessControl, [EventType.HaveDebt] = CategoryType.Financial,
                [EventType.ResetEvent] = CategoryType.System,
            };
            foreach (var pair in expected)
                Assert.Equal(pair.Value, new CodeItem { Type = pair.Key }.CategoryOfEvent);
            // Some event types have no category; at least one must map to None.
            var unlisted = Enum.GetValues(typeof(EventType)).Cast<EventType>().Except(expected.Keys)
                .Where(t => TypeGrouper.GetGroup(t) == CategoryType.None);
            Assert.NotEmpty(unlisted);
        }

        /// <summary>
        /// In-memory storage; Add numbers groups from 1 by count.
        /// </summary>
        private class Groups : IStorageGroups
        {
            public readonly List<CodeGroup> Items = new List<CodeGroup>();
            public event EventHandler<ChangeTemplateArgs<CodeGroup>> ChangeGroup;
            /// <summary>
            /// Returns a copy so callers can change Items while enumerating.
            /// </summary>
            public IEnumerable<CodeGroup> Get() => Items.ToList();
            public CodeGroup Get(int index) => Items.Find(g => g.Index == index);
            public CodeGroup Get(string guid) => Items.Find(g => g.GUID == guid);
            public CodeGroup Add(CodeGroup value)
            {
                value.Index = Items.Count + 1;
                Items.Add(value);
                ChangeGroup?.Invoke(this, new ChangeTemplateArgs<CodeGroup>(ChangeType.Add, value));
                return value;
            }
            public bool Edit(CodeGroup value) => true;
            public bool Delete(int index) => Items.RemoveAll(g => g.Index == index) > 0;
        }

        private class Codes : IStorageCodes
        {
            public readonly List<CodeItem> Items = new List<CodeItem>();
            public event EventHandler<ChangeTemplateArgs<CodeItem>> ChangeCode;
            public event EventHandler<ChangeTemplateArgs<int>> DeleteGroup;
            /// <summary>
            /// Returns a copy, like Groups.Get.
            /// </summary>
            public IEnumerable<CodeItem> GetAll() => Items.ToList();
            public IEnumerable<CodeItem> GetInGroup(int group_index) => Items.FindAll(c => c.GroupIndex == group_index);
            public CodeItem Get(int index) => Items.Find(c => c.Index == index);
            public CodeItem Get(int group_index, string code) => Items.Find(c => c.GroupIndex == group_index && c.Code == code);
            public CodeItem Add(CodeItem value)
            {
                value.Index = Items.Count + 100;
                Items.Add(value);
                ChangeCode?.Invoke(this, new ChangeTemplateArgs<CodeItem>(ChangeType.Add, value));
                return value;
            }
            public bool CopyGroup(int source_group, int new_group) => false;
            public bool Edit(CodeItem value) => true;
            public bool Delete(int index) => Items.RemoveAll(c => c.Index == index) > 0;
            public bool DeleteInGroup(int group_index)
            {
                Items.RemoveAll(c => c.GroupIndex == group_index);
                // DeleteGroup is raised only after the group's codes are removed.
                DeleteGroup?.Invoke(this, new ChangeTemplateArgs<int>(ChangeType.Delete, group_index));
                return true;
            }
        }

        private class Catches : IStorageCatches
        {
            public readonly List<CodeCatch> Items = new List<CodeCatch>();
            public IEnumerable<CodeCatch> Get() => Items;
            public CodeCatch Get(int index) => Items.Find(c => c.Index == index);
            public CodeCatch Get(int group_index, string code) => Items.Find(c => c.GroupIndex == group_index && c.Code == code);
            public CodeCatch Add(CodeCatch value) { Items.Add(value); return value; }
            public bool Edit(CodeCatch value) => true;
            public bool DeleteAll() { Items.Clear(); return true; }
            public bool Delete(int index) => Items.RemoveAll(c => c.Index == index) > 0;
            public bool Delete(int index_group, string code) => Items.RemoveAll(c => c.GroupIndex == index_group && c.Code == code) > 0;
            public bool DeleteInGroup(int group_index) => Items.RemoveAll(c => c.GroupIndex == group_index) > 0;
        }

        [Fact]
        public void TemplateEngine_ImportsValidatesCatchesAndExports()
        {
            var groups = new Groups();
            var codes = new Codes();
            var catches = new Catches();
            var engine = new TemplateEngine(groups, codes, catches);

            Assert.True(engine.Import(Container()));
            var group = groups.Items.Single();
            // Lookups need both the group index and the code; a wrong one of either gives null.
            Assert.Equal("Burglary", engine.Validation(group.Index, "E130").Description);
            Assert.Null(engine.Validation(group.Index, "E999"));
            Assert.Null(engine.Validation(99, "E130"));
            // "+E130" still resolves to E130. An unknown code keeps its slot as null, and input
            // order is kept.
            var sms = engine.ValidationSms(group.Index, "+E130 E999 R130");
            Assert.Equal(new[] { "Burglary", null, "Burglary restore" }, sms.Select(t => t.Item2?.Description));
            // An unknown group gives an empty list, not one of nulls.
            Assert.Empty(engine.ValidationSms(99, "E130"));

            engine.Catch(new CodeCatch { GroupIndex = group.Index, Code = "E999" });
            // The same code in the same group is stored once, and a catch for an unknown group is
            // not stored.
            engine.Catch(new CodeCatch { GroupIndex = group.Index, Code = "E999" });
            engine.Catch(new CodeCatch { GroupIndex = 99, Code = "E999" });
            Assert.Single(catches.Items);

            // A higher version of the built-in template replaces its codes in the same group.
            var newer = Container(version: 2);
            newer.Codes.RemoveAt(2);
            newer.Codes.Add(new CodeItem(0, "E999", EventType.Fire, "Fire", 0, 0));
            Assert.True(engine.Import(newer));
            Assert.Single(groups.Items);
            Assert.Null(engine.Validation(group.Index, "E401"));
            Assert.Equal(EventType.Fire, engine.Validation(group.Index, "E999").Type);
            // Once the group's codes are replaced, the catch for E999 is gone.
            Assert.Empty(catches.Items);
            // The same or an older version changes nothing.
            Assert.False(engine.Import(Container(version: 2)));
            Assert.False(engine.Import(Container()));
            Assert.Single(groups.Items);

            // A user template (no GUID) is matched by name: the same name is refused.
            var user = new TemplateContainer(new CodeGroup { Name = "Mine" }, new List<CodeItem> { new CodeItem(0, "1", EventType.Test, "Test", 0, 0) });
            Assert.True(engine.Import(user));
            // The second import is refused though its code list differs; the name alone decides.
            Assert.False(engine.Import(new TemplateContainer(new CodeGroup { Name = "Mine" }, new List<CodeItem>())));
            // Null is refused rather than thrown.
            Assert.False(engine.Import(null));

            var exported = engine.Export(group.Index);
            Assert.Equal(("Contact ID", 2), (exported.Group.Name, exported.Group.Version));
            // The export holds the replaced codes in the order they were imported.
            Assert.Equal(new[] { "E130", "R130", "E999" }, exported.Codes.Select(c => c.Code));
            // An unknown group index gives null.
            Assert.Null(engine.Export(99));
        }
    }
}
