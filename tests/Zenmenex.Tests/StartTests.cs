/*
 * Checks the add-in's start-up in the test host, the round trip of a design through save and
 * reopen, the viewport tool, the popup form that picks a modify operation, and the enum
 * description lookups. Each test starts a fresh host, and the form tests depend on the add-in
 * instance the host created.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BELLERO;
using CSharpUtilHelpV2;
using general;
using StandIn;
using Xunit;
using ZenmenexData;

namespace Zenmenex.Tests
{
    public class StartTests
    {
        [Fact]
        public void HostLoadsTheAddInAndSavesTheDesignBackInTheSameFormat()
        {
            var host = TestHost.Start("level \"Joint Line\" id=70\nlinestring id=5 model=Default level=\"Joint Line\" color=5 : 0,0,0 10,0,0 10,5,1\n");

            Assert.IsType<SSSystem>(host.AddIn);
            Assert.Same(host.AddIn, SSSystem.sAddin);
            Assert.True(host.RunLine("VIEW ON 3"));
            // RunLine returns true for the view key-in and false for quit.
            Assert.False(host.RunLine("quit"));

            string saved = host.SaveText();
            Assert.Contains("linestring id=5 model=Default level=\"Joint Line\" color=5 : 0,0,0 10,0,0 10,5,1", saved);
            Assert.Contains("view 3 on", saved);
            // Saving, reopening and saving again gives identical text, so the format round-trips.
            Assert.Equal(saved, TestHost.Reopen(host).SaveText());
        }

        [Fact]
        public void SetViewportActivatesTheGivenViewAndExitsAtOnce()
        {
            var host = TestHost.Start();

            SetActiveViewPortTool.SetViewport(3);
            Assert.Equal(3, host.File.ActiveView.ViewNumber);
            // The viewport tool changes the view and leaves no tool installed.
            Assert.Null(host.ActiveTool);

            SetActiveViewPortTool.SetViewport(1);
            Assert.Equal(1, host.File.ActiveView.ViewNumber);
        }

        [Theory]
        [InlineData("buttonAddLeft", ModifyOperation.LeftAdd)]
        [InlineData("buttonSubLeft", ModifyOperation.LeftSub)]
        [InlineData("buttonAddRight", ModifyOperation.RightAdd)]
        [InlineData("buttonSubRight", ModifyOperation.RightSub)]
        public void EachPopupButtonSetsItsOperationAndClosesWithOk(string button, ModifyOperation expected)
        {
            TestHost.Start();
            using (var form = new SuspensionIconForm())
            {
                // Starts from an operation other than the expected one, so a pass shows the button
                // really set it.
                form.operation = ModifyOperation.RightSub == expected ? ModifyOperation.LeftAdd : ModifyOperation.RightSub;
                // Clicks the button as soon as the modal form is shown, which lets ShowDialog
                // return with the click's result.
                form.Shown += (s, e) => ((Button)form.Controls[button]).PerformClick();
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal(expected, form.operation);
                Assert.Same(SSSystem.sAddin, form.AttachedTo);
                var cursor = Control.MousePosition;
                // The form opens 5 pixels right of and below the mouse cursor.
                Assert.Equal(cursor.X + 5, form.Location.X);
                Assert.Equal(cursor.Y + 5, form.Location.Y);
            }
        }

        [Fact]
        public void EnumDescriptionsAndLookups()
        {
            Assert.Equal("基床表层", RoadSubgradName.LoadBase.GetDescription());
            // Lookup goes by the description text, so the described member is found through its
            // description.
            Assert.Equal(RoadSubgradName.LoadBase, EnumToolV2.GetEnumName<RoadSubgradName>("基床表层"));
            // A described member is not found by its name; a member without a description is.
            Assert.Throws<ArgumentException>(() => EnumToolV2.GetEnumName<RoadSubgradName>("LoadBase"));
            Assert.Equal(RailWayProjectName.路基, EnumToolV2.GetEnumName<RailWayProjectName>("路基"));

            var list = typeof(RailWayProjectName).ToArrayList();
            // One entry per enum value.
            Assert.Equal(Enum.GetValues(typeof(RailWayProjectName)).Length, list.Count);
            // A type that is not an enum gives null instead of an empty list.
            Assert.Null(typeof(string).ToArrayList());
        }
    }
}
