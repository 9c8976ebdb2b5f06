/*
 * Checks how the widget layer keeps in step with a game through RagPipes. Each test builds packets
 * as the game would, delivers them and inspects the widgets, or changes widgets and reads the
 * packets they send back through ToGame. For every test the constructor builds a bank (id 1)
 * holding a group (id 2) with fifteen widgets numbered 3 to 17, each create packet followed by
 * that widget type's payload. Further tests cover ProcessCommand rules, XML and JSON round trips,
 * a combo whose values carry an offset, refusal of bad remote ids and the placeholder path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using LitJson;
using ragCore;
using ragWidgets;
using Xunit;

namespace FrontEnd.Tests.rag
{
    public class WidgetTests : IDisposable
    {
        private readonly RagPipes p = new RagPipes();
        /// <summary>
        /// Guid for the combo widgets: widgets created with it come back as WidgetCombo, and every
        /// later combo packet carries it too.
        /// </summary>
        private static readonly int ComboS32 = Widget.ComputeGUID('c', 'o', 's', '3');

        public WidgetTests()
        {
            // The third argument of Create is the parent id. The bank hangs under 0, the group
            // under the bank, and every widget under the group, as the first test's tree checks
            // confirm.
            p.Deliver(p.Create(WidgetGroup.GetStaticGUID(), 1, 0, "Bank"));
            p.Deliver(p.Create(WidgetGroup.GetStaticGUID(), 2, 1, "Group"));
            p.Deliver(p.Create(WidgetTitle.GetStaticGUID(), 3, 2, "Title"));
            p.Deliver(p.Create(WidgetSeparator.GetStaticGUID(), 4, 2, ""));

            // Value 0.5, then 0, maximum 10 and 0.1, then a bool; the first test reads back the
            // value and the maximum.
            BankRemotePacket packet = p.Create(WidgetSliderFloat.GetStaticGUID(), 5, 2, "Slider");
            foreach (float f in new float[] { 0.5f, 0f, 10f, 0.1f }) packet.Write_float(f);
            packet.Write_bool(false);
            p.Deliver(packet);

            CreateCombo(6, "Combo", 1, 0);

            // Matrices of 9, 12 and 16 elements; CreateMatrix fills in the values.
            CreateMatrix(WidgetMatrix33.GetStaticGUID(), 7, "M33", 9);
            CreateMatrix(WidgetMatrix34.GetStaticGUID(), 8, "M34", 12);
            CreateMatrix(WidgetMatrix44.GetStaticGUID(), 9, "M44", 16);

            packet = p.Create(WidgetVCR.GetStaticGUID(), 10, 2, "VCR");
            packet.Write_u32(0);
            // Starts with every button enabled, so CanPlayForwards holds until a RESPONSE narrows
            // the mask.
            packet.Write_u32((uint)WidgetVCR.EnabledButton.All);
            p.Deliver(packet);

            packet = p.Create(WidgetTreeList.GetStaticGUID(), 11, 2, "Tree");
            // Four flags; the first test relies on them for AllowDrag.
            for (int i = 0; i < 4; i++) packet.Write_bool(true);
            p.Deliver(packet);

            p.Deliver(p.Create(WidgetButton.GetStaticGUID(), 12, 2, "Button"));

            packet = p.Create(WidgetToggle.GetStaticGUID(), 13, 2, "Toggle");
            packet.Write_bool(true);
            p.Deliver(packet);

            packet = p.Create(WidgetText.GetStaticGUID(), 14, 2, "Text");
            packet.Write_const_char("hello");
            p.Deliver(packet);

            packet = p.Create(WidgetSliderInt.GetStaticGUID(), 15, 2, "Int");
            // Value 5 within 0 to 10, which is why a later command of 11 is out of limits.
            foreach (int i in new int[] { 5, 0, 10, 1 }) packet.Write_s32(i);
            p.Deliver(packet);

            packet = p.Create(WidgetVector3.GetStaticGUID(), 16, 2, "Vector");
            // The vector 1, 2, 3 followed by two more floats.
            foreach (float f in new float[] { 1f, 2f, 3f, -100f, 100f }) packet.Write_float(f);
            p.Deliver(packet);

            packet = p.Create(WidgetData.GetStaticGUID(), 17, 2, "Data");
            // Length prefix 3, then exactly that many bytes.
            packet.Write_s32(3);
            packet.WriteBytes(new byte[] { 1, 2, 3 });
            p.Deliver(packet);
        }

        /// <summary>
        /// Sends the create packet with the selected value, an item count of 3 and the offset. It
        /// then sends one string packet per item carrying its index, so the combo ends up holding
        /// low, medium and high.
        /// </summary>
        private void CreateCombo(uint id, string title, int value, int offset)
        {
            BankRemotePacket packet = p.Create(ComboS32, id, 2, title);
            packet.Write_s32(value);
            packet.Write_s32(3);
            packet.Write_s32(offset);
            p.Deliver(packet);
            string[] items = { "low", "medium", "high" };
            for (int i = 0; i < items.Length; i++)
            {
                packet = p.FromGame(BankRemotePacket.EnumPacketType.BK_PACKET_COMBO_SEND_STRING, ComboS32, id);
                packet.Write_s32(i);
                packet.Write_const_char(items[i]);
                p.Deliver(packet);
            }
        }

        private void CreateMatrix(int guid, uint id, string title, int count)
        {
            BankRemotePacket packet = p.Create(guid, id, 2, title);
            // Element i holds i + 0.5 in row order. In the matrix with rows of three, Value[3][2]
            // is element 3*3+2 = 11, reading 11.5; in the one with rows of four, Value[3][3] is
            // element 15, reading 15.5. Three more floats follow the elements.
            for (int i = 0; i < count; i++) packet.Write_float(i + 0.5f);
            packet.Write_float(-100f);
            packet.Write_float(100f);
            packet.Write_float(1f);
            p.Deliver(packet);
        }

        public void Dispose()
        {
            p.Dispose();
        }

        [Fact]
        public void CreatePacketsBuildTheTree()
        {
            Widget bank = Assert.Single(p.Client.Root.Children);
            Assert.Equal("Bank", bank.Title);
            Widget group = Assert.Single(bank.Children);
            Assert.Equal(new[] { "Title", "", "Slider", "Combo", "M33", "M34", "M44", "VCR", "Tree", "Button", "Toggle", "Text", "Int", "Vector", "Data" },
                group.Children.Select(w => w.Title));
            Assert.Equal(Color.FromArgb(0xFF, 0x10, 0x20, 0x30), group.Children[0].FillColor);

            WidgetSliderFloat slider = p.Find<WidgetSliderFloat>(5);
            Assert.Equal(0.5f, slider.Value);
            Assert.Equal(10f, slider.Maximum);
            Assert.Equal(new[] { "low", "medium", "high" }, p.Find<WidgetCombo>(6).Items);
            Assert.Equal(1, p.Find<WidgetCombo>(6).Value);
            Assert.Equal(3, p.Find<WidgetMatrix33>(7).NumRows);
            Assert.Equal(11.5f, p.Find<WidgetMatrix34>(8).Value[3][2]);
            Assert.Equal(15.5f, p.Find<WidgetMatrix44>(9).Value[3][3]);
            Assert.True(p.Find<WidgetVCR>(10).CanPlayForwards);
            Assert.True(p.Find<WidgetTreeList>(11).AllowDrag);
            Assert.True(p.Find<WidgetToggle>(13).Checked);
            Assert.Equal("hello", p.Find<WidgetText>(14).String);
            Assert.Equal(5, p.Find<WidgetSliderInt>(15).Value);
            Assert.Equal(new[] { 1f, 2f, 3f }, p.Find<WidgetVector3>(16).Value);
            Assert.Equal(new byte[] { 1, 2, 3 }, p.Find<WidgetData>(17).Data);
        }

        [Fact]
        public void GameUpdatesAreApplied()
        {
            // Value, limits and step each arrive in their own packet kind: UPDATE carries the
            // value, UPDATE_DATA the minimum and maximum, and UPDATE_STEP the step.
            BankRemotePacket packet = p.FromGame(BankRemotePacket.EnumPacketType.UPDATE, WidgetSliderFloat.GetStaticGUID(), 5);
            packet.Write_float(7.5f);
            p.Deliver(packet);
            packet = p.FromGame(BankRemotePacket.EnumPacketType.UPDATE_DATA, WidgetSliderFloat.GetStaticGUID(), 5);
            packet.Write_float(-1f);
            packet.Write_float(20f);
            p.Deliver(packet);
            packet = p.FromGame(BankRemotePacket.EnumPacketType.UPDATE_STEP, WidgetSliderFloat.GetStaticGUID(), 5);
            packet.Write_float(0.5f);
            p.Deliver(packet);
            WidgetSliderFloat slider = p.Find<WidgetSliderFloat>(5);
            Assert.Equal(new[] { 7.5f, -1f, 20f, 0.5f }, new[] { slider.Value, slider.Minimum, slider.Maximum, slider.Step });

            // SEND_WIDGET_CONTENTS carries just the selected value.
            packet = p.FromGame(BankRemotePacket.EnumPacketType.BK_PACKET_SEND_WIDGET_CONTENTS, ComboS32, 6);
            packet.Write_s32(2);
            p.Deliver(packet);
            Assert.Equal(2, p.Find<WidgetCombo>(6).Value);
            // A widget update resends the title, a second string and three ints. Afterwards the
            // item list is empty and Count reads the middle int, 2, so the items are dropped
            // rather than kept.
            packet = p.FromGame(BankRemotePacket.EnumPacketType.BK_PACKET_SEND_WIDGET_UPDATE, ComboS32, 6);
            packet.Write_const_char("Quality");
            packet.Write_const_char("memo");
            packet.Write_s32(0);
            packet.Write_s32(2);
            packet.Write_s32(0);
            p.Deliver(packet);
            Assert.Equal("Quality", p.Find<WidgetCombo>(6).Title);
            Assert.Empty(p.Find<WidgetCombo>(6).Items);
            Assert.Equal(2, p.Find<WidgetCombo>(6).Count);

            packet = p.FromGame(BankRemotePacket.EnumPacketType.UPDATE_DATA, WidgetMatrix33.GetStaticGUID(), 7);
            // Nine floats i * 2 in row order, so Value[2][2] is element 8, reading 16.
            for (int i = 0; i < 9; i++) packet.Write_float(i * 2);
            p.Deliver(packet);
            Assert.Equal(16f, p.Find<WidgetMatrix33>(7).Value[2][2]);

            packet = p.FromGame(BankRemotePacket.EnumPacketType.RESPONSE, WidgetVCR.GetStaticGUID(), 10);
            // The response mask replaces the enabled set: only Pause remains, so playing forwards
            // is no longer allowed.
            packet.Write_u32((uint)WidgetVCR.EnabledButton.Pause);
            p.Deliver(packet);
            Assert.True(p.Find<WidgetVCR>(10).CanPause);
            Assert.False(p.Find<WidgetVCR>(10).CanPlayForwards);

            // Each action builds one UPDATE for a different widget and delivers it at once; the
            // data widget gets a length of 1 before its single byte.
            foreach (Action<RagPipes> send in new Action<RagPipes>[] {
                pp => { var t = Tree(pp, BankRemotePacket.EnumPacketType.UPDATE, WidgetToggle.GetStaticGUID(), 13); t.Write_bool(false); pp.Deliver(t); },
                pp => { var t = Tree(pp, BankRemotePacket.EnumPacketType.UPDATE, WidgetText.GetStaticGUID(), 14); t.Write_const_char("bye"); pp.Deliver(t); },
                pp => { var t = Tree(pp, BankRemotePacket.EnumPacketType.UPDATE, WidgetSliderInt.GetStaticGUID(), 15); t.Write_s32(9); pp.Deliver(t); },
                pp => { var t = Tree(pp, BankRemotePacket.EnumPacketType.UPDATE, WidgetVector3.GetStaticGUID(), 16); t.Write_float(4); t.Write_float(5); t.Write_float(6); pp.Deliver(t); },
                pp => { var t = Tree(pp, BankRemotePacket.EnumPacketType.UPDATE, WidgetData.GetStaticGUID(), 17); t.Write_s32(1); t.WriteBytes(new byte[] { 9 }); pp.Deliver(t); } })
            {
                send(p);
            }
            Assert.False(p.Find<WidgetToggle>(13).Checked);
            Assert.Equal("bye", p.Find<WidgetText>(14).String);
            Assert.Equal(9, p.Find<WidgetSliderInt>(15).Value);
            Assert.Equal(new[] { 4f, 5f, 6f }, p.Find<WidgetVector3>(16).Value);
            Assert.Equal(new byte[] { 9 }, p.Find<WidgetData>(17).Data);

            // DESTROY needs no payload and removes the button from the group's children.
            p.Deliver(Tree(p, BankRemotePacket.EnumPacketType.DESTROY, WidgetButton.GetStaticGUID(), 12));
            Assert.DoesNotContain(p.Find<Widget>(2).Children, w => w.Title == "Button");
        }

        /// <summary>
        /// Passes its arguments straight to FromGame; it is used for every packet kind, not only
        /// tree list ones.
        /// </summary>
        private static BankRemotePacket Tree(RagPipes pipes, BankRemotePacket.EnumPacketType type, int guid, uint id)
        {
            return pipes.FromGame(type, guid, id);
        }

        [Fact]
        public void TreeListFollowsTheGame()
        {
            int guid = WidgetTreeList.GetStaticGUID();
            // A column packet: its name and five ints, all zero here.
            BankRemotePacket packet = Tree(p, BankRemotePacket.EnumPacketType.TREELIST_COLUMN_ADDED, guid, 11);
            packet.Write_const_char("Name");
            for (int i = 0; i < 5; i++) packet.Write_s32(0);
            p.Deliver(packet);
            // Node 100 has parent -1 and so sits at the top; node 101 names 100 as its parent.
            // NodeList holds both nodes in arrival order, while the first node's Nodes holds only
            // 101.
            foreach (int key in new[] { 100, 101 })
            {
                packet = Tree(p, BankRemotePacket.EnumPacketType.TREELIST_NODE_ADDED, guid, 11);
                packet.Write_const_char("node" + key);
                packet.Write_s32(key);
                packet.Write_s32(1);
                packet.Write_s32(key == 100 ? -1 : 100);
                packet.Write_bool(true);
                p.Deliver(packet);
            }
            // Item 200 sits under node 101 with text 3.5 as a float. 201 is a separate key for its
            // check box, and the check packets below use it instead of 200.
            packet = Tree(p, BankRemotePacket.EnumPacketType.TREELIST_ITEM_ADDED, guid, 11);
            packet.Write_s32(200);
            packet.Write_const_char("3.5");
            packet.Write_s32(101);
            packet.Write_s32((int)TreeListItemData.DataType.Float);
            packet.Write_bool(false);
            packet.Write_bool(false);
            packet.Write_s32(201);
            packet.Write_s32((int)WidgetTreeList.CheckBoxState.Unchecked);
            packet.Write_s32(0);
            packet.Write_s32(0);
            p.Deliver(packet);

            WidgetTreeList tree = p.Find<WidgetTreeList>(11);
            Assert.Equal("Name", Assert.Single(tree.ColHeaders).Name);
            Assert.Equal(101, Assert.Single(tree.NodeList[0].Nodes).Key);
            Assert.Equal("3.5", Assert.Single(tree.NodeList[1].SubItems).Val);

            packet = Tree(p, BankRemotePacket.EnumPacketType.TREELIST_ITEM_UPDATED, guid, 11);
            packet.Write_s32(200);
            packet.Write_const_char("4.5");
            p.Deliver(packet);
            packet = Tree(p, BankRemotePacket.EnumPacketType.TREELIST_ITEM_CHECK_UPDATED, guid, 11);
            packet.Write_s32(201);
            packet.Write_s32((int)WidgetTreeList.CheckBoxState.Checked);
            p.Deliver(packet);
            Assert.Equal("4.5", tree.ItemList[0].Val);
            Assert.Equal(WidgetTreeList.CheckBoxState.Checked, tree.ItemList[0].CheckedState);

            // Each client action queues one packet, and ToGame hands them back in call order. The
            // check state goes out as its int, 0 for Unchecked here, and ButtonClicked sends the
            // item key followed by 0.
            tree.ModifyItem(200, TreeListItemData.DataType.Float, "5.5");
            tree.ItemChecked(201, WidgetTreeList.CheckBoxState.Unchecked);
            tree.ButtonClicked(200);
            packet = p.ToGame();
            Assert.Equal(BankRemotePacket.EnumPacketType.TREELIST_ITEM_MODIFIED, packet.BankCommand);
            Assert.Equal(new object[] { 200, (int)TreeListItemData.DataType.Float, "5.5" }, new object[] { packet.Read_s32(), packet.Read_s32(), packet.Read_const_char() });
            packet = p.ToGame();
            Assert.Equal(BankRemotePacket.EnumPacketType.TREELIST_ITEM_CHECKED, packet.BankCommand);
            Assert.Equal(new[] { 201, 0 }, new[] { packet.Read_s32(), packet.Read_s32() });
            packet = p.ToGame();
            Assert.Equal(BankRemotePacket.EnumPacketType.TREELIST_INVOKE, packet.BankCommand);
            Assert.Equal(new[] { 200, 0 }, new[] { packet.Read_s32(), packet.Read_s32() });

            // Removing item 200 empties ItemList; removing node 100 also drops its child 101, so
            // NodeList ends empty.
            packet = Tree(p, BankRemotePacket.EnumPacketType.TREELIST_ITEM_REMOVED, guid, 11);
            packet.Write_s32(200);
            p.Deliver(packet);
            Assert.Empty(tree.ItemList);
            packet = Tree(p, BankRemotePacket.EnumPacketType.TREELIST_NODE_REMOVED, guid, 11);
            packet.Write_s32(100);
            p.Deliver(packet);
            Assert.Empty(tree.NodeList);
        }

        [Fact]
        public void ClientChangesArriveAsPackets()
        {
            // Setting a value on the client side sends an UPDATE with the widget id and the new
            // value as payload.
            p.Find<WidgetSliderFloat>(5).Value = 2.5f;
            BankRemotePacket packet = p.ToGame();
            Assert.Equal(BankRemotePacket.EnumPacketType.UPDATE, packet.BankCommand);
            Assert.Equal(5u, packet.Id);
            Assert.Equal(2.5f, packet.Read_float());

            // Playing forwards goes out as USER_6; its payload is not checked.
            p.Find<WidgetVCR>(10).PlayForwards();
            Assert.Equal(BankRemotePacket.EnumPacketType.USER_6, p.ToGame().BankCommand);

            // The negate handler sends UI_LISTBOX tagged with the matrix type's guid, with the
            // operation number as its first int.
            p.Find<WidgetMatrix44>(9).NegateClickEH(null, EventArgs.Empty);
            packet = p.ToGame();
            Assert.Equal(BankRemotePacket.EnumPacketType.UI_LISTBOX, packet.BankCommand);
            Assert.Equal(WidgetMatrix44.GetStaticGUID(), packet.Guid);
            Assert.Equal((int)WidgetMatrix.Operation.Negate, packet.Read_s32());

            // Each remaining setter yields one packet whose payload is the new value, in the same
            // encoding the game used for its updates above; the data widget again sends its length
            // first.
            p.Find<WidgetButton>(12).Activate();
            Assert.Equal(12u, p.ToGame().Id);
            p.Find<WidgetToggle>(13).Checked = false;
            Assert.False(p.ToGame().Read_bool());
            p.Find<WidgetText>(14).String = "world";
            Assert.Equal("world", p.ToGame().Read_const_char());
            p.Find<WidgetSliderInt>(15).Value = 7;
            Assert.Equal(7, p.ToGame().Read_s32());
            p.Find<WidgetVector3>(16).Value = new[] { 7f, 8f, 9f };
            packet = p.ToGame();
            Assert.Equal(new[] { 7f, 8f, 9f }, new[] { packet.Read_float(), packet.Read_float(), packet.Read_float() });
            p.Find<WidgetData>(17).SetValue(new MemoryStream(new byte[] { 4, 5 }));
            packet = p.ToGame();
            Assert.Equal(new byte[] { 4, 5 }, packet.ReadBytes(packet.Read_s32()));
        }

        [Fact]
        public void ProcessCommandRules()
        {
            WidgetSliderFloat slider = p.Find<WidgetSliderFloat>(5);
            // With maximum 10, 11 is refused with a limits message; -max prints the maximum and
            // -help opens with the type name. A valid number gives an empty reply and sets the
            // value.
            Assert.Contains("not with the limits", slider.ProcessCommand(new[] { "11" }));
            Assert.Equal("10", slider.ProcessCommand(new[] { "-max" }));
            Assert.StartsWith("TYPE: ragWidgets.WidgetSliderFloat", slider.ProcessCommand(new[] { "-help" }));
            Assert.Equal("", slider.ProcessCommand(new[] { "3" }));
            Assert.Equal(3f, slider.Value);

            // A step of 0 makes the slider refuse commands as read only.
            BankRemotePacket packet = p.FromGame(BankRemotePacket.EnumPacketType.UPDATE_STEP, WidgetSliderFloat.GetStaticGUID(), 5);
            packet.Write_float(0f);
            p.Deliver(packet);
            Assert.Equal("widget is read only", slider.ProcessCommand(new[] { "4" }));

            WidgetCombo combo = p.Find<WidgetCombo>(6);
            Assert.Equal("couldn't find item 'ultra'", combo.ProcessCommand(new[] { "ultra" }));
            // Names match without regard to case; with no arguments the combo prints the current
            // item's name.
            Assert.Equal("", combo.ProcessCommand(new[] { "HIGH" }));
            Assert.Equal("high", combo.ProcessCommand(new string[0]));

            // Matrix and vector commands need one argument per element: 9 for the 3-by-3 matrix, 3
            // for the vector.
            Assert.Equal("Incorrect # of arguments: 9 required", p.Find<WidgetMatrix33>(7).ProcessCommand(new[] { "1", "2" }));
            Assert.Equal("Incorrect # of arguments: 3 required", p.Find<WidgetVector3>(16).ProcessCommand(new[] { "1" }));
            Assert.Contains("not with the limits", p.Find<WidgetSliderInt>(15).ProcessCommand(new[] { "11" }));
            Assert.Equal("", p.Find<WidgetToggle>(13).ProcessCommand(new[] { "false" }));
            // A toggle accepts false and then reports its state in .NET's bool form, False.
            Assert.Equal("False", p.Find<WidgetToggle>(13).ProcessCommand(new string[0]));
        }

        [Fact]
        public void XmlAndJsonRoundTrip()
        {
            // Under de-DE decimals print with a comma, so the values restored below show that
            // writing and reading the XML agree under that culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // async-local: this test only
            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            writer.WriteStartElement("Widgets");
            // The whole tree from the root is written under one Widgets element before anything
            // changes.
            p.Client.Root.Serialize(writer, "");
            writer.WriteEndElement();
            writer.Flush();

            // Each change moves a widget away from its snapshot, so the restore can be seen.
            p.Find<WidgetSliderFloat>(5).Value = 9f;
            p.Find<WidgetCombo>(6).Value = 0;
            // Four zero rows of four; restoring puts element 8 back, 8.5 at [2][2].
            p.Find<WidgetMatrix33>(7).Value = new[] { new float[4], new float[4], new float[4], new float[4] };
            p.Find<WidgetToggle>(13).Checked = false;
            p.Find<WidgetText>(14).String = "changed";

            Dictionary<string, Widget> byPath = new Dictionary<string, Widget>();
            // Keys are the group's children as Bank/Group/Title. They must match each Widget
            // element's Name attribute, or the lookup throws.
            foreach (Widget w in p.Find<Widget>(2).Children) byPath["Bank/Group/" + w.Title] = w;
            XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString()));
            while (reader.Read())
            {
                // Only Widget elements are handled, and each is deserialized from the reader
                // positioned on it.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Widget")
                    byPath[reader["Name"]].DeSerialize(reader);
            }
            Assert.Equal(0.5f, p.Find<WidgetSliderFloat>(5).Value);
            Assert.Equal(1, p.Find<WidgetCombo>(6).Value);
            Assert.Equal(8.5f, p.Find<WidgetMatrix33>(7).Value[2][2]);
            Assert.True(p.Find<WidgetToggle>(13).Checked);
            Assert.Equal("hello", p.Find<WidgetText>(14).String);

            // For each id the JSON is saved, then a command moves the widget to a value that
            // differs from its current one. Loading the saved JSON must clear IsModified again,
            // and the title names any widget that fails.
            foreach (uint id in new uint[] { 5, 6, 13, 14, 15, 16 })
            {
                Widget widget = p.Find<Widget>(id);
                JsonData data = new JsonData();
                Assert.True(widget.SerializeToJSON(data));
                string saved = data.ToJson();
                widget.ProcessCommand(id == 6 ? new[] { "low" } : id == 16 ? new[] { "0", "0", "0" } : new[] { id == 13 ? "false" : "1" });
                Assert.True(widget.IsModified());
                widget.DeSerializeFromJSON(JsonMapper.ToObject(saved));
                Assert.False(widget.IsModified(), widget.Title);
            }
        }

        [Fact]
        public void ComboWithAnOffsetSelectsByItemIndex()
        {
            // Value 11 with offset 10 selects item 11 - 10 = 1, medium.
            CreateCombo(18, "Offset", 11, 10);
            WidgetCombo combo = p.Find<WidgetCombo>(18);
            Assert.Equal("medium", combo.ProcessCommand(new string[0]));

            Assert.Equal("", combo.ProcessCommand(new[] { "high" }));
            // Value now reads the item index, 2 for high, and the JSON stores both the current and
            // the default item by name.
            Assert.Equal(2, combo.Value);
            JsonData data = new JsonData();
            combo.SerializeToJSON(data);
            Assert.Equal("{\"value\":\"high\",\"default\":\"medium\"}", data.ToJson());
            // ReceiveData takes an item name as ASCII bytes. Reset returns to the default, item 1,
            // and an unknown name in the JSON leaves the selection as it was.
            combo.ReceiveData(System.Text.Encoding.ASCII.GetBytes("low"));
            Assert.Equal(0, combo.Value);
            combo.ResetToDefault();
            Assert.Equal(1, combo.Value);
            combo.DeSerializeFromJSON(JsonMapper.ToObject("{\"value\":\"ultra\"}"));
            Assert.Equal(1, combo.Value);
        }

        [Fact]
        public void RemoteToLocalRefusesUnknownIdAndWrongType()
        {
            Widget widget;
            string error;
            // An unknown id fails with a message naming it.
            Assert.False(p.Client.RemoteToLocal(99, out widget, out error));
            Assert.Equal("No widget with id 99.", error);
            WidgetToggle toggle;
            // Id 5 exists but is a float slider, so asking for a toggle fails.
            Assert.False(p.Client.RemoteToLocal(5, out toggle, out error));
            Assert.Contains("not a WidgetToggle", error);

            // A toggle update sent over the socket to the slider's id makes Receive on the client
            // report failure with an error.
            BankRemotePacket packet = p.FromGame(BankRemotePacket.EnumPacketType.UPDATE, WidgetToggle.GetStaticGUID(), 5);
            packet.Write_bool(true);
            Assert.True(packet.Send());
            Assert.False(p.Receive(p.Client, p.ClientSocket, out error));
        }

        [Fact]
        public void PlaceholderKeepsTheActualPath()
        {
            // The list form joins its parts with backslashes and the title adds " (not found)";
            // the string form keeps the path as given.
            WidgetPlaceholder placeholder = new WidgetPlaceholder(new List<string> { "Bank", "Group", "Missing" }, Color.Empty);
            Assert.Equal("Bank\\Group\\Missing", placeholder.ActualPath);
            Assert.Equal("Bank\\Group\\Missing (not found)", placeholder.Title);
            Assert.Equal("Bank\\Missing", new WidgetPlaceholder("Bank\\Missing", Color.Empty).ActualPath);
        }
    }
}
