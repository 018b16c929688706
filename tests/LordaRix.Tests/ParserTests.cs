/*
 * Parser keeps its results in static fields. The constructor runs before each test and resets
 * them, and it points DebugLog at a registry key and folder of the tests' own. The shared
 * collection keeps these tests from running alongside DebugLogTests, which change the same
 * DebugLog settings. The tests cover link form, positional context and serial number, switches,
 * the task flag, and how RegURL overrides the search.
 */
using System.IO;
using IXVEVO.SupportFramework.Common.Utilities;
using LordaRix.Actions;
using Xunit;

namespace LordaRix.Tests
{
    // ParseArguments normalises the arguments; ActionDispatcher names WPF and does not run under Mono.
    [Collection("DebugLog")]
    public class ParserTests
    {
        public ParserTests()
        {
            DebugLog.DebugFlagRegKeyPath = @"Software\LordaRix.Tests";
            DebugLog.LogFolder = Path.GetTempPath();
            // Without this reset, values left by an earlier test would leak into the next one.
            Parser.context = string.Empty;
            Parser.serialNumber = string.Empty;
            Parser.search = string.Empty;
            Parser.IsSendingSerialNumber = false;
            Parser.IsSendStateData = false;
            Parser.IsUsingCCC = false;
        }

        [Fact]
        public void LinkGivesContextAndSerialNumberWithItsCase()
        {
            // The scheme is stripped, the context gains a leading slash and loses the trailing
            // one, and the SerialNumber value keeps its mixed case.
            new Parser().ParseArguments(new[] { "LordaRix://learnhpsupportsolutionframework&SerialNumber=AbC123/" });

            Assert.Equal("/learnhpsupportsolutionframework", Parser.context);
            Assert.Equal("AbC123", Parser.serialNumber);
        }

        [Fact]
        public void ActionAndSerialNumberLeaveTheSwitchesUnset()
        {
            // With two bare arguments, the first becomes the context and the second the serial
            // number.
            new Parser().ParseArguments(new[] { "learnhpnotifications", "5CD1234XYZ" });

            Assert.Equal("learnhpnotifications", Parser.context);
            Assert.Equal("5CD1234XYZ", Parser.serialNumber);
            Assert.False(Parser.IsSendingSerialNumber);
            Assert.False(Parser.IsSendStateData);
            Assert.False(Parser.IsUsingCCC);
            Assert.Equal(string.Empty, Parser.search);
        }

        [Fact]
        public void SwitchesAreSetAndNotTakenAsSerialNumber()
        {
            // The switches match whatever their case, as with /Sn and /usecCC. /Search= keeps
            // everything after the equals sign, space included. Since no bare argument follows,
            // the serial number stays empty.
            new Parser().ParseArguments(new[] { "learnhpnotifications", "/Sn", "/StateData", "/usecCC", "/Search=battery fails" });

            Assert.Equal("learnhpnotifications", Parser.context);
            Assert.Equal(string.Empty, Parser.serialNumber);
            Assert.True(Parser.IsSendingSerialNumber);
            Assert.True(Parser.IsSendStateData);
            Assert.True(Parser.IsUsingCCC);
            Assert.Equal("battery fails", Parser.search);
        }

        [Fact]
        public void LaunchedByTaskFlagIsDropped()
        {
            // Once the flag is removed, the next bare argument is still taken as the serial
            // number.
            new Parser().ParseArguments(new[] { "learnhpnotifications", "/LaunchedByInstantTask", "5CD1234XYZ" });

            Assert.Equal("learnhpnotifications", Parser.context);
            Assert.Equal("5CD1234XYZ", Parser.serialNumber);
        }

        [Fact]
        public void SearchOfTheSupportPageReplacesTheSearchSwitchOnlyWhenGiven()
        {
            Parser.search = "battery fails";

            // The assignment to Parser.search comes first in OpenRegURL's try block, and that
            // method catches any launcher failure, so the launch cannot fail this test.
            new RegURL().OpenRegURL("learnwindiags", string.Empty, string.Empty);
            Assert.Equal("battery fails", Parser.search);

            new RegURL().OpenRegURL("learnwindiags", string.Empty, "no sound");
            Assert.Equal("no sound", Parser.search);
        }
    }
}
