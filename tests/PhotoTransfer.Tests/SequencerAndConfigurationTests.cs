/*
 * Checks two singletons that read XML from temporary files. ScreenSequencer moves between screens
 * by transition and condition and returns an intent for the next activity.
 * ActivityConfigurationManager answers parameters by section, with a default from the caller. Each
 * test sets the static ConfigurationFile before using Instance. The asserts depend on call order,
 * since the sequencer keeps its current screen between calls and the configuration keeps what it
 * read until it is disposed.
 */
using System.IO;
using CommonTools;
using Xunit;

namespace PhotoTransfer.Tests
{
    /// <summary>The rules the frame rests on: the robot's transitions and conditions, the configuration's sections and defaults.</summary>
    public class SequencerAndConfigurationTests
    {
        /// <summary>
        /// Gives each test its own file, so rewriting it later touches only that test's
        /// configuration.
        /// </summary>
        private static string WriteFile(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Legal has no transitions, so it is a dead end, and Map is the only screen with a
        /// non-zero timeout.
        /// </summary>
        private const string c_robot = @"<Robot>
  <Screen id='Start' activity='TransferPhotoTemplateActivity' timeout='0'>
    <Transition id='Next'>
      <Condition id='default' value='' next='Service' />
      <Condition id='Legal' value='' next='Legal' />
    </Transition>
  </Screen>
  <Screen id='Service' activity='SelectServiceActivity' timeout='0'>
    <Transition id='Next'><Condition id='Machines' value='' next='Machines' /></Transition>
  </Screen>
  <Screen id='Legal' activity='DisplayTextActivity' timeout='0' />
  <Screen id='Machines' activity='SelectMachineToFindActivity' timeout='0'>
    <Transition id='Next'><Condition id='default' value='' next='Map' /></Transition>
    <Transition id='Back'><Condition id='default' value='' next='Service' /></Transition>
  </Screen>
  <Screen id='Map' activity='FindMachineActivity' timeout='5000'>
    <Transition id='Back'><Condition id='default' value='' next='Machines' /></Transition>
  </Screen>
</Robot>";

        [Fact]
        public void SequencerFollowsConditionsAndGoesBackWithTheScreensExtras()
        {
            ScreenSequencer.ConfigurationFile = WriteFile(c_robot);
            var legal = new ConditionEventArgs("Legal", "");
            legal.AddExtraData("content", "text");
            // From Start, Next with the Legal condition leads to Legal, and the extras added to
            // the condition come out on the returned intent.
            Assert.Equal("text", ScreenSequencer.Instance.GetFollowingActivity("Next", legal).GetStringExtra("content"));
            // Legal has no Next transition, so there is no intent.
            Assert.Null(ScreenSequencer.Instance.GetFollowingActivity("Next"));

            // Setting the file again, even to the same path, puts the sequencer back on Start, and
            // Next without a condition then takes default to Service.
            ScreenSequencer.ConfigurationFile = ScreenSequencer.ConfigurationFile;
            Assert.NotNull(ScreenSequencer.Instance.GetFollowingActivity("Next"));
            // Both nulls leave the sequencer on Service, and the Machines step below relies on
            // that.
            Assert.Null(ScreenSequencer.Instance.GetFollowingActivity("Back"));
            Assert.Null(ScreenSequencer.Instance.GetFollowingActivity("Next", new ConditionEventArgs("Unknown", "")));

            var machines = new ConditionEventArgs("Machines", "");
            machines.AddExtraData("Kind", "Booth");
            Assert.NotNull(ScreenSequencer.Instance.GetFollowingActivity("Next", machines));
            var map = new ConditionEventArgs("default", "");
            map.AddExtraData("MachineTypeToFind", "AlbumMaker");
            var mapIntent = ScreenSequencer.Instance.GetFollowingActivity("Next", map);
            // Map's timeout of 5000 reaches the intent, but Kind, given on the way to Machines,
            // does not follow on to Map.
            Assert.Equal(5000, mapIntent.GetIntExtra("timeout", 0));
            Assert.Null(mapIntent.GetStringExtra("Kind"));

            var back = new ConditionEventArgs("default", "");
            back.AddExtraData("ConnectionFailed", true);
            var backIntent = ScreenSequencer.Instance.GetFollowingActivity("Back", back);
            // Going Back from Map to Machines restores the extras Machines was entered with (Kind)
            // and adds the ones given now (ConnectionFailed).
            Assert.Equal("Booth", backIntent.GetStringExtra("Kind"));
            Assert.True(backIntent.GetBooleanExtra("ConnectionFailed", false));
        }

        [Fact]
        public void ConfigurationReadsSectionsAndFallsBackToDefaults()
        {
            ActivityConfigurationManager.ConfigurationFile = WriteFile(@"<Configuration>
  <Section name='All'><Parameter name='DebugLevel' value='ERROR' /><Parameter name='NbTransferRetries' value='two' /></Section>
  <Section name='SendPhotosActivity'><Parameter name='NbTransferRetries' value='4' /></Section>
</Configuration>");
            var configuration = ActivityConfigurationManager.Instance;
            Assert.Equal("ERROR", configuration.GetParameter("All", "DebugLevel", "INFO"));
            // A section without the parameter gives the default rather than the value in All, and
            // so does a missing section.
            Assert.Equal("INFO", configuration.GetParameter("SendPhotosActivity", "DebugLevel", "INFO"));
            Assert.Equal("x", configuration.GetParameter("Missing", "DebugLevel", "x"));
            // "4" parses to 4, but "two" does not parse, so the default 2 comes back.
            Assert.Equal(4, configuration.GetParameter("SendPhotosActivity", "NbTransferRetries", 2));
            Assert.Equal(2, configuration.GetParameter("All", "NbTransferRetries", 2));

            File.WriteAllText(ActivityConfigurationManager.ConfigurationFile, "<Configuration />");
            // The emptied file is not read again, so Instance still answers ERROR. Only after
            // Dispose does the next Instance read the file and fall back to INFO.
            Assert.Equal("ERROR", ActivityConfigurationManager.Instance.GetParameter("All", "DebugLevel", "INFO"));
            ActivityConfigurationManager.Instance.Dispose();
            Assert.Equal("INFO", ActivityConfigurationManager.Instance.GetParameter("All", "DebugLevel", "INFO"));
        }
    }
}
