/*
 * Tests for the settings classes: a keyed SettingList that tracks additions, removals and nested
 * edits until Commit or Rollback, and a Section built on SettingBase that is saved to XML and
 * loaded into a new instance. Item and Section build a small tree of SettingItem values and one
 * list, and NewItem fills an Item. Each test subscribes to Changed only after its first Commit or
 * Load, so the recorded events cover just the steps under test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PeldeVia.Setting;
using Xunit;

namespace PeldeVia.Tests
{
    public class SettingTests
    {
        /// <summary>
        /// Leaf settings object with a string key and a number, used both as a list entry and as
        /// the value held by Section.Window.
        /// </summary>
        public class Item : SettingBase
        {
            public Item()
            {
                this.Key = new SettingItem<string>();
                this.Size = new SettingItem<double>();
            }

            public SettingItem<string> Key { get; set; }

            public SettingItem<double> Size { get; set; }
        }

        public class Section : SettingBase
        {
            public Section()
            {
                this.Direction = new SettingItem<TimelineDirection>();
                this.Enabled = new SettingItem<bool>();
                this.Window = new SettingItem<Item>();
                // GetKey reads each entry's own Key.Value, and every test adds entries under that
                // same string, so the list key and the item key agree.
                this.Items = new SettingList<string, Item>() { Name = "Items", GetKey = i => i.Key.Value };
            }

            public SettingItem<TimelineDirection> Direction { get; set; }

            public SettingItem<bool> Enabled { get; set; }

            public SettingItem<Item> Window { get; set; }

            /// <summary>
            /// Section.Window.Value is read at once by the tests, without being assigned, so a new
            /// Section must already hold an Item there.
            /// </summary>
            public SettingList<string, Item> Items { get; private set; }
        }

        private static Item NewItem(string key, double size)
        {
            var item = new Item();
            item.Key.Value = key;
            item.Size.Value = size;
            return item;
        }

        [Fact]
        public void ListReportsAddItemAndRemoveUntilCommitted()
        {
            var list = new SettingList<string, Item>() { Name = "Items", GetKey = i => i.Key.Value };
            list.Add("a", NewItem("a", 1));
            list.Add("b", NewItem("b", 2));
            list.Commit();
            var changes = new List<SettingChangeType>();
            list.Changed += (s, e) => changes.Add(e.ChangeType);

            // None of these three edits raises Changed; the final check on changes expects only
            // the Rollback and Commit events.
            list.Add("c", NewItem("c", 3));
            list["a"].Size.Value = 10;
            list.Remove("b");

            // ChangeList holds one entry per key: an edit inside an existing entry shows as Item,
            // and a new or removed entry as Add or Remove. It is sorted here because its order is
            // not part of the expectation.
            Assert.Equal(new[] { "a:Item", "b:Remove", "c:Add" }, list.ChangeList.Select(c => c.Key + ":" + c.Change).OrderBy(c => c));
            // Rollback undoes all three edits: c is dropped, b comes back in its place after a,
            // a's Size returns from 10 to 1, and nothing stays pending.
            list.Rollback();
            Assert.Equal(new[] { "a", "b" }, list.Values.Select(i => i.Key.Value));
            Assert.Equal(1, list["a"].Size.Value);
            Assert.Empty(list.ChangeList);

            list["a"].Size.Value = 5;
            list.Commit();
            // Rollback raised one event, and this Commit of the edit to a raised Items, in that
            // order.
            Assert.Equal(new[] { SettingChangeType.Rollback, SettingChangeType.Items }, changes);
            Assert.False(list.IsChanged);
        }

        [Fact]
        public void SectionIsWrittenToXmlAndReadBackIntoAFreshObject()
        {
            var section = new Section();
            section.Direction.Value = TimelineDirection.Backward;
            section.Enabled.Value = true;
            section.Window.Value.Size.Value = 12.5;
            section.Items.Add("x", NewItem("x", 1.5));
            var root = new XElement("AXConfig");

            // Save writes the section under root, and Load takes root's child elements, so the
            // fresh object reads exactly what was written.
            section.Save(root);
            var loaded = new Section();
            loaded.Load(root.Elements());

            Assert.Equal(TimelineDirection.Backward, loaded.Direction.Value);
            Assert.True(loaded.Enabled.Value);
            Assert.Equal(12.5, loaded.Window.Value.Size.Value);
            Assert.Equal(1.5, loaded.Items["x"].Size.Value);
            // Values that come from Load count as the baseline and are not pending changes.
            Assert.False(loaded.IsChanged);
        }

        [Fact]
        public void SectionCommitRaisesChangedAndRollbackRestoresNestedValues()
        {
            var section = new Section();
            // Loading an empty sequence sets every value as the baseline at its default, so the
            // later Rollback brings Size back to 0.
            section.Load(Enumerable.Empty<XElement>());
            var raised = new List<string>();
            // The handler also records whether Enabled still reports a change at the moment the
            // event fires.
            section.Changed += (s, e) => raised.Add(e.ChangeType + ":" + section.Enabled.IsChanged);

            // A change deep inside Window's Item makes the whole section report IsChanged.
            section.Window.Value.Size.Value = 3;
            Assert.True(section.IsChanged);
            section.Rollback();
            Assert.Equal(0, section.Window.Value.Size.Value);

            section.Enabled.Value = true;
            section.Commit();
            section.Commit();
            // "Changed:True" shows that Commit raises Changed before it clears the change flags.
            // The second Commit has nothing pending and raises nothing.
            Assert.Equal(new[] { "Rollback:False", "Changed:True" }, raised);
            Assert.False(section.IsChanged);
        }
    }
}
