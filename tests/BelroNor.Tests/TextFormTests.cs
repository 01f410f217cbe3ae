/*
 * Checks that each SimStructs type and MsFsAmbients turn into their ::-separated text and back.
 * One sample string per type is parsed and printed again unchanged. The tests then cut off the
 * last field or replace one with a word. A string one field short leaves every field at its
 * default. A bad field keeps the fields read before it and drops the ones after. WithoutLast and
 * WithBad build those broken strings from the samples.
 */
using System.Linq;
using RenviVik.Core.SimInterface;
using Xunit;
using static RenviVik.Core.SimInterface.SimStructs;

namespace BelroNor.Tests
{
    // The "::"-separated text forms that the pipe carries: ToString, read back by the string constructor.
    public class TextFormTests
    {
        /// <summary>
        /// Each sample printed again must match character for character, so number forms such as
        /// 2450.5 and -0.25 are part of the check.
        /// </summary>
        const string General = "C172::1.5::10::1::0::2::2450.5::14::6::2023::43200::N123";
        const string Environment = "47.5::8.25::3000::1500::90::1.5::-2::12::270::3::1::450::92.5::2450::N123::C172::0::105::Unknown::0::1::1::1";
        const string Comms = "124.85::121.5::1::1::0::2::0";
        const string LocalAC = "47.5::8.25::92.5::450::3000::1::2450::36::N123::Cessna::C172::105::1";
        const string Rotation = "0.5::-0.25::1::100";
        const string CameraMove = "1::2.5::-3::4::5::6";
        const string Ambients = "270::15::0::2::1::0::0.5::90";

        [Fact]
        public void ToString_IsReadBackByTheStringConstructor()
        {
            Assert.Equal(General, new GeneralStruct(General).ToString());
            Assert.Equal(Environment, new EnvironmentStruct(Environment).ToString());
            Assert.Equal(Comms, new CommsStruct(Comms).ToString());
            Assert.Equal(LocalAC, new LocalACStruct(LocalAC).ToString());
            Assert.Equal(Rotation, new RotationStruct(Rotation).ToString());
            Assert.Equal(CameraMove, new CameraMoveStruct(CameraMove).ToString());
            Assert.Equal(Ambients, new MsFsAmbients(Ambients).ToString());
        }

        [Fact]
        public void GeneralStruct_TitleLosesItsCommas()
        {
            // the event string is comma-separated
            Assert.StartsWith("Cessna 172- Skyhawk::", new GeneralStruct("Cessna 172, Skyhawk" + General.Substring(4)).ToString());
        }

        [Fact]
        public void TooFewParts_LeaveTheDefaults()
        {
            // Dropping only the last field resets even the first field, the title, so a string one
            // field short is not read at all.
            Assert.Equal("", new GeneralStruct(WithoutLast(General)).title);
            EnvironmentStruct environment = new EnvironmentStruct(WithoutLast(Environment));
            Assert.Equal(0, environment.latitude);
            // Even the enum field keeps its default, Unknown.
            Assert.Equal(RenviVik.Core.SimInterface.SimEnums.SurfaceType.Unknown, environment.surfaceType);
            Assert.Equal(0, new CommsStruct(WithoutLast(Comms)).com1frequency);
            Assert.Equal(0, new LocalACStruct(WithoutLast(LocalAC)).latitude);
            Assert.Equal(0, new RotationStruct(WithoutLast(Rotation)).RotationX);
            Assert.Equal(0, new CameraMoveStruct(WithoutLast(CameraMove)).DeltaX);
            Assert.Equal(0, new MsFsAmbients(WithoutLast(Ambients)).WindDirection);
        }

        [Fact]
        public void Parsing_StopsAtTheFirstBadField()
        {
            GeneralStruct general = new GeneralStruct(WithBad(General, 2));
            // Field 2 is bad: gForce from field 1 stays 1.5, while the later _electronics stays 0.
            Assert.Equal(1.5f, general.gForce);
            Assert.Equal(0, general._electronics);

            EnvironmentStruct environment = new EnvironmentStruct(WithBad(Environment, 10));
            // Field 10 is bad: magVar from field 9, which is 3, is read, but atcID from field 14
            // is not.
            Assert.Equal(3f, environment.magVar);
            Assert.Equal("", environment.atcID);

            CommsStruct comms = new CommsStruct(WithBad(Comms, 1));
            Assert.Equal(124.85, comms.com1frequency);
            Assert.Equal(0, comms._comreceiveall);

            LocalACStruct localAC = new LocalACStruct(WithBad(LocalAC, 5));
            // Field 5 is bad: the altitude 3000 in field 4 is kept, and the ATC ID after it is
            // lost.
            Assert.Equal(3000, localAC.altitude);
            Assert.Equal("", localAC.atcId);

            RotationStruct rotation = new RotationStruct(WithBad(Rotation, 1));
            Assert.Equal(0.5, rotation.RotationX);
            Assert.Equal(0, rotation.RotationZ);

            CameraMoveStruct cameraMove = new CameraMoveStruct(WithBad(CameraMove, 2));
            Assert.Equal(2.5f, cameraMove.DeltaY);
            Assert.Equal(0, cameraMove.RotationX);

            MsFsAmbients ambients = new MsFsAmbients(WithBad(Ambients, 6));
            // ScaleSetting of 1 comes before the bad field 6, and the vortex heading of 90 comes
            // after it.
            Assert.Equal(1, ambients.ScaleSetting);
            Assert.Equal(0, ambients.WakeTurbulenceVortexHeading);
        }

        static string WithoutLast(string text)
        {
            // Cuts at the last :: so exactly one field goes.
            return text.Substring(0, text.LastIndexOf("::"));
        }

        static string WithBad(string text, int index)
        {
            string[] parts = text.Split(new[] { "::" }, System.StringSplitOptions.None);
            // Only the text of one field changes, so the field count stays right.
            parts[index] = "bad";
            return string.Join("::", parts);
        }
    }
}
