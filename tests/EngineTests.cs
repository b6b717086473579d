/*
 * Tests the engine and its logger without any UI: how ESI numbers are parsed, that a deep copy of
 * an object dictionary object shares nothing, range checks on CoE and SoE values, the return
 * values of the InternalError helpers, the console's log levels and stream choice, and the format
 * text of an engine code.
 */
using System;
using System.IO;
using System.Xml.XPath;
using EcEniEngine;
using EcResources.Logger;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        [Fact]
        public void EsiNumbersAreDecimalOrHex()
        {
            var node = new XPathDocument(new StringReader(
                "<Info><MinValue>-5</MinValue><MaxValue>#x7FFF</MaxValue><DefaultValue>0x10</DefaultValue>" +
                "<DefaultData>0A0b</DefaultData><Unit>#x00030000</Unit></Info>")).CreateNavigator().SelectSingleNode("Info");
            var info = new EcInfoOdObjectInfo();
            info.DeserializeXml(new EcSerializationInfo(), node);

            // A negative decimal is kept as its two's complement in the ulong.
            Assert.Equal(unchecked((ulong)-5L), info.MinValue);
            Assert.Equal(0x7FFFUL, info.MaxValue);
            // The 0x prefix is accepted as well as #x, so 0x10 gives 16.
            Assert.Equal(16UL, info.DefaultValue);
            Assert.Equal(0x30000U, info.Unit);
            // DefaultData is read as two hex digits per byte, in either letter case.
            Assert.Equal(new byte[] { 0x0A, 0x0B }, info.DefaultData);
            // Hex needs its prefix; text that is no number gives uint.MaxValue, which callers test for.
            Assert.Equal(uint.MaxValue, EcXmlUtility.ParseHexInt("1A00"));
            Assert.Null(EcXmlUtility.ParseHexIntB("#x"));
        }

        [Fact]
        public void DepthCopyOfAnOdObjectDoesNotShareItsInfoOrFlags()
        {
            // The object is built with a null parent, and only DefaultValue is set on its info.
            var obj = new EcInfoOdObject(null) { Info = new EcInfoOdObjectInfo { DefaultValue = 1 } };
            var copy = obj.DepthCopy();
            copy.Info.DefaultValue = 2;
            copy.Flags.Access.AccessFlags = EcInfoOdAccessFlags.ERw;
            copy.Info.SubItems.Add(new EcInfoOdSubItem(copy.Info));

            Assert.Equal(1UL, obj.Info.DefaultValue);
            // The original keeps the default access ERo and an empty sub-item list after the copy
            // is changed.
            Assert.Equal(EcInfoOdAccessFlags.ERo, obj.Flags.Access.AccessFlags);
            Assert.Empty(obj.Info.SubItems);
        }

        [Fact]
        public void CoeValueOutOfRangeForItsTypeGivesNull()
        {
            var entry = new EcEniCoeOdEntry { Value = new EcEniCoeOdValue { Type = EcEniCoeOdDataType.EByte } };
            // A byte holds 200, while 300 is over 255 and gives null for CoE and SoE alike.
            Assert.Equal(new byte[] { 200 }, EcTypeConverter.CreateNewCoeOdValue(entry, "200").RawValue);
            Assert.Null(EcTypeConverter.CreateNewCoeOdValue(entry, "300"));
            Assert.Null(EcTypeConverter.CreateNewSoeOdValue(new EcEniSoeOdObject { Value = new EcEniSoeOdValue { Type = EcEniSoeOdDataType.EByte } }, "300"));
        }

        [Fact]
        public void AssertReturnsTrueWhenTheAssertionFails()
        {
            // The helpers return true when the check fails: 1 > 2 is false, so Assert returns
            // true, and a null list counts as failing.
            Assert.True(InternalError.Assert(1 > 2, "fails"));
            Assert.False(InternalError.AssertArgument("x" != null, "holds"));
            Assert.True(InternalError.AssertListArgument(null, "list is null"));
        }

        [Fact]
        public void ConsoleShowsOnlyItsLevelAndErrorsGoToStderr()
        {
            var err = new StringWriter();
            var outw = new StringWriter();
            // Console writers are shared by the whole process, so they are restored in finally
            // even if logging throws.
            TextWriter oldErr = Console.Error, oldOut = Console.Out;
            Console.SetError(err);
            Console.SetOut(outw);
            try
            {
                var manager = new LogManager();
                var console = new ConsoleLogger();
                console.SetLogLevel(LogLevel.Error);
                manager.RegisterLogger(console);

                // The console is set to Error, so this warning is filtered out.
                manager.LogWarn("hidden");
                LogManager.GlobalLogger.LogError("bad slave");
                // Parse returns its first argument when the text names no level: info gives Info,
                // but no such level gives Fatal, which mutes the later LogError.
                manager.SetLogLevel(LogLevelHelper.Parse(LogLevel.Warn, "info"));
                manager.LogMsg(LogLevel.Info, "shown");
                manager.SetLogLevel(LogLevelHelper.Parse(LogLevel.Fatal, "no such level"));
                manager.LogError("muted");
            }
            finally
            {
                Console.SetError(oldErr);
                Console.SetOut(oldOut);
            }

            Assert.Contains("ERR | bad slave", err.ToString());
            // Messages below Error, such as this Info, go to stdout, and errors go to stderr.
            Assert.Contains("INF | shown", outw.ToString());
            Assert.DoesNotContain("hidden", err.ToString() + outw);
            Assert.DoesNotContain("muted", err.ToString());
        }

        [Fact]
        public void CodeMessageFormatsItsArguments()
        {
            // The arguments are station, vendor id, product code and revision; the last three come
            // out as #x with eight hex digits.
            var text = string.Format(EcEniEngineCode.EErrNoEsiEntryFoundInCache.GetName(), 1001, 2u, 0x1A00u, 1u);

            Assert.Equal("Slave 1001: no ESI entry found (vendor #x00000002, product code #x00001A00, revision #x00000001)", text);
        }
    }
}
